/*
 * Backs the order list page. Changing the search text, pulling to refresh, pressing search,
 * receiving a new advanced filter or deleting orders all run TimKiem. TimKiem queries orders by
 * the text and filter fields, replaces the list source and the count label, and reapplies the
 * selection-dependent button state. The remaining handlers act on the selection or the current
 * results: add an order for a chosen customer, edit, sell, delete, export to Excel and share, or
 * open the action menu.
 */
using System.Windows.Input;
using ClosedXML.Excel;
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.DonHang;

namespace FacebookLivePrinter.Pages;

// The order list: the controls that InitializeComponent (PageQuanLyDonHang.GiaoDien.cs) builds, the
// search with its advanced filter, and the toolbar and menu handlers.
public partial class PageQuanLyDonHang
{
    Button btnThem, btnSua, btnBanHang, btnXoa, btnXuatExcel;
    Entry txtTimKiem;
    ImageButton btnXoaTimKiem, btnTimKiem, btnLocNangCao, btnMenuItem;
    Label lblSoLuong, lblDangChon;
    RefreshView refMain;
    CollectionView lwDonHang;

    /// <summary>
    /// The last search result. The Excel export writes this list, so the file matches what the list
    /// shows.
    /// </summary>
    List<clsViewDonHang> danhSachDonHang = new();
    /// <summary>
    /// The current advanced filter; it is replaced as a whole when the filter page reports a
    /// change.
    /// </summary>
    FilterOptions boLoc = new();
    public ICommand TimKiemCommand => new Command(TimKiem);

    private sealed partial class MauDonHang
    {
        public PageQuanLyDonHang root;
    }

