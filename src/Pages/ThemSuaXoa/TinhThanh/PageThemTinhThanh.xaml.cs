/*
 * Adds one clsTinhThanh record from a form. Tapping the button checks that the name, short name
 * and code are filled in, and that neither the code nor the name is already in App.lstTinhThanh.
 * It then builds the record from the trimmed inputs, saves it through App.dt, raises ThemTinhThanh
 * and closes the page.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using Microsoft.Maui.Platform;
using System;
using System.Linq;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TinhThanh;

public partial class PageThemTinhThanh : ContentPage
{
    /// <summary>
    /// Subscribers receive the new record only after App.dt has saved it.
    /// </summary>
    public EventHandler<clsTinhThanh> ThemTinhThanh;
    public PageThemTinhThanh()
    {
        InitializeComponent();
    }

    private async void btnThem_Clicked(object sender, EventArgs e)
    {
        // A failed check shows a short toast with text looked up in mdlGlobals.DaNgonNgu and stops
        // without saving.
        if(string.IsNullOrEmpty(txtTenTinhThanh.Text))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenTinhThanh"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        if (string.IsNullOrEmpty(txtTenTinhThanhNganGon.Text))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenTinhThanNganGon"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        if (string.IsNullOrEmpty(txtMaTinhThanh.Text))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapMaTinhThanh"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        // The match is an exact, case-sensitive comparison of the trimmed input with each stored
        // Ma.
        if (App.lstTinhThanh.Any(x => x.Ma == txtMaTinhThanh.Text.Trim()))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["MaTinhThanhDaCo"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        if (App.lstTinhThanh.Any(x => x.Ten == txtTenTinhThanh.Text.Trim()))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["TinhThanhDaCo"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        if (App.lstTinhThanh.Any(x => x.Ma == txtMaTinhThanh.Text.Trim()))
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make(mdlGlobals.DaNgonNgu["MaTinhThanhDaCo"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }
        clsTinhThanh tinhThanh = new clsTinhThanh();
        tinhThanh.Ten = txtTenTinhThanh.Text.Trim();
        tinhThanh.TenNganGon = txtTenTinhThanhNganGon.Text.Trim();
        // TenKhongDau is derived from the trimmed name, not from the raw field text.
        tinhThanh.TenKhongDau = mdlGlobals.BoDauTiengViet(tinhThanh.Ten);
        tinhThanh.Ma = txtMaTinhThanh.Text.Trim();
        // MaGHN and TenJT are optional and are stored as typed, without trimming.
        tinhThanh.MaGHN = txtMaGHN.Text;
        tinhThanh.TenJT = txtTenJT.Text;
        App.dt.ThemTinhThanh(tinhThanh);
        ThemTinhThanh(this, tinhThanh);
       await Navigation.PopAsync();
    }

    private void txtTenTinhThanh_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Every edit to the full name overwrites the short name, so the short name should be
        // changed only after the full name is final.
        txtTenTinhThanhNganGon.Text = txtTenTinhThanh.Text;
    }
}
