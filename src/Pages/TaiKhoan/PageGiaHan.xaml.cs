/*
 * Drives a membership renewal screen: it loads the signed-in member's data and package prices,
 * lets the user pick a 1, 3, 6 or 12 month package, and then shows how to pay by QR code or by
 * bank transfer. Loading starts in the constructor and fills _thanhVien, which the price,
 * selection, QR and transfer-text methods check before doing anything. Choosing a package sets
 * _soThangDaChon and _giaDaChon, reveals the payment sections, requests a QR code from the server
 * and reloads the payment methods. The two tabs switch panels and rebuild their content from the
 * chosen package, while the copy, share and contact handlers act on what is already on screen.
 */
using CommunityToolkit.Maui.Views;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using Newtonsoft.Json;

namespace FacebookLivePrinter.Pages.TaiKhoan;

public partial class PageGiaHan : ContentPage
{
    /// <summary>
    /// Member data from the server, holding the optional package prices and the level name and
    /// code; it stays null until loading succeeds, so clicks made before then do nothing.
    /// </summary>
    clsThanhVienMobile _thanhVien;
    /// <summary>
    /// Payment methods in server order; the picker shows them sorted by SoThuTu, so any index from
    /// the picker must be mapped through the same sort.
    /// </summary>
    List<clsHinhThucThanhToan> _danhSachHinhThucThanhToan;
    clsHinhThucThanhToan _hinhThucThanhToanDuocChon;
    /// <summary>
    /// Zero means no package has been chosen yet, and that value stops both the QR request and the
    /// transfer text from being built.
    /// </summary>
    int _soThangDaChon; // 1, 3, 6 hoặc 12
    int _giaDaChon; // Giá của gói đã chọn

    public PageGiaHan()
    {
        InitializeComponent();
        // The load is async void and is not awaited, so the constructor returns before data
        // arrives; its errors are caught and shown inside the method.
        CapNhatThongTinThanhVien();
    }

