/*
 * Shows a renewal notice popup whose text and two links come from a clsThongBaoGiaHan. The
 * constructor stores the renewal and contact links in each button's ClassId. The two click
 * handlers differ only in the button: each reads ClassId back from the sender, opens it through
 * mdlGlobals.MoLink, and toasts any non-empty string that call returns.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FFImageLoading.Maui;
using System;
using FacebookLivePrinter.Resources.Languages;
namespace FacebookLivePrinter.Pages.NghiepVu;

public partial class PopupThongBaoGiaHan : CommunityToolkit.Maui.Views.Popup
{
    public PopupThongBaoGiaHan(clsThongBaoGiaHan GiaHan)
    {
        InitializeComponent();
        lblThongBao.Text = GiaHan.ThongBao;
        btnLienHe.ClassId = GiaHan.LinkLienHe;
        btnGiaHanNgay.ClassId = GiaHan.LinkGiaHan;
    }

    private void btnGiaHanNgay_Clicked(object sender, EventArgs e)
    {
        // A null ClassId, as when LinkGiaHan was null, makes the click do nothing.
        var button = sender as Button;
        var downloadLink = button?.ClassId;
        if (downloadLink != null)
        {
            var copiedText = mdlGlobals.MoLink(downloadLink);
            if (!string.IsNullOrEmpty(copiedText))
            {
                var toast = Toast.Make(copiedText, CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
                toast.Show();
            }
        }
    }
    private void btnLienHe_Clicked(object sender, EventArgs e)
    {
        var button = sender as Button;
        var downloadLink = button?.ClassId;
        if (downloadLink != null)
        {
            var copiedText = mdlGlobals.MoLink(downloadLink);
            if (!string.IsNullOrEmpty(copiedText))
            {
                var toast = Toast.Make(copiedText, CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
                toast.Show();
            }
        }
    }
}
