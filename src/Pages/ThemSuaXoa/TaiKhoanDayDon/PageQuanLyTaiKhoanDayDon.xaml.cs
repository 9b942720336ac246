/*
 * Shows the clsTaiKhoanDayDon records that belong to the donViGiaoHang passed in, fetched from
 * App.dt by its id. The list is reloaded when the page is built, each time it appears, on
 * pull-to-refresh and after a delete. Add and edit open separate pages, and the reload on return
 * shows their changes. Selecting a row fills lblDangChon and enables the edit and delete buttons.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoanDayDon;

public partial class PageQuanLyTaiKhoanDayDon : ContentPage
{
    /// <summary>
    /// Replaced on each reload and set as the ItemsSource, so the view shows the latest fetched
    /// list.
    /// </summary>
    private List<clsTaiKhoanDayDon> danhSachTaiKhoan;
    private readonly clsDonViGiaoHang donViGiaoHang;

    public PageQuanLyTaiKhoanDayDon(clsDonViGiaoHang donViGiaoHang)
    {
        InitializeComponent();
        this.donViGiaoHang = donViGiaoHang;
        Title = $"{mdlGlobals.DaNgonNgu["QuanLyTaiKhoanDayDon"]} - {donViGiaoHang.TenRutGon}";
        LoadDanhSachTaiKhoan();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Picks up changes made on the pushed add or edit pages after navigating back; together
        // with the constructor, the first display queries twice.
        LoadDanhSachTaiKhoan();
    }

    private void LoadDanhSachTaiKhoan()
    {
        danhSachTaiKhoan = App.dt.LayDanhSachTaiKhoanDayDonTheoIDDonViGiaoHang(donViGiaoHang.id);
        lwTaiKhoanDayDon.ItemsSource = danhSachTaiKhoan;
        // "n0" gives whole numbers with group separators, so 1234 shows as "1,234" in cultures
        // using commas.
        lblSoLuong.Text = danhSachTaiKhoan.Count.ToString("n0");
    }

    private async void btnThem_Click(object sender, EventArgs e)
    {
        var pageThem = new PageThemTaiKhoanDayDon(donViGiaoHang);
        await Navigation.PushAsync(pageThem);
    }

    private async void btnSua_Click(object sender, EventArgs e)
    {
        if (lwTaiKhoanDayDon.SelectedItem != null)
        {
            // The cast holds because the ItemsSource is always danhSachTaiKhoan.
            var selected = (clsTaiKhoanDayDon)lwTaiKhoanDayDon.SelectedItem;
            var pageSua = new PageSuaTaiKhoanDayDon(donViGiaoHang, selected);
            await Navigation.PushAsync(pageSua);
        }
        else
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonDoiTuongCanSua"].ToString(), duration: CommunityToolkit.Maui.Core.ToastDuration.Short, textSize: 14).Show();
        }
    }

    private async void btnXoa_Click(object sender, EventArgs e)
    {
        if (lwTaiKhoanDayDon.SelectedItem != null)
        {
            var taiKhoan = (clsTaiKhoanDayDon)lwTaiKhoanDayDon.SelectedItem;
            if (await DisplayAlertAsync(
                mdlGlobals.DaNgonNgu["ThongBao"].ToString(),
                string.Format(mdlGlobals.DaNgonNgu["XacNhanXoaTaiKhoan"].ToString(), taiKhoan.Ten),
                mdlGlobals.DaNgonNgu["Co"].ToString(),
                mdlGlobals.DaNgonNgu["Khong"].ToString()))
            {
                // Only a true result reloads and resets the selection; on false the list stays
                // unchanged.
                if (await App.dt.XoaTaiKhoanDayDon(taiKhoan.id))
                {
                    LoadDanhSachTaiKhoan();
                    // Matches the no-selection state of SelectionChanged, since the deleted row is
                    // gone.
                    lblDangChon.Text = "...";
                    btnSua.IsEnabled = false;
                    btnXoa.IsEnabled = false;
                    await Toast.Make(mdlGlobals.DaNgonNgu["XoaThanhCong"].ToString(), duration: CommunityToolkit.Maui.Core.ToastDuration.Short, textSize: 14).Show();
                }
                else
                {
                    await Toast.Make(mdlGlobals.DaNgonNgu["XoaThatBai"].ToString(), duration: CommunityToolkit.Maui.Core.ToastDuration.Short, textSize: 14).Show();
                }
            }
        }
        else
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonDoiTuongCanXoa"].ToString(), duration: CommunityToolkit.Maui.Core.ToastDuration.Short, textSize: 14).Show();
        }
    }

    private void lwTaiKhoanDayDon_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
        {
            // With several items selected, only the first is shown.
            var selected = (clsTaiKhoanDayDon)e.CurrentSelection[0];
            lblDangChon.Text = selected.Ten;
            btnSua.IsEnabled = true;
            btnXoa.IsEnabled = true;
        }
        else
        {
            lblDangChon.Text = "...";
            btnSua.IsEnabled = false;
            btnXoa.IsEnabled = false;
        }
    }

    private void refMain_Refreshing(object sender, EventArgs e)
    {
        LoadDanhSachTaiKhoan();
        // The load is synchronous, so the refresh spinner stops once the query returns.
        refMain.IsRefreshing = false;
    }
}
