/*
 * Edits one delivery account that belongs to a given delivery unit. The constructor copies the
 * record into the form, and both save buttons call CapNhatTaiKhoan. That method validates the
 * name, asks for confirmation when the main-account flag changes, writes the record through App.dt
 * and closes the page on success. The settings button opens a settings page chosen by the unit's
 * TenRutGon and keeps the JSON it returns in thongSoJson. That JSON is written to the record only
 * when saving.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using System.Threading.Tasks;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoanDayDon;

public partial class PageSuaTaiKhoanDayDon : ContentPage
{
    private readonly clsDonViGiaoHang donViGiaoHang;
    private readonly clsTaiKhoanDayDon taiKhoan;
    /// <summary>
    /// Save compares this with the checkbox to tell whether the user turned the main flag on or
    /// off.
    /// </summary>
    private bool taiKhoanChinhBanDau; // Store original value
    /// <summary>
    /// Replaced whenever a child settings page raises ThongSoCapNhat; it stays local until a
    /// successful save path copies it into the record.
    /// </summary>
    private string thongSoJson = "{}"; // Store thongSoJson

    public PageSuaTaiKhoanDayDon(clsDonViGiaoHang donViGiaoHang, clsTaiKhoanDayDon taiKhoan)
    {
        InitializeComponent();

        this.donViGiaoHang = donViGiaoHang;
        this.taiKhoan = taiKhoan;
        this.taiKhoanChinhBanDau = taiKhoan.TaiKhoanChinh; // Store original value
        
        lblDonViGiaoHang.Text = donViGiaoHang.TenDayDu;
        txtTenTaiKhoan.Text = taiKhoan.Ten;
        txtGhiChu.Text = taiKhoan.GhiChu;
        chkTaiKhoanChinh.IsChecked = taiKhoan.TaiKhoanChinh;
        chkNgungSuDung.IsChecked = taiKhoan.NgungSuDung;
        thongSoJson = taiKhoan.ThongSoJson;
    }

    private async void btnLuu_Clicked(object sender, EventArgs e)
    {
        await CapNhatTaiKhoan();
    }

    private async void btnLuuTop_Clicked(object sender, EventArgs e)
    {
        await CapNhatTaiKhoan();
    }

    private async Task CapNhatTaiKhoan()
    {
        if (string.IsNullOrEmpty(txtTenTaiKhoan.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenTaiKhoan"].ToString()).Show();
            return;
        }

        // The raw text is compared case-insensitively with the stored name, so "Shop" edited to
        // "shop" skips the lookup. Any other change is trimmed and checked against the unit's
        // other accounts, with this account excluded by id.
        if (!txtTenTaiKhoan.Text.Equals(taiKhoan.Ten, StringComparison.OrdinalIgnoreCase))
        {
            var taiKhoans = App.dt.LayDanhSachTaiKhoanDayDonTheoIDDonViGiaoHang(donViGiaoHang.id);
            if (taiKhoans.Any(t => t.id != taiKhoan.id && t.Ten.Equals(txtTenTaiKhoan.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["TenTaiKhoanDaTonTai"].ToString()).Show();
                return;
            }
        }

        // Check if unchecking TaiKhoanChinh
        if (taiKhoanChinhBanDau && !chkTaiKhoanChinh.IsChecked)
        {
            // Declining only ticks the checkbox again; nothing is written.
            bool tiepTuc = await DisplayAlertAsync(
                mdlGlobals.DaNgonNgu["ThongBao"].ToString(),
                mdlGlobals.DaNgonNgu["XacNhanBoTaiKhoanChinh"].ToString(),
                mdlGlobals.DaNgonNgu["TiepTuc"].ToString(),
                mdlGlobals.DaNgonNgu["Huy"].ToString());
            
            if (!tiepTuc)
            {
                chkTaiKhoanChinh.IsChecked = true; // Revert
                return;
            }
        }

        // Check if checking TaiKhoanChinh
        if (!taiKhoanChinhBanDau && chkTaiKhoanChinh.IsChecked)
        {
            var taiKhoans = App.dt.LayDanhSachTaiKhoanDayDonTheoIDDonViGiaoHang(donViGiaoHang.id);
            // Only the first other account carrying the flag is found. Once the user confirms,
            // that account's flag is cleared in storage before this account is saved.
            var taiKhoanChinhHienTai = taiKhoans.FirstOrDefault(x => x.TaiKhoanChinh && x.id != taiKhoan.id);
            
            if (taiKhoanChinhHienTai != null)
            {
                bool tiepTuc = await DisplayAlertAsync(
                    mdlGlobals.DaNgonNgu["ThongBao"].ToString(),
                    mdlGlobals.DaNgonNgu["DaCoTaiKhoanChinh"].ToString(),
                    mdlGlobals.DaNgonNgu["TiepTuc"].ToString(),
                    mdlGlobals.DaNgonNgu["Huy"].ToString());
                
                if (!tiepTuc)
                {
                    // Cancelling here leaves the checkbox ticked and saves nothing.
                    return;
                }
                
                // Unset TaiKhoanChinh of the other account immediately
                taiKhoanChinhHienTai.TaiKhoanChinh = false;
                App.dt.ThemHoacSuaTaiKhoanDayDon(taiKhoanChinhHienTai);
            }
        }

        // Update account
        taiKhoan.Ten = txtTenTaiKhoan.Text.Trim();
        // With the null-conditional, a null editor text stores null instead of throwing.
        taiKhoan.GhiChu = txtGhiChu.Text?.Trim();
        taiKhoan.TaiKhoanChinh = chkTaiKhoanChinh.IsChecked;
        taiKhoan.NgungSuDung = chkNgungSuDung.IsChecked;
        taiKhoan.ThongSoJson = thongSoJson;

        // The call returns whether the write succeeded. On failure the page stays open, but
        // taiKhoan already holds the edited values.
        if (App.dt.ThemHoacSuaTaiKhoanDayDon(taiKhoan))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["SuaThanhCong"].ToString()).Show();
            await Navigation.PopAsync();
        }
        else
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["SuaThatBai"].ToString()).Show();
        }
    }
    /// <summary>
    /// Tapping the label text toggles its checkbox as well.
    /// </summary>
    private void OnLabelTaiKhoanChinhTapped(object sender, EventArgs e)
    {
        chkTaiKhoanChinh.IsChecked = !chkTaiKhoanChinh.IsChecked;
    }

    private void OnLabelNgungSuDungTapped(object sender, EventArgs e)
    {
        chkNgungSuDung.IsChecked = !chkNgungSuDung.IsChecked;
    }

    private async void btnCaiDatThongSo_Clicked(object sender, EventArgs e)
    {
        // An ordinal match on the unit's short name picks the settings page, which receives the
        // current JSON. Units that match none of the names get an unsupported-settings notice.
        if (donViGiaoHang.TenRutGon == "GHN")
        {
            var pageCaiDat = new PageCaiDatThongSoGiaoHangNhanh(thongSoJson);
            await Navigation.PushAsync(pageCaiDat);
            // Attached once the push has completed; each later report from the child page replaces
            // thongSoJson.
            pageCaiDat.ThongSoCapNhat += (s, jsonMoi) =>
            {
                thongSoJson = jsonMoi;
            };
        }
        else if (donViGiaoHang.TenRutGon == "BEST")
        {
            var pageCaiDat = new PageCaiDatThongSoBest(thongSoJson);
            await Navigation.PushAsync(pageCaiDat);
            pageCaiDat.ThongSoCapNhat += (s, jsonMoi) =>
            {
                thongSoJson = jsonMoi;
            };
        }
        else if (donViGiaoHang.TenRutGon == "JT")
        {
            var pageCaiDat = new PageCaiDatThongSoJT(thongSoJson);
            await Navigation.PushAsync(pageCaiDat);
            pageCaiDat.ThongSoCapNhat += (s, jsonMoi) =>
            {
                thongSoJson = jsonMoi;
            };
        }
        else
        {
            await DisplayAlertAsync(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), mdlGlobals.DaNgonNgu["ChuaHoTroCaiDat"].ToString(), mdlGlobals.DaNgonNgu["OK"].ToString());
        }

    }
}
