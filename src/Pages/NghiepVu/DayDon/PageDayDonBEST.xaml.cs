using FacebookLivePrinter.Models;
using Microsoft.Maui.Graphics;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;

namespace FacebookLivePrinter.Pages.NghiepVu.DayDon;

public partial class PageDayDonBEST : ContentPage
{
    private List<clsViewDonHang> _danhSachDonHang;
    private clsTaiKhoanDayDon _taiKhoanDayDon;
    private clsThongSoBest? _thongSoBest;
    private clsDonViGiaoHang? _donViBest;
    private clsBest _bestUtility;

    // Trang thái đơn hàng
    public clsTrangThaiDonHang? TrangThaiDaChon { get; set; }

    // Thông tin tài khoản
    public string TenTaiKhoan { get; private set; }

    public string ThongTinTaiKhoan { get; private set; }

    // Log và thông tin đơn hàng
    public string TextSoLuongDonHang { get; private set; }
    public bool CoDonHangDuDieuKien { get; set; }

    public ObservableCollection<LogEntry> LogEntriesCollection { get; private set; } = new();
    public ObservableCollection<clsTrangThaiDonHang> DanhSachTrangThai { get; private set; } = new();
    public bool DoiTrangThaiSauKhiDay { get; set; } = true;
    public bool InKhiDayThanhCong { get; set; } = true;
    
    // Danh sách đơn hàng đủ điều kiện để đẩy
    private List<clsViewDonHang> _danhSachDonHangDuDieuKien = new List<clsViewDonHang>();
    private List<(clsViewDonHang, string)> _danhSachDonHangKhongDuDieuKien = new List<(clsViewDonHang, string)>();

    public PageDayDonBEST(List<clsViewDonHang> danhSachDonHang, clsTaiKhoanDayDon taiKhoanDayDon)
    {
        InitializeComponent();
        
        _danhSachDonHang = danhSachDonHang;
        _taiKhoanDayDon = taiKhoanDayDon;
        _bestUtility = new clsBest(taiKhoanDayDon);
        
        // Khởi tạo thông tin tài khoản
        KhoiTaoThongTinTaiKhoan();
        
        // Hiển thị số lượng đơn hàng
        TextSoLuongDonHang = $"Đơn hàng ({_danhSachDonHang.Count})";
        
        // Khởi tạo trạng thái đơn hàng
        LayDanhSachTrangThai();
        
        // Phân tích đơn hàng để kiểm tra đủ điều kiện đẩy đơn
        PhanTichDonHang();
        
        // Thêm log ban đầu
        ThemLogMessage($"Bắt đầu phiên đẩy đơn với tài khoản {TenTaiKhoan}");
        ThemLogMessage($"Số lượng đơn hàng: {_danhSachDonHang.Count}");

        
        // Thiết lập binding context
        BindingContext = this;
        
        // Mặc định bật tính năng đổi trạng thái sau khi đẩy
        DoiTrangThaiSauKhiDay = true;
        // The property was set at field initialisation, but the checkbox only raises
        // CheckedChanged here, after BindingContext is set; that handler writes a log entry and
        // shows the status label and picker, so this must come after InitializeComponent and the
        // log collection exist.
        chkDoiTrangThai.IsChecked = true;
        lblTrangThai.IsVisible = true;
        pickerTrangThai.IsVisible = true;
        
        // Đăng ký sự kiện
        btnXemDanhSach.Clicked += BtnXemDanhSach_Clicked;
        btnPhanTich.Clicked += BtnPhanTich_Clicked;
        btnDayDon.Clicked += BtnDayDon_Clicked;
    }
    
    /// <summary>
    /// Every log call adds an entry and scrolls to it, so it must run on the UI thread; the page's
    /// handlers and awaits resume there.
    /// </summary>
    private void ThemLogMessage(string message, LogLevel level = LogLevel.Info)
    {
        // Thêm timestamp vào đầu thông điệp
        var timestamp = DateTime.Now.ToString("HH:mm:ss");
        var fullMessage = $"[{timestamp}] {message}";
        
        // Xác định màu sắc dựa trên mức độ log
        Color textColor = level switch
        {
            LogLevel.Info => Colors.Black,
            LogLevel.Success => Colors.Green,
            LogLevel.Warning => Colors.Orange,
            LogLevel.Error => Colors.Red,
            _ => Colors.Black
        };
        
        // Thêm vào collection để hiển thị trên UI
        var logEntry = new LogEntry
        {
            Message = fullMessage,
            TextColor = textColor,
            Timestamp = DateTime.Now
        };
        LogEntriesCollection.Add(logEntry);

        // Tự động cuộn xuống dòng mới nhất
        logCollectionView.ScrollTo(logEntry, position: ScrollToPosition.End, animate: true);
    }
    
