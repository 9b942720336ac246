/*
 * Shows an update notice popup. The constructor fills labels with the installed version and with
 * the new version and update text from the given clsUpdater, and stores the first installer file
 * path in the download button's ClassId. Both click handlers pass a link to mdlGlobals.MoLink and
 * show any non-empty string it returns as a short toast.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;
using FFImageLoading.Maui;
using FacebookLivePrinter.Resources.Languages;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System;


namespace FacebookLivePrinter.Pages.NghiepVu;

public partial class PopupThongBaoCapNhat : CommunityToolkit.Maui.Views.Popup
{
    public PopupThongBaoCapNhat(clsUpdater NoiDungCapNhat)
    {
        InitializeComponent();


        lblPhienBanHienTai.Text = AppInfo.Current.VersionString;
        lblPhienBanMoi.Text = NoiDungCapNhat.NewVersion;
        lblNoiDungCapNhat.Text = NoiDungCapNhat.UpdateContent;

        // Only the first FileUpdater entry is used; when the list is null or empty, ClassId is
        // left unchanged here, and the download handler's null check decides whether anything
        // opens.
        if (NoiDungCapNhat.FileUpdater != null && NoiDungCapNhat.FileUpdater.Count > 0)
        {
            btnTaiFileCaiDat.ClassId = NoiDungCapNhat.FileUpdater[0].FilePath;
        }
    }
    private void btnVaoKhoUngDung_Clicked(object sender, EventArgs e)
    {
        string link;
        // Android gets a Play Store link built from the app's package name; every other platform
        // gets the fixed App Store link.
        if (DeviceInfo.Current.Platform == DevicePlatform.Android)
        {
            link = "https://play.google.com/store/apps/details?id="+ AppInfo.Current.PackageName;
        }else
        {
            link = "https://apps.apple.com/app/idYOUR_APP_STORE_ID";
        }
        var copiedText = mdlGlobals.MoLink(link);
        if (!string.IsNullOrEmpty(copiedText))
        {
            var toast = Toast.Make(copiedText, CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
            toast.Show();
        }
    }

    private void btnTaiFileCaiDat_Clicked(object sender, EventArgs e)
    {
        // The path set in the constructor comes back through the sender's ClassId rather than a
        // field.
        var button = sender as Button;
        var downloadLink = button?.ClassId;
        if (downloadLink != null) {

            var copiedText = mdlGlobals.MoLink(downloadLink);

            if (!string.IsNullOrEmpty(copiedText))
            {
                var toast = Toast.Make(copiedText, CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
                toast.Show();
            }
        }
    }
}
