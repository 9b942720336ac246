/*
 * Drives the order-pushing pages end to end against the fixture's fake servers. Each test seeds
 * rows, opens pages, sets their controls and clicks them inside app.OnUi, then waits with
 * app.Until for the page, the stored order or the log to reach the expected state. GhnSetup adds a
 * province, district and ward that carry MaGHN and TenJT codes, and makes GHN the single default
 * carrier with a main account. Every push test reuses that ward, whichever carrier it uses. Menu
 * choices are queued in app.User.Answers before the menu button is clicked, so the queue must
 * follow the order in which the prompts are asked.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages;
using FacebookLivePrinter.Pages.NghiepVu.DayDon;
using Newtonsoft.Json;
using Xunit;

namespace FacebookLivePrinter.Tests;

/// <summary>
/// Places this class in the "App" xUnit collection, so it shares one AppFixture with the other
/// classes in that collection, and their tests run one at a time rather than in parallel.
/// </summary>
[Collection("App")]
public class ShippingTests(AppFixture app)
{
    static void Press(ToolbarItem item) => ((IMenuItemController)item).Activate();

    /// <summary>A ward with GHN's codes, and the default carrier GHN with its main account.</summary>
    Task<(clsPhuongXa phuong, clsTaiKhoanDayDon taiKhoan)> GhnSetup() => app.OnUi(() =>
    {
        // The province, district and ward are added parent first, because each child reads tinh.id
        // or quan.id after its parent was added. The first test expects the district's MaGHN
        // "1442" as to_district_id and the ward's MaGHN "20109" as to_ward_code.
        var tinh = new clsTinhThanh { Ten = "Tỉnh Thử", TenNganGon = "Thử", TenKhongDau = "tinh thu", Ma = "99", MaGHN = "299", TenJT = "Thử" };
        App.dt.ThemTinhThanh(tinh);
        var quan = new clsQuanHuyen { Ten = "Quận Một", TenNganGon = "Một", TenKhongDau = "quan mot", Ma = "991", IdTinhThanh = tinh.id, MaGHN = "1442", TenJT = "Một" };
        App.dt.ThemQuanHuyen(quan);
        var phuong = new clsPhuongXa { Ten = "Phường Bến Nghé", TenNganGon = "Bến Nghé", TenKhongDau = "phuong ben nghe", Ma = "9911", IdQuanHuyen = quan.id, MaGHN = "20109", TenJT = "Bến Nghé" };
        App.dt.ThemPhuongXa(phuong);
        // Sets MacDinh on every carrier in App.lstDonViGiaoHang and saves it, true only for GHN,
        // so GHN is the single default carrier.
        foreach (var dv in App.lstDonViGiaoHang) { dv.MacDinh = dv.TenRutGon == "GHN"; App.dt.ThemHoacSuaDonViGiaoHang(dv); }
        var ghn = App.lstDonViGiaoHang.Single(x => x.TenRutGon == "GHN");
        // The account's settings are stored as clsThongSoGHN serialized to JSON in ThongSoJson.
        // The first test checks that the pushed order carries this tk.id.
        var tk = new clsTaiKhoanDayDon { IdDonViGiaoHang = ghn.id, Ten = "GHN Shop", TaiKhoanChinh = true,
            ThongSoJson = JsonConvert.SerializeObject(new clsThongSoGHN { IDShop = 885, TenNguoiGui = "Shop", SDTGui = "0900000000", DiaChiGui = "1 Nguyễn Huệ", MaPhuongGui = "20109", KhoiLuong = 500, ChieuDai = 10, ChieuRong = 10, ChieuCao = 10 }) };
        App.dt.ThemHoacSuaTaiKhoanDayDon(tk);
        return Task.FromResult((phuong, tk));
    });

    /// <summary>Renames the push page's account through its card's edit button; the card shows the new name.</summary>
    async Task RenameAccount(Page day, string name)
    {
        await app.OnUi(() => day.Find<Button>("btnSuaTaiKhoanDayDon").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.TaiKhoanDayDon.PageSuaTaiKhoanDayDon);
        // The edit page is read only after the wait above, because before the navigation
        // CurrentPage is still the push page.
        var sua = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        await app.OnUi(() => { sua.Find<Entry>("txtTenTaiKhoan").Text = name; sua.Find<Button>("btnLuu").SendClicked(); });
        // Returning to the push page means the save finished. The card's labels are then searched,
        // so the assert fails if the card still shows the old name.
        await app.Until(() => app.CurrentPage == day);
        Assert.Contains(name, await app.OnUi(() => Task.FromResult(day.GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text).ToList())));
    }

    /// <summary>Once the push has finished, pressing push again sends nothing: the pushed orders left the page's list.</summary>
    async Task PushAgain(Page day)
    {
        // btnPhanTich becoming enabled is taken as the sign that the earlier push is over, before
        // the button is pressed again.
        await app.Until(() => day.Find<Button>("btnPhanTich").IsEnabled);
        // The log reader is taken before the click, and log() is called again at each check, so
        // the waits look at the reply to this press.
        var log = app.LogFromNow();
        await app.OnUi(() => day.Find<Button>("btnDayDon").SendClicked());
        // Waits for either the "nothing eligible" line or the confirmation prompt, so a leftover
        // order ends the wait instead of hanging it. The assert then demands the former.
        await app.Until(() => log().Any(l => l.Contains("đủ điều kiện để đẩy") || l.Contains("Bạn có chắc muốn đẩy")));
        Assert.Contains(log(), l => l.Contains("Không có đơn hàng đủ điều kiện để đẩy"));
    }

    [Fact]
    public async Task An_order_is_pushed_to_the_default_carrier_and_cancelled()
    {
        var (phuong, tk) = await GhnSetup();
        // Both customer names start with "Khách Giao Hàng", so one search finds both orders. Only
        // the first customer is given the ward, which leaves the second one ineligible.
        var don = await OrderTests.Order(app, "Khách Giao Hàng", 150000);
        var noWard = await OrderTests.Order(app, "Khách Giao Hàng Thiếu Phường", 10000);
        await app.OnUi(() => { var kh = App.dt.LayKhachHang(don.IdKhachHang); kh.IdPhuongXa = phuong.id; App.dt.ThemHoacSuaKhachHang(kh); });

        var list = await app.OnUi(async () => { var p = new PageQuanLyDonHang(); await Shell.Current.Navigation.PushAsync(p); return p; });
        var lw = list.Field<CollectionView>("lwDonHang");
        await app.OnUi(() => list.Field<Entry>("txtTimKiem").Text = "Khách Giao Hàng");
        // A count of exactly 2 confirms that the search matched these two orders and nothing else.
        await app.Until(() => ((IEnumerable<clsViewDonHang>)lw.ItemsSource).Count() == 2);
        await app.OnUi(() => { foreach (var d in (IEnumerable<clsViewDonHang>)lw.ItemsSource) lw.SelectedItems.Add(d); });
        // The answer is queued before the menu button is clicked. It picks the automatic push,
        // which is expected to open PageDayDonGHN for the default carrier.
        app.User.Answers.Enqueue("Đẩy đơn tự động");
        await app.OnUi(() => list.Field<ImageButton>("btnMenuItem").SendClicked());
        await app.Until(() => app.CurrentPage is PageDayDonGHN);
        var day = await app.OnUi(() => Task.FromResult((PageDayDonGHN)app.CurrentPage));
        await RenameAccount(day, "GHN Mai Hoa Đà Nẵng");
        // Of the two selected orders, one is eligible and the one without a ward is refused with
        // that reason. Both lists are read from the page's private fields.
        Assert.Single(day.Field<List<clsViewDonHang>>("_danhSachDonHangDuDieuKien"));
        Assert.Equal("Khách hàng chưa có phường/xã", Assert.Single(day.Field<List<(clsViewDonHang, string)>>("_danhSachDonHangKhongDuDieuKien")).Item2);

        // The print job count is taken before the push, so the wait after it can detect the new
        // label job.
        int jobs = app.Servers.PrintJobs().Length;
        await app.OnUi(() => { day.Find<CheckBox>("chkDoiTrangThai").IsChecked = false; day.Find<Button>("btnDayDon").SendClicked(); });
        // A non-empty MaVanDon on the stored order is the signal that the push reached the
        // database.
        await app.Until(() => !string.IsNullOrEmpty(App.dt.LayDonHang(don.id).MaVanDon));
        var pushed = App.dt.LayDonHang(don.id);
        // The fake server keys orders by "GHN/" plus the waybill code, so this lookup fails if the
        // stored code differs from the one that was sent.
        var sent = app.Servers.Orders["GHN/" + pushed.MaVanDon];
        // The recipient name comes from the customer. The ward code and the district id come from
        // GhnSetup's MaGHN values, and the district id is parsed as an int.
        Assert.Equal(("Khách Giao Hàng", "20109", 1442), ((string)sent["to_name"], (string)sent["to_ward_code"], (int)sent["to_district_id"]));
        // The order must record GhnSetup's account and the GHN carrier's id.
        Assert.Equal((tk.id, pushed.IdDonViGiaoHang), (pushed.IdTaiKhoanDayDon.Value, App.lstDonViGiaoHang.Single(x => x.TenRutGon == "GHN").id));
        await app.Until(() => app.Servers.PrintJobs().Length > jobs);   // the label
        await PushAgain(day);
        // The order without a ward was never given a waybill code.
        Assert.Null(App.dt.LayDonHang(noWard.id).MaVanDon);

        await app.OnUi(() => day.Navigation.PopAsync());
        // The search text is cleared and then set again, because setting the same text would not
        // change it and so would not refresh the list. The refresh is what lets DaDay show on the
        // pushed order.
        await app.OnUi(() => { list.Field<Entry>("txtTimKiem").Text = ""; list.Field<Entry>("txtTimKiem").Text = "Khách Giao Hàng"; });
        await app.Until(() => ((IEnumerable<clsViewDonHang>)lw.ItemsSource).Any(x => x.DaDay));
        await app.OnUi(() => { lw.SelectedItems.Clear(); foreach (var d in (IEnumerable<clsViewDonHang>)lw.ItemsSource) lw.SelectedItems.Add(d); });   // one pushed, one not
        var log = app.LogFromNow();
        // Each pair is a menu choice and the summary it must log. Printing gives 1/2 because only
        // the pushed order has a label. Cancelling gives 1/1 because only pushed orders count.
        foreach (var (menu, summary) in new[] { ("In phiếu giao hàng", "Đã in thành công 1/2 phiếu giao hàng"), ("Hủy đơn đã đẩy", "Đã hủy thành công 1/1 đơn đã đẩy") })
        {
            app.User.Answers.Enqueue(menu);
            await app.OnUi(() => list.Field<ImageButton>("btnMenuItem").SendClicked());
            await app.Until(() => log().Any(l => l.Contains("thành công")));
            Assert.Contains(summary, log().Single(l => l.Contains("thành công")));
            // A fresh reader for each round stops the print summary from matching the cancel
            // round's "thành công" wait and its Single.
            log = app.LogFromNow();
        }
        // Cancelling clears MaVanDon and removes the order from the fake GHN server. pushed still
        // holds the old code for this lookup.
        Assert.Null(App.dt.LayDonHang(don.id).MaVanDon);
        Assert.False(app.Servers.Orders.ContainsKey("GHN/" + pushed.MaVanDon));
        await app.OnUi(() => list.Navigation.PopAsync());
    }

    [Fact]
    public async Task A_shipping_account_is_added_with_its_GHN_settings()
    {
        var ghn = App.lstDonViGiaoHang.Single(x => x.TenRutGon == "GHN");
        var them = await app.OnUi(async () => { var p = new Pages.ThemSuaXoa.TaiKhoanDayDon.PageThemTaiKhoanDayDon(ghn); await Shell.Current.Navigation.PushAsync(p); return p; });
        // btnCaiDatThongSo opens the GHN settings page for the carrier passed to
        // PageThemTaiKhoanDayDon.
        await app.OnUi(() => them.Find<Button>("btnCaiDatThongSo").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.TaiKhoanDayDon.PageCaiDatThongSoGiaoHangNhanh);
        var caiDat = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        Entry Setting(string name)   // the entry under the setting's label
        {
            // Single throws if no label, or more than one, has this text. The cast throws if the
            // next child in the layout is not an Entry.
            var label = caiDat.GetVisualTreeDescendants().OfType<Label>().Single(l => l.Text == name);
            var layout = (Layout)label.Parent;
            return (Entry)layout.Children[layout.IndexOf(label) + 1];
        }
        await app.OnUi(() =>
        {
            Setting("IDShop").Text = "4242";
            Setting("TenNguoiGui").Text = "Shop Hoa";
            Setting("KhoiLuong").Text = "abc";
            caiDat.Field<Button>("btnLuu").SendClicked();
        });
        await app.Until(() => app.Log.Last().StartsWith("toast"));   // a number field with letters is refused
        // The settings page is still current, so the refused save did not navigate away.
        Assert.IsType<Pages.ThemSuaXoa.TaiKhoanDayDon.PageCaiDatThongSoGiaoHangNhanh>(app.CurrentPage);
        // With KhoiLuong set to 300 the save goes through and returns to the add page.
        await app.OnUi(() => { Setting("KhoiLuong").Text = "300"; caiDat.Field<Button>("btnLuu").SendClicked(); });
        await app.Until(() => app.CurrentPage == them);
        await app.OnUi(() => { them.Find<Entry>("txtTenTaiKhoan").Text = "GHN Hoa"; them.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => App.dt.LayDanhSachTaiKhoanDayDon().Any(x => x.Ten == "GHN Hoa"));
        // ThongSoGHN is read back from the stored account, so the typed values must have gone from
        // the settings page through btnThem into storage.
        var thongSo = App.dt.LayDanhSachTaiKhoanDayDon().Single(x => x.Ten == "GHN Hoa").ThongSoGHN;
        Assert.Equal((4242, "Shop Hoa", 300), (thongSo.IDShop, thongSo.TenNguoiGui, thongSo.KhoiLuong));
    }

    [Fact]
    public async Task A_seeded_carrier_is_not_deleted()
    {
        var page = await app.OnUi(async () => { var p = new Pages.ThemSuaXoa.DonViGiaoHang.PageQuanLyDonViGiaoHang(); await Shell.Current.Navigation.PushAsync(p); return p; });
        var log = app.LogFromNow();
        // JT is one of the seeded carriers. Deleting it must raise an alert and leave the row in
        // place.
        var jt = App.lstDonViGiaoHang.Single(x => x.TenRutGon == "JT");
        await app.OnUi(() => { page.Find<CollectionView>("lwDonViGiaoHang").SelectedItem = jt; page.Find<Button>("btnXoa").SendClicked(); });
        await app.Until(() => log().Any(l => l.StartsWith("alert")));
        // log()[0] assumes the alert is the first line logged after the click.
        Assert.Contains(AppFixture.Text("KhongDuocXoaDoiTuong"), log()[0]);
        Assert.NotNull(App.dt.LayDonViGiaoHang(jt.id));
        await app.OnUi(() => page.Navigation.PopAsync());
    }

    [Fact]
    public async Task An_order_is_pushed_to_BEST_after_signing_in_with_the_accounts_settings()
    {
        var (phuong, _) = await GhnSetup();
        var best = App.lstDonViGiaoHang.Single(x => x.TenRutGon == "BEST");
        await app.OnUi(() =>
        {
            // The BEST account keeps its sign-in settings in ThongSoJson. BESTToken is removed, so
            // a non-empty token after the push shows that the push signed in.
            App.dt.ThemHoacSuaTaiKhoanDayDon(new clsTaiKhoanDayDon { IdDonViGiaoHang = best.id, Ten = "BEST Shop",
                ThongSoJson = JsonConvert.SerializeObject(new clsThongSoBest { TaiKhoanBest = "shop", MatKhauBest = "secret", TenNguoiGui = "Shop", SDTGui = "0900000000", KhoiLuongGram = 400 }) });
            Preferences.Remove("BESTToken");
        });
        var don = await OrderTests.Order(app, "Khách BEST", 90000);
        await app.OnUi(() => { var kh = App.dt.LayKhachHang(don.IdKhachHang); kh.IdPhuongXa = phuong.id; App.dt.ThemHoacSuaKhachHang(kh); });
        // The answers, in order, are the custom push option, the carrier's TenDayDu and the
        // account name.
        var (list, _) = await PushFromMenu("Khách BEST", "Đẩy đơn tùy chọn", best.TenDayDu, "BEST Shop");
        await app.Until(() => app.CurrentPage is PageDayDonBEST);
        var day = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        await RenameAccount(day, "BEST Mai Hoa");
        // Status change and print-after-push are both unchecked before pushing.
        await app.OnUi(() => { day.Find<CheckBox>("chkDoiTrangThai").IsChecked = false; day.Find<CheckBox>("chkInSauKhiDay").IsChecked = false; day.Find<Button>("btnDayDon").SendClicked(); });
        await app.Until(() => !string.IsNullOrEmpty(App.dt.LayDonHang(don.id).MaVanDon));
        var code = App.dt.LayDonHang(don.id).MaVanDon;
        // The stored waybill code must start with "BEST". The fake server holds the order under
        // "BEST/" plus that code, with the customer's name as receiverName.
        Assert.StartsWith("BEST", code);
        Assert.Equal("Khách BEST", (string)app.Servers.Orders["BEST/" + code]["receiverName"]);
        Assert.False(string.IsNullOrEmpty(Preferences.Get("BESTToken", "")));
        await app.Until(() => app.Log.Any(l => l.StartsWith("launcher: ") && l.EndsWith(".pdf")));   // the labels' PDF, opened
        await PushAgain(day);
        await app.OnUi(() => day.Navigation.PopAsync());
        await app.OnUi(() => list.Navigation.PopAsync());
    }

    /// <summary>Selects the customer's orders on the order list and answers the menu and its sheets.</summary>
    async Task<(PageQuanLyDonHang list, CollectionView lw)> PushFromMenu(string customer, params string[] answers)
    {
        var list = await app.OnUi(async () => { var p = new PageQuanLyDonHang(); await Shell.Current.Navigation.PushAsync(p); return p; });
        var lw = list.Field<CollectionView>("lwDonHang");
        await app.OnUi(() => list.Field<Entry>("txtTimKiem").Text = customer);
        // Waits only until the search shows some of the customer's orders, and all of them are
        // then selected.
        await app.Until(() => ((IEnumerable<clsViewDonHang>)lw.ItemsSource).Any());
        await app.OnUi(() => { foreach (var d in (IEnumerable<clsViewDonHang>)lw.ItemsSource) lw.SelectedItems.Add(d); });
        // All answers are queued before the click, in the order in which the menu and its sheets
        // ask.
        foreach (var answer in answers) app.User.Answers.Enqueue(answer);
        await app.OnUi(() => list.Field<ImageButton>("btnMenuItem").SendClicked());
        // Returns without waiting. Callers wait for the page that the answers lead to.
        return (list, lw);
    }

    [Fact]
    public async Task An_order_is_pushed_to_JT_with_the_wards_JT_names()
    {
        var (phuong, _) = await GhnSetup();
        var jt = App.lstDonViGiaoHang.Single(x => x.TenRutGon == "JT");
        // The JT account's settings supply customerCode, and KieuTienThuHo and HinhThucThanhToan
        // decide codMoney and payType.
        await app.OnUi(() => App.dt.ThemHoacSuaTaiKhoanDayDon(new clsTaiKhoanDayDon { IdDonViGiaoHang = jt.id, Ten = "JT Shop",
            ThongSoJson = JsonConvert.SerializeObject(new clsThongSoJT { MaShop = "SHOP01", MatKhau = "pw", TenNguoiGui = "Shop", SDTGui = "0900000000", DiaChiGui = "1 Lê Duẩn", KieuTienThuHo = 1, HinhThucThanhToan = 2, MaDonHangRieng = 1 }) }));
        var don = await OrderTests.Order(app, "Khách JT", 55000);
        await app.OnUi(() => { var kh = App.dt.LayKhachHang(don.IdKhachHang); kh.IdPhuongXa = phuong.id; App.dt.ThemHoacSuaKhachHang(kh); });
        var (list, _) = await PushFromMenu("Khách JT", "Đẩy đơn tùy chọn", jt.TenDayDu, "JT Shop");
        await app.Until(() => app.CurrentPage is PageDayDonJT);
        var day = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        await RenameAccount(day, "JT Mai Hoa");
        await app.OnUi(() => { day.Find<CheckBox>("chkDoiTrangThai").IsChecked = false; day.Find<CheckBox>("chkInSauKhiDay").IsChecked = false; day.Find<Button>("btnDayDon").SendClicked(); });
        await app.Until(() => !string.IsNullOrEmpty(App.dt.LayDonHang(don.id).MaVanDon));
        var sent = app.Servers.Orders["JT/" + App.dt.LayDonHang(don.id).MaVanDon];
        // The receiver's area, city and prov are the TenJT values of GhnSetup's ward, district and
        // province, not their full Ten.
        Assert.Equal(("SHOP01", "Bến Nghé", "Một", "Thử"), ((string)sent["customerCode"], (string)sent["receiver"]["area"], (string)sent["receiver"]["city"], (string)sent["receiver"]["prov"]));
        Assert.Equal(("55000", "CC_CASH", don.id.ToString()), ((string)sent["codMoney"], (string)sent["payType"], (string)sent["txlogisticId"]));   // = TỔNG ĐƠN HÀNG, NGƯỜI NHẬN THANH TOÁN, the order's id
        await PushAgain(day);
        await app.OnUi(() => day.Navigation.PopAsync());
        // the order list's cancel names the order as the push did
        await app.OnUi(() => { list.Field<Entry>("txtTimKiem").Text = ""; list.Field<Entry>("txtTimKiem").Text = "Khách JT"; });
        var lw = list.Field<CollectionView>("lwDonHang");
        await app.Until(() => ((IEnumerable<clsViewDonHang>)lw.ItemsSource).Any(x => x.DaDay));
        // Single also asserts that the refreshed search shows only this order.
        await app.OnUi(() => { lw.SelectedItems.Clear(); lw.SelectedItems.Add(((IEnumerable<clsViewDonHang>)lw.ItemsSource).Single()); });
        app.User.Answers.Enqueue("Hủy đơn đã đẩy");
        await app.OnUi(() => list.Field<ImageButton>("btnMenuItem").SendClicked());
        // MaVanDon going back to null marks the cancel as done.
        await app.Until(() => App.dt.LayDonHang(don.id).MaVanDon == null);
        await app.OnUi(() => list.Navigation.PopAsync());
    }
}
