using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.KhachHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.KhachHang.TimKiemDiaPhuong;
using Xunit;

namespace FacebookLivePrinter.Tests;

[Collection("App")]
public class AddressTests(AppFixture app)
{
    [Fact]
    public async Task A_ward_found_without_accents_goes_back_to_the_customer()
    {
        // OrderTests.Order gives a fresh customer record by way of an order; only its IdKhachHang
        // is used here.
        var don = await OrderTests.Order(app, "Khách Địa Chỉ", 1);
        var khach = await app.OnUi(() => Task.FromResult(App.dt.LayKhachHang(don.IdKhachHang)));
        var page = await app.OnUi(async () => { var p = new PageSuaKhachHang(khach); await Shell.Current.Navigation.PushAsync(p); return p; });
        await app.OnUi(() => page.Find<Button>("btnChonNhanhDiaPhuong").SendClicked());
        await app.Until(() => app.CurrentPage is PageTimKiemDiaPhuong);
        var tim = await app.OnUi(() => Task.FromResult((PageTimKiemDiaPhuong)app.CurrentPage));
        // The search is typed without accents, and exactly one ward is expected to match it; the
        // detail line is set first so it becomes part of the final address.
        await app.OnUi(() => { tim.Find<Entry>("entryDiaChiChiTiet").Text = "5 Hàng Bông"; tim.Find<Entry>("entrySearch").Text = "Z truc bach"; });
        var cv = tim.Find<CollectionView>("collectionView");
        // Polls for up to 5 s until the filtered ItemsSource holds exactly one ward.
        await app.Until(() => ((IEnumerable<clsPhuongXa>)cv.ItemsSource).Count() == 1, 5000);
        // The switch is turned on before the ward is selected, because the selection returns to
        // the customer page; the switch's value is then found saved as LuonNoiDiaPhuong.
        await app.OnUi(() => { tim.Find<Switch>("swNoi").IsToggled = true; cv.SelectedItem = ((IEnumerable<clsPhuongXa>)cv.ItemsSource).Single(); });
        await app.Until(() => app.CurrentPage is PageSuaKhachHang);
        Assert.Equal("Phường Trúc Bạch", await app.OnUi(() => Task.FromResult(((clsPhuongXa)page.Find<Picker>("pickerPhuongXa").SelectedItem).Ten)));
        Assert.Equal("Quận Ba Đình", await app.OnUi(() => Task.FromResult(((clsQuanHuyen)page.Find<Picker>("pickerQuanHuyen").SelectedItem).Ten)));
        // The address text is the detail line followed by the ward, district and province names,
        // separated by commas.
        Assert.Equal("5 Hàng Bông, Phường Trúc Bạch, Quận Ba Đình, Thành phố Hà Nội", await app.OnUi(() => Task.FromResult(page.Find<Editor>("txtDiaChi").Text)));
        Assert.True(Preferences.Get("LuonNoiDiaPhuong", false));
        await app.OnUi(() => page.Find<Button>("btnThem").SendClicked());
        // Polls until the stored customer has a ward id, then checks that the id names the chosen
        // ward.
        await app.Until(() => App.dt.LayKhachHang(khach.id).IdPhuongXa != null);
        Assert.Equal("Phường Trúc Bạch", App.dt.LayPhuongXa(App.dt.LayKhachHang(khach.id).IdPhuongXa.Value).Ten);
        // Both the stored preference and the cached App.LuonNoiDiaPhuong are reset, so later tests
        // start with the switch off.
        Preferences.Set("LuonNoiDiaPhuong", false);
        App.LuonNoiDiaPhuong = false;
    }

