/*
 * Shows a log collection passed in by the caller in a list popup and lets the user share it, copy
 * it, clear it or close the popup. The popup keeps the caller's collection itself, not a copy, so
 * clearing here empties the caller's log too.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using System.Collections.ObjectModel;

namespace FacebookLivePrinter.Pages.NghiepVu;

public partial class PopupXemLog : CommunityToolkit.Maui.Views.Popup
{
	ObservableCollection<clsLog> LstLog;
	public PopupXemLog(ObservableCollection<clsLog> lstLog)
	{
		InitializeComponent();
		LstLog = lstLog;
		// Because the source is an ObservableCollection, later additions or a Clear appear in the
		// list without rebinding.
		clvLog.ItemsSource = lstLog;

	}
    private async void bntShare_Clicked(object sender, EventArgs e)
    {
        if (LstLog != null && LstLog.Count > 0)
        {
            // Each line is "time date: indent text"; " ".PadRight(n) gives n spaces, but never
            // fewer than one, so ThucVao 3 gives three spaces and 0 gives one.
            var arrsLogs = LstLog.Select(itm => $"{itm.ThoiGian:HH:mm:ss dd/MM}: {" ".PadRight(itm.ThucVao)}{itm.NoiDung}").ToArray();
            await Share.Default.RequestAsync(new ShareTextRequest
            {
                Text = string.Join("\n",arrsLogs),
                Title = "Share Log"
            });
        }
    }

    private void btnCopy_Clicked(object sender, EventArgs e)
    {
        if (LstLog != null && LstLog.Count > 0)
        {
            var arrsLogs = LstLog.Select(itm => $"{itm.ThoiGian:HH:mm:ss dd/MM}: {" ".PadRight(itm.ThucVao)}{itm.NoiDung}").ToArray();
            var text = string.Join("\n", arrsLogs);
            try
            {
                Clipboard.SetTextAsync(text);
            }
            catch (Exception ex)
            {
                // The exception message follows a localized prefix looked up in
                // mdlGlobals.DaNgonNgu.
                Toast.Make($"{mdlGlobals.DaNgonNgu["GapLoiHaiCham"].ToString()}" + ex.Message).Show();
            }
        }
    }

    private void btnXoa_Clicked(object sender, EventArgs e)
    {
        if (LstLog != null && LstLog.Count > 0)
        {
            // Clearing the shared collection also empties the bound list on screen.
            LstLog.Clear();
        }
    }

    private void btDong_Clicked(object sender, EventArgs e)
    {
        this.CloseAsync();
    }
}
