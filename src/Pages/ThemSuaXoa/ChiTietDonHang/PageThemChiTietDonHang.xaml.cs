/*
 * Page for adding one line to an existing order: the user picks an item on a PageChonMatHang page
 * and enters quantity, price and two discounts. Every edit recomputes a line total shown in
 * lblThanhTien. On submit the inputs are validated, a clsChiTietDonHang is built and passed to
 * App.dt.ThemChiTietDonHang, and only if that returns true is CapNhatTonKho called with the
 * negated quantity and the page popped.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.ChiTietDonHang;

public partial class PageThemChiTietDonHang : ContentPage
{
    private clsDonHang donHang;
    /// <summary>
    /// Stays null until the selection callback runs; btnThem_Clicked refuses to save while it is
    /// null.
    /// </summary>
    private clsMatHang matHangDaChon;

    public PageThemChiTietDonHang(clsDonHang donHang)
    {
        InitializeComponent();
        this.donHang = donHang;
        HienThiThongTinDonHang();
    }

    private void HienThiThongTinDonHang()
    {
        var khachHang = App.dt.LayKhachHang(donHang.IdKhachHang);
        lblSoDonHang.Text = $"Đơn hàng #{donHang.SoDonHang}";
        // Falls back to a fixed label when LayKhachHang returns null.
        lblKhachHang.Text = $"Khách hàng: {khachHang?.TenKhachHang ?? "Không xác định"}";
    }


    private async void btnChonMatHang_Clicked(object sender, EventArgs e)
    {
        var pageChonMatHang = new FacebookLivePrinter.Pages.ThemSuaXoa.MatHang.PageChonMatHang();
        // Subscribed before pushing the page so the callback is in place when the user chooses. A
        // new page is built on each click, so handlers do not pile up on one instance.
        pageChonMatHang.MatHangDuocChon += (s, matHang) =>
        {
            matHangDaChon = matHang;
            txtMatHang.Text = matHang.TenMatHang;
            txtMaMatHang.Text = matHang.MaMatHang;
            if (matHang.GiaBanLe.HasValue)
            {
                // N0 adds group separators for the current culture, and float.TryParse's default
                // style allows thousands separators, so later parses read the value back.
                txtGiaBanLe.Text = matHang.GiaBanLe.Value.ToString("N0");
                txtDonGia.Text = matHang.GiaBanLe.Value.ToString("N0");
            }
            else
            {
                txtGiaBanLe.Text = "0";
                txtDonGia.Text = "0";
            }
            // Recomputes the total even if the assigned texts equal the old ones.
            TinhThanhTien();
        };

        await Navigation.PushAsync(pageChonMatHang);
    }

    private void txtSoLuong_TextChanged(object sender, TextChangedEventArgs e)
    {
        TinhThanhTien();
    }

    private void txtDonGia_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (float.TryParse(txtDonGia.Text, out float donGiaFloat))
        {
            lblDonGia.Text = donGiaFloat.ToString("N0") + " đ";
        }
        else
        {
            lblDonGia.Text = string.Empty;
        }
        TinhThanhTien();
    }

    private void txtChietKhau_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (float.TryParse(txtChietKhauTien.Text, out float chietKhauFloat))
        {
            lblChietKhauTien.Text = chietKhauFloat.ToString("N0") + " đ";
        }
        else
        {
            lblChietKhauTien.Text = string.Empty;
        }
        TinhThanhTien();
    }

    private void TinhThanhTien()
    {
        // A failed TryParse leaves the value 0, so blank or invalid fields count as zero here,
        // unlike in btnThem_Clicked.
        float.TryParse(txtSoLuong.Text, out float soLuong);
        float.TryParse(txtDonGia.Text, out float donGia);
        float.TryParse(txtChietKhauPhanTram.Text, out float chietKhauPhanTram);
        float.TryParse(txtChietKhauTien.Text, out float chietKhauTien);

        // Percent discount is applied first, then the fixed amount. Example: 3 × 10000 × (1 −
        // 10/100) − 2000 = 25000. The result can go negative if the fixed discount is larger.
        float thanhTien = soLuong * donGia * (1 - chietKhauPhanTram / 100) - chietKhauTien;
        lblThanhTien.Text = $"{thanhTien:N0} đ";

    }

    private async void btnThem_Clicked(object sender, EventArgs e)
    {
        if (matHangDaChon == null)
        {
            await Toast.Make("Vui lòng chọn mặt hàng").Show();
            return;
        }

        // Checks run in order and the first failure shows a toast and returns. Quantity must be
        // above 0, price and fixed discount at least 0, and percent 0 to 100 inclusive. Blank
        // fields fail here.
        if (!float.TryParse(txtSoLuong.Text, out float soLuong) || soLuong <= 0)
        {
            await Toast.Make("Số lượng không hợp lệ").Show();
            return;
        }

        if (!float.TryParse(txtDonGia.Text, out float donGia) || donGia < 0)
        {
            await Toast.Make("Đơn giá không hợp lệ").Show();
            return;
        }

        if (!float.TryParse(txtChietKhauPhanTram.Text, out float chietKhauPhanTram) || chietKhauPhanTram < 0 || chietKhauPhanTram > 100)
        {
            await Toast.Make("Chiết khấu phần trăm không hợp lệ").Show();
            return;
        }

        if (!float.TryParse(txtChietKhauTien.Text, out float chietKhauTien) || chietKhauTien < 0)
        {
            await Toast.Make("Chiết khấu tiền không hợp lệ").Show();
            return;
        }

        var chiTiet = new clsChiTietDonHang
        {
            IdDonHang = donHang.id,
            IdMatHang = matHangDaChon.id,
            MaMatHang = matHangDaChon.MaMatHang,
            TenMatHang = matHangDaChon.TenMatHang,
            SoLuong = soLuong,
            DonGia = donGia,
            ChietKhauPhanTram = chietKhauPhanTram,
            ChietKhauTien = chietKhauTien,
            GhiChu = txtGhiChu.Text,
            NgayTao = DateTime.Now
        };

        if (App.dt.ThemChiTietDonHang(chiTiet))
        {
            // Cập nhật tồn kho
            App.dt.CapNhatTonKho(matHangDaChon.id, -soLuong);

            await Toast.Make("Đã thêm mặt hàng vào đơn hàng").Show();
            await Navigation.PopAsync();
        }
        else
        {
            await Toast.Make("Không thể thêm mặt hàng").Show();
        }
    }

    private void btnThemTop_Clicked(object sender, EventArgs e)
    {
        // Shares the add logic so both buttons behave the same.
        btnThem_Clicked(sender, e);
    }
}
