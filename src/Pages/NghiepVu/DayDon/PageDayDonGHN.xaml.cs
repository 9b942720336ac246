using System.Collections.ObjectModel;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoanDayDon;
using Newtonsoft.Json;

namespace FacebookLivePrinter.Pages.NghiepVu.DayDon;

public partial class PageDayDonGHN : ContentPage
{
    private List<clsViewDonHang> _danhSachDonHang;
    private clsTaiKhoanDayDon _taiKhoanDayDon;
    private clsThongSoGHN _thongSoGHN;
    private clsDonViGiaoHang _donViGHN;
    private clsGHN _ghnUtility;
    public clsTrangThaiDonHang TrangThaiDaChon { get; set; }
    public ObservableCollection<LogEntry> LogEntriesCollection { get; private set; } = new();
    public string TenTaiKhoan { get; private set; }
    public string ThongTinTaiKhoan { get; private set; }
    public string TextSoLuongDonHang { get; private set; }
    public ObservableCollection<clsTrangThaiDonHang> DanhSachTrangThai { get; private set; } = new();
    public bool CoDonHangDuDieuKien { get; set; }

    /// <summary>
    /// Both options start on, which matches the checkboxes that the constructor ticks.
    /// </summary>
    public bool DoiTrangThaiSauKhiDay { get; set; } = true;
    public bool InKhiDayThanhCong { get; set; } = true;

    // Lưu danh sách đơn hàng đủ điều kiện và không đủ điều kiện
    private List<clsViewDonHang> _danhSachDonHangDuDieuKien = new List<clsViewDonHang>();
    /// <summary>
    /// Each entry pairs an ineligible order with the reason returned by KiemTraDonHangDuDieuKien.
    /// </summary>
    private List<(clsViewDonHang, string)> _danhSachDonHangKhongDuDieuKien = new List<(clsViewDonHang, string)>();

    public PageDayDonGHN(
        List<clsViewDonHang> danhSachDonHang,
        clsTaiKhoanDayDon taiKhoanDayDon)
    {
        InitializeComponent();
        _danhSachDonHang = danhSachDonHang;
        _taiKhoanDayDon = taiKhoanDayDon;

        // Khởi tạo GHN utility
        _ghnUtility = new clsGHN(taiKhoanDayDon);

        // Load trạng thái GHN của địa phương
        LoadTrangThaiDiaPhuong();

        // Khởi tạo thông tin tài khoản
        KhoiTaoThongTinTaiKhoan();

        // The caption shows the total number of orders passed in, e.g. 12 orders gives "Đơn hàng
        // (12)". It does not change after analysis.
        TextSoLuongDonHang = $"Đơn hàng ({_danhSachDonHang.Count})";

        // Load danh sách trạng thái
        LayDanhSachTrangThai();

        // Phân tích đơn hàng
        PhanTichDonHang();

        // Hiển thị thông tin phiên đẩy đơn
        ThemLogMessage($"Bắt đầu phiên đẩy đơn với tài khoản {TenTaiKhoan}", LogLevel.Info);
        // This is the total passed in, not the eligible count, which the analysis logs separately.
        ThemLogMessage($"Số lượng đơn hàng: {_danhSachDonHang.Count}", LogLevel.Info);

        // The binding context is set only after the account name, details and order count are
        // filled in; of these only the account's two raise a change notification, when reloaded.
        this.BindingContext = this;
        DoiTrangThaiSauKhiDay = true;
        // Setting IsChecked raises chkDoiTrangThai_CheckedChanged whenever the value actually
        // changes, which also adds a log line and sets the status controls' visibility.
        chkDoiTrangThai.IsChecked = true;
        lblTrangThai.IsVisible = true;
        pickerTrangThai.IsVisible = true;

        btnXemDanhSach.Clicked += BtnXemDanhSach_Clicked;
        btnPhanTich.Clicked += BtnPhanTich_Clicked;
        btnDayDon.Clicked += BtnDayDon_Clicked;
    }

