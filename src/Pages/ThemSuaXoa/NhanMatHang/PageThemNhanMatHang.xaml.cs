/*
 * Adds a product label with a name and a colour picked on red, green and blue sliders. The Add
 * button rejects an empty or already-used trimmed name, saves the label through App.dt, puts it at
 * the front of App.lstNhanMatHang, raises ThemNhanMatHang for the caller and closes the page.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.NhanMatHang;

public partial class PageThemNhanMatHang : ContentPage
{
	public EventHandler<clsNhanMatHang> ThemNhanMatHang;
	public PageThemNhanMatHang()
	{
		InitializeComponent();
		CapNhatMau(Colors.LightYellow);
	}

	private async void btnThem_Clicked(object sender, EventArgs e)
	{
		if (string.IsNullOrEmpty(txtTenNhanMatHang.Text))
		{
			await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenNhanMatHang"].ToString(), ToastDuration.Short).Show();
			return;
		}
		if (App.lstNhanMatHang.Any(x => x.TenNhan == txtTenNhanMatHang.Text.Trim()))
		{
			await Toast.Make(mdlGlobals.DaNgonNgu["TenNhanMatHangDaCo"].ToString(), ToastDuration.Short).Show();
			return;
		}
		var nhanMatHang = new clsNhanMatHang();
		// Mau takes the hex text that ThayDoiMau last wrote to lblMaMau.
		nhanMatHang.TenNhan = txtTenNhanMatHang.Text.Trim();
		nhanMatHang.Mau = lblMaMau.Text;
		App.dt.ThemHoacSuaNhanMatHang(nhanMatHang);

        if (App.lstNhanMatHang.Count > 0)
        {
            App.lstNhanMatHang.Insert(0, nhanMatHang);
        }
        else
        {
            App.lstNhanMatHang.Add(nhanMatHang);
        }

      
        ThemNhanMatHang.Invoke(this, nhanMatHang);
        await Navigation.PopAsync();
	}

	private void CapNhatMau(Color color)
	{
		BoxView.Color = color;
		// Channels are 0–1 fractions, so a red of 1.0 puts the slider at 255.
		sldRed.Value = (int)(color.Red * 255);
		sldBlue.Value = (int)(color.Blue * 255);
		sldGreen.Value = (int)(color.Green * 255);
	}

	private void ThayDoiMau(object sender, ValueChangedEventArgs e)
	{
		// Dividing by 255 maps slider positions back to fractions, e.g. 128 gives about 0.502.
		Color colorMau = Color.FromRgb(sldRed.Value / 255, sldGreen.Value / 255, sldBlue.Value / 255);
		BoxView.Color = colorMau;
		lblMaMau.Text = colorMau.ToArgbHex();
	}
}