    [Fact]
    public async Task Sync_updates_and_adds_the_standard_addresses()
    {
        // The sync page is pushed on top of the province list, and at the end the test pops the
        // two pages in reverse order.
        var list = await app.OnUi(async () => { var p = new Pages.PageQuanLyTinhThanh(); await Shell.Current.Navigation.PushAsync(p); return p; });
        var page = await app.OnUi(async () => { var p = new Pages.ThemSuaXoa.TinhThanh.PageDongBoDiaPhuong(); await list.Navigation.PushAsync(p); return p; });
        await app.OnUi(() =>
        {
            var cmb = page.Find<Picker>("cmbTinhThanh");
            cmb.SelectedItem = ((IEnumerable<clsTinhThanh>)cmb.ItemsSource).First(x => x.id == 0);   // all provinces
            page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Đồng bộ từ máy chủ").SendClicked();
        });
        // The sync is taken as finished once a ward from the standard list appears; after that the
        // fields updated on an existing ward are checked.
        await app.Until(() => App.dt.LayDanhSachPhuongXa().Any(x => x.Ten == "Phường Điện Biên"));
        var phucXa = App.dt.LayDanhSachPhuongXa().Single(x => x.Ten == "Phường Phúc Xá");
        Assert.Equal(("1A0101", "Phúc Xá"), (phucXa.MaGHN, phucXa.TenJT));
        Assert.Equal("1484", App.dt.LayQuanHuyen(phucXa.IdQuanHuyen).MaGHN);
        // The exact match on the request line shows that the standard-list endpoint was called.
        Assert.Contains(app.Servers.Requests, r => r == "GET /api/LayDiaPhuongChuan");
        await app.OnUi(() => page.Navigation.PopAsync());
        await app.OnUi(() => list.Navigation.PopAsync());
    }

    [Fact]
    public async Task Sync_actions_delete_by_date_unlink_and_wipe_and_the_next_start_downloads_again()
    {
        // Unsynced copies the first ward with id 0, a new name and no last-sync time, then adds
        // it; the test later reads its id from the same object, and its district and province stay
        // those of the copied ward.
        clsPhuongXa Unsynced(string ten) { var x = App.dt.LayDanhSachPhuongXa().First(); (x.id, x.Ten, x.LanCuoiDongBo) = (0, ten, null); App.dt.ThemPhuongXa(x); return x; }
        var (linked, unlinked) = (Unsynced("Phường Gắn Khách"), Unsynced("Phường Không Gắn"));
        var khach = new clsKhachHang { TenKhachHang = "Khách gắn địa phương", IdPhuongXa = linked.id };
        await app.OnUi(() => Task.FromResult(App.dt.ThemHoacSuaKhachHang(khach)));
        var list = await app.OnUi(async () => { var p = new Pages.PageQuanLyTinhThanh(); await Shell.Current.Navigation.PushAsync(p); return p; });
        var page = await app.OnUi(async () => { var p = new Pages.ThemSuaXoa.TinhThanh.PageDongBoDiaPhuong(); await list.Navigation.PushAsync(p); return p; });
        var menu = page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Tác vụ");
        // Action queues the menu entry name as the scripted user's answer, taps the actions menu,
        // and waits for the notice, completion alert or popup that the choice leads to.
        async Task Action(string name)
        {
            var log = app.LogFromNow();
            app.User.Answers.Enqueue(name);
            await app.OnUi(() => menu.SendClicked());
            await app.Until(() => log().Any(l => l.StartsWith("alert 'Thông báo'") || l.StartsWith("alert 'Hoàn tất'") || l.StartsWith("popup")));
        }
        // entries not synced since a month ago go, but not the ward a customer points to, nor its district and province
        await Action("Xóa địa phương lần đồng bộ trước thời điểm...");
        // The UI error count is recorded before the double tap, so the test can check that the
        // second tap on confirm raised no unhandled UI exception.
        int errors = app.UiErrors.Count;
        await app.OnUi(() => { var ok = app.CurrentPage.GetVisualTreeDescendants().OfType<Pages.ThemSuaXoa.TinhThanh.PopupChonThoiGian>().Single().Find<Button>("btnConfirm"); ok.SendClicked(); ok.SendClicked(); });   // a double tap
        await app.Until(() => app.Log.Any(l => l.StartsWith("alert 'Hoàn tất'")));
        Assert.Equal(errors, app.UiErrors.Count);
        // The collection expression [linked.id] requires exactly one survivor of the two added
        // wards.
        Assert.Equal([linked.id], App.dt.LayDanhSachPhuongXa().Where(x => x.id == linked.id || x.id == unlinked.id).Select(x => x.id));
        Assert.NotNull(App.dt.LayQuanHuyen(linked.IdQuanHuyen));
        await Action("Bỏ liên kết với địa chỉ khách hàng");
        // Unlinking clears the customer's ward reference but keeps the customer.
        Assert.Null(App.dt.LayKhachHang(khach.id).IdPhuongXa);
        await Action("Xoá tất cả dữ liệu địa phương");
        // Wiping removes every province, leaving no local address data for the next start.
        Assert.Empty(App.dt.LayDanhSachTinhThanh());
        // The download request count is taken before the restart, so the assertion can prove the
        // restart made exactly one more request.
        var asked = app.Servers.Requests.Count(r => r.EndsWith("/api/LayDiaPhuong"));
        // StartApp builds a new app on the same data folder. It waits until the print formats and
        // the default order state are loaded and the loading page has gone.
        await app.StartApp();
        await app.Until(() => App.dt.LayDanhSachTinhThanh().Count > 0);
        Assert.Equal(asked + 1, app.Servers.Requests.Count(r => r.EndsWith("/api/LayDiaPhuong")));
    }

