/*
 * A .NET MAUI page that builds a new ward record under a chosen district. The constructor fills
 * the province picker and preselects the province of the district passed in. Setting that
 * selection runs the province handler, which loads that province's districts and preselects the
 * passed district. The two picker handlers keep idTinhThanh and idQuanHuyen in step with the
 * pickers, with 0 meaning nothing is selected. The add button validates, saves through App.dt,
 * raises ThemPhuongXa and pops the page.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.PhuongXa;

public partial class PageThemPhuongXa : ContentPage
{
    /// <summary>
    /// The district given by the caller; it is used only to preselect its province and then itself.
    /// </summary>
    clsQuanHuyen QuanHuyen;
    /// <summary>
    /// Invoked without a null check after saving, so the caller must subscribe before the add
    /// button is used.
    /// </summary>
    public EventHandler<clsPhuongXa> ThemPhuongXa;
    /// <summary>
    /// Stays 0 until a province is picked, and the add button refuses to save while it is 0.
    /// </summary>
    int idTinhThanh;
    int idQuanHuyen;
    public PageThemPhuongXa(clsQuanHuyen _QuanHuyen)
    {
        InitializeComponent();
        QuanHuyen = _QuanHuyen;
        pickerTinhThanh.ItemsSource = App.lstTinhThanh;
        pickerTinhThanh.SelectedItem = App.lstTinhThanh.Where(x => x.id == QuanHuyen.IdTinhThanh).FirstOrDefault();
    }

    private async void btnThem_Clicked(object sender, EventArgs e)
    {
        if (idTinhThanh == 0)
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonTinhThanh"].ToString(),
           CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        if (idQuanHuyen == 0)
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonQuanHuyen"].ToString(),
           CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        if (string.IsNullOrEmpty(txtTenPhuongXa.Text))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenPhuongXa"].ToString(),
           CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        if (string.IsNullOrEmpty(txtTenPhuongXaRutGon.Text))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenPhuongXaRutGon"].ToString(),
           CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        if (string.IsNullOrEmpty(txtMaPhuongXa.Text))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapMaPhuongXa"].ToString(),
           CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        // The trimmed name is compared exactly and case-sensitively with every cached ward,
        // whatever district it belongs to.
        if (App.lstPhuongXa.Any(x => x.Ten == txtTenPhuongXa.Text.Trim()))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["PhuongXaDaCo"].ToString(),
           CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        // Code uniqueness is checked through the data layer, not the cached list.
        if (App.dt.LayDanhSachPhuongXaTheoMa(txtMaPhuongXa.Text.Trim()).Any())
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["MaPhuongXaDaCo"].ToString(),
           CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        clsPhuongXa item = new clsPhuongXa();
        item.Ten = txtTenPhuongXa.Text.Trim();
        item.TenNganGon = txtTenPhuongXaRutGon.Text.Trim();
        item.Ma = txtMaPhuongXa.Text.Trim();
        item.TenKhongDau = mdlGlobals.BoDauTiengViet(item.Ten);
        item.IdQuanHuyen = idQuanHuyen;
        // These two fields are optional and are stored untrimmed, possibly null.
        item.MaGHN = txtMaGHN.Text;
        item.TenJT = txtTenJT.Text;
        App.dt.ThemPhuongXa(item);
        // The page is popped only after the save and the event have run.
        ThemPhuongXa.Invoke(this, item);
        await Navigation.PopAsync();
    }

    private void pickerTinhThanh_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (pickerTinhThanh.SelectedItem != null)
        {
            idTinhThanh = (pickerTinhThanh.SelectedItem as clsTinhThanh).id;
            // This replaces the shared App.lstQuanHuyen with the districts of the selected
            // province.
            App.lstQuanHuyen = App.dt.LayDanhSachQuanHuyenTheoTinhThanh(idTinhThanh);
            pickerQuanHuyen.ItemsSource = App.lstQuanHuyen;
            // FirstOrDefault gives null when the passed district is not in the chosen province, so
            // then no district is preselected.
            pickerQuanHuyen.SelectedItem = App.lstQuanHuyen.Where(x => x.id == QuanHuyen.id).FirstOrDefault();
        }
        else
        {
            idTinhThanh = 0;
        }
    }

    private void pickerQuanHuyen_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (pickerQuanHuyen.SelectedItem != null)
            idQuanHuyen = (pickerQuanHuyen.SelectedItem as clsQuanHuyen).id;
        else
            idQuanHuyen = 0;
    }

    private void txtTenPhuongXa_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Every keystroke copies the full name over the short name, so the short name must be
        // edited after the full name is typed.
        txtTenPhuongXaRutGon.Text = txtTenPhuongXa.Text;
    }
}
