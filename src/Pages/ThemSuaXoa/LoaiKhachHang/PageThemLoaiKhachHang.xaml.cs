/*
 * Collects a name, a default flag and a slider-picked colour for a new customer type, and rejects
 * blank or already-listed names with localized toasts; on success it saves the record, makes it
 * the only default if flagged, lists it first in App.lstLoaiKhachHang, raises ThemLoaiKhachHang
 * and closes the page.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using System;
using System.Linq;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.LoaiKhachHang;

public partial class PageThemLoaiKhachHang : ContentPage
{
    /// <summary>
    /// Invoked without a null check, so a handler must be attached before the add button is
    /// pressed.
    /// </summary>
    public EventHandler<clsLoaiKhachHang> ThemLoaiKhachHang;

    public PageThemLoaiKhachHang()
	{
		InitializeComponent();
        CapNhatMau(Colors.LightYellow);
    }

    private async void btnThem_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtTenLoaiKhachHang.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenLoaiKhachHang"].ToString()).Show();
            return;
        }

        // Compares the trimmed text exactly, so names that differ only in letter case pass.
        if (App.lstLoaiKhachHang.Any(x => x.TenLoai == txtTenLoaiKhachHang.Text.Trim()))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["TenLoaiKhachHangDaCo"].ToString()).Show();
            return;
        }

        clsLoaiKhachHang loaiKhachHang = new()
        {
            TenLoai = txtTenLoaiKhachHang.Text.Trim(),
            MacDinh = chkMacDinh.IsChecked,
            Mau = lblMaMau.Text
        };

        App.dt.ThemHoacSuaLoaiKhachHang(loaiKhachHang);

        if (loaiKhachHang.MacDinh)
        {
            // The new record is not in the list yet, so only the older defaults are cleared and
            // saved again.
            foreach (clsLoaiKhachHang item in App.lstLoaiKhachHang)
            {
                if (item.MacDinh)
                {
                    item.MacDinh = false;
                    App.dt.ThemHoacSuaLoaiKhachHang(item);
                }
            }
        }

        if (App.lstLoaiKhachHang.Count > 0) 
            App.lstLoaiKhachHang.Insert(0, loaiKhachHang);
        else 
            App.lstLoaiKhachHang.Add(loaiKhachHang);

        ThemLoaiKhachHang.Invoke(this, loaiKhachHang);

        await Navigation.PopAsync();
    }

    void CapNhatMau(Color color)
    {
        BoxView.Color = color;

        sldRed.Value = (int)(color.Red * 255);
        sldBlue.Value = (int)(color.Blue * 255);
        sldGreen.Value = (int)(color.Green * 255);
    }

    private void ThayDoiMau(object sender, ValueChangedEventArgs e)
    {
        // Slider values are divided by 255 to give 0–1 channels; for example, red 255 and green
        // 128 give 1 and about 0.502.
        Color color = Color.FromRgb(sldRed.Value / 255, sldGreen.Value / 255, sldBlue.Value / 255);

        BoxView.Color = color;

        lblMaMau.Text = color.ToArgbHex(false);
    }
}