    [Fact]
    public async Task A_province_is_added_and_an_empty_short_name_is_refused()
    {
        var list = await app.OnUi(async () => { var p = new Pages.PageQuanLyTinhThanh(); await Shell.Current.Navigation.PushAsync(p); return p; });
        await app.OnUi(() => list.Find<Button>("btnThem").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.TinhThanh.PageThemTinhThanh);
        var them = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        var log = app.LogFromNow();
        // The full name is filled but the short name is empty, so the refusal must be the toast
        // for the missing short name.
        await app.OnUi(() => { them.Find<Entry>("txtTenTinhThanh").Text = "Tỉnh Lâm Đồng"; them.Find<Entry>("txtTenTinhThanhNganGon").Text = ""; them.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => log().Any(l => l.StartsWith("toast")));
        Assert.Equal("toast: " + AppFixture.Text("VuiLongNhapTenTinhThanNganGon"), log()[0]);
        await app.OnUi(() =>
        {
            them.Find<Entry>("txtTenTinhThanhNganGon").Text = "Lâm Đồng";
            // Code 68 is used again below so the second add hits a code that is already taken.
            them.Find<Entry>("txtMaTinhThanh").Text = "68";
            them.Find<Button>("btnThem").SendClicked();
        });
        await app.Until(() => App.dt.LayDanhSachTinhThanh().Any(x => x.Ma == "68"));
        Assert.Equal("Lâm Đồng", App.dt.LayDanhSachTinhThanh().Single(x => x.Ma == "68").TenNganGon);
        // A successful add returns to the province list, and the second add starts from there.
        await app.Until(() => app.CurrentPage == list);
        await app.OnUi(() => list.Find<Button>("btnThem").SendClicked());   // a taken code is named as the code
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.TinhThanh.PageThemTinhThanh);
        var lai = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        log = app.LogFromNow();
        // Only the name and the code are filled this time, and the refusal must be the toast for a
        // taken code.
        await app.OnUi(() => { lai.Find<Entry>("txtTenTinhThanh").Text = "Tỉnh Mới"; lai.Find<Entry>("txtMaTinhThanh").Text = "68"; lai.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => log().Any(l => l.StartsWith("toast")));
        Assert.Equal("toast: " + AppFixture.Text("MaTinhThanhDaCo"), log()[0]);
        // Both pages are popped so the navigation stack is back where the test started.
        await app.OnUi(() => lai.Navigation.PopAsync());
        await app.OnUi(() => list.Navigation.PopAsync());
    }
}