    object TaoGiaoDienDonHang() => new MauDonHang { root = this }.LoadDataTemplate();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        BindingContext = this;
        // Rerunning the search on each appearance picks up orders changed on pages pushed from
        // here.
        TimKiem();
    }

    /// <summary>The orders matching the search box and the advanced filter.</summary>
    void TimKiem()
    {
        // A null search box is passed as an empty string.
        danhSachDonHang = App.dt.TimKiemDonHang(txtTimKiem.Text ?? "", boLoc.IdTrangThai, boLoc.TuNgay, boLoc.DenNgay,
            boLoc.IdKhachHang, boLoc.IdDonViGiaoHang, boLoc.IdTaiKhoanDayDon, boLoc.DaDay);
        lwDonHang.ItemsSource = danhSachDonHang;
        lblSoLuong.Text = danhSachDonHang.Count.ToString("n0");
        // Refreshes the buttons and the selection label against the new list. The handler ignores
        // its arguments, so null is passed.
        lwDonHang_SelectionChanged(lwDonHang, null);
    }

    void LoadDanhSachDonHang() => TimKiem();

    /// <summary>
    /// Empty when nothing is selected or SelectedItems is null, so callers can check Count without
    /// a null test.
    /// </summary>
    List<clsViewDonHang> DangChon => lwDonHang.SelectedItems?.Cast<clsViewDonHang>().ToList() ?? new();

    private void lwDonHang_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var chon = DangChon;
        // Edit and sell act on a single order, so they are enabled only when exactly one is
        // selected; delete works on any count above zero.
        btnSua.IsEnabled = btnBanHang.IsEnabled = chon.Count == 1;
        btnXoa.IsEnabled = chon.Count > 0;
        // Shows "..." for none, the order code and customer name for one, and otherwise the count,
        // e.g. 3.
        lblDangChon.Text = chon.Count == 0 ? "..." : chon.Count == 1 ? chon[0].MaDonHang + " " + chon[0].TenKhachHang : chon.Count.ToString("n0");
    }

    private void txtTimKiem_TextChanged(object sender, TextChangedEventArgs e)
    {
        btnXoaTimKiem.IsVisible = !string.IsNullOrEmpty(e.NewTextValue);
        TimKiem();
    }

    /// <summary>
    /// Clearing the text raises TextChanged, which hides this button and reruns the search.
    /// </summary>
    private void btnXoaTimKiem_Clicked(object sender, EventArgs e) => txtTimKiem.Text = "";

    private void btnTimKiem_Clicked(object sender, EventArgs e)
    {
        TimKiem();
        txtTimKiem.Unfocus();
    }

    private void refMain_Refreshing(object sender, EventArgs e)
    {
        TimKiem();
        // The search is synchronous, so the refresh spinner can be stopped right after it.
        refMain.IsRefreshing = false;
    }

    private async void btnLocNangCao_Clicked(object sender, EventArgs e)
    {
        var page = new PageLocDonHang(boLoc);
        page.FilterOptionsChanged += (s, moi) => { boLoc = moi; TimKiem(); };
        await Navigation.PushAsync(page);
    }

    /// <summary>A new order: choose the customer, then sell into the order.</summary>
    private async void btnThem_Click(object sender, EventArgs e)
    {
        var page = new PageChonKhachHang();
        page.KhachHangDuocChon += (s, khach) =>
        {
            // The new order takes status 0 when there is no default status.
            var donHang = new clsDonHang
            {
                NgayTao = DateTime.Now,
                GhiDuLieuLuc = DateTime.Now,
                IdKhachHang = khach.id,
                IdTrangThaiDonHang = App.dt.LayTrangThaiDonHangMacDinh()?.id ?? 0,
            };
            // The chooser closes itself after this event, uncovering the selling page put under it.
            if (App.dt.ThemDonHang(donHang) > 0)
                Navigation.InsertPageBefore(new NghiepVu.BanHang.PageBanHang(donHang), page);
        };
        await Navigation.PushAsync(page);
    }

    private async void btnSua_Click(object sender, EventArgs e)
    {
        if (DangChon.FirstOrDefault() is clsViewDonHang dh)
            await Navigation.PushAsync(new PageSuaDonHang(dh.Id));
    }

    private async void btnBanHang_Click(object sender, EventArgs e)
    {
        if (DangChon.FirstOrDefault() is clsViewDonHang dh)
            await Navigation.PushAsync(new NghiepVu.BanHang.PageBanHang(dh.ToDonHang()));
    }

    private async void btnXoa_Click(object sender, EventArgs e)
    {
        var chon = DangChon;
        if (chon.Count == 0) { await mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanXoa"); return; }
        if (!await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["XoaDoiTuongHaiCham"].ToString() + string.Join(", ", chon.Select(x => x.MaDonHang))))
            return;
        foreach (var dh in chon)
        {
            // Each order is detached from its comments before it is deleted. The list is reloaded
            // once, after all deletions.
            App.dt.GoDonHangRaKhoiBinhLuan(dh.Id);
            App.dt.XoaDonHang(dh.Id);
        }
        TimKiem();
    }

    private async void btnXuatExcel_Click(object sender, EventArgs e)
    {
        using var wb = new XLWorkbook();
        wb.Worksheets.Add(danhSachDonHang.ToDataTable(), "DonHang");
        // Ticks in the file name keep each export distinct within the cache directory.
        var file = Path.Combine(FileSystem.CacheDirectory, $"DonHang_{DateTime.Now.Ticks}.xlsx");
        wb.SaveAs(file);
        await Toast.Make("Đã xuất file Excel thành công!", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
        await Share.Default.RequestAsync(new ShareFileRequest { Title = "Chia sẻ file Excel", File = new ShareFile(file) });
    }

    private async void btnMenuItem_Clicked(object sender, EventArgs e)
    {
        // Each entry carries its kind number twice. The listing order is the display order and
        // differs from the numbers, e.g. 10 sits between 5 and 6.
        var menu = new List<clsMenuQuanLy>
        {
            new(mdlGlobals.DaNgonNgu["BanHang"].ToString(), "", 1, 1),
            new(mdlGlobals.DaNgonNgu["SuaDonHang"].ToString(), "", 2, 2),
            new(mdlGlobals.DaNgonNgu["InDonHang"].ToString() + " (" + mdlGlobals.DaNgonNgu["ChonTatCa"] + ")", "", 3, 3),
            new("Đẩy đơn tự động", "", 4, 4),
            new(mdlGlobals.DaNgonNgu["InDonHang"].ToString(), "", 5, 5),
            new("In phiếu giao hàng", "", 10, 10),
            new(mdlGlobals.DaNgonNgu["TrangThaiDonHang"].ToString(), "", 6, 6),
            new(mdlGlobals.DaNgonNgu["ChonTatCa"].ToString(), "", 7, 7),
            new(mdlGlobals.DaNgonNgu["BoChon"].ToString(), "", 8, 8),
            new("Đẩy đơn tùy chọn", "", 9, 9),
            new("Hủy đơn đã đẩy", "", 11, 11),
        };
        await DisplayPopupMenuContext(menu, mdlGlobals.DaNgonNgu["ChonTacVu"].ToString());
    }
}