    async void CapNhatThongTinThanhVien()
    {
        if (!string.IsNullOrEmpty(App.Token))
        {
            try
            {
                // On success ThongBao carries the member JSON; on failure it carries the message
                // shown to the user before moving to the login page.
                var kqInfo = await mdlGlobals.ThucHienRequest(App.Token, "ThongTinThanhVienMobile?NgonNgu=" + App.NgonNgu + "&MaPhanMem=com.nornetro.fbliveprinter");
                if (kqInfo != null)
                {
                    if (kqInfo.ThanhCong)
                    {
                        _thanhVien = JsonConvert.DeserializeObject<clsThanhVienMobile>(kqInfo.ThongBao);
                        lblTenDangNhap.Text = "Tài khoản: " + _thanhVien.TenDangNhap;
                        lblThongTinBanQuyen.Text = _thanhVien.ThongTinBanQuyen;

                        // Cập nhật giá cho các nút
                        CapNhatGiaButton();
                    }
                    else
                    {
                        await mdlGlobals.ThongBao(this, kqInfo.ThongBao);
                        await Shell.Current.GoToAsync(nameof(PageDangNhap));
                    }
                }
                else
                {
                    await mdlGlobals.ThongBaoOK(this, nameof(NgonNgu.ServerKhongPhanHoi));
                    await Shell.Current.GoToAsync(nameof(PageDangNhap));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlertAsync("Lỗi", $"Không thể tải thông tin tài khoản: {ex.Message}", "OK");
            }
        }
        else
        {
            await Shell.Current.GoToAsync(nameof(PageDangNhap));
        }
    }

    /// <summary>
    /// Sets each package button's text from its price or disables the button when that price is
    /// missing. N0 uses the current culture's group separator, so a price of 150000 shows as
    /// "150,000" or "150.000".
    /// </summary>
    void CapNhatGiaButton()
    {
        if (_thanhVien == null) return;

        if (_thanhVien.Gia1Thang.HasValue)
        {
            btn1Thang.Text = $"1 THÁNG\n{_thanhVien.Gia1Thang.Value:N0} VNĐ";
        }
        else
        {
            btn1Thang.IsEnabled = false;
        }

        if (_thanhVien.Gia3Thang.HasValue)
        {
            btn3Thang.Text = $"3 THÁNG\n{_thanhVien.Gia3Thang.Value:N0} VNĐ";
        }
        else
        {
            btn3Thang.IsEnabled = false;
        }

        if (_thanhVien.Gia6Thang.HasValue)
        {
            btn6Thang.Text = $"6 THÁNG\n{_thanhVien.Gia6Thang.Value:N0} VNĐ";
        }
        else
        {
            btn6Thang.IsEnabled = false;
        }

        if (_thanhVien.Gia12Thang.HasValue)
        {
            btn12Thang.Text = $"12 THÁNG\n{_thanhVien.Gia12Thang.Value:N0} VNĐ";
        }
        else
        {
            btn12Thang.IsEnabled = false;
        }
    }

    void OnChonThangClicked(object sender, EventArgs e)
    {
        // Clicks that arrive before the member data has loaded are ignored.
        if (_thanhVien == null) return;

        // Reset màu tất cả buttons
        btn1Thang.BackgroundColor = Colors.Gray;
        btn3Thang.BackgroundColor = Colors.Gray;
        btn6Thang.BackgroundColor = Colors.Gray;
        btn12Thang.BackgroundColor = Colors.Gray;

        // The branches below compare the sender with each button by reference, and a price is read
        // only after HasValue confirms it exists, so a package without a price is never selected.
        Button btnClicked = sender as Button;

        if (btnClicked == btn1Thang && _thanhVien.Gia1Thang.HasValue)
        {
            _soThangDaChon = 1;
            _giaDaChon = _thanhVien.Gia1Thang.Value;
            btn1Thang.BackgroundColor = Colors.Green;
        }
        else if (btnClicked == btn3Thang && _thanhVien.Gia3Thang.HasValue)
        {
            _soThangDaChon = 3;
            _giaDaChon = _thanhVien.Gia3Thang.Value;
            btn3Thang.BackgroundColor = Colors.Green;
        }
        else if (btnClicked == btn6Thang && _thanhVien.Gia6Thang.HasValue)
        {
            _soThangDaChon = 6;
            _giaDaChon = _thanhVien.Gia6Thang.Value;
            btn6Thang.BackgroundColor = Colors.Green;
        }
        else if (btnClicked == btn12Thang && _thanhVien.Gia12Thang.HasValue)
        {
            _soThangDaChon = 12;
            _giaDaChon = _thanhVien.Gia12Thang.Value;
            btn12Thang.BackgroundColor = Colors.Green;
        }

        // This test also passes when the click matched no branch but an earlier package was
        // chosen, and the panels are then refreshed with that earlier choice.
        if (_soThangDaChon > 0)
        {
            // Hiển thị border thông tin gói và phương thức thanh toán
            borderThongTinGoi.IsVisible = true;
            lblGoiDaChon.Text = $"Gia hạn {_soThangDaChon} tháng";
            lblGiaGoi.Text = $"Giá: {_giaDaChon:N0} VNĐ";

            borderHinhThucThanhToan.IsVisible = true;
            borderLuuY.IsVisible = true;
            btnXong.IsVisible = true;

            // Hiển thị giá trong ô số tiền
            entrySoTien.Text = _giaDaChon.ToString("N0");

            // Mặc định hiển thị tab QR
            OnQRTabClicked(null, null);

            // Load danh sách hình thức thanh toán
            LoadDanhSachHinhThucThanhToan();
        }
    }

    void OnQRTabClicked(object sender, EventArgs e)
    {
        // Update tab buttons
        btnTabQR.BackgroundColor = Colors.Blue;
        btnTabChuyenKhoan.BackgroundColor = Colors.Gray;

        // Show QR panel, hide transfer panel
        panelQR.IsVisible = true;
        panelChuyenKhoan.IsVisible = false;

        // Tạo QR code với giá và số tháng đã chọn
        if (_soThangDaChon > 0)
        {
            // The returned task is not awaited, so the tab switches at once and the QR image and
            // text fill in when the server replies; errors are handled inside CapNhatQR.
            CapNhatQR();
        }
    }

    void OnChuyenKhoanTabClicked(object sender, EventArgs e)
    {
        // Update tab buttons
        btnTabQR.BackgroundColor = Colors.Gray;
        btnTabChuyenKhoan.BackgroundColor = Colors.Blue;

        // Show transfer panel, hide QR panel
        panelQR.IsVisible = false;
        panelChuyenKhoan.IsVisible = true;

        // Tạo nội dung chuyển khoản
        if (_soThangDaChon > 0)
        {
            TaoNoiDungChuyenKhoan();
        }
    }

    /// <summary>
    /// Posts the chosen amount, month count, level name and level code, and the server replies with
    /// the transfer text and an optional base64 PNG.
    /// </summary>
    async Task CapNhatQR()
    {
        if (_thanhVien == null || _soThangDaChon == 0) return;

        try
        {
            // Gọi API để tạo QR code mới với giá và số tháng đã chọn
            var qrRequest = new clsQRCodeChuyenKhoan
            {
                SoTien = _giaDaChon,
                SoThang = _soThangDaChon,
                TenGoiVIP = _thanhVien.CapDo, // Gửi Tên gói
                MaGoiVIP = _thanhVien.MaCapDo // Gửi Mã gói (số)
            };

            var kq = await mdlGlobals.ThucHienRequest(App.Token, "DichVu/TaoQRCodeChuyenKhoanMobile",
                JsonConvert.SerializeObject(qrRequest), "POST");

            if (kq != null && kq.ThanhCong)
            {
                var qrResponse = JsonConvert.DeserializeObject<clsKetQuaQRCode>(kq.ThongBao);
                // Cập nhật QR code từ server
                entryNoiDungQR.Text = qrResponse.ThongTinChuyenKhoan;
                if (!string.IsNullOrEmpty(qrResponse.QRCodeBase64))
                {
                    var imageBytes = Convert.FromBase64String(qrResponse.QRCodeBase64);
                    // The factory creates a new MemoryStream over the same bytes on each call, so
                    // the image can be read again later, for example by the share handler.
                    imgQRCode.Source = ImageSource.FromStream(() => new MemoryStream(imageBytes));
                }
            }
            else
            {
                // A failed reply puts the server message, or a fallback text, into the same field
                // that holds the transfer text, so copying it will copy that message.
                entryNoiDungQR.Text = kq?.ThongBao ?? "Không thể tạo QR Code";
            }
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Lỗi", $"Không thể tạo QR Code: {ex.Message}", "OK");
        }
    }

    void TaoNoiDungChuyenKhoan()
    {
        if (_thanhVien == null || _soThangDaChon == 0) return;

        // Nội dung: tên đăng nhập + " mua "/" buy " + tên cấp độ không dấu
        string tienTo = App.NgonNgu?.ToLower() == "en" ? " buy " : " mua ";
        string noiDung = _thanhVien.TenDangNhap + tienTo + mdlGlobals.BoDauTiengViet(_thanhVien.CapDo);

        entryNoiDungCK.Text = noiDung;
    }

    async Task LoadDanhSachHinhThucThanhToan()
    {
        try
        {
            // The list is requested with a null token, unlike the member and QR requests.
            var kq = await mdlGlobals.ThucHienRequest(null, "DichVu/LayDanhSachHinhThucThanhToan?NgonNgu=" + App.NgonNgu);
            if (kq != null && kq.ThanhCong)
            {
                _danhSachHinhThucThanhToan = JsonConvert.DeserializeObject<List<clsHinhThucThanhToan>>(kq.ThongBao);

                // Sắp xếp theo số thứ tự và tạo danh sách cho Picker
                var danhSachSorted = _danhSachHinhThucThanhToan.OrderBy(x => x.SoThuTu).ToList();
                // The picker gets only the names; the objects stay in _danhSachHinhThucThanhToan
                // and are found again by index in OnHinhThucThanhToanChanged.
                pickerHinhThucThanhToan.ItemsSource = (System.Collections.IList)danhSachSorted.Select(x => x.TenHinhThuc).ToList();
            }
            else
            {
                await DisplayAlertAsync("Lỗi", kq?.ThongBao ?? "Không thể tải danh sách hình thức thanh toán", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Lỗi", $"Không thể tải hình thức thanh toán: {ex.Message}", "OK");
        }
    }

    void OnHinhThucThanhToanChanged(object sender, EventArgs e)
    {
        Picker picker = sender as Picker;
        if (picker.SelectedIndex >= 0 && _danhSachHinhThucThanhToan != null)
        {
            btnCopySoTaiKhoan.IsVisible = true;

            // Lấy index từ danh sách đã được sắp xếp
            var danhSachSorted = _danhSachHinhThucThanhToan.OrderBy(x => x.SoThuTu).ToList();
            _hinhThucThanhToanDuocChon = danhSachSorted[picker.SelectedIndex];
            lblSoTaiKhoan.Text = _hinhThucThanhToanDuocChon.SoTaiKhoan;
            lblChuTaiKhoan.Text = _hinhThucThanhToanDuocChon.ChuTaiKhoan;
        }
        else
        {
            // A cleared selection hides the copy button but leaves the last account number and
            // holder on screen.
            btnCopySoTaiKhoan.IsVisible = false;
        }
    }

    async void OnCopyQRClicked(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(entryNoiDungQR.Text))
        {
            await Clipboard.SetTextAsync(entryNoiDungQR.Text);
            await DisplayAlertAsync("Thành công", "Đã copy thông tin chuyển khoản", "OK");
        }
    }

    async void OnCopySoTienClicked(object sender, EventArgs e)
    {
        if (_giaDaChon > 0)
        {
            // Copies the raw number with no grouping, so a price of 150000 is copied as "150000"
            // even though the amount field shows "150,000".
            await Clipboard.SetTextAsync(_giaDaChon.ToString());
            await DisplayAlertAsync("Thành công", "Đã copy số tiền", "OK");
        }
    }

    async void OnCopyNoiDungClicked(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(entryNoiDungCK.Text))
        {
            await Clipboard.SetTextAsync(entryNoiDungCK.Text);
            await DisplayAlertAsync("Thành công", "Đã copy nội dung chuyển khoản", "OK");
        }
    }

    async void OnShareQRClicked(object sender, EventArgs e)
    {
        try
        {
            if (imgQRCode.Source == null)
            {
                await DisplayAlertAsync("Thông báo", "Không có QR Code để chia sẻ", "OK");
                return;
            }

            // Lấy image bytes từ Source
            Stream stream = null;

            // A QR built by CapNhatQR comes from ImageSource.FromStream, so it takes this branch;
            // the URI branch downloads the image bytes instead.
            if (imgQRCode.Source is StreamImageSource streamImageSource)
            {
                stream = await streamImageSource.Stream(CancellationToken.None);
            }
            else if (imgQRCode.Source is UriImageSource uriImageSource)
            {
                using var httpClient = new HttpClient();
                var imageBytes = await httpClient.GetByteArrayAsync(uriImageSource.Uri);
                stream = new MemoryStream(imageBytes);
            }

            if (stream != null)
            {
                // Tạo tên file tạm thời
                var fileName = $"QRCode_{DateTime.Now:yyyyMMdd_HHmmss}.png";
                var filePath = Path.Combine(FileSystem.CacheDirectory, fileName);

                // Lưu stream vào file
                using (var fileStream = new MemoryStream())
                {
                    await stream.CopyToAsync(fileStream);
                    var imageData = fileStream.ToArray();

                    // Lưu file tạm
                    await File.WriteAllBytesAsync(filePath, imageData);

                    // Share file
                    await ShareImage(filePath, "QR Code");

                    stream?.Dispose();
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Lỗi", $"Không thể chia sẻ QR: {ex.Message}", "OK");
        }
    }

    async Task ShareImage(string filePath, string title)
    {
        try
        {
            var request = new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFileRequest
            {
                Title = title,
                File = new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFile(filePath)
            };

            // Opens the platform share sheet for the temporary file; failures there are shown here
            // and do not reach OnShareQRClicked.
            await Share.Default.RequestAsync(request);
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Lỗi", $"Không thể chia sẻ: {ex.Message}", "OK");
        }
    }

    async void OnXongClicked(object sender, EventArgs e)
    {
        // Returns true only when the user taps the confirm choice.
        var confirm = await DisplayAlertAsync("Xác nhận", "Bạn đã hoàn thành thanh toán chưa?", "Đã thanh toán", "Chưa");
        if (confirm)
        {
            // No request is sent in this handler; it only shows the message and goes back to the
            // previous page.
            await DisplayAlertAsync("Thành công", "Cảm ơn bạn! Tài khoản đã được gia hạn tự động. Hãy tiếp tục.", "OK");
            await Navigation.PopAsync();
        }
    }

    async void OnCopySoTaiKhoanClicked(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(lblSoTaiKhoan.Text))
        {
            await Clipboard.SetTextAsync(lblSoTaiKhoan.Text);
            await DisplayAlertAsync("Thành công", "Đã copy số tài khoản", "OK");
        }
    }

    private void btnPhone_Clicked(object sender, EventArgs e)
    {
        // Dials a fixed number only on devices that report phone dialing support, so on others the
        // tap does nothing.
        if (Microsoft.Maui.ApplicationModel.Communication.PhoneDialer.Default.IsSupported)
        {
            Microsoft.Maui.ApplicationModel.Communication.PhoneDialer.Default.Open("+84900000000");
        }
    }

    private void btnZalo_Clicked(object sender, EventArgs e)
    {
        // Opens a fixed chat link through mdlGlobals.MoLink, with no check of the device.
        mdlGlobals.MoLink("https://zalo.me/0900000000");
    }
}
