/*
 * Drives the sales pages of the Quản lý tab through their real buttons and entries, then checks
 * the results on screen and through App.dt and the App lists. SalesMenu reaches PageQuanLyBanHang
 * from the Quản lý list, and the first two tests work from there; the other three push their list
 * page straight onto the Shell stack. Every test does its UI work inside app.OnUi and waits with
 * app.Until. Each test pops what it pushed and clears any search it typed, because
 * App.lstLoaiMatHang and the other App lists hold the result of the last search and later tests
 * read them.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages;
using FacebookLivePrinter.Pages.NghiepVu;
using Xunit;

namespace FacebookLivePrinter.Tests;

/// <summary>
/// Putting this class in the App collection alongside ManagementTests means xUnit runs these
/// classes one after the other rather than in parallel, so they never share the Shell and the App
/// lists at the same moment.
/// </summary>
[Collection("App")]
public class GoodsTests(AppFixture app)
{
    async Task<PageQuanLyBanHang> SalesMenu()
    {
        // The Shell is routed to PageLivestream and then to PageQuanLy. lwQuanLy is then looked up
        // on whatever page Shell shows, with no wait for PageQuanLy in between, unlike Open in
        // ManagementTests.
        await app.OnUi(() => Shell.Current.GoToAsync("///PageLivestream"));
        await app.OnUi(() => Shell.Current.GoToAsync("///PageQuanLy"));
        await app.OnUi(() =>
        {
            var lw = Shell.Current.CurrentPage.Find<ListView>("lwQuanLy");
            // The row is found by its TheLoai rather than by position, so a change in menu order
            // still taps the entry of kind 10. That entry is the one the next wait expects to open
            // PageQuanLyBanHang.
            lw.NotifyRowTapped(((IEnumerable<clsMenuQuanLy>)lw.ItemsSource).ToList().FindIndex(x => x.TheLoai == 10), null);
        });
        await app.Until(() => app.CurrentPage is PageQuanLyBanHang);
        // The page is read back only after it has become current, and the cast to
        // PageQuanLyBanHang is done inside app.OnUi like every other UI read here.
        return await app.OnUi(() => Task.FromResult((PageQuanLyBanHang)app.CurrentPage));
    }

    /// <summary>
    /// Kinds 1 to 8 of lwBanHang are each tapped, and each must open the page type mapped to it in
    /// expected. After each tap the page is popped before the next kind is tried.
    /// </summary>
    [Fact]
    public async Task The_sales_menu_opens_each_list()
    {
        var menu = await SalesMenu();
        var expected = new Dictionary<int, Type>
        {
            [1] = typeof(PageQuanLyDonHang), [2] = typeof(PageQuanLyTrangThaiDonHang), [3] = typeof(PageQuanLyTangGiamDonHang),
            [4] = typeof(Pages.ThemSuaXoa.DonViGiaoHang.PageQuanLyDonViGiaoHang), [5] = typeof(Pages.ThemSuaXoa.MatHang.PageQuanLyMatHang),
            [6] = typeof(PageQuanLyNhanMatHang), [7] = typeof(Pages.ThemSuaXoa.LoaiMatHang.PageQuanLyLoaiMatHang), [8] = typeof(Pages.ThemSuaXoa.TenMatHang.PageQuanLyTenMatHang),
        };
        foreach (var (kind, type) in expected)
        {
            await app.OnUi(() =>
            {
                var lw = menu.Find<ListView>("lwBanHang");
                lw.NotifyRowTapped(((IEnumerable<clsMenuQuanLy>)lw.ItemsSource).ToList().FindIndex(x => x.TheLoai == kind), null);
            });
            await app.Until(() => app.CurrentPage.GetType() == type);
            await app.OnUi(() => app.CurrentPage.Navigation.PopAsync());
            // Waiting for menu to be current again before the next kind makes every pass of the
            // loop start from the same sales page.
            await app.Until(() => app.CurrentPage == menu);
        }
        // The sales menu is popped too, so the next test starts again from the Quản lý list.
        await app.OnUi(() => menu.Navigation.PopAsync());
    }

    /// <summary>
    /// The first part selects the seeded type MẶC ĐỊNH and clicks btnXoa. The first log entry after
    /// that must be the alert refusing the delete, and App.dt.LayLoaiMatHang must still find the
    /// type by its id.
    /// </summary>
    [Fact]
    public async Task An_item_type_in_use_is_not_deleted_and_a_code_or_name_hidden_by_a_search_is_still_taken()
    {
        var menu = await SalesMenu();
        await app.OnUi(() =>
        {
            var lw = menu.Find<ListView>("lwBanHang");
            lw.NotifyRowTapped(((IEnumerable<clsMenuQuanLy>)lw.ItemsSource).ToList().FindIndex(x => x.TheLoai == 7), null);
        });
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.LoaiMatHang.PageQuanLyLoaiMatHang);
        var page = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        // log is captured just before the click, and log()[0] is then read as the first entry
        // produced after it.
        var log = app.LogFromNow();
        var loai = App.lstLoaiMatHang.Single(x => x.TenLoai == "MẶC ĐỊNH");
        await app.OnUi(() => { page.Find<CollectionView>("lwLoaiMatHang").SelectedItem = loai; page.Find<Button>("btnXoa").SendClicked(); });
        await app.Until(() => log().Any(l => l.StartsWith("alert")));
        Assert.Contains("Không thể xóa loại mặt hàng: MẶC ĐỊNH", log()[0]);
        Assert.NotNull(App.dt.LayLoaiMatHang(loai.id));

        // with a search hiding MẶC ĐỊNH (code MD), its code and name are still taken
        await app.OnUi(() => { page.Find<Button>("btnThem").SendClicked(); return Task.CompletedTask; });
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.LoaiMatHang.PageThemLoaiMatHang);
        var them = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        // A second type, GD and GIA DỤNG, is added so that the search below leaves exactly one
        // row, with MẶC ĐỊNH filtered out.
        await app.OnUi(() => { them.Find<Entry>("txtMaLoai").Text = "GD"; them.Find<Entry>("txtTenLoai").Text = "GIA DỤNG"; them.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => app.CurrentPage == page);
        await app.OnUi(() => page.Find<Entry>("txtTimKiem").Text = "gia dụng");
        // The test also waits for trmTimKiemCham to stop, so the next click does not land while
        // that timer is still pending.
        await app.Until(() => App.lstLoaiMatHang.Count == 1 && !page.Field<IDispatcherTimer>("trmTimKiemCham").IsRunning);
        await app.OnUi(() => { page.Find<Button>("btnThem").SendClicked(); return Task.CompletedTask; });
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.LoaiMatHang.PageThemLoaiMatHang);
        them = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        log = app.LogFromNow();
        // The code is typed as lowercase md against the stored MD, so the toast shows that the
        // code check ignores case as well as the search filter.
        await app.OnUi(() => { them.Find<Entry>("txtMaLoai").Text = "md"; them.Find<Entry>("txtTenLoai").Text = "KHÁC"; them.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => log().Any(l => l.StartsWith("toast")));
        Assert.Equal("toast: Mã loại mặt hàng đã tồn tại!", log()[0]);
        await app.OnUi(() => them.Navigation.PopAsync());
        // With the search still applied, the only row in App.lstLoaiMatHang is GIA DỤNG, and that
        // row is opened for editing.
        await app.OnUi(() => { page.Find<CollectionView>("lwLoaiMatHang").SelectedItem = App.lstLoaiMatHang.Single(); page.Find<Button>("btnSua").SendClicked(); });
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.LoaiMatHang.PageSuaLoaiMatHang);
        var sua = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        log = app.LogFromNow();
        // Renaming it to mặc định in lowercase must be refused against the stored MẶC ĐỊNH.
        await app.OnUi(() => { sua.Find<Entry>("txtTenLoai").Text = "mặc định"; sua.Find<Button>("btnSua").SendClicked(); });
        await app.Until(() => log().Any(l => l.StartsWith("toast")));
        Assert.Equal("toast: Tên loại mặt hàng đã tồn tại!", log()[0]);
        // Exactly one stored type has code MD or name MẶC ĐỊNH, so neither refused attempt saved a
        // row.
        Assert.Equal(1, App.dt.LayDanhSachLoaiMatHang().Count(x => x.MaLoai == "MD" || x.TenLoai == "MẶC ĐỊNH"));
        await app.OnUi(() => sua.Navigation.PopAsync());
        // The search is cleared before the pages are popped so it does not stay applied to
        // App.lstLoaiMatHang for later tests.
        await app.OnUi(() => page.Find<Entry>("txtTimKiem").Text = "");
        await app.OnUi(() => page.Navigation.PopAsync());
        await app.OnUi(() => menu.Navigation.PopAsync());
    }

    [Fact]
    public async Task Item_names_are_added_and_edited()
    {
        // The item-name list is built with false and pushed directly, without going through the
        // sales menu.
        var page = await app.OnUi(async () => { var p = new Pages.ThemSuaXoa.TenMatHang.PageQuanLyTenMatHang(false); await Shell.Current.Navigation.PushAsync(p); return p; });
        await app.OnUi(() => page.Find<Button>("btnThem").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.TenMatHang.PageThemTenMatHang);
        var them = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        await app.OnUi(() => { them.Find<Entry>("txtTenMatHang").Text = "Váy xòe"; them.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => App.dt.LayDanhSachTenMatHang().Any(x => x.TenMatHang == "Váy xòe"));
        // After saving, either the list page or an add form may be current. When the add form is
        // still showing, it is popped on the next line so the list page is current.
        await app.Until(() => app.CurrentPage == page || app.CurrentPage is Pages.ThemSuaXoa.TenMatHang.PageThemTenMatHang);
        if (app.CurrentPage != page) await app.OnUi(() => app.CurrentPage.Navigation.PopAsync());
        var ten = App.dt.LayDanhSachTenMatHang().Single(x => x.TenMatHang == "Váy xòe");
        await app.OnUi(() => { page.Find<CollectionView>("lwTenMatHang").SelectedItem = ten; page.Find<Button>("btnSua").SendClicked(); });
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.TenMatHang.PageSuaTenMatHang);
        var sua = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        // The edit page's single Entry is found through the visual tree, and its save button
        // through Field as btnLuu.
        await app.OnUi(() => { sua.GetVisualTreeDescendants().OfType<Entry>().Single().Text = "Váy xòe hoa"; sua.Field<Button>("btnLuu").SendClicked(); });
        await app.Until(() => app.CurrentPage == page);
        var sau = App.dt.LayTenMatHang(ten.id);
        // The edit stores both the typed name and a lowercase form without accents: Váy xòe hoa is
        // kept alongside vay xoe hoa.
        Assert.Equal(("Váy xòe hoa", "vay xoe hoa"), (sau.TenMatHang, sau.TenMatHangKhongDau));
        await app.OnUi(() => page.Find<Entry>("txtTimKiem").Text = "Xòe Hoa");   // typed with accents and capitals
        // A single row means the search reached Váy xòe hoa even though the typed text differs
        // from it in case.
        await app.Until(() => App.lstTenMatHang.Count == 1 && !page.Field<IDispatcherTimer>("trmTimKiemCham").IsRunning);
        await app.OnUi(() => page.Find<Entry>("txtTimKiem").Text = "");
        await app.OnUi(() => page.Navigation.PopAsync());
    }

    [Fact]
    public async Task An_adjustment_type_is_added_and_a_taken_name_is_refused()
    {
        // PHÍ SHIP already exists before this test runs, so the first save must end with the
        // TenKhoangTangGiamDaCo toast.
        var page = await app.OnUi(async () => { var p = new PageQuanLyTangGiamDonHang(); await Shell.Current.Navigation.PushAsync(p); return p; });
        await app.OnUi(() => page.Find<Button>("btnThem").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.TangGiamDonHang.PageThemTangGiamDonHang);
        var them = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        var log = app.LogFromNow();
        await app.OnUi(() => { them.Find<Entry>("txtTenKhoangTangGiam").Text = "PHÍ SHIP"; them.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => log().Any(l => l.StartsWith("toast")));
        Assert.Equal("toast: " + AppFixture.Text("TenKhoangTangGiamDaCo"), log()[0]);
        await app.OnUi(() =>
        {
            them.Find<Entry>("txtTenKhoangTangGiam").Text = "PHÍ ĐÓNG GÓI";
            // The second attempt fills a default amount of 5000 and an order of 3 along with a new
            // name, and saving must return to the list page.
            them.Find<Entry>("txtSoTienMacDinh").Text = "5000";
            them.Find<Entry>("txtThuTu").Text = "3";
            them.Find<Button>("btnThem").SendClicked();
        });
        await app.Until(() => app.CurrentPage == page);
        var tg = App.dt.LayDanhSachTangGiamDonHang().Single(x => x.TenKhoangTangGiam == "PHÍ ĐÓNG GÓI");
        Assert.Equal(5000, tg.SoTienMacDinh);
        // A count of 2 across PHÍ SHIP and TIỀN CỌC shows that the refused name left no extra row.
        Assert.Equal(2, App.dt.LayDanhSachTangGiamDonHang().Count(x => x.TenKhoangTangGiam is "PHÍ SHIP" or "TIỀN CỌC"));
        await app.OnUi(() => page.Navigation.PopAsync());
    }

    [Fact]
    public async Task Item_labels_are_added_and_deleted()
    {
        var page = await app.OnUi(async () => { var p = new PageQuanLyNhanMatHang(); await Shell.Current.Navigation.PushAsync(p); return p; });
        await app.OnUi(() => page.Field<Button>("btnThem").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.NhanMatHang.PageThemNhanMatHang);
        var them = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        await app.OnUi(() => { them.Find<Entry>("txtTenNhanMatHang").Text = "HÀNG MỚI"; them.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => app.CurrentPage == page);
        var nhan = App.dt.LayDanhSachNhanMatHang().Single(x => x.TenNhan == "HÀNG MỚI");
        // The label is selected through the object held in App.lstNhanMatHang with the new id, not
        // through the row read from App.dt.
        await app.OnUi(() => { page.Field<CollectionView>("lwDanhSach").SelectedItem = App.lstNhanMatHang.Single(x => x.id == nhan.id); page.Field<Button>("btnXoa").SendClicked(); });
        // Deletion is checked in two places: App.dt no longer lists the id, and App.lstNhanMatHang
        // no longer holds it.
        await app.Until(() => App.dt.LayDanhSachNhanMatHang().All(x => x.id != nhan.id));
        Assert.DoesNotContain(App.lstNhanMatHang, x => x.id == nhan.id);
        await app.OnUi(() => page.Navigation.PopAsync());
    }
}
