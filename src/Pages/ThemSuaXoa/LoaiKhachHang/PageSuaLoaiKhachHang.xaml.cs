/*
 * Edits one customer-type record in place. The constructor keeps the record, builds the controls
 * and fills them from it. Saving checks the name, copies the fields back into that object and
 * stores it. If the record is the default, it clears the default flag on the other types. Colour
 * sliders update the preview and hex label.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.LoaiKhachHang;

public partial class PageSuaLoaiKhachHang : ContentPage
{
    clsLoaiKhachHang LoaiKhachHang { get; set; }

    public PageSuaLoaiKhachHang(clsLoaiKhachHang loaiKhachHang)
    {
        // capNhat reads this property, so it is set before the controls are filled.
        LoaiKhachHang = loaiKhachHang;
        InitializeComponent();
        capNhat();
    }

    private void capNhat()
    {
        txtTenLoaiKhacHang.Text = LoaiKhachHang.TenLoai;
        lblMaMau.Text = LoaiKhachHang.Mau;
        chkMacDinh.IsChecked = LoaiKhachHang.MacDinh;
        CapNhatMau(Color.FromArgb(LoaiKhachHang.Mau));
    }
    private async void btnSua_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(txtTenLoaiKhacHang.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenLoaiKhachHang"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            return;
        }
        // Trimmed names are compared with each other type's name, but this record's own id is
        // skipped, so keeping the current name passes.
        if (App.lstLoaiKhachHang.Any(x => x.TenLoai == txtTenLoaiKhacHang.Text.Trim() && x.id != LoaiKhachHang.id))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["TenLoaiKhachHangDaCo"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            return;
        }
        // The edits are written into the object that was passed in, so the caller's copy changes
        // too.
        LoaiKhachHang.TenLoai = txtTenLoaiKhacHang.Text.Trim();
        LoaiKhachHang.Mau = lblMaMau.Text;
        LoaiKhachHang.MacDinh = chkMacDinh.IsChecked;
        App.dt.ThemHoacSuaLoaiKhachHang(LoaiKhachHang);
        // This keeps a single default: if A is the default and B is saved as default, A is set to
        // false and saved again.
        if (LoaiKhachHang.MacDinh)
        {
            foreach (var item in App.lstLoaiKhachHang)
            {
                if (item.MacDinh && item.id != LoaiKhachHang.id)
                {
                    item.MacDinh = false;
                    App.dt.ThemHoacSuaLoaiKhachHang(item);
                }
            }
        }
        await Navigation.PopAsync();
    }
    private void CapNhatMau(Microsoft.Maui.Graphics.Color color)
    {
        BoxView.Color = color;
        // Each colour channel runs from 0 to 1, so it is scaled to 0–255 and truncated; 0.5
        // becomes 127.
        sldRed.Value = (int)(color.Red * 255);
        sldBlue.Value = (int)(color.Blue * 255);
        sldGreen.Value = (int)(color.Green * 255);
        lblMaMau.Text = color.ToArgbHex();
    }

    private void ThayDoiMau(object sender, ValueChangedEventArgs e)
    {
        // The slider values are scaled back to 0–1, and FromRgb makes the colour fully opaque.
        var color = Microsoft.Maui.Graphics.Color.FromRgb(sldRed.Value / 255, sldGreen.Value / 255, sldBlue.Value / 255);
        BoxView.Color = color;
        lblMaMau.Text = color.ToArgbHex();

    }
}
