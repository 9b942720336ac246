/*
 * A page that lists the shared App.lstDinhDangIn entries, shows how many there are, and lets the
 * user edit, reorder or reset them. Moving an entry swaps its SoThuTu with the neighbouring entry
 * and saves both through App.dt.ThemHoacSuaDinhDangIn. It then rebuilds the collection sorted by
 * SoThuTu and rebinds the list. The current selection sets the label text and enables the edit and
 * move buttons. Reset asks for confirmation, deletes each stored entry by id, calls
 * mdlGlobals.BoSungDinhDangIn and rebinds.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages;
public partial class PageQuanLyDinhDangIn : ContentPage
{
    public PageQuanLyDinhDangIn()
    {
        InitializeComponent();
        // The move handlers replace App.lstDinhDangIn with a new collection, so they must assign
        // ItemsSource again or the list keeps showing the old one.
        lwDinhDangIn.ItemsSource = App.lstDinhDangIn;
        capNhat();
    }
    private void capNhat()
    {
        // The "n0" format adds digit grouping and no decimals, so 1200 shows as "1,200" under an
        // English culture.
        lblSoLuong.Text = App.lstDinhDangIn.Count.ToString("n0");
    }
    private async void btnSua_Click(object sender, EventArgs e)
    {
        // With no selection, the user sees a localized notice instead of the edit page.
        if (lwDinhDangIn.SelectedItem != null)
        {
            ThemSuaXoa.DinhDangIn.PageSuaDinhDangIn pageSuaDinhDangIn = new(
            (clsDinhDangIn)lwDinhDangIn.SelectedItem);
            await Navigation.PushAsync(pageSuaDinhDangIn);
        }
        else
        {
            await mdlGlobals.ThongBao(this,
            mdlGlobals.DaNgonNgu["VuiLongChonDoiTuongCanSua"].ToString(),
                "OK");
        }
    }
    private void lwDinhDangIn_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection != null)
        {
            // The label changes only when something is selected, but the three buttons are enabled
            // whenever CurrentSelection is not null.
            if (e.CurrentSelection.Count > 0)
                lblDangChon.Text = mdlGlobals.DaNgonNgu["DongThuHaiCham"].ToString()
                    + ((clsDinhDangIn)e.CurrentSelection[0]).SoThuTu;
            btnSua.IsEnabled = true;
            btnLen.IsEnabled = true;
            btnXuong.IsEnabled = true;
        }
        else
        {
            lblDangChon.Text = "...";
            btnSua.IsEnabled = false;
            btnLen.IsEnabled = false;
            btnXuong.IsEnabled = false;
        }
    }

    private void refMain_Refreshing(object sender, EventArgs e)
    {
        // A pull-to-refresh reloads nothing and only stops the refresh indicator.
        refMain.IsRefreshing = false;
    }

    private void btnLen_Click(object sender, EventArgs e)
    {
        if (lwDinhDangIn.SelectedItem != null)
        {
            clsDinhDangIn DinhDangIn = (clsDinhDangIn)lwDinhDangIn.SelectedItem;
            // Position 1 is the top. Moving up swaps numbers with the entry at SoThuTu - 1, so if
            // 3 is selected, the entry at 2 becomes 3, the selected entry becomes 2, and both are
            // saved.
            if (DinhDangIn.SoThuTu > 1)
            {
                clsDinhDangIn dinhDanginCu = App.lstDinhDangIn.FirstOrDefault(x => x.SoThuTu == DinhDangIn.SoThuTu - 1);
                // If no entry holds the number above, only the selected entry is renumbered.
                if (dinhDanginCu != null)
                {
                    dinhDanginCu.SoThuTu += 1;
                    App.dt.ThemHoacSuaDinhDangIn(dinhDanginCu);
                }
                DinhDangIn.SoThuTu -= 1;
                App.dt.ThemHoacSuaDinhDangIn(DinhDangIn);
                // The list is re-sorted so its order follows the new numbers. The item is then
                // reselected and scrolled into view so it stays in focus.
                App.lstDinhDangIn = new ObservableCollection<clsDinhDangIn>(App.lstDinhDangIn.ToList().OrderBy(x => x.SoThuTu));
                lwDinhDangIn.ItemsSource = App.lstDinhDangIn;
                lwDinhDangIn.SelectedItem = DinhDangIn;
                lwDinhDangIn.ScrollTo(DinhDangIn, null, ScrollToPosition.MakeVisible, false);
                lblDangChon.Text = mdlGlobals.DaNgonNgu["DongThuHaiCham"].ToString()
                    + DinhDangIn.SoThuTu;
            }
            else
            {
                Toast.Make(mdlGlobals.DaNgonNgu["NoiDungDangInXepDau"].ToString(),
                    ToastDuration.Short, 14).Show();
            }
        }
    }

    private void btnXuong_Click(object sender, EventArgs e)
    {
        if (lwDinhDangIn.SelectedItem != null)
        {
            clsDinhDangIn DinhDangIn = (clsDinhDangIn)lwDinhDangIn.SelectedItem;
            // Count is treated as the last position, so with 5 entries the entry numbered 5 cannot
            // move down and a toast is shown instead.
            if (DinhDangIn.SoThuTu < App.lstDinhDangIn.Count)
            {
                clsDinhDangIn dinhDanginCu = App.lstDinhDangIn.FirstOrDefault(x => x.SoThuTu == DinhDangIn.SoThuTu + 1);
                if (dinhDanginCu != null)
                {
                    dinhDanginCu.SoThuTu -= 1;
                    App.dt.ThemHoacSuaDinhDangIn(dinhDanginCu);
                }
                DinhDangIn.SoThuTu += 1;
                App.dt.ThemHoacSuaDinhDangIn(DinhDangIn);
                App.lstDinhDangIn = new ObservableCollection<clsDinhDangIn>(App.lstDinhDangIn.ToList().OrderBy(x => x.SoThuTu));
                lwDinhDangIn.ItemsSource = App.lstDinhDangIn;
                lwDinhDangIn.SelectedItem = DinhDangIn;
                lwDinhDangIn.ScrollTo(DinhDangIn, null, ScrollToPosition.MakeVisible, false);
                lblDangChon.Text = mdlGlobals.DaNgonNgu["DongThuHaiCham"].ToString()
                    + DinhDangIn.SoThuTu;
            }
            else
            {
                Toast.Make(mdlGlobals.DaNgonNgu["NoiDungDangInXepCuoi"].ToString(),
                    ToastDuration.Short, 14).Show();
            }
        }
    }

    private async void btnDatMacDinh_Click(object sender, EventArgs e)
    {
        if (await mdlGlobals.ThongBaoCauHoi(this,
            mdlGlobals.DaNgonNgu["CaiDatDinhDangInVeMacDinh"].ToString()))
        {
            // The deletes are awaited one by one, so all of them finish before
            // mdlGlobals.BoSungDinhDangIn runs.
            foreach (clsDinhDangIn DinhDanginCu in App.lstDinhDangIn)
            {
                await App.dt.XoaDinhDangIn(DinhDanginCu.id);
            }
            mdlGlobals.BoSungDinhDangIn();
            // Rebinding the list and calling capNhat make the list and the count label show the
            // collection as it is after the reset.
            lwDinhDangIn.ItemsSource = App.lstDinhDangIn;
            capNhat();
        }
    }
}