    /// <summary>
    /// Reloads the carrier unit, Best settings and account display; also called when the edit page
    /// closes, so it must not depend on construction order beyond _taiKhoanDayDon and _bestUtility
    /// being set.
    /// </summary>
    private void KhoiTaoThongTinTaiKhoan()
    {
        _donViBest = App.dt.LayDonViGiaoHang(_taiKhoanDayDon.IdDonViGiaoHang);
        _thongSoBest = _taiKhoanDayDon.ThongSoBest;
        var thongTin = _bestUtility.LayThongTinTaiKhoan();
        TenTaiKhoan = thongTin.shopname;
        ThongTinTaiKhoan = thongTin.info;
        OnPropertyChanged(nameof(TenTaiKhoan));
        OnPropertyChanged(nameof(ThongTinTaiKhoan));
    }
    
    private void LayDanhSachTrangThai()
    {
        // Lấy danh sách trạng thái đơn hàng từ database
        var danhSachTrangThai = App.dt.LayDanhSachTrangThaiDonHang();
        foreach (var item in danhSachTrangThai)
        {
            DanhSachTrangThai.Add(item);
        }
    }
    private async void BtnXemDanhSach_Clicked(object sender, EventArgs e)
    {
        await DisplayAlert("Thông báo", "Trang danh sách đơn hàng đẩy đơn BEST đang được phát triển", "OK");
    }
    
    private void BtnPhanTich_Clicked(object sender, EventArgs e)
    {
        // Phân tích lại danh sách đơn hàng
        PhanTichDonHang();
    }
    
    /// <summary>
    /// Rebuilds both lists from scratch on each run so a re-analysis never keeps stale entries; an
    /// empty or null error string from KiemTraDonHangDuDieuKien means the order is eligible.
    /// </summary>
    private void PhanTichDonHang()
    {
        // Xóa danh sách đơn hàng đủ điều kiện cũ
        _danhSachDonHangDuDieuKien.Clear();

        _danhSachDonHangKhongDuDieuKien.Clear();
        
        // Kiểm tra từng đơn hàng
        foreach (var donHang in _danhSachDonHang)
        {
            // Sử dụng phương thức chung để kiểm tra đơn hàng
            string loi = _bestUtility.KiemTraDonHangDuDieuKien(donHang);
            
            // Nếu không có lỗi thì thêm vào danh sách đơn hàng đủ điều kiện
            if (string.IsNullOrEmpty(loi))
            {
                _danhSachDonHangDuDieuKien.Add(donHang);
            }
            else
            {
                _danhSachDonHangKhongDuDieuKien.Add((donHang, loi));
            }
        }
        
        // Cập nhật trạng thái có đơn hàng đủ điều kiện
        CoDonHangDuDieuKien = _danhSachDonHangDuDieuKien.Count > 0;
        OnPropertyChanged(nameof(CoDonHangDuDieuKien));
        
        // Hiển thị kết quả phân tích trong log
        ThemLogMessage("Kết quả phân tích:", LogLevel.Info);
        ThemLogMessage($"- Số đơn đủ điều kiện: {_danhSachDonHangDuDieuKien.Count}", LogLevel.Success);
        ThemLogMessage($"- Số đơn không đủ điều kiện: {_danhSachDonHangKhongDuDieuKien.Count}", LogLevel.Error);
        
        // Hiển thị chi tiết các đơn không đủ điều kiện
        if (_danhSachDonHangKhongDuDieuKien.Count > 0)
        {
            ThemLogMessage("Các đơn không đủ điều kiện:", LogLevel.Warning);
            foreach (var (donHang, loi) in _danhSachDonHangKhongDuDieuKien)
            {
                ThemLogMessage($"- Đơn {donHang.MaDonHang}: {loi}", LogLevel.Info);
            }
        }
    }
    
