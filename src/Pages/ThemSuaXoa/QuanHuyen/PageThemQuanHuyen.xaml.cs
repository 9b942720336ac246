/*
 * Collects a new district for a chosen province, validates it, saves it through App.dt and hands
 * it back to the caller. The province picker is filled from App.lstTinhThanh and feeds the
 * selected id into a field that the add handler checks. The add handler rejects empty fields and
 * duplicate names or codes, then inserts the record, refreshes App.lstQuanHuyen, raises
 * ThemQuanHuyen and closes the page.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.QuanHuyen;

public partial class PageThemQuanHuyen : ContentPage
{
    public EventHandler<clsQuanHuyen> ThemQuanHuyen;

    /// <summary>
    /// Set only by the picker handler; 0 means no province is selected.
    /// </summary>
    private int idTinhThanh;
    public PageThemQuanHuyen(int idTinhThanh)
    {
        InitializeComponent();
        pickerTinhThanh.ItemsSource = App.lstTinhThanh;
        // The parameter only preselects a picker item; a missing id leaves nothing selected.
        pickerTinhThanh.SelectedItem = App.lstTinhThanh.FirstOrDefault(x => x.id == idTinhThanh);
    }

    private async void btnThem_Clicked(object sender, EventArgs e)
    {
        if(this.idTinhThanh == 0)
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonTinhThanh"].ToString()).Show();
            return;
        }
        if(string.IsNullOrEmpty(txtTenQuanHuyen.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenQuanHuyen"].ToString()).Show();
            return;
        }
        if(string.IsNullOrEmpty(txtTenQuanHuyenNganGon.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenQuanHuyenNganGon"].ToString()).Show();
            return;
        }
        if(string.IsNullOrEmpty(txtMaQuanHuyen.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapMaQuanHuyen"].ToString()).Show();
            return;
        }
        // Reloads the province's districts from storage so the name check sees current rows; names
        // are compared exactly after trimming.
        App.lstQuanHuyen = App.dt.LayDanhSachQuanHuyenTheoTinhThanh(this.idTinhThanh);
        if (App.lstQuanHuyen.Any(x => x.Ten == txtTenQuanHuyen.Text.Trim()))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["QuanHuyenDaCo"].ToString()).Show();
            return;
        }
        // The code lookup takes only the trimmed code, not the province id.
        if (App.dt.LayDanhSachQuanHuyenTheoMa(this.txtMaQuanHuyen.Text.Trim()).Any())
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["MaQuanHuyenDaCo"].ToString()).Show();
            return;
        }

        var quanhuyen = new clsQuanHuyen();
        quanhuyen.Ten = this.txtTenQuanHuyen.Text.Trim();
        quanhuyen.IdTinhThanh = this.idTinhThanh;
        quanhuyen.TenKhongDau = mdlGlobals.BoDauTiengViet(quanhuyen.Ten);
        quanhuyen.TenNganGon = this.txtTenQuanHuyenNganGon.Text.Trim();
        quanhuyen.Ma = this.txtMaQuanHuyen.Text.Trim();
        quanhuyen.MaGHN = this.txtMaGHN.Text;
        quanhuyen.TenJT = this.txtTenJT.Text;
        App.dt.ThemQuanHuyen(quanhuyen);
        // Refreshed after the insert so App.lstQuanHuyen includes the new row.
        App.lstQuanHuyen = App.dt.LayDanhSachQuanHuyenTheoTinhThanh(this.idTinhThanh);
        // Invoked directly, so the caller must subscribe before showing the page.
        ThemQuanHuyen.Invoke(this, quanhuyen);
        await Navigation.PopAsync();
    }

    private void pickerTinhThanh_SelectedIndexChanged(object sender, EventArgs e)
    {
        if(pickerTinhThanh.SelectedItem != null)
        {
            this.idTinhThanh = ((clsTinhThanh)pickerTinhThanh.SelectedItem).id;
        }
        else
        {
            this.idTinhThanh = 0;
        }
    }

    private void txtTenQuanHuyen_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Overwrites the short name on every keystroke, replacing any earlier edit to it.
        this.txtTenQuanHuyenNganGon.Text = this.txtTenQuanHuyen.Text;
    }
}
