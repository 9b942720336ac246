/*
 * Shows the shared App.lstTangGiamDonHang list and lets the user add, edit or delete entries.
 * Adding and editing happen on separate pushed pages, while deletion happens here after a
 * confirmation. The count label is not bound to the list, so CapNhat must run after every change.
 * Context-menu items reuse the button handlers by setting the selection first.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.TangGiamDonHang;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages;

public partial class PageQuanLyTangGiamDonHang : ContentPage
{
    public PageQuanLyTangGiamDonHang()
    {
        InitializeComponent();

        // The list is bound directly, but the count label is only set through CapNhat.
        lwTangGiamDonHang.ItemsSource = App.lstTangGiamDonHang;
        CapNhat();
    }

    void CapNhat()
    {
        lblSoLuong.Text = App.lstTangGiamDonHang.Count.ToString("n0");
    }

    private async void btnThem_Click(object sender, EventArgs e)
    {
        PageThemTangGiamDonHang frm = new();
        // The add page raises this event after adding an entry, so the count refreshes and the
        // view scrolls to item index 0.
        frm.ThemTangGiamDonHang += (s, a) =>
        {
            CapNhat();
            lwTangGiamDonHang.ScrollTo(0, -1, ScrollToPosition.Start);
        };

        await Navigation.PushAsync(frm);
    }

    private async void btnSua_Click(object sender, EventArgs e)
    {
        if (lwTangGiamDonHang.SelectedItem != null)
        {
            PageSuaTangGiamDonHang frm = new((clsTangGiamDonHang)lwTangGiamDonHang.SelectedItem);

            await Navigation.PushAsync(frm);
        }
        else
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanSua");
        }
    }

    private async void btnXoa_Click(object sender, EventArgs e)
    {
        if(lwTangGiamDonHang.SelectedItem != null)
        {
            clsTangGiamDonHang selected = (clsTangGiamDonHang)lwTangGiamDonHang.SelectedItem;
            if (await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["XoaDoiTuongHaiCham"].ToString() + selected.TenKhoangTangGiam + ". " + mdlGlobals.DaNgonNgu["DuLieuLienQuanBiXoaTheo"].ToString()))
            {
                // The stored record is deleted before the in-memory entry, so if this await
                // throws, the list keeps the entry.
                await App.dt.XoaTangGiamDonHang(selected.id);

                App.lstTangGiamDonHang.Remove(selected);

                // The removed entry's name is cleared from the selection label.
                lblDangChon.Text = "...";
                CapNhat();
            }
        }
        else
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanXoa");
        }
    }

    private void mnSua_Clicked(object sender, EventArgs e)
    {
        clsTangGiamDonHang selected = (clsTangGiamDonHang)((MenuItem)sender).BindingContext;
        lwTangGiamDonHang.SelectedItem = selected;
        // btnSua_Click reads the selection, not its arguments, so passing null for both is enough.
        btnSua_Click(null, null);
    }

    private void mnXoa_Clicked(object sender, EventArgs e)
    {
        clsTangGiamDonHang selected = (clsTangGiamDonHang)((MenuItem)sender).BindingContext;
        lwTangGiamDonHang.SelectedItem = selected;
        btnXoa_Click(null, null);
    }

    private void lwTangGiamDonHang_Selected(object sender, SelectionChangedEventArgs e)
    {
        // An empty selection disables the edit and delete buttons and resets the label.
        if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
        {
            btnXoa.IsEnabled = true;
            btnSua.IsEnabled = true;
            clsTangGiamDonHang selected = (clsTangGiamDonHang)e.CurrentSelection[0];
            lblDangChon.Text = selected.TenKhoangTangGiam;
        }
        else
        {
            btnXoa.IsEnabled = false;
            btnSua.IsEnabled = false;
            lblDangChon.Text = "...";
        }
    }

    private void refMain_Refreshing(object sender, EventArgs e)
    {
        // Refreshing only recounts the list, then clears IsRefreshing so the spinner stops.
        lblSoLuong.Text = App.lstTangGiamDonHang.Count.ToString("n0");
        refMain.IsRefreshing = false;
    }
}
