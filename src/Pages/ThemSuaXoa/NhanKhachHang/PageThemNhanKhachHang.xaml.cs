/*
 * Creates a customer label: the entered name must be non-blank and not already in
 * App.lstNhanKhachHang, then it is saved through App.dt, placed first in that list, and passed to
 * the ThemNhanKhachHang handler before the page closes. Three RGB sliders set the colour, which is
 * shown in a preview box and kept as hex text.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using System.Linq;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.NhanKhachHang;

public partial class PageThemNhanKhachHang : ContentPage
{
    /// <summary>
    /// Called directly after saving, so it must be assigned before Add is tapped.
    /// </summary>
    public EventHandler<clsNhanKhachHang> ThemNhanKhachHang;

    public PageThemNhanKhachHang()
    {
        InitializeComponent();
        CapNhatMau(Colors.LightYellow);
    }

    private async void btnThem_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtTenNhanKhachHang.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenNhanKhachHang"].ToString()).Show();
            return;
        }

        // The trimmed input is compared to stored names exactly, so matching is case-sensitive.
        if (App.lstNhanKhachHang.Any(x => x.TenNhan == txtTenNhanKhachHang.Text.Trim()))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["TenNhanKhachHangDaCo"].ToString()).Show();
            return;
        }

        clsNhanKhachHang objNhanKhachHang = new clsNhanKhachHang();
        objNhanKhachHang.TenNhan = txtTenNhanKhachHang.Text.Trim();
        objNhanKhachHang.Mau = lblMaMau.Text;
        App.dt.ThemHoacSuaNhanKhachHang(objNhanKhachHang);
        // Either branch leaves the new label at index 0.
        if (App.lstNhanKhachHang.Count > 0)
        {
            App.lstNhanKhachHang.Insert(0, objNhanKhachHang);
        }
        else
        {
            App.lstNhanKhachHang.Add(objNhanKhachHang);
        }

        ThemNhanKhachHang(this, objNhanKhachHang);
        await Navigation.PopAsync();
    }

    private void CapNhatMau(Color color)
    {
        BoxView.Color = color;
        // Colour channels run from 0 to 1 and are scaled to 0–255 slider positions, so Red 1.0
        // becomes 255.
        sldRed.Value = (int)(color.Red * 255);
        sldBlue.Value = (int)(color.Blue * 255);
        sldGreen.Value = (int)(color.Green * 255);
    }

    private void ThayDoiMau(object sender, ValueChangedEventArgs e)
    {
        // Slider values are divided back to 0–1, and the hex text leaves out alpha, so light
        // yellow (255, 255, 224) becomes #FFFFE0.
        var color = Color.FromRgb(sldRed.Value / 255, sldGreen.Value / 255, sldBlue.Value / 255);
        BoxView.Color = color;
        lblMaMau.Text = color.ToArgbHex(false);
    }
}
