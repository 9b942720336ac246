/*
 * Edits an existing customer label's name and color. The constructor loads the label into the text
 * box, sliders, preview box and hex label; moving a slider rebuilds the preview color; saving
 * checks the name, writes both fields back onto the same object, stores it and closes the page.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using System.Linq;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.NhanKhachHang;

public partial class PageSuaNhanKhachHang : ContentPage
{
    private clsNhanKhachHang NhanKhachHang { get; set; }
    public PageSuaNhanKhachHang(clsNhanKhachHang nhanKhachHang)
    {
        NhanKhachHang = nhanKhachHang;
        // Controls exist only after InitializeComponent, so capNhat must run after it.
        InitializeComponent();
        capNhat();


    }

    void capNhat()
    {
        txtTenLoaiKhacHang.Text = NhanKhachHang.TenNhan;
        lblMaMau.Text = NhanKhachHang.Mau;
        CapNhatMau(Microsoft.Maui.Graphics.Color.FromArgb(NhanKhachHang.Mau));


    }

    private async void btnSua_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(txtTenLoaiKhacHang.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenNhanKhachHang"].ToString(), ToastDuration.Short, 14).Show();
            return;
        }

        // Excluding its own id lets the label keep its current name; only the typed text is
        // trimmed.
        if (App.lstNhanKhachHang.Any(x => x.TenNhan == txtTenLoaiKhacHang.Text.Trim() && x.id != NhanKhachHang.id))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["TenNhanKhachHangDaCo"].ToString(), ToastDuration.Short, 14).Show();
            return;
        }

        NhanKhachHang.TenNhan = txtTenLoaiKhacHang.Text.Trim();
        // The saved color is the hex text last written by CapNhatMau or ThayDoiMau.
        NhanKhachHang.Mau = lblMaMau.Text;
        App.dt.ThemHoacSuaNhanKhachHang(NhanKhachHang);
        await Navigation.PopAsync();

    }
    private void CapNhatMau(Microsoft.Maui.Graphics.Color color)
    {
        BoxView.Color = color;

        // Channels run 0 to 1, so 0.5 becomes (int)127.5 = 127.
        sldRed.Value = (int)(color.Red * 255);
        sldBlue.Value = (int)(color.Blue * 255);
        sldGreen.Value = (int)(color.Green * 255);

        lblMaMau.Text = color.ToArgbHex();
    }

    private void ThayDoiMau(object sender, ValueChangedEventArgs e)
    {

        // FromRgb leaves the color fully opaque.
        Microsoft.Maui.Graphics.Color color = Microsoft.Maui.Graphics.Color.FromRgb(sldRed.Value / 255.0, sldGreen.Value / 255.0, sldBlue.Value / 255.0);

        BoxView.Color = color;
        lblMaMau.Text = color.ToArgbHex();
    }
}
