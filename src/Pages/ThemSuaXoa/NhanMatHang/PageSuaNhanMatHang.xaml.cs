/*
 * Editing page for an existing label record. The constructor stores the record and fills the name
 * box and colour controls from its saved hex colour. Slider changes rebuild the colour live.
 * Saving validates the name, writes the name and colour hex back onto the same object, persists it
 * through App.dt and closes the page.
 */
using System.CodeDom.Compiler;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.NhanMatHang
{
    public partial class PageSuaNhanMatHang : ContentPage
    {
        private clsNhanMatHang NhanMatHang { set; get; }

        public PageSuaNhanMatHang(clsNhanMatHang nhanMatHang)
        {
            NhanMatHang = nhanMatHang;
            InitializeComponent();
            // Must follow InitializeComponent, because capNhat writes into the page's controls.
            capNhat();
        }

        private void capNhat()
        {
            txtTenNhanMatHang.Text = NhanMatHang.TenNhan;
            lblMaMau.Text = NhanMatHang.Mau;
            CapNhatMau(Color.FromArgb(NhanMatHang.Mau));
        }

        private async void btnSua_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtTenNhanMatHang.Text))
            {
                await Toast.Make((mdlGlobals.DaNgonNgu["VuiLongNhapTenNhanMatHang"]).ToString(), ToastDuration.Short, 14).Show();
                return;
            }
            // The name is trimmed before the case-sensitive duplicate check, and the record's own
            // id is excluded, so saving an unchanged name passes.
            if (App.lstNhanMatHang.Any(x => x.TenNhan == txtTenNhanMatHang.Text.Trim() && !(x.id == NhanMatHang.id)))
            {
                await Toast.Make((mdlGlobals.DaNgonNgu["TenNhanMatHangDaCo"]).ToString(), ToastDuration.Short, 14).Show();
                return;
            }
            NhanMatHang.TenNhan = txtTenNhanMatHang.Text.Trim();
            // The label holds the hex of the last colour shown, from either the initial load or a
            // slider change.
            NhanMatHang.Mau = lblMaMau.Text;
            App.dt.ThemHoacSuaNhanMatHang(NhanMatHang);
            await Navigation.PopAsync();
        }

        private void CapNhatMau(Color color)
        {
            BoxView.Color = color;
            // The colour channels run from 0 to 1, so a red of 1.0 puts the slider at 255.
            sldRed.Value = (int)(color.Red * 255);
            sldBlue.Value = (int)(color.Blue * 255);
            sldGreen.Value = (int)(color.Green * 255);
            lblMaMau.Text = color.ToArgbHex();
        }

        private void ThayDoiMau(object sender, ValueChangedEventArgs e)
        {
            // Slider.Value is a double, so the division is floating-point. For example, 128 / 255
            // gives about 0.502.
            Color color = Color.FromRgb((sldRed.Value / 255), (sldGreen.Value / 255), (sldBlue.Value / 255));
            BoxView.Color = color;
            lblMaMau.Text = color.ToArgbHex();
        }
    }
}
