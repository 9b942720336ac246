/*
 * Edits an existing district record passed in by the caller. The constructor fills the form and
 * the province picker from that object, and picker changes keep idTinhThanh in step. Saving checks
 * the required fields, then rejects a name already used in the chosen province or a code already
 * used by another district. If every check passes, it writes the trimmed values back into the same
 * object, stores it through App.dt, raises SuaQuanHuyen and closes the page.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.QuanHuyen;

public partial class PageSuaQuanHuyen : ContentPage
{
    /// <summary>
    /// The caller attaches a handler here, which receives the edited object once it has been saved.
    /// </summary>
    public EventHandler<clsQuanHuyen> SuaQuanHuyen;
    /// <summary>
    /// A value of 0 means no province is selected, and saving is blocked until one is chosen.
    /// </summary>
    private int idTinhThanh;
    private clsQuanHuyen QuanHuyen { get; set; }
    public PageSuaQuanHuyen(clsQuanHuyen quanHuyen)
    {
        InitializeComponent();
        QuanHuyen = quanHuyen;
        idTinhThanh = quanHuyen.IdTinhThanh;
        pickerTinhThanh.ItemsSource = App.lstTinhThanh;
        var tt = quanHuyen.TinhThanh;
        // If no entry in App.lstTinhThanh has this id, FirstOrDefault gives null and the picker
        // shows nothing, but idTinhThanh still holds the record's own id.
        pickerTinhThanh.SelectedItem = App.lstTinhThanh.Where(x => x.id == quanHuyen.IdTinhThanh).FirstOrDefault();
        capNhat();
    }

    private void capNhat()
    {
        txtTenQuanHuyen.Text = QuanHuyen.Ten;
        txtTenQuanHuyenNganGon.Text = QuanHuyen.TenNganGon;
        txtMaQuanHuyen.Text = QuanHuyen.Ma;
        txtMaGHN.Text = QuanHuyen.MaGHN;
        txtTenJT.Text = QuanHuyen.TenJT;
    }
    private async void btnSua_Clicked(object sender, EventArgs e)
    {
        if (idTinhThanh == 0)
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonTinhThanh"].ToString()).Show();
            return;
        }
        if (string.IsNullOrEmpty(txtTenQuanHuyen.Text))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenQuanHuyen"].ToString()).Show();
            return;
        }
        if (string.IsNullOrEmpty(txtTenQuanHuyenNganGon.Text))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenQuanHuyenNganGon"].ToString()).Show();
            return;
        }
        if (string.IsNullOrEmpty(txtMaQuanHuyen.Text))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapMaQuanHuyen"].ToString()).Show();
            return;
        }
        // Reloads the shared App.lstQuanHuyen for the selected province. The name test excludes
        // this record's own id, so saving it under its current name still passes.
        App.lstQuanHuyen = App.dt.LayDanhSachQuanHuyenTheoTinhThanh(idTinhThanh);
        if (App.lstQuanHuyen.Any(x => x.Ten == txtTenQuanHuyen.Text.Trim() && x.id != QuanHuyen.id))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["QuanHuyeDaCo"].ToString()).Show();
            return;
        }
        // The code must be unique across districts returned by App.dt, not only within the chosen
        // province.
        if (App.dt.LayDanhSachQuanHuyenTheoMa(txtMaQuanHuyen.Text.Trim()).Any(x => x.id != QuanHuyen.id))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["MaQuanHuyenDaCo"].ToString()).Show();
            return;
        }
        QuanHuyen.Ten = txtTenQuanHuyen.Text.Trim();
        QuanHuyen.IdTinhThanh = idTinhThanh;
        QuanHuyen.TenKhongDau = mdlGlobals.BoDauTiengViet(QuanHuyen.Ten);
        QuanHuyen.TenNganGon = txtTenQuanHuyenNganGon.Text.Trim();
        QuanHuyen.Ma = txtMaQuanHuyen.Text.Trim();
        // The GHN code and the J&T name are optional and are stored without trimming.
        QuanHuyen.MaGHN = txtMaGHN.Text;
        QuanHuyen.TenJT = txtTenJT.Text;
        App.dt.SuaQuanHuyen(QuanHuyen);
        SuaQuanHuyen.Invoke(this, QuanHuyen);
        await Navigation.PopAsync();
    }

    private void pickerTinhThanh_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (pickerTinhThanh.SelectedItem != null)
            idTinhThanh = ((clsTinhThanh)pickerTinhThanh.SelectedItem).id;
        else
            idTinhThanh = 0;
    }

    private async void mnQuanLyPhuongXa_Clicked(object sender, EventArgs e)
    {
        PageQuanLyPhuongXa page = new PageQuanLyPhuongXa(QuanHuyen);
        await Navigation.PushAsync(page);
    }
}