    private async void BtnDayDon_Clicked(object sender, EventArgs e)
    {
        // The button is bound to CoDonHangDuDieuKien, but the finally block below re-enables it
        // directly, so this check still guards an empty list.
        if (_danhSachDonHangDuDieuKien.Count == 0)
        {
            await DisplayAlert("Thông báo", "Không có đơn hàng đủ điều kiện để đẩy", "OK");
            return;
        }

        // Blocks sending when a status change is requested but nothing is chosen, so no order is
        // sent without a target status.
        if (DoiTrangThaiSauKhiDay && TrangThaiDaChon == null)
        {
            await DisplayAlert("Thông báo", "Vui lòng chọn trạng thái đơn cần chuyển khi đẩy thành công.", "OK");
            return;
        }

        // Hiển thị xác nhận
        bool confirm = await DisplayAlert("Xác nhận đẩy đơn", 
            $"Bạn có chắc muốn đẩy {_danhSachDonHangDuDieuKien.Count} đơn hàng lên BEST?", 
            "Đồng ý", "Hủy");
            
        if (!confirm) return;
        
        // Bắt đầu quá trình đẩy đơn
        ThemLogMessage("Bắt đầu quá trình đẩy đơn...");
        
        int thanhCong = 0;
        int thatBai = 0;
        
        // Danh sách để lưu mã vận đơn của các đơn hàng đẩy thành công
        List<string> danhSachMaVanDonThanhCong = new List<string>();
        
        // Vô hiệu hóa các nút trong quá trình đẩy đơn
        btnXemDanhSach.IsEnabled = false;
        btnPhanTich.IsEnabled = false;
        btnDayDon.IsEnabled = false;

        // The try/finally re-enables the three buttons on every exit, including the early returns
        // after a failed login, so a failed run never leaves the page locked.
        try
        {
            // Kiểm tra và đảm bảo đã đăng nhập BEST
            if (string.IsNullOrEmpty(Preferences.Get("BESTToken", "")))
            {
                ThemLogMessage("Đang tự động đăng nhập vào hệ thống BEST...");
                if (_thongSoBest != null && !string.IsNullOrEmpty(_thongSoBest.TaiKhoanBest) && !string.IsNullOrEmpty(_thongSoBest.MatKhauBest))
                {
                    string loiDangNhap = await _bestUtility.KetNoiBest(_thongSoBest.TaiKhoanBest, _thongSoBest.MatKhauBest, true);
                    
                    if (!string.IsNullOrEmpty(loiDangNhap))
                    {
                        ThemLogMessage($"Đăng nhập thất bại: {loiDangNhap}", LogLevel.Error);
                        await DisplayAlert("Lỗi đăng nhập", "Không thể đăng nhập vào BEST. Vui lòng kiểm tra thông tin tài khoản.", "OK");
                        return; // Thoát nếu đăng nhập thất bại
                    }
                    else
                    {
                        ThemLogMessage("Đăng nhập thành công!", LogLevel.Success);
                    }
                }
                else
                {
                    ThemLogMessage("Không có thông tin đăng nhập BEST", LogLevel.Error);
                    await DisplayAlert("Lỗi", "Không có thông tin đăng nhập BEST. Vui lòng cấu hình tài khoản trước.", "OK");
                    return; // Thoát nếu không có thông tin đăng nhập
                }
            }

            // Đẩy từng đơn hàng
            foreach (var donHang in new List<clsViewDonHang>(_danhSachDonHangDuDieuKien))
            {
                ThemLogMessage($"Đang đẩy đơn {donHang.MaDonHang}...");
                
                // Any exception from conversion or sending counts as one failure for that order
                // only; thanhCong plus thatBai always equals the number of eligible orders once
                // the loop finishes without returning early.
                bool daDayThanhCong = false;
                try
                {
                    // Chuyển đổi đơn hàng sang định dạng BEST
                    var donBest = _bestUtility.ChuyenDonHangSangDonBest(donHang);
                    
                    // Đẩy đơn lên BEST
                    var ketQua = await _bestUtility.DayDonBestAsync(donBest, "");
                    
                    if (ketQua.maKetQua)
                    {
                        thanhCong++;
                        daDayThanhCong = true;
                        _danhSachDonHangDuDieuKien.Remove(donHang);
                        ThemLogMessage($"Đẩy đơn {donHang.MaDonHang} thành công. Mã vận đơn: {ketQua.maVanDon}", LogLevel.Success);
                        
                        // Nếu có mã vận đơn, thêm vào danh sách đơn hàng thành công
                        if (!string.IsNullOrEmpty(ketQua.maVanDon))
                        {
                            danhSachMaVanDonThanhCong.Add(ketQua.maVanDon);
                        }

                        // Cập nhật trạng thái tag vận đơn nếu cần thiết
                        int? trangThaiChuyen = DoiTrangThaiSauKhiDay ? TrangThaiDaChon?.id : null;
                        _bestUtility.CapNhatDonHangSauKhiDay(donHang, ketQua.maVanDon, ketQua.message, trangThaiChuyen);

                        // Printing happens per order right after its update; InPhieuGiaoHang
                        // catches its own errors, so the success line that follows is logged even
                        // when printing failed.
                        if (InKhiDayThanhCong)
                        {
                            ThemLogMessage($"Đang in phiếu giao hàng cho đơn {donHang.MaDonHang}...", LogLevel.Info);
                            InPhieuGiaoHang(donHang);
                            ThemLogMessage("In phiếu thành công", LogLevel.Success);
                        }
                    }
                    else
                    {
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
            // Khôi phục trạng thái nút sau khi hoàn thành
            btnXemDanhSach.IsEnabled = true;
            btnPhanTich.IsEnabled = true;
            btnDayDon.IsEnabled = true;
        }
        
        // Hiển thị kết quả
        string ketQuaChung = $"Hoàn tất quá trình đẩy đơn\n" +
                             $"Thành công: {thanhCong}\n" +
                             $"Thất bại: {thatBai}";
                             
        ThemLogMessage(ketQuaChung);
        await TaiVaMoPhieuVanDon(danhSachMaVanDonThanhCong);
    }

    private void InPhieuGiaoHang(clsViewDonHang donHang)
    {
        try
        {
            clsDungChung.InPhieuBEST(donHang);
            ThemLogMessage($"Đã in phiếu giao hàng cho đơn {donHang.MaDonHang}", LogLevel.Success);
        }
        catch (Exception ex)
        {
            ThemLogMessage($"Lỗi khi in phiếu: {ex.Message}", LogLevel.Error);
        }
    }

    /// <summary>
    /// Does nothing for an empty list. The file path is opened as a Uri, so it must be an absolute
    /// path or URI or the open throws and is only logged.
    /// </summary>
    private async Task TaiVaMoPhieuVanDon(List<string> maVanDons)
    {
        if (maVanDons.Count == 0) return;
        
        ThemLogMessage($"Đang tải phiếu vận đơn cho {maVanDons.Count} đơn hàng...");
        
        try
        {
            // Tải file PDF phiếu vận đơn
            var ketQuaTaiPhieu = await _bestUtility.TaiPhieuPDFBest(maVanDons);
            
            if (ketQuaTaiPhieu.thanhCong && !string.IsNullOrEmpty(ketQuaTaiPhieu.duongDanFile))
            {
                ThemLogMessage("Tải phiếu vận đơn thành công!", LogLevel.Success);
                
                // Thông báo và cho phép người dùng mở file
                bool moFile = await DisplayAlert("Tải phiếu thành công", 
                    $"Phiếu vận đơn đã được tải xuống. Bạn có muốn mở file PDF không?", 
                    "Mở file", "Không");
                    
                if (moFile)
                {
                    // Mở file PDF
                    try
                    {
                        await Launcher.OpenAsync(new Uri(ketQuaTaiPhieu.duongDanFile));
                    }
                    catch (Exception ex)
                    {
                        ThemLogMessage($"Không thể mở file PDF: {ex.Message}", LogLevel.Error);
                    }
                }
            }
            else
            {
                ThemLogMessage($"Tải phiếu vận đơn thất bại: {ketQuaTaiPhieu.thongBao}", LogLevel.Error);
            }
        }
        catch (Exception ex)
        {
            ThemLogMessage($"Lỗi khi tải phiếu vận đơn: {ex.Message}", LogLevel.Error);
        }
    }

    private void btnSuaTaiKhoanDayDon_Clicked(object sender, EventArgs e)
    {
        if (_taiKhoanDayDon != null)
        {
            var pageSua = new Pages.ThemSuaXoa.TaiKhoanDayDon.PageSuaTaiKhoanDayDon(_donViBest, _taiKhoanDayDon);
            // On return from the edit page clsBest is rebuilt from the edited account, and the
            // account info is reloaded from it.
            pageSua.Disappearing += (s, args) =>
            {
                _bestUtility = new clsBest(_taiKhoanDayDon);
                // Khi quay lại, cập nhật lại thông tin tài khoản
                KhoiTaoThongTinTaiKhoan();
            };
            // Not awaited; the handler returns at once and the refresh runs only when the edit
            // page disappears.
            Navigation.PushAsync(pageSua);
        }
    }

    /// <summary>
    /// Keeps the flag and the visibility of the status picker in step with the checkbox; hiding the
    /// picker keeps TrangThaiDaChon, but it is ignored while the flag is off.
    /// </summary>
    private void chkDoiTrangThai_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        DoiTrangThaiSauKhiDay = e.Value;
        lblTrangThai.IsVisible = e.Value;
        pickerTrangThai.IsVisible = e.Value;
        ThemLogMessage($"Đổi trạng thái sau khi đẩy: {(e.Value ? "Bật" : "Tắt")}");
    }

    private void chkInSauKhiDay_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        InKhiDayThanhCong = e.Value;
        ThemLogMessage($"In phiếu giao hàng sau khi đẩy: {(e.Value ? "Bật" : "Tắt")}");
    }
}
