/*
 * Works through the Quản lý tab's pages for Facebook accounts, customer labels and types,
 * customers, items and nicks. Each test drives the page's buttons and entries and then checks
 * App.dt and the App lists. Open taps an entry of lwQuanLy by its TheLoai and hands back the page
 * it opened, cast to T. Several tests first set up data with OrderTests.Order or direct App.dt
 * calls and then search for it. Because the fixture is shared and the App lists hold the last
 * search, each test pops its pages; the item test depends on a search its first step leaves on the
 * item-type list.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages;
using FacebookLivePrinter.Pages.ThemSuaXoa.MatHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.NhanKhachHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoan;
using Xunit;

namespace FacebookLivePrinter.Tests;

/// <summary>The Quản lý tab's lists.</summary>
[Collection("App")]
public class ManagementTests(AppFixture app)
{
    /// <summary>Taps the Quản lý tab's entry of the given kind and waits for the page it opens.</summary>
    async Task<T> Open<T>(int kind) where T : Page
    {
        await app.OnUi(() => Shell.Current.GoToAsync("///PageLivestream"));
        await app.OnUi(() => Shell.Current.GoToAsync("///PageQuanLy"));
        // Waiting for PageQuanLy to be current before looking up lwQuanLy makes Find run against
        // that page rather than the one being left.
        await app.Until(() => Shell.Current.CurrentPage is PageQuanLy);
        await app.OnUi(() =>
        {
            var lw = Shell.Current.CurrentPage.Find<ListView>("lwQuanLy");
            var items = ((IEnumerable<clsMenuQuanLy>)lw.ItemsSource).ToList();
            // As the calls below show, kind 0 opens PageQuanLyTaiKhoan, 1 opens
            // PageQuanLyLoaiKhachHang, 2 opens PageQuanLyNhanKhachHang, 8 opens
            // PageQuanLyKhachHang and 9 opens PageQuanLyNick.
            lw.NotifyRowTapped(items.FindIndex(x => x.TheLoai == kind), null);
        });
        await app.Until(() => app.CurrentPage is T);
        return await app.OnUi(() => Task.FromResult((T)app.CurrentPage));
    }

    [Fact]
    public async Task Facebook_accounts_are_added_through_the_sign_in_page_and_deleted()
    {
        var page = await Open<PageQuanLyTaiKhoan>(0);
        // Adding an account goes through PageDangNhapFacebook, whose three entries are filled by
        // position: the Facebook name, the user id, then the token.
        await app.OnUi(() => page.Field<Button>("btnThem").SendClicked());
        await app.Until(() => app.CurrentPage is PageDangNhapFacebook);
        var dn = await app.OnUi(() => Task.FromResult((PageDangNhapFacebook)app.CurrentPage));
        await app.OnUi(() =>
        {
            var entries = dn.GetVisualTreeDescendants().OfType<Entry>().ToList();
            entries[0].Text = "Shop Hoa";
            entries[1].Text = "100077";
            entries[2].Text = "EAAB-token";
            dn.Field<Button>("btnLuu").SendClicked();
        });
        await app.Until(() => app.CurrentPage is PageQuanLyTaiKhoan);
        var tk = App.dt.LayDanhSachTaiKhoan().Single(x => x.UserID == "100077");
        // The saved account carries the typed name and token, and SuDung is true even though the
        // test never sets it.
        Assert.Equal(("Shop Hoa", "EAAB-token", true), (tk.TenFacebook, tk.Token, tk.SuDung));
        var lw = page.Field<CollectionView>("lwDanhSach");
        // The row to delete is the App.lstTaiKhoan object with the saved id. The test then waits
        // until App.dt no longer returns that id and checks the in-memory list as well.
        await app.OnUi(() => { lw.SelectedItem = App.lstTaiKhoan.Single(x => x.id == tk.id); page.Field<Button>("btnXoa").SendClicked(); });
        await app.Until(() => App.dt.LayDanhSachTaiKhoan().All(x => x.id != tk.id));
        Assert.DoesNotContain(App.lstTaiKhoan, x => x.id == tk.id);
        await app.OnUi(() => page.Navigation.PopAsync());
    }

    [Fact]
    public async Task Customer_labels_are_added_and_an_empty_name_is_refused()
    {
        var page = await Open<PageQuanLyNhanKhachHang>(2);
        await app.OnUi(() => page.Field<Button>("btnThem").SendClicked());
        await app.Until(() => app.CurrentPage is PageThemNhanKhachHang);
        var them = await app.OnUi(() => Task.FromResult((PageThemNhanKhachHang)app.CurrentPage));
        var log = app.LogFromNow();
        // Clicking btnThem with the name left empty must produce the VuiLongNhapTenNhanKhachHang
        // toast. The same form is then filled and saved.
        await app.OnUi(() => them.Find<Button>("btnThem").SendClicked());
        await app.Until(() => log().Any(l => l.StartsWith("toast")));
        Assert.Equal("toast: " + AppFixture.Text("VuiLongNhapTenNhanKhachHang"), log()[0]);
        await app.OnUi(() => { them.Find<Entry>("txtTenNhanKhachHang").Text = "VIP"; them.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => app.CurrentPage is PageQuanLyNhanKhachHang);
        Assert.Contains(App.dt.LayDanhSachNhanKhachHang(), x => x.TenNhan == "VIP");
        // lblSoLuong shows the label count formatted with n0, so after the add it must equal
        // App.lstNhanKhachHang.Count.
        Assert.Equal(App.lstNhanKhachHang.Count.ToString("n0"), await app.OnUi(() => Task.FromResult(page.Field<Label>("lblSoLuong").Text)));
        await app.OnUi(() => page.Navigation.PopAsync());
    }

    [Fact]
    public async Task Customers_are_searched_by_name_number_and_phone()
    {
        // OrderTests.Order is expected to leave a customer named Phạm Quỳnh Anh with the given
        // phone for the searches below.
        await OrderTests.Order(app, "Phạm Quỳnh Anh", 1, "0977111222");
        var page = await Open<PageQuanLyKhachHang>(8);
        var lw = page.Field<CollectionView>("lwDanhSach");
        // Search sets txtTimKiem and reads lwDanhSach's ItemsSource straight away with no wait, so
        // these assertions expect the filter to apply as soon as the text changes.
        async Task<List<clsViewKhachHang>> Search(string text)
        {
            await app.OnUi(() => page.Field<Entry>("txtTimKiem").Text = text);
            return await app.OnUi(() => Task.FromResult(((IEnumerable<clsViewKhachHang>)lw.ItemsSource).ToList()));
        }
        // Lowercase text without accents, quynh anh, still finds the accented name.
        var found = Assert.Single(await Search("quynh anh"));
        Assert.Equal("Phạm Quỳnh Anh", found.TenKhachHang);
        // A * followed by the first seven digits of the phone finds the one customer.
        Assert.Single(await Search("*0977111"));
        // A # followed by the customer's So finds that same customer, checked by id.
        Assert.Equal(found.id, Assert.Single(await Search("#" + found.So)).id);
        // Text that matches nobody leaves the list empty.
        Assert.Empty(await Search("không có ai"));
        await app.OnUi(() => page.Navigation.PopAsync());
    }

    [Fact]
    public async Task A_customer_added_from_the_list_is_saved_once_and_shown()
    {
        // Adding from the customer list must store exactly one customer with the typed phone and
        // show the new name in lwDanhSach.
        var page = await Open<PageQuanLyKhachHang>(8);
        await app.OnUi(() => page.Field<Button>("btnThem").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.KhachHang.PageThemKhachHang);
        var them = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        await app.OnUi(() => { them.Find<Entry>("txtTenKhachHang").Text = "Đỗ Minh Thư"; them.Find<Entry>("txtSoDienThoai").Text = "0966555444"; them.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => app.CurrentPage == page);
        Assert.Single(App.dt.LayDanhSachViewKhachHang(), x => x.SoDienThoai == "0966555444");
        Assert.Contains(await app.OnUi(() => Task.FromResult(((IEnumerable<clsViewKhachHang>)page.Field<CollectionView>("lwDanhSach").ItemsSource).ToList())), x => x.TenKhachHang == "Đỗ Minh Thư");
        await app.OnUi(() => page.Navigation.PopAsync());
    }

    [Fact]
    public async Task The_customer_forms_Facebook_button_opens_the_nicks_profile()
    {
        // A customer created by OrderTests.Order is linked to a new nick by setting IdNick and
        // saving the customer again through App.dt.
        var don = await OrderTests.Order(app, "Khách Có Nick", 1);
        await app.OnUi(() =>
        {
            var n = new clsNick { Ten = "Khách Có Nick", Nick = "khachconick", UID = "n-kcn", TaoLuc = DateTime.Now, ThemLuc = DateTime.Now };
            App.dt.ThemHoacSuaNick(n);
            var kh = App.dt.LayKhachHang(don.IdKhachHang);
            kh.IdNick = n.id;
            App.dt.ThemHoacSuaKhachHang(kh);
        });
        var page = await Open<PageQuanLyKhachHang>(8);
        var lw = page.Field<CollectionView>("lwDanhSach");
        // The search narrows lwDanhSach to that one customer, which is selected and opened for
        // editing.
        await app.OnUi(() => { page.Field<Entry>("txtTimKiem").Text = "Khách Có Nick"; lw.SelectedItem = ((IEnumerable<clsViewKhachHang>)lw.ItemsSource).Single(); page.Field<Button>("btnSua").SendClicked(); });
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.KhachHang.PageSuaKhachHang);
        var sua = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        var log = app.LogFromNow();
        await app.OnUi(() => sua.Find<Button>("btnXemFacebook").SendClicked());
        // btnXemFacebook must log a browser entry whose address ends with the nick's Nick value,
        // khachconick, rather than its UID or Ten.
        await app.Until(() => log().Contains("browser: https://facebook.com/khachconick"));
        await app.OnUi(() => sua.Navigation.PopAsync());
        await app.OnUi(() => page.Navigation.PopAsync());
    }

    [Fact]
    public async Task Items_are_added_with_every_type_and_edited_and_a_missing_or_taken_code_is_refused_and_found_by_barcode()
    {
        // a search left on the item-type list
        var types = await app.OnUi(async () => { var p = new Pages.ThemSuaXoa.LoaiMatHang.PageQuanLyLoaiMatHang(); await Shell.Current.Navigation.PushAsync(p); return p; });
        await app.OnUi(() => types.Find<Entry>("txtTimKiem").Text = "không có loại này");
        // Once that search applies, App.lstLoaiMatHang holds no rows.
        await app.Until(() => App.lstLoaiMatHang.Count == 0);
        await app.OnUi(() => types.Navigation.PopAsync());
        await app.OnUi(() => Shell.Current.Navigation.PushAsync(new PageQuanLyMatHang()));
        await app.Until(() => app.CurrentPage is PageQuanLyMatHang);
        var page = await app.OnUi(() => Task.FromResult((PageQuanLyMatHang)app.CurrentPage));
        await app.OnUi(() => page.Find<Button>("btnThem").SendClicked());
        await app.Until(() => app.CurrentPage is PageThemMatHang);
        var them = await app.OnUi(() => Task.FromResult((PageThemMatHang)app.CurrentPage));
        var log = app.LogFromNow();
        // Saving an empty form must be refused with the VuiLongNhapMaMatHang toast.
        await app.OnUi(() => them.Field<Button>("btnLuu").SendClicked());
        await app.Until(() => log().Any(l => l.StartsWith("toast")));
        Assert.Equal("toast: " + AppFixture.Text("VuiLongNhapMaMatHang"), log()[0]);
        // The form's first Picker still lists every type App.dt returns, so the add form does not
        // take its types from the emptied App.lstLoaiMatHang.
        Assert.Equal(App.dt.LayDanhSachLoaiMatHang().Count, await app.OnUi(() => Task.FromResult(((System.Collections.IList)them.GetVisualTreeDescendants().OfType<Picker>().First().ItemsSource).Count)));
        await app.OnUi(() =>
        {
            var entries = them.GetVisualTreeDescendants().OfType<Entry>().ToList();
            entries[0].Text = "MHMD";   // taken
            entries[1].Text = "Áo thun trắng";
            entries[4].Text = "8931234567890";   // barcode
            entries[5].Text = "120000";   // retail price
            them.Field<Button>("btnLuu").SendClicked();
        });
        // The test waits for this exact toast anywhere in log rather than reading log()[0], so
        // other entries before it do not matter.
        await app.Until(() => log().Contains("toast: " + AppFixture.Text("MaMatHangDaTonTai")));
        // Only the code is changed. The name, barcode and price typed before are kept for the
        // second save, as the checks below confirm.
        await app.OnUi(() => { them.GetVisualTreeDescendants().OfType<Entry>().First().Text = "AO01"; them.Field<Button>("btnLuu").SendClicked(); });
        await app.Until(() => app.CurrentPage is PageQuanLyMatHang);
        await app.OnUi(() => page.Find<Entry>("txtTimKiem").Text = "*1234567");   // by barcode; the seeded item has none
        // A single row, AO01, shows that the barcode search matched the new item.
        await app.Until(() => App.lstMatHang.Count == 1 && !page.Field<IDispatcherTimer>("trmTimKiemCham").IsRunning);
        Assert.Equal("AO01", App.lstMatHang.Single().MaMatHang);
        await app.OnUi(() => page.Find<Entry>("txtTimKiem").Text = "");
        // TimKiemMatHang finds AO01 from lowercase ao01. The name without accents keeps its
        // capital: Áo thun trắng becomes Ao thun trang, while the item-name test stores vay xoe
        // hoa in lowercase.
        var mh = App.dt.TimKiemMatHang("ao01").Single();
        Assert.Equal(("Áo thun trắng", 120000f, "Ao thun trang"), (mh.TenMatHang, mh.GiaBanLe.Value, mh.TenMatHangKhongDau));
        // edited from the list: PageSuaMatHang saves over the same item
        await app.OnUi(() =>
        {
            var lw = page.Find<CollectionView>("lwMatHang");
            lw.SelectedItem = ((IEnumerable<clsViewMatHang>)lw.ItemsSource).Single(x => x.tMatHang.id == mh.id);
            page.Find<Button>("btnSua").SendClicked();
        });
        await app.Until(() => app.CurrentPage is PageSuaMatHang);
        var sua = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        var phuKien = new clsLoaiMatHang { MaLoai = "PK", TenLoai = "PHỤ KIỆN" };
        // PHỤ KIỆN is added both to App.dt and to App.lstLoaiMatHang, the list the earlier search
        // emptied. Then the chooser button, found by its ChonLoaiMatHang text, is clicked.
        await app.OnUi(() => { App.dt.ThemHoacSuaLoaiMatHang(phuKien); App.lstLoaiMatHang.Add(phuKien); sua.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == AppFixture.Text("ChonLoaiMatHang")).SendClicked(); return Task.CompletedTask; });
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.LoaiMatHang.PageChonLoaiMatHang);
        // Selecting PHỤ KIỆN in PageChonLoaiMatHang must return to the edit page, as the next wait
        // expects.
        await app.OnUi(() => app.CurrentPage.Find<CollectionView>("lwLoaiMatHang").SelectedItem = phuKien);
        await app.Until(() => app.CurrentPage == sua);
        await app.OnUi(() => { sua.GetVisualTreeDescendants().OfType<Entry>().ToList()[5].Text = "99000"; sua.Field<Button>("btnLuu").SendClicked(); });
        await app.Until(() => app.CurrentPage is PageQuanLyMatHang);
        // A search for ao01 still finds a single item, now with the price 99000 and PHỤ KIỆN's id,
        // so the edit saved over the same item.
        Assert.Equal((99000f, phuKien.id), (App.dt.TimKiemMatHang("ao01").Single().GiaBanLe.Value, App.dt.TimKiemMatHang("ao01").Single().IdLoaiMatHang));
        await app.OnUi(() => page.Navigation.PopAsync());
    }

    [Fact]
    public async Task A_nick_opens_its_comments_with_search()
    {
        // One nick gets two comments in a single livestream numbered 77, so its comment page
        // should show 2 comments and 1 livestream.
        var nick = await app.OnUi(() =>
        {
            var n = new clsNick { Ten = "Mai Lan", Nick = "mailan", UID = "n-mailan", TaoLuc = DateTime.Now, ThemLuc = DateTime.Now };
            App.dt.ThemHoacSuaNick(n);
            var lan = new clsLanLivestream { So = 77, Link = "https://www.facebook.com/shop/videos/1", TaoLuc = DateTime.Now };
            App.dt.ThemHoacSuaLanLivestream(lan);
            foreach (var (noiDung, id) in new[] { ("Áo xanh A1", "x1"), ("Quần đen Q2", "x2") })
                App.dt.ThemBinhLuan(new clsBinhLuan { IDChat = id, NoiDungBinhLuan = noiDung, IdNick = n.id, IdLanLivestream = lan.id, BinhLuanLuc = DateTime.Now });
            return Task.FromResult(n);
        });
        var page = await Open<PageQuanLyNick>(9);
        // Typing @ followed by the Nick value mailan narrows the nick list to one entry, which
        // btnSua opens as PageDanhSachBinhLuan.
        await app.OnUi(() => page.Field<Entry>("txtTimKiem").Text = "@mailan");
        var lw = page.Field<CollectionView>("lwDanhSach");
        await app.OnUi(() => { lw.SelectedItem = ((IEnumerable<clsNick>)lw.ItemsSource).Single(); page.Field<Button>("btnSua").SendClicked(); });
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.Nick.PageDanhSachBinhLuan);
        var ds = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        Assert.Equal(("Mai Lan", "2", "1"), await app.OnUi(() => Task.FromResult((ds.Field<Label>("lblTenFacebook").Text, ds.Field<Label>("lblSoLuong").Text, ds.Field<Label>("lblSoLanLivestream").Text))));
        await app.OnUi(() => ds.Field<Entry>("txtTimKiem").Text = "quần");
        // Lowercase quần matches only Quần đen Q2, which takes lblSoLuong from 2 to 1.
        await app.Until(() => ds.Field<Label>("lblSoLuong").Text == "1");

        // print the nick's comments as one group ticket, as text
        int jobs = app.Servers.PrintJobs().Length;
        var log = app.LogFromNow();
        // BoDauKhiIn is set to true before btnIn is clicked, and the ticket checks below expect
        // text without accents.
        await app.OnUi(() => { App.BoDauKhiIn = true; ds.Field<Button>("btnIn").SendClicked(); });
        await app.Until(() => log().Contains("popup: PopupChonKieuIn"));
        await app.OnUi(() =>
        {
            var popup = app.CurrentPage.GetVisualTreeDescendants().OfType<Pages.NghiepVu.PopupChonKieuIn>().Single();
            // rdoInChu selects printing as text, and btnXacNhan then confirms the choice.
            popup.Find<RadioButton>("rdoInChu").IsChecked = true;
            popup.Find<Button>("btnXacNhan").SendClicked();
        });
        await app.Until(() => app.Servers.PrintJobs().Length > jobs);
        await Task.Delay(200);
        // The first new job's bytes are read as Latin1 text.
        var ticket = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(app.Servers.PrintJobs()[jobs]));
        Assert.Contains("Quan den Q2", ticket);
        // Only the comment left by the search is printed: Quan den Q2 appears without accents, and
        // Ao xanh A1 is absent.
        Assert.DoesNotContain("Ao xanh A1", ticket);
        await app.OnUi(() => ds.Navigation.PopAsync());
        await app.OnUi(() => page.Navigation.PopAsync());
    }

    [Fact]
    public async Task A_customer_type_is_added_and_a_type_with_customers_is_not_deleted()
    {
        // Kind 1 opens the customer types. A save with an empty name must first be refused with
        // VuiLongNhapTenLoaiKhachHang before SỈ is added.
        var page = await Open<PageQuanLyLoaiKhachHang>(1);
        await app.OnUi(() => page.Find<Button>("btnThem").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.LoaiKhachHang.PageThemLoaiKhachHang);
        var them = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        var log = app.LogFromNow();
        await app.OnUi(() => them.Find<Button>("btnThem").SendClicked());
        await app.Until(() => log().Any(l => l.StartsWith("toast")));
        Assert.Equal("toast: " + AppFixture.Text("VuiLongNhapTenLoaiKhachHang"), log()[0]);
        await app.OnUi(() => { them.Find<Entry>("txtTenLoaiKhachHang").Text = "SỈ"; them.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => app.CurrentPage is PageQuanLyLoaiKhachHang);
        Assert.Contains(App.dt.LayDanhSachLoaiKhachHang(), x => x.TenLoai == "SỈ");

        await OrderTests.Order(app, "Khách Loại Mới", 1);   // a customer of the first type
        // dung is the first entry of App.lstLoaiKhachHang, the type that the new order's customer
        // belongs to.
        var dung = App.lstLoaiKhachHang[0];
        log = app.LogFromNow();
        await app.OnUi(() => { page.Find<CollectionView>("lwLoaiKhachHang").SelectedItem = dung; page.Find<Button>("btnXoa").SendClicked(); });
        await app.Until(() => log().Any(l => l.StartsWith("alert")));
        // The alert must contain KhongTheXoaLoaiConKhachHang formatted with DemKhachHangTheoLoai
        // for that type, so the message carries the current customer count. LayLoaiKhachHang must
        // still find the type afterwards.
        Assert.Contains(string.Format(AppFixture.Text("KhongTheXoaLoaiConKhachHang"), App.dt.DemKhachHangTheoLoai(dung.id)), log()[0]);
        Assert.NotNull(App.dt.LayLoaiKhachHang(dung.id));
        await app.OnUi(() => page.Navigation.PopAsync());
    }
}