    // Thêm method load trạng thái GHN của địa phương
    private void LoadTrangThaiDiaPhuong()
    {
        // 1. Bước kiểm tra tỉnh/thành
        var tongTinhThanhKhongCoGHN = App.dt.LaySoTinhThanhKhongCoGHN();
        // Each address level is logged only when its count is above zero, so a complete mapping
        // adds no warnings.
        if (tongTinhThanhKhongCoGHN > 0)
        {
            ThemLogMessage($"Số tỉnh thành không có mã GHN: {tongTinhThanhKhongCoGHN:n0}",LogLevel.Warning);
        }


        // 2. Bước kiểm tra quận/huyện
        var tongQuanHuyenKhongCoGHN = App.dt.LaySoQuanHuyenKhongCoGHN();
        if (tongQuanHuyenKhongCoGHN > 0)
        {

            ThemLogMessage($"Số quận huyện không có mã GHN: {tongQuanHuyenKhongCoGHN:n0}",LogLevel.Warning);
        }


        // 3. Bước kiểm tra phường/xã
        var tongPhuongXaKhongCoGHN = App.dt.LaySoPhuongXaKhongCoGHN();
        if (tongPhuongXaKhongCoGHN > 0)
        {
            ThemLogMessage($"Số phường xã không có mã GHN: {tongPhuongXaKhongCoGHN:n0}",LogLevel.Warning);
        }
    }

    /// <summary>
    /// The level only chooses the text colour. Unknown levels fall back to black, the same as Info.
    /// </summary>
    private void ThemLogMessage(string message, LogLevel level = LogLevel.Info)
    {
        string timestamp = DateTime.Now.ToString("HH:mm:ss");
        string messageFormat = $"[{timestamp}] {message}";
        Color messageColor;
        switch (level)
        {
            case LogLevel.Info:
                messageColor = Colors.Black;
                break;
            case LogLevel.Success:
                messageColor = Colors.Green;
                break;
            case LogLevel.Warning:
                messageColor = Colors.Orange;
                break;
            case LogLevel.Error:
                messageColor = Colors.Red;
                break;
            default:
                messageColor = Colors.Black;
                break;
        }

        var newLogEntry = new LogEntry
        {
            Message = messageFormat,
            TextColor = messageColor,
            Timestamp = DateTime.Now
        };
        LogEntriesCollection.Add(newLogEntry);
        // The list is scrolled to the new entry so the latest line stays visible while orders are
        // pushed.
        logCollectionView.ScrollTo(newLogEntry, position: ScrollToPosition.End, animate: true);
    }

    private void KhoiTaoThongTinTaiKhoan()
    {
        // Lấy thông tin đơn vị giao hàng
        _donViGHN = App.dt.LayDonViGiaoHang(_taiKhoanDayDon.IdDonViGiaoHang);

        // Lấy thông số tài khoản
        _thongSoGHN = JsonConvert.DeserializeObject<clsThongSoGHN>(_taiKhoanDayDon.ThongSoJson);

        // Lấy thông tin tài khoản từ API
        var thongTinTaiKhoan = _ghnUtility.LayThongTinTaiKhoan();
        TenTaiKhoan = thongTinTaiKhoan.Item1;
        ThongTinTaiKhoan = thongTinTaiKhoan.Item2;
        OnPropertyChanged(nameof(TenTaiKhoan));
        OnPropertyChanged(nameof(ThongTinTaiKhoan));
    }

    private void LayDanhSachTrangThai()
    {
        var danhSachTrangThai = App.dt.LayDanhSachTrangThaiDonHang();

        foreach (var trangThai in danhSachTrangThai)
        {
            DanhSachTrangThai.Add(trangThai);
        }
    }

    private async void BtnXemDanhSach_Clicked(object sender, EventArgs e)
    {
        await DisplayAlertAsync("Thông báo", "Trang danh sách đơn hàng đẩy đơn GHN đang được phát triển", "OK");
    }

    private void BtnPhanTich_Clicked(object sender, EventArgs e)
    {
        PhanTichDonHang();
    }

