/*
 * Creates a new shipping account for the single carrier passed to the constructor. The add handler
 * checks that a name was entered and that no account of that carrier already has it, then, if
 * asked, takes the main-account flag away from the current main account after the user confirms.
 * It then saves the new record and closes the page. The settings button picks a carrier-specific
 * settings page by the carrier's short code and keeps the JSON that page reports in thongSoJson,
 * which goes into the saved account.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoanDayDon;

public partial class PageThemTaiKhoanDayDon : ContentPage
{
    /// <summary>
    /// Carrier whose id scopes both the duplicate-name check and the new record's IdDonViGiaoHang.
    /// </summary>
    private readonly clsDonViGiaoHang donViGiaoHang;

    // Cấu hình thông số mặc định
    private string thongSoJson = "{}";

    public PageThemTaiKhoanDayDon(clsDonViGiaoHang donViGiaoHang)
    {
        InitializeComponent();
        this.donViGiaoHang = donViGiaoHang;
        lblDonViGiaoHang.Text = donViGiaoHang.TenDayDu;
    }

    private async void btnThem_Clicked(object sender, EventArgs e)
    {
        // Only null or empty text is rejected; the name is trimmed later for comparison and
        // storage.
        if (string.IsNullOrEmpty(txtTenTaiKhoan.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenTaiKhoan"].ToString(),
                             ToastDuration.Short, 14).Show();
            return;
        }

        // Loaded once and reused for both the duplicate check and the main-account lookup below.
        var allAccounts = App.dt.LayDanhSachTaiKhoanDayDonTheoIDDonViGiaoHang(donViGiaoHang.id);

        // Kiểm tra tên tài khoản bị trùng
        if (allAccounts.Any(t => t.Ten.Equals(txtTenTaiKhoan.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["TenTaiKhoanDaTonTai"].ToString(),
                             ToastDuration.Short, 14).Show();
            return;
        }

        // Xử lý logic chuyển tài khoản chính nếu cần
        if (chkTaiKhoanChinh.IsChecked)
        {
            // Only the first account flagged as main is found and demoted.
            var taiKhoanChinhHienTai = allAccounts.FirstOrDefault(x => x.TaiKhoanChinh);

            if (taiKhoanChinhHienTai is not null)
            {
                bool isConfirm = await DisplayAlertAsync(mdlGlobals.DaNgonNgu["ThongBao"].ToString(),
                                                         mdlGlobals.DaNgonNgu["DaCoTaiKhoanChinh"].ToString(),
                                                         mdlGlobals.DaNgonNgu["TiepTuc"].ToString(),
                                                         mdlGlobals.DaNgonNgu["Huy"].ToString());
                // Cancelling here returns before anything is saved.
                if (!isConfirm) return;

                // Bỏ trạng thái tài khoản chính của tài khoản cũ
                taiKhoanChinhHienTai.TaiKhoanChinh = false;
                // The demotion is written at once, before the new account is saved, and stays
                // written whatever that later save returns.
                App.dt.ThemHoacSuaTaiKhoanDayDon(taiKhoanChinhHienTai);
            }
        }

        // GhiChu stays null when the note box is null, because of the null-conditional Trim.
        var taiKhoanMoi = new clsTaiKhoanDayDon
        {
            IdDonViGiaoHang = donViGiaoHang.id,
            Ten = txtTenTaiKhoan.Text.Trim(),
            GhiChu = txtGhiChu.Text?.Trim(),
            TaiKhoanChinh = chkTaiKhoanChinh.IsChecked,
            NgungSuDung = chkNgungSuDung.IsChecked,
            ThongSoJson = thongSoJson
        };

        // The same method that updated the old main account inserts this one; its bool decides
        // which toast is shown.
        bool result = App.dt.ThemHoacSuaTaiKhoanDayDon(taiKhoanMoi);

        if (result)
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["ThemThanhCong"].ToString(),
                             ToastDuration.Short, 14).Show();
            // The page closes only on success; on failure the user stays on the form with their
            // input.
            await Navigation.PopAsync();
        }
        else
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["ThemThatBai"].ToString(),
                             ToastDuration.Short, 14).Show();
        }
    }

    // ======================================================
    // GÓC UX: Cho phép bấm vào Text để Toggle Checkbox
    // ======================================================
    private void OnLabelTaiKhoanChinhTapped(object sender, EventArgs e)
    {
        // Setting IsChecked in code has the same effect as tapping the checkbox itself.
        chkTaiKhoanChinh.IsChecked = !chkTaiKhoanChinh.IsChecked;
    }

    private void OnLabelNgungSuDungTapped(object sender, EventArgs e)
    {
        chkNgungSuDung.IsChecked = !chkNgungSuDung.IsChecked;
    }

    // ======================================================
    // Xử lý mở trang Cấu Hình Thông Số theo Nhà Vận Chuyển
    // ======================================================
    private async void btnCaiDatThongSo_Clicked(object sender, EventArgs e)
    {
        // Short codes are compared exactly, so case matters.
        if (donViGiaoHang.TenRutGon == "GHN")
        {
            PageCaiDatThongSoGiaoHangNhanh pageCaiDat = new PageCaiDatThongSoGiaoHangNhanh(thongSoJson);
            await Navigation.PushAsync(pageCaiDat);
            // The handler is attached after PushAsync returns, and each click builds a fresh page,
            // so thongSoJson holds whatever JSON was reported last.
            pageCaiDat.ThongSoCapNhat += (s, jsonMoi) => { thongSoJson = jsonMoi; };
        }
        else if (donViGiaoHang.TenRutGon == "BEST")
        {
            PageCaiDatThongSoBest pageCaiDat = new PageCaiDatThongSoBest(thongSoJson);
            await Navigation.PushAsync(pageCaiDat);
            pageCaiDat.ThongSoCapNhat += (s, jsonMoi) => { thongSoJson = jsonMoi; };
        }
        else if (donViGiaoHang.TenRutGon == "JT")
        {
            PageCaiDatThongSoJT pageCaiDat = new PageCaiDatThongSoJT(thongSoJson);
            await Navigation.PushAsync(pageCaiDat);
            pageCaiDat.ThongSoCapNhat += (s, jsonMoi) => { thongSoJson = jsonMoi; };
        }
        else
        {
            // Other carriers keep the default "{}" settings.
            await DisplayAlertAsync(mdlGlobals.DaNgonNgu["ThongBao"].ToString(),
                                    mdlGlobals.DaNgonNgu["ChuaHoTroCaiDat"].ToString(),
                                    mdlGlobals.DaNgonNgu["DongY"].ToString());
        }
    }

    private void btnThemTop_Clicked(object sender, EventArgs e)
    {
        // Runs the full add path, so both buttons share the same validation and save.
        btnThem_Clicked(sender, e);
    }
}
