/*
 * Lists livestream sessions in a picker; choosing one opens that session's link, then closes the
 * popup.
 */
using CommunityToolkit.Maui.Views;
using FacebookLivePrinter.Models;
using System.Collections.Generic;

namespace FacebookLivePrinter.Pages.NghiepVu;

public partial class PopupChonLanLivestream : Popup
{
    public PopupChonLanLivestream(List<clsLanLivestream> lst)
    {
        InitializeComponent();
        pickerLanLivestream.ItemsSource = lst;
    }

    /// <summary>
    /// Xử lý sự kiện khi chọn lần Livestream khác
    /// </summary>
    private async void pickerLanLivestream_SelectedIndexChanged(object sender, EventArgs e)
    {
        // With no selected item, nothing is opened and the popup stays open.
        if (pickerLanLivestream.SelectedItem != null)
        {
            mdlGlobals.MoLink(((clsLanLivestream)pickerLanLivestream.SelectedItem).Link);
            // Closing comes after MoLink, so the link is already opened.
            await CloseAsync();
        }
    }    
}