    private void PhanTichDonHang()
    {
        // Both lists are cleared first, so running the analysis again does not add orders twice.
        _danhSachDonHangDuDieuKien.Clear();
        _danhSachDonHangKhongDuDieuKien.Clear();

        foreach (var donHang in _danhSachDonHang)
        {
            string ketQua = _ghnUtility.KiemTraDonHangDuDieuKien(donHang);

            // A null or empty result means the order is eligible. Any other text is the reason it
            // is not.
            if (string.IsNullOrEmpty(ketQua))
            {
                _danhSachDonHangDuDieuKien.Add(donHang);
            }
            else
            {
                _danhSachDonHangKhongDuDieuKien.Add((donHang, ketQua));
            }
        }

        CoDonHangDuDieuKien = _danhSachDonHangDuDieuKien.Count > 0;
        // CoDonHangDuDieuKien is a plain auto-property, so this notification is what updates the
        // push button's bound IsEnabled after each analysis.
        OnPropertyChanged("CoDonHangDuDieuKien");
        // Hiển thị kết quả phân tích
        ThemLogMessage("Kết quả phân tích:", LogLevel.Info);
        ThemLogMessage($"- Số đơn đủ điều kiện: {_danhSachDonHangDuDieuKien.Count}", LogLevel.Success);
        ThemLogMessage($"- Số đơn không đủ điều kiện: {_danhSachDonHangKhongDuDieuKien.Count}", LogLevel.Error);

        // Hiển thị chi tiết các đơn không đủ điều kiện
        if (_danhSachDonHangKhongDuDieuKien.Count > 0)
        {
            ThemLogMessage("Các đơn không đủ điều kiện:", LogLevel.Warning);
            foreach (var (donHang, lyDo) in _danhSachDonHangKhongDuDieuKien)
            {
                // Reasons are logged at Info level so they are easy to tell apart from the red
                // summary line above.
                ThemLogMessage($"- Đơn {donHang.MaDonHang}: {lyDo}", LogLevel.Info);
            }
        }
    }

