/*
 * Lets the user build up the line items of one order, in one of two sales styles chosen in the
 * settings. In style 1 the user searches stock items or picks from the recently sold ones, then
 * adds an item. The add either goes through a quantity and price popup or adds one unit at retail
 * price, and either way merges into an existing line with the same item id. In style 2 the user
 * types or picks an item name and keys a price on the numpad, and each such sale becomes a new
 * line filed under the configured default item. The three observable collections are bound to the
 * lists in the constructor and stay the same instances. Every change goes to `App.dt` first and is
 * then mirrored in these collections, after which the totals are redrawn.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using FacebookLivePrinter.Models;
using System.Collections.ObjectModel;
using Microsoft.Maui.Dispatching;

namespace FacebookLivePrinter.Pages.NghiepVu.BanHang;

public partial class PageBanHang : ContentPage
{
    // Biến lớp
    private clsDonHang? _donHang;
    private clsViewDonHang? _viewDonHang;
    private clsKhachHang? _khachHang;
    private clsTrangThaiDonHang? _trangThaiDonHang;
    private ObservableCollection<clsMatHang> _danhSachMatHang;
    private ObservableCollection<clsChiTietDonHang> _danhSachChiTietDonHang;
    private ObservableCollection<clsTenMatHang> _danhSachTenMatHang;
    private IDispatcherTimer? _timKiemTimer;
    private IDispatcherTimer? _timKiemTenMatHangTimer;
    private bool _xacNhanSoLuongVaDonGia;
    private int _kieuBanHang = 1; // Mặc định hiển thị kiểu 1
    private int _idMatHangMacDinh;
    private clsMatHang? _matHangMacDinh;
    private int _donGia; // Đơn giá hiện tại trong numpad

    #region Constructor và Lifecycle Methods

    public PageBanHang(clsDonHang donHang)
    {
        InitializeComponent();

        _donHang = donHang;
        _danhSachMatHang = [];
        _danhSachChiTietDonHang = [];
        _danhSachTenMatHang = [];

        lvDanhSachMatHang.ItemsSource = _danhSachMatHang;
        lvChiTietDonHang.ItemsSource = _danhSachChiTietDonHang;
        lvDanhSachTenMatHang.ItemsSource = _danhSachTenMatHang;

        // Kh?i t?o timer cho debounce search
        _timKiemTimer = Microsoft.Maui.Controls.Application.Current!.Dispatcher.CreateTimer();
        // Each keystroke stops and restarts this timer, so the search runs once, 300 ms after the
        // last keystroke, rather than once per character.
        _timKiemTimer.Interval = TimeSpan.FromMilliseconds(300);
        _timKiemTimer.Tick += (s, e) => TimKiemMatHang();

        // Kh?i t?o timer cho tên m?t hàng
        _timKiemTenMatHangTimer = Microsoft.Maui.Controls.Application.Current.Dispatcher.CreateTimer();
        _timKiemTenMatHangTimer.Interval = TimeSpan.FromMilliseconds(300);
        _timKiemTenMatHangTimer.Tick += (s, e) => TimKiemTenMatHang();

        // L?y cài ??t và áp d?ng
        LayThongTinCaiDat();
        ApDungCaiDat();

        // Fills the list for the starting style. Any value other than 1 or 2 fills neither list.
        if (_kieuBanHang == 1)
        {
            CapNhatKhiKhongTimKiem();
        }
        else if (_kieuBanHang == 2)
        {
            CapNhatDanhSachTenMatHang();
        }
    }

    protected override void OnAppearing()
    {
        // Runs on every appearance, so the order header, its lines and the totals are reloaded
        // whenever the page comes back into view.
        base.OnAppearing();

        LoadThongTinDonHang();
        LoadDanhSachChiTietDonHang();
        CapNhatTongQuanTaiChinh();

        _idMatHangMacDinh = clsCaiDatBanHang.IdMatHangMacDinh;
        if (_idMatHangMacDinh > 0)
        {
            // The default item is looked up again on each appearance. If it no longer exists, the
            // id is zeroed here and the quick-sale button refuses to add lines until a valid
            // default is set.
            _matHangMacDinh = App.dt.LayMatHang(_idMatHangMacDinh);
            
            if (_matHangMacDinh == null)
            {
                _idMatHangMacDinh = 0;
            }
        }
        // Settings are re-applied on each appearance; in style 2 this also clears any price left
        // on the numpad, and a style changed while away fills its list as the toggle does.
        int kieuCu = _kieuBanHang;
        LayThongTinCaiDat();
        ApDungCaiDat();
        if (_kieuBanHang != kieuCu) NapDanhSachTheoKieu();
    }

    private void LayThongTinCaiDat()
    {
        try
        {
            _xacNhanSoLuongVaDonGia = clsCaiDatBanHang.CoXacNhanSoLuongDonGia;
            _kieuBanHang = clsCaiDatBanHang.KieuBanHang;
            _idMatHangMacDinh = clsCaiDatBanHang.IdMatHangMacDinh;
        }
        catch
        {
            // If reading the settings throws, the page falls back to confirming quantity and
            // price, using style 1, and having no default item.
            _xacNhanSoLuongVaDonGia = true;
            _kieuBanHang = 1;
            _idMatHangMacDinh = 0;
        }
    }

    private void ApDungCaiDat()
    {
        // Any value other than 1 shows the style 2 grid.
        btnChonKieu.Text = $"Kiểu {_kieuBanHang}";
        
        // Hiển thị grid khác nhau tùy theo kiểu bán hàng
        if (_kieuBanHang == 1)
        {
            // Kiểu 1: Tìm kiếm mặt hàng
            gridKieuBanHang1.IsVisible = true;
            gridKieuBanHang2.IsVisible = false;
        }
        else
        {
            // Kiểu 2: Tên mặt hàng - đơn giá
            gridKieuBanHang1.IsVisible = false;
            gridKieuBanHang2.IsVisible = true;
            // Switching to or reapplying style 2 discards any price already keyed on the numpad.
            _donGia = 0;
            lblDonGia.Text = "0 đ";
        }
    }

    private void LoadThongTinDonHang()
    {
        if (_donHang == null)
            return;

        try
        {
            // If the order view cannot be loaded, the method returns before any labels are set, so
            // they keep their previous text.
            _viewDonHang = App.dt.LayChiTietDonHang(_donHang.id);

            if (_viewDonHang == null)
                return;

            _khachHang = App.dt.LayKhachHang(_donHang.IdKhachHang);
            // The status comes from the in-memory status list. An unknown id leaves it null, and
            // the label then shows the no-status text.
            _trangThaiDonHang = App.lstTrangThaiDonHang.FirstOrDefault(t => t.id == _donHang.IdTrangThaiDonHang);

            HienThiThongTinCoBan();
        }
        catch (Exception ex)
        {
            DisplayAlertAsync("Lỗi", $"Không thể tải thông tin đơn hàng: {ex.Message}", "OK");
        }
    }

    private void HienThiThongTinCoBan()
    {
        // Hiển thị mã đơn hàng
        lblSoDonHang.Text = _viewDonHang!.MaDonHang;

        // Hiển thị trạng thái đơn hàng
        if (_trangThaiDonHang != null)
        {
            lblTrangThaiDonHang.Text = _trangThaiDonHang.TenTrangThaiDonHang;
            try
            {
                // The stored colour string is parsed here. If parsing throws, the label falls back
                // to gray instead of failing the whole header.
                lblTrangThaiDonHang.BackgroundColor = Color.FromArgb(_trangThaiDonHang.MauDaiDien);
            }
            catch
            {
                lblTrangThaiDonHang.BackgroundColor = Colors.Gray;
            }
        }
        else
        {
            lblTrangThaiDonHang.Text = "[Chưa có trạng thái]";
            lblTrangThaiDonHang.BackgroundColor = Colors.LightGray;
        }

        // Hiển thị khách hàng
        if (_khachHang != null)
        {
            lblTenKhachHang.Text = _khachHang.TenKhachHang;
            lblSoDT.Text = !string.IsNullOrEmpty(_khachHang.SoDienThoai) ? _khachHang.SoDienThoai : "[Chưa có số điện thoại]";
            // Only shows whether an address exists, not the address itself.
            lblDiaChi.Text = !string.IsNullOrEmpty(_khachHang.DiaChi) ? "Có" : "Không";
        }
        else
        {
            lblTenKhachHang.Text = "[Chưa có khách hàng]";
            lblSoDT.Text = "[Chưa có số điện thoại]";
            lblDiaChi.Text = "Không";
        }
    }

    private void LoadDanhSachChiTietDonHang()
    {
        if (_donHang == null)
            return;

        try
        {
            // Cleared first so that reloading on each appearance replaces the lines rather than
            // appending duplicates.
            _danhSachChiTietDonHang.Clear();
            List<clsChiTietDonHang> lstChiTietDonHang = App.dt.LayDanhSachChiTietDonHang(_donHang.id);

            // A null or empty result leaves the bound list empty.
            if (lstChiTietDonHang != null && lstChiTietDonHang.Any())
            {
                foreach (clsChiTietDonHang ctdh in lstChiTietDonHang)
                {
                    _danhSachChiTietDonHang.Add(ctdh);
                }
            }
        }
        catch (Exception ex)
        {
            DisplayAlertAsync("Lỗi", $"Không thể tải danh sách chi tiết đơn hàng: {ex.Message}", "OK");
        }
    }

    private void CapNhatTongQuanTaiChinh()
    {
        if (_danhSachChiTietDonHang == null)
            return;

        int tongSoLuong = 0;
        foreach (var item in _danhSachChiTietDonHang)
        {
            // Quantities are cast to int before summing, so fractional parts are dropped. For
            // example, lines of 1.5 and 2 show a total of 3.
            tongSoLuong += (int)item.SoLuong;
        }

        lblTongSoLuong.Text = tongSoLuong.ToString("N0");
        // This counts lines, not units. Two lines of 3 units each show 2 here and 6 above.
        lblSoMatHang.Text = _danhSachChiTietDonHang.Count.ToString("N0");

        // The money total is read from the order object as it is, not summed from the lines on
        // screen.
        float tongTien = _donHang!.TongTien;
        lblTongTien.Text = $"{tongTien:N0} đ";
        lblTongTienFooter.Text = $"{tongTien:N0} đ";
    }

    #endregion 

    #region Tìm kiếm hàng hóa

    private void TimKiemMatHang()
    {
        // Stopping the timer makes this a one-shot run per debounce.
        _timKiemTimer!.Stop();

        try
        {
            string tu = txtTimKiemMatHang.Text?.Trim() ?? string.Empty;

            _danhSachMatHang.Clear();

            // An empty query leaves the list empty here. The TextChanged handler is what refills
            // the recent items when the box is cleared.
            if (string.IsNullOrEmpty(tu))
                return;

            // Lower-cased and without Vietnamese diacritics, as the columns searched are.
            string tuBoDau = mdlGlobals.BoDauTiengViet(tu);
            // At most 10 matches are shown.
            List<clsMatHang> lst = App.dt.TimKiemMatHang(tuBoDau, 10);
            foreach (clsMatHang mh in lst)
            {
                _danhSachMatHang.Add(mh);
            }
        }
        catch (Exception ex)
        {
            DisplayAlertAsync("Lỗi", $"Không thể tìm kiếm mặt hàng: {ex.Message}", "OK");
        }
    }

    private void txtTimKiemMatHang_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Hiển thị hoặc ẩn nút Xóa
        if (string.IsNullOrEmpty(e.NewTextValue))
        {
            btnXoaTimKiem.IsVisible = false;
            // Clearing the text shows the recent items at once, without waiting for the timer.
            CapNhatKhiKhongTimKiem();
            return;
        }
        else
        {
            btnXoaTimKiem.IsVisible = true;
        }

        // Debounce: dừng timer cũ và khởi động lại
        _timKiemTimer!.Stop();
        _timKiemTimer.Start();
    }

    private void btnXoaTimKiem_Clicked(object sender, EventArgs e)
    {
        txtTimKiemMatHang.Text = string.Empty;
        CapNhatKhiKhongTimKiem();
        btnXoaTimKiem.IsVisible = false;

        // Không cần khởi động lại timer vì sẽ hiển thị lại tất cả
    }

    private void CapNhatKhiKhongTimKiem()
    {
        _danhSachMatHang.Clear();

        // The number of recent items shown comes from the sales settings.
        List<clsMatHang> lst = App.dt.LayNhungMatHangBanGanDay(clsCaiDatBanHang.SoDongMatHangHienThi);
        foreach (clsMatHang mh in lst)
        {
            _danhSachMatHang.Add(mh);
        }
    }

    private void lvDanhSachMatHang_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Bỏ chọn item để có thể chọn lại cùng 1 item
        lvDanhSachMatHang.SelectedItem = null;
    }

    private async void btnThemVaoDonHang_Clicked(object? sender, EventArgs e)
    {
        if (sender is not Button btn)
            return;

        // The button's CommandParameter must hold a boxed int item id. Anything else makes the tap
        // do nothing.
        if (btn.CommandParameter is not int idMatHang)
            return;

        // The item is reloaded from the data layer rather than taken from the list row, so the
        // price used is the stored one.
        clsMatHang? matHang = App.dt.LayMatHang(idMatHang);
        if (matHang == null)
            return;

        // Kiểm tra xem có xác nhận số lượng và đơn giá hay không
        if (_xacNhanSoLuongVaDonGia)
        {
            // With confirmation on, nothing is added unless the popup returns a result. With it
            // off, one unit at retail price (0 if unset) is added.
            await HienThiPopupXacNhanSoLuongVaDonGia(matHang);
        }
        else
        {
            // Tăng số lượng nếu mặt hàng đã tồn tại trong đơn hàng
            await ThemChiTietDonHang(matHang, 1, matHang.GiaBanLe.GetValueOrDefault());
        }
    }

    #endregion 

    #region Tìm kiếm tên mặt hàng

    private void TimKiemTenMatHang()
    {
        // Stopped for the same one-shot debounce as the item search.
        _timKiemTenMatHangTimer!.Stop();

        try
        {
            string tu = txtTenMatHang.Text?.Trim() ?? string.Empty;

            _danhSachTenMatHang.Clear();

            if (string.IsNullOrEmpty(tu))
            {
                // An empty name box brings back the most frequently sold names.
                CapNhatDanhSachTenMatHang();
                return;
            }

            // The query is lower-cased before diacritics are removed.
            string tuBoDau = mdlGlobals.BoDauTiengViet(tu.ToLower());
            List<clsTenMatHang> lst = App.dt.TimKiemTenMatHang(tuBoDau, 10);
            foreach (clsTenMatHang item in lst)
            {
                _danhSachTenMatHang.Add(item);
            }
        }
        catch (Exception ex)
        {
            DisplayAlertAsync("Lỗi", $"Không thể tìm kiếm tên mặt hàng: {ex.Message}", "OK");
        }
    }

    private void CapNhatDanhSachTenMatHang()
    {
        try
        {
            _danhSachTenMatHang.Clear();
            // All names are loaded, sorted by sale count in descending order, and trimmed to the
            // configured number of rows.
            List<clsTenMatHang> lst = App.dt.LayDanhSachTenMatHang()
                .OrderByDescending(t => t.SoLanBan)
                .Take(clsCaiDatBanHang.SoDongMatHangHienThi)
                .ToList();
            
            foreach (clsTenMatHang item in lst)
            {
                _danhSachTenMatHang.Add(item);
            }
        }
        catch (Exception ex)
        {
            DisplayAlertAsync("Lỗi", $"Không thể tải danh sách tên mặt hàng: {ex.Message}", "OK");
        }
    }

    private void txtTenMatHang_TextChanged(object? sender, TextChangedEventArgs e)
    {
        _timKiemTenMatHangTimer!.Stop();
        // Restarts the debounce on every change, including changes made in code, such as picking a
        // name or resetting the form.
        _timKiemTenMatHangTimer.Start();
    }

    private void lvDanhSachTenMatHang_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
        {
            clsTenMatHang selectedItem = (clsTenMatHang)e.CurrentSelection[0];
            // Setting the text raises TextChanged, which in turn schedules a name search for the
            // chosen name.
            txtTenMatHang.Text = selectedItem.TenMatHang;
            lvDanhSachTenMatHang.SelectedItem = null; // Bỏ chọn lại
        }
    }

    #endregion

    #region Numpad

    private void btnSo_Clicked(object? sender, EventArgs e)
    {
        if (sender is not Button btn)
            return;

        string? so = btn.CommandParameter as string;

        if (so != null)
        {
            // Each digit is appended to the current price as text. For example, 12 followed by "5"
            // gives "125", which is 125, and 0 followed by "5" gives "05", which is 5. If the
            // result no longer parses as an int, the digit is ignored.
            if (int.TryParse(_donGia.ToString() + so, out int donGia))
            {
                _donGia = donGia;
                
                if (clsCaiDatBanHang.DonGiaChiGoPhanNgan)
                {
                    // With thousands-only entry on, the keyed 125 is displayed as 125,000 đ. The
                    // stored value stays 125 until the line is saved.
                    lblDonGia.Text = $"{_donGia * 1000:N0} đ";
                }
                else
                {
                    lblDonGia.Text = $"{_donGia:N0} đ";
                }
            }
        }
    }

    private void btnXoaSo_Clicked(object? sender, EventArgs e)
    {
        // Clears the whole keyed price, not just the last digit.
        _donGia = 0;
        lblDonGia.Text = "0 đ";
    }

    private async void btnThemBanNhanh_Clicked(object? sender, EventArgs e)
    {
        try
        {
            // Lấy giá trị tên mặt hàng nhập ở Entry txtTenMatHang
            string tenMatHang = txtTenMatHang.Text?.Trim() ?? string.Empty;
            
            // The checks run in order: name, then price, then default item. Each failed check only
            // shows a notice and returns, so nothing is saved.
            if (string.IsNullOrEmpty(tenMatHang))
            {
                await DisplayAlertAsync("Thông báo", "Vui lòng nhập tên mặt hàng", "OK");
                return;
            }

            // Kiểm tra đơn giá
            if (_donGia <= 0)
            {
                await DisplayAlertAsync("Thông báo", "Vui lòng nhập đơn giá", "OK");
                return;
            }

            // Kiểm tra mặt hàng mặc định
            if (_matHangMacDinh == null)
            {
                await DisplayAlertAsync("Thông báo", "Chưa thiết lập mặt hàng mặc định cho bán nhanh", "OK");
                return;
            }

            // Tìm trong clsTenMatHang xem có chưa
            List<clsTenMatHang> lstTenMatHang = App.dt.LayDanhSachTenMatHang();
            // Names are matched ignoring case, so "Áo" and "áo" count as the same name and share
            // one sale count.
            clsTenMatHang? tenMatHangDB = lstTenMatHang.FirstOrDefault(t => t.TenMatHang.Equals(tenMatHang, StringComparison.OrdinalIgnoreCase));

            // Nếu chưa có thì tạo mới
            if (tenMatHangDB == null)
            {
                // A new name starts with a sale count of 1, so this first sale is already counted.
                tenMatHangDB = new clsTenMatHang
                {
                    TenMatHang = tenMatHang,
                    TenMatHangKhongDau = mdlGlobals.BoDauTiengViet(tenMatHang),
                    NgayTao = DateTime.Now,
                    SoLanBan = 1,
                    LanBanCuoi = DateTime.Now
                };

                // The name record is saved before the order line, so the name list reflects this
                // sale even if adding the line then fails.
                App.dt.ThemHoacSuaTenMatHang(tenMatHangDB);
            }
            else
            {
                // Cập nhật số lần bán và lần bán cuối
                tenMatHangDB.SoLanBan++;
                tenMatHangDB.LanBanCuoi = DateTime.Now;
                App.dt.ThemHoacSuaTenMatHang(tenMatHangDB);
            }

            // Tạo mới bản ghi trong clsChiTietDonHang
            float donGiaFloat = _donGia;
            if (clsCaiDatBanHang.DonGiaChiGoPhanNgan)
            {
                donGiaFloat = _donGia * 1000; // Nhân 1000 nếu chỉ gõ phần ngàn
            }
            
            // Quick-sale lines are always new and never merged. They take the default item's id
            // and code but the typed name. Because they carry the default item's id, a later style
            // 1 add of that same item increases the quantity of the first such line.
            clsChiTietDonHang chiTietDonHangMoi = new clsChiTietDonHang
            {
                IdDonHang = _donHang!.id,
                IdMatHang = _matHangMacDinh.id, // Mặt hàng mặc định được thiết lập
                TenMatHang = tenMatHang,
                MaMatHang = _matHangMacDinh.MaMatHang,
                SoLuong = 1, // Số lượng m?c ??nh là 1
                DonGia = donGiaFloat,
                NgayTao = DateTime.Now
            };

            // The line is written to the data layer first, then added to the bound list so it
            // appears on screen.
            App.dt.ThemChiTietDonHang(chiTietDonHangMoi);
            _danhSachChiTietDonHang.Add(chiTietDonHangMoi);
            
            // Cập nhật tổng quan
            CapNhatTongQuanTaiChinh();
            // The list is reloaded so that the updated sale counts reorder the names.
            CapNhatDanhSachTenMatHang();

            // Reset form
            txtTenMatHang.Text = string.Empty;
            _donGia = 0;
            lblDonGia.Text = "0 đ";
            
            // Lưu đơn hàng
            await LuuDonHang();
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Lỗi", $"Không thể thêm vào đơn hàng: {ex.Message}", "OK");
        }
    }

    #endregion 

    #region ChiTietDonHang

    private async Task HienThiPopupXacNhanSoLuongVaDonGia(clsMatHang matHang)
    {
        try
        {
            PopupNhapSoLuongVaDonGia popup = new PopupNhapSoLuongVaDonGia(matHang);
            // A null result or a null Result means the popup was closed without confirming, so
            // nothing is added.
            IPopupResult<KetQuaNhapSoLuongDonGia>? result = await this.ShowPopupAsync<KetQuaNhapSoLuongDonGia>(popup);

            if (result?.Result != null)
            {
                var ketQua = result.Result;
                float soLuong = ketQua.SoLuong;
                float donGia = ketQua.DonGia;

                // Thêm hoặc tăng số lượng chi tiết đơn hàng
                await ThemChiTietDonHang(matHang, soLuong, donGia);
            }
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Lỗi", $"Không thể hiển thị popup: {ex.Message}", "OK");
        }
    }

    private async Task ThemChiTietDonHang(clsMatHang matHang, float soLuong, float donGia)
    {
        try
        {
            // Kiểm tra xem mặt hàng đã tồn tại trong chi tiết đơn hàng chưa
            clsChiTietDonHang? chiTietDonHangTonTai = _danhSachChiTietDonHang
                .FirstOrDefault(c => c.IdMatHang == matHang.id);

            // Lines are matched on item id within the lines on screen. On a match only the
            // quantity grows, and the price passed in is not applied to that line.
            if (chiTietDonHangTonTai != null)
            {
                // Tăng số lượng
                chiTietDonHangTonTai.SoLuong += soLuong;
                // The quantity is changed on the line object that is bound to the list, and the
                // line is then written back to the data layer.
                App.dt.CapNhatChiTietDonHang(chiTietDonHangTonTai);
                await Toast.Make($"Đã tăng số lượng {matHang.TenMatHang}").Show();
            }
            else
            {
                // Tạo mới chi tiết đơn hàng
                clsChiTietDonHang chiTietDonHangMoi = new clsChiTietDonHang
                {
                    IdDonHang = _donHang!.id,
                    IdMatHang = matHang.id,
                    TenMatHang = matHang.TenMatHang,
                    MaMatHang = matHang.MaMatHang,
                    SoLuong = soLuong,
                    DonGia = donGia,
                    NgayTao = DateTime.Now,
                    GhiChu = string.Empty
                };

                // The new line is saved first and only added to the bound list if the save does
                // not throw.
                App.dt.ThemChiTietDonHang(chiTietDonHangMoi);
                _danhSachChiTietDonHang.Add(chiTietDonHangMoi);
                await Toast.Make($"Đã thêm {matHang.TenMatHang} vào đơn hàng").Show();
            }

            // Cập nhật tổng quan tài chính
            CapNhatTongQuanTaiChinh();
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Lỗi", $"Không thể thêm chi tiết đơn hàng: {ex.Message}", "OK");
        }
    }

    #endregion 
}