    private async void BtnDayDon_Clicked(object sender, EventArgs e)
    {
        // This guard also covers the case where the button is still tappable while no order is
        // eligible.
        if (_danhSachDonHangDuDieuKien.Count == 0)
        {
            await DisplayAlertAsync("Thông báo", "Không có đơn hàng đủ điều kiện để đẩy", "OK");
            return;
        }

        // Kiểm tra trạng thái được chọn
        if (DoiTrangThaiSauKhiDay && TrangThaiDaChon == null)
        {
            await DisplayAlertAsync("Thông báo", "Vui lòng chọn trạng thái đơn cần chuyển khi đẩy thành công.", "OK");
            return;
        }

        // Xác nhận đẩy đơn
        bool xacNhan = await DisplayAlertAsync(
            "Xác nhận đẩy đơn",
            $"Bạn có chắc muốn đẩy {_danhSachDonHangDuDieuKien.Count} đơn hàng lên GHN?",
            "Đồng ý",
            "Hủy");

        if (!xacNhan)
            return;

        // Bắt đầu quá trình đẩy đơn
        ThemLogMessage("Bắt đầu quá trình đẩy đơn...", LogLevel.Info);

        int thanhCong = 0;
        int thatBai = 0;

        // Vô hiệu hóa các nút trong quá trình đẩy đơn
        btnXemDanhSach.IsEnabled = false;
        btnPhanTich.IsEnabled = false;
        btnDayDon.IsEnabled = false;

        try
        {
            // Pushing goes over a copy of the eligible list from the most recent analysis; each
            // pushed order leaves that list, so pressing push again sends only the ones that failed.
            foreach (var donHang in new List<clsViewDonHang>(_danhSachDonHangDuDieuKien))
            {
                ThemLogMessage($"Đang đẩy đơn {donHang.MaDonHang}...", LogLevel.Info);

                // Each order has its own try block, so an exception before the push succeeds
                // counts that order as failed and the loop moves on to the next one.
                bool daDayThanhCong = false;
                try
                {
                    // Chuyển đổi đơn hàng thành dạng upload
                    var donGHN = _ghnUtility.ChuyenDonHangSangDonGHN(donHang);

                    // Đẩy đơn lên GHN
                    var ketQua = await _ghnUtility.DayDonGHNAsync(donGHN);

                    // Result tuple: Item1 is success, Item2 is the tracking code, Item3 is passed
                    // along with the code when the order is updated, and Item4 is the failure
                    // message.
                    if (ketQua.Item1)
                    {
                        thanhCong++;
                        daDayThanhCong = true;
                        _danhSachDonHangDuDieuKien.Remove(donHang);
                        ThemLogMessage($"Đẩy đơn {donHang.MaDonHang} thành công. Mã vận đơn: {ketQua.Item2}", LogLevel.Success);

                        // Cập nhật đơn sau khi đẩy
                        int? trangThaiId = DoiTrangThaiSauKhiDay ? TrangThaiDaChon?.id : null;
                        _ghnUtility.CapNhatDonHangSauKhiDay(
                            donHang,
                            ketQua.Item2,
                            ketQua.Item3,
                            trangThaiId
                        );

                        // In phiếu sau khi đẩy đơn thành công
                        if (InKhiDayThanhCong)
                        {
                            ThemLogMessage($"Đang in phiếu giao hàng cho đơn {donHang.MaDonHang}...", LogLevel.Info);

                            // Gọi hàm in phiếu GHN
                            clsDungChung.InPhieuGHN(donHang);

                            ThemLogMessage($"In phiếu thành công", LogLevel.Success);
                        }
                    }
                    else
                    {
                        // A result reported as unsuccessful and an exception both add to the same
                        // failure counter.
                        thatBai++;
                        ThemLogMessage($"Đẩy đơn {donHang.MaDonHang} thất bại: {ketQua.Item4}", LogLevel.Error);
                    }
                }
                catch (Exception ex)
                {
                    if (!daDayThanhCong)
                        thatBai++;
                    ThemLogMessage(daDayThanhCong
                        ? $"Lỗi sau khi đẩy đơn {donHang.MaDonHang}: {ex.Message}"
                        : $"Lỗi khi đẩy đơn {donHang.MaDonHang}: {ex.Message}", LogLevel.Error);
                }
            }
        }
        finally
        {
            // Kích hoạt lại các nút sau khi hoàn thành
            btnXemDanhSach.IsEnabled = true;
            btnPhanTich.IsEnabled = true;
            btnDayDon.IsEnabled = true;
        }

        // Hiển thị kết quả
        string ketQuaThongBao = $"Hoàn tất quá trình đẩy đơn\n" +
                               $"Thành công: {thanhCong}\n" +
                               $"Thất bại: {thatBai}";

        // The summary goes only to the log. No dialog is shown at the end.
        ThemLogMessage(ketQuaThongBao, LogLevel.Info);
    }

    private void btnSuaTaiKhoanDayDon_Clicked(object sender, EventArgs e)
    {
        if (_taiKhoanDayDon != null)
        {
            var pageSuaTaiKhoan = new PageSuaTaiKhoanDayDon(_donViGHN, _taiKhoanDayDon);
            pageSuaTaiKhoan.Disappearing += (s, args) =>
            {
                // Khởi tạo lại ghnUtility với tài khoản mới
                _ghnUtility = new clsGHN(_taiKhoanDayDon);
                // Account details are reloaded once the edit page closes, so changes made there
                // show up on this page.
                KhoiTaoThongTinTaiKhoan();
            };
            Navigation.PushAsync(pageSuaTaiKhoan);
        }
    }

    private void chkDoiTrangThai_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        DoiTrangThaiSauKhiDay = e.Value;

        lblTrangThai.IsVisible = e.Value;
        pickerTrangThai.IsVisible = e.Value;

        ThemLogMessage($"Đổi trạng thái sau khi đẩy: {(e.Value ? "Bật" : "Tắt")}", LogLevel.Info);
    }

    private void chkInSauKhiDay_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        InKhiDayThanhCong = e.Value;
        ThemLogMessage($"In phiếu giao hàng sau khi đẩy: {(e.Value ? "Bật" : "Tắt")}", LogLevel.Info);
    }
}
