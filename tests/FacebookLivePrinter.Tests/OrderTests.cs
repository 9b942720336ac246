/*
 * Drives the order screens end to end through AppFixture. Tests seed data straight through App.dt,
 * reach pages by Shell routes, toolbar items, button clicks or pushing a page, and run all of that
 * on the UI thread. They then poll with app.Until for the expected page or stored value, and
 * assert on labels or on the database. The Order helper builds a customer and an order with the
 * default status and one line of the first item at a given price, so every expected total follows
 * from that price. Several tests change static sales settings or Preferences that pages read when
 * they show, and turn their switches back off before leaving.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages;
using FacebookLivePrinter.Pages.NghiepVu.BanHang;
using FacebookLivePrinter.Pages.NghiepVu.ThongKe;
using Xunit;

namespace FacebookLivePrinter.Tests;

[Collection("App")]
public class OrderTests(AppFixture app)
{
    /// <summary>A customer and an order of one line, as closing a comment leaves them.</summary>
    internal static Task<clsDonHang> Order(AppFixture app, string customer, float price, string phone = "0912000111") => app.OnUi(() =>
    {
        // The customer takes the first customer type and the number returned by SoKhachHangCuoi.
        // It is saved first so that its id exists when the order refers to it.
        var khach = new clsKhachHang { TenKhachHang = customer, SoDienThoai = phone, DiaChi = "12 Lê Lợi", NgayTao = DateTime.Now, IdLoaiKhachHang = App.lstLoaiKhachHang[0].id, So = App.dt.SoKhachHangCuoi() };
        App.dt.ThemHoacSuaKhachHang(khach);
        var don = new clsDonHang { IdKhachHang = khach.id, IdTrangThaiDonHang = App.dt.LayTrangThaiDonHangMacDinh().id, NgayTao = DateTime.Now };
        App.dt.ThemDonHang(don);
        // The line is quantity 1 of the first item at the given price, so the order's total equals
        // that price. With 20000 and a second unit added, the line shows 40000.
        var item = App.dt.LayMatHangDauTien();
        App.dt.ThemChiTietDonHang(new clsChiTietDonHang { IdDonHang = don.id, IdMatHang = item.id, TenMatHang = item.TenMatHang, MaMatHang = item.MaMatHang, SoLuong = 1, DonGia = price, NgayTao = DateTime.Now });
        return Task.FromResult(don);
    });

    /// <summary>
    /// Toolbar items have no SendClicked, so they are activated through the menu item controller,
    /// as a tap would do.
    /// </summary>
    static void Press(ToolbarItem item) => ((IMenuItemController)item).Activate();

    /// <summary>
    /// Going to PageQuanLy before PageTongHopDonHang makes the statistics tab show again, so it
    /// recomputes its figures even when it was already the current tab.
    /// </summary>
    async Task<PageTongHopDonHang> OrdersTab()
    {
        await app.OnUi(() => Shell.Current.GoToAsync("///PageQuanLy"));
        await app.OnUi(() => Shell.Current.GoToAsync("///PageTongHopDonHang"));
        await app.Until(() => Shell.Current.CurrentPage is PageTongHopDonHang);
        return await app.OnUi(() => Task.FromResult((PageTongHopDonHang)Shell.Current.CurrentPage));
    }

    [Fact]
    public async Task Statistics_count_the_orders_and_refuse_a_reversed_range()
    {
        await Order(app, "Thống Kê A", 100000);
        await Order(app, "Thống Kê B", 50000);
        var page = await OrdersTab();
        // The expected figures come from the same search the page is expected to run, from three
        // days back to one second before tomorrow, across all customers.
        var all = App.dt.TimKiemDonHang("", null, DateTime.Today.AddDays(-3), DateTime.Today.AddDays(1).AddSeconds(-1));
        // Order count and customer count are formatted with N0. Revenue is the sum of the orders'
        // totals with N0 and the " đ" suffix.
        Assert.Equal(all.Count.ToString("N0"), await app.OnUi(() => Task.FromResult(page.Field<Label>("lblTongDonHang").Text)));
        Assert.Equal($"{all.Sum(x => x.TongTien):N0} đ", await app.OnUi(() => Task.FromResult(page.Field<Label>("lblTongDoanhThu").Text)));
        Assert.Equal(all.Select(x => x.IdKhachHang).Distinct().Count().ToString("N0"), await app.OnUi(() => Task.FromResult(page.Field<Label>("lblSoKhachHang").Text)));

        // a wider start picked and the page shown again without the filter: the average is over the span queried
        await app.OnUi(() => page.Field<DatePicker>("dpTuNgay").Date = DateTime.Today.AddDays(-10));
        page = await OrdersTab();
        var (tu, den) = (DateTime.Today.AddDays(-10), DateTime.Today.AddDays(1).AddSeconds(-1));
        // The average divides the order count by the span in days. That span runs from ten days
        // back to one second before tomorrow, about 10.99999 days. For 22 orders that gives
        // 2.0000021, shown as "2.0".
        Assert.Equal((App.dt.TimKiemDonHang("", null, tu, den).Count / (den - tu).TotalDays).ToString("N1"), await app.OnUi(() => Task.FromResult(page.Field<Label>("lblTBDonNgay").Text)));

        // The log is taken from this point so that the later search only sees the alert raised by
        // the reversed range.
        var log = app.LogFromNow();
        await app.OnUi(() =>
        {
            page.Field<DatePicker>("dpTuNgay").Date = DateTime.Today.AddDays(-3);
            // The end date is two days before the start date. The filter button must refuse this
            // with an alert instead of searching.
            page.Field<DatePicker>("dpDenNgay").Date = DateTime.Today.AddDays(-5);
            page.Field<Button>("btnLocDuLieu").SendClicked();
        });
        await app.Until(() => log().Any(l => l.StartsWith("alert")));
        Assert.Contains("Ngày kết thúc phải lớn hơn ngày bắt đầu", log().First(l => l.StartsWith("alert")));
    }

    [Fact]
    public async Task Orders_are_searched_sold_into_given_a_status_and_deleted()
    {
        var don = await Order(app, "Khách Bán Hàng", 20000);
        // With confirmation off, pressing "+" adds one unit at once with no quantity and price
        // popup.
        clsCaiDatBanHang.CoXacNhanSoLuongDonGia = false;
        var tab = await OrdersTab();
        await app.OnUi(() => Press(tab.Field<ToolbarItem>("btnQuanLyDonHang")));
        await app.Until(() => app.CurrentPage is PageQuanLyDonHang);
        var list = await app.OnUi(() => Task.FromResult((PageQuanLyDonHang)app.CurrentPage));
        await app.OnUi(() => list.Field<Entry>("txtTimKiem").Text = "Khách Bán");
        var lw = list.Field<CollectionView>("lwDonHang");
        // The search text is expected to narrow the list to this test's single order before it is
        // selected.
        await app.Until(() => ((IEnumerable<clsViewDonHang>)lw.ItemsSource).Count() == 1);
        await app.OnUi(() => { lw.SelectedItems.Add(((IEnumerable<clsViewDonHang>)lw.ItemsSource).Single()); list.Field<Button>("btnBanHang").SendClicked(); });
        await app.Until(() => app.CurrentPage is PageBanHang);

        var sell = await app.OnUi(() => Task.FromResult((PageBanHang)app.CurrentPage));
        var items = sell.Field<System.Collections.ObjectModel.ObservableCollection<clsMatHang>>("_danhSachMatHang");
        // Each search must leave exactly one item. The wait also requires the search timer to have
        // stopped, so the list reflects the full text and not a partial one.
        foreach (var search in new[] { "MHMD", "Mặt Hàng" })   // by code or name, any case, with or without accents
        {
            await app.OnUi(() => sell.Field<Entry>("txtTimKiemMatHang").Text = search);
            await app.Until(() => items.Count == 1 && !sell.Field<IDispatcherTimer>("_timKiemTimer").IsRunning);
        }
        // The row is built from the line's own template and bound to the existing line. Adding the
        // same item again merges into that line, so the row's total label can be read after the
        // merge.
        View line = null;   // the order line's row, shown before the merge
        await app.OnUi(() =>
        {
            line = (View)sell.Field<CollectionView>("lvChiTietDonHang").ItemTemplate.CreateContent();
            line.BindingContext = sell.Field<System.Collections.ObjectModel.ObservableCollection<clsChiTietDonHang>>("_danhSachChiTietDonHang").Single();
            var row = (View)sell.Field<CollectionView>("lvDanhSachMatHang").ItemTemplate.CreateContent();
            row.BindingContext = items[0];
            // The item row is built from its template and bound to the found item, and its "+"
            // button is clicked as the user would.
            row.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "+").SendClicked();
        });
        // Merging raises the stored quantity from 1 to 2, so the bound row's column-1 label reads
        // 2 × 20000 = 40000.
        await app.Until(() => App.dt.LayDanhSachChiTietDonHang(don.id).Single().SoLuong == 2);
        Assert.Equal($"{40000:N0} đ", await app.OnUi(() => Task.FromResult(line.GetVisualTreeDescendants().OfType<Label>().Single(l => Grid.GetColumn(l) == 1).Text)));
        clsCaiDatBanHang.CoXacNhanSoLuongDonGia = true; clsCaiDatBanHang.DonGiaChiGoPhanNgan = true;   // read when the page shows again
        await app.OnUi(() => Press(sell.Field<ToolbarItem>("btnSuaDonHang")));   // a discount and a note, saved on the order's page
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.DonHang.PageSuaDonHang);
        var sua = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        // The second and third entries get a discount of 4000 and a note. Back on the selling page
        // the total is 40000 − 4000 = 36000.
        await app.OnUi(() => { var e = sua.GetVisualTreeDescendants().OfType<Entry>().ToList(); e[1].Text = "4000"; e[2].Text = "gói quà"; sua.Field<Button>("btnLuu").SendClicked(); });
        await app.Until(() => app.CurrentPage == sell);
        Assert.Equal($"{36000:N0} đ", await app.OnUi(() => Task.FromResult(sell.Field<Label>("lblTongTien").Text)));
        await app.OnUi(() => Press(sell.Field<ToolbarItem>("btnLuuDonHang")));
        // Saving stamps LanSuaCuoi, which marks that the order was written.
        await app.Until(() => App.dt.LayDonHang(don.id).LanSuaCuoi != null);
        Assert.Equal((36000f, "gói quà"), (App.dt.LayChiTietDonHang(don.id).TongTien, App.dt.LayDonHang(don.id).GhiChu));
        // prices typed in thousands: an item's price that is not whole thousands is kept as it is
        var no = new clsMatHang { MaMatHang = "NC1", MaMatHangKhongDau = "nc1", TenMatHang = "Nơ Cài", TenMatHangKhongDau = "no cai", GiaBanLe = 12500 };
        await app.OnUi(() => { App.dt.ThemHoacSuaMatHang(no); sell.Field<Entry>("txtTimKiemMatHang").Text = "NC1"; });
        await app.Until(() => items.Count == 1 && items[0].id == no.id);
        var log = app.LogFromNow();
        // Confirmation is now on, so "+" opens the quantity and price popup instead of adding
        // directly.
        await app.OnUi(() => { var row = (View)sell.Field<CollectionView>("lvDanhSachMatHang").ItemTemplate.CreateContent(); row.BindingContext = items[0]; row.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "+").SendClicked(); });
        await app.Until(() => log().Contains("popup: PopupNhapSoLuongVaDonGia"));
        await app.OnUi(() => app.CurrentPage.GetVisualTreeDescendants().OfType<PopupNhapSoLuongVaDonGia>().Single().GetVisualTreeDescendants().OfType<Button>().Last().SendClicked());   // Xác nhận
        await app.Until(() => App.dt.LayDanhSachChiTietDonHang(don.id).Any(x => x.IdMatHang == no.id));
        // The static settings are switched back off before asserting, so a failing assertion does
        // not leave them on for other tests.
        clsCaiDatBanHang.CoXacNhanSoLuongDonGia = false; clsCaiDatBanHang.DonGiaChiGoPhanNgan = false;
        Assert.Equal(12500f, App.dt.LayDanhSachChiTietDonHang(don.id).Single(x => x.IdMatHang == no.id).DonGia);

        await app.OnUi(() => sell.Navigation.PopAsync());
        await app.Until(() => app.CurrentPage is PageQuanLyDonHang);
        // the menu's status entry: the status picked on the next page is given to the selected orders
        var moi = new clsTrangThaiDonHang { TenTrangThaiDonHang = "ĐANG GÓI", MauDaiDien = "#FFAA00" };
        await app.OnUi(() => { App.dt.ThemHoacSuaTrangThaiDonHang(moi); App.lstTrangThaiDonHang.Add(moi); return Task.CompletedTask; });
        // The queued answer makes the fixture's user choose the status entry when the menu asks.
        app.User.Answers.Enqueue(AppFixture.Text("TrangThaiDonHang"));
        await app.OnUi(() => { lw.SelectedItems.Clear(); lw.SelectedItems.Add(((IEnumerable<clsViewDonHang>)lw.ItemsSource).Single()); list.Field<ImageButton>("btnMenuItem").SendClicked(); });
        await app.Until(() => app.CurrentPage is Pages.PageChonTrangThaiDonHang);
        await app.OnUi(() => app.CurrentPage.Field<CollectionView>("lwDanhSach").SelectedItem = moi);
        // Picking a status closes the chooser and gives it to the selected order. The wait needs
        // both the return to the list and the stored status id.
        await app.Until(() => app.CurrentPage is PageQuanLyDonHang && App.dt.LayDonHang(don.id).IdTrangThaiDonHang == moi.id);
        // Deleting needs the order selected again, because the list was reloaded after the status
        // change.
        await app.OnUi(() => { lw.SelectedItems.Clear(); lw.SelectedItems.Add(((IEnumerable<clsViewDonHang>)lw.ItemsSource).Single()); list.Field<Button>("btnXoa").SendClicked(); });
        await app.Until(() => App.dt.LayDonHang(don.id) == null);
        await app.OnUi(() => list.Navigation.PopAsync());
    }

    [Fact]
    public async Task Sales_settings_reset_to_style_1_and_a_style_saved_there_shows_its_list_on_return()
    {
        // The test starts from style 1 so that the reset below has something to restore.
        clsCaiDatBanHang.KieuBanHang = 1;
        var don = await Order(app, "Khách Kiểu Bán", 1000);
        var sell = await app.OnUi(async () => { var p = new PageBanHang(don); await Shell.Current.Navigation.PushAsync(p); return p; });
        await app.OnUi(() => Press(sell.Field<ToolbarItem>("btnCaiDatBanHang")));
        await app.Until(() => app.CurrentPage is PageCaiDatBanHang);
        var caiDat = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        // The style 2 radio is ticked with no default item chosen, and the default-settings button
        // is pressed. The first alert must offer to reset the defaults, and both radios must end
        // up back on style 1.
        var log = app.LogFromNow();   // "Kiểu 2" ticked with no default item: the reset asks and restores style 1
        await app.OnUi(() => { caiDat.Find<RadioButton>("radKieuBanHang2").IsChecked = true; caiDat.Find<Button>("btnThietLapMacDinh").SendClicked(); });
        await app.Until(() => log().Any(l => l.StartsWith("alert")));
        Assert.Contains("thiết lập lại cài đặt mặc định", log()[0]);
        Assert.True(await app.OnUi(() => Task.FromResult(caiDat.Find<RadioButton>("radKieuBanHang1").IsChecked && !caiDat.Find<RadioButton>("radKieuBanHang2").IsChecked)));
        // Style 2 is ticked again and a default item is chosen. Picking the first item in the
        // chooser returns to the settings page.
        await app.OnUi(() => { caiDat.Find<RadioButton>("radKieuBanHang2").IsChecked = true; caiDat.Find<Button>("btnChonMatHangMacDinh").SendClicked(); });
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.MatHang.PageChonMatHang);
        await app.OnUi(() => { var lw = app.CurrentPage.Find<CollectionView>("lwMatHang"); lw.SelectedItem = ((IEnumerable<clsViewMatHang>)lw.ItemsSource).First(); });
        await app.Until(() => app.CurrentPage == caiDat);
        await app.OnUi(() => caiDat.Find<Button>("btnLuuVaApDung").SendClicked());
        // After saving, the selling page shows again with the style 2 grid visible and its list of
        // item names filled.
        await app.Until(() => app.CurrentPage == sell);   // style 2 saved: its item names show, as the toolbar's toggle shows them
        Assert.True(await app.OnUi(() => Task.FromResult(sell.Field<Grid>("gridKieuBanHang2").IsVisible)));
        Assert.NotEmpty(sell.Field<System.Collections.ObjectModel.ObservableCollection<clsTenMatHang>>("_danhSachTenMatHang"));
        // The static style is put back to 1 for later tests.
        clsCaiDatBanHang.KieuBanHang = 1;
        await app.OnUi(() => sell.Navigation.PopAsync());
    }

    [Fact]
    public async Task A_new_order_from_the_order_list_opens_its_selling_page_after_choosing_the_customer()
    {
        // This order gives the customer one existing order. After the new order is made, the
        // search by customer must find exactly two.
        var cu = await Order(app, "Khách Đơn Mới", 1);
        var list = await app.OnUi(async () => { var p = new PageQuanLyDonHang(); await Shell.Current.Navigation.PushAsync(p); return p; });
        await app.OnUi(() => list.Field<Button>("btnThem").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.DonHang.PageChonKhachHang);
        var chon = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        await app.OnUi(() => { chon.Field<Entry>("txtTimKiem").Text = "Khách Đơn Mới"; var lw = chon.Field<CollectionView>("lwDanhSach"); lw.SelectedItem = ((IEnumerable<clsViewKhachHang>)lw.ItemsSource).Single(); });
        // After a customer is picked, the chooser must have been taken off the navigation stack,
        // so going back from the selling page lands on the order list.
        await app.Until(() => app.CurrentPage is PageBanHang && !Shell.Current.Navigation.NavigationStack.Contains(chon));
        Assert.Equal(2, App.dt.TimKiemDonHang(idKhachHang: cu.IdKhachHang).Count);
        await app.OnUi(() => app.CurrentPage.Navigation.PopAsync());
        await app.Until(() => app.CurrentPage == list);
        await app.OnUi(() => list.Navigation.PopAsync());
    }

    [Fact]
    public async Task A_scanned_order_barcode_changes_the_order_status_and_an_unknown_code_is_reported()
    {
        var don = await Order(app, "Khách Quét Mã", 30000);
        var daGiao = await app.OnUi(() =>
        {
            var tt = new clsTrangThaiDonHang { TenTrangThaiDonHang = "ĐÃ GIAO", MauDaiDien = "#00FF00" };
            App.dt.ThemHoacSuaTrangThaiDonHang(tt);
            App.lstTrangThaiDonHang.Add(tt);
            return Task.FromResult(tt);
        });
        // Both switches must be set before the scan page opens: status change on, with the new
        // status as target.
        Preferences.Set("QuetMa_CoChuyenTrangThai", true);
        Preferences.Set("QuetMa_IdTrangThaiDich", daGiao.id);
        var tab = await OrdersTab();
        await app.OnUi(() => Press(tab.Field<ToolbarItem>("btnQuetMaVachDayDon")));
        await app.Until(() => app.CurrentPage is PageQuetMaVachDonHang);
        var scan = await app.OnUi(() => Task.FromResult((PageQuetMaVachDonHang)app.CurrentPage));
        // The first button on the scan page opens the camera scanner.
        await app.OnUi(() => scan.GetVisualTreeDescendants().OfType<Button>().First().SendClicked());
        await app.Until(() => app.CurrentPage is Pages.NghiepVu.PageScanBarCode);
        var camera = await app.OnUi(() => Task.FromResult(app.CurrentPage.Find<Camera.MAUI.CameraView>("cameraView")));
        // Frames are only fed once the camera reports running.
        await app.Until(() => camera.IsRunning);

        // A frame of the order's CODE_128 barcode, as the camera sees it.
        var (rgb, w, h) = PageExtensions.Frame(ZXing.BarcodeFormat.CODE_128, don.id.ToString(), 400, 120);
        await app.OnUi(() => camera.ProcessFrame(rgb, w, h));
        // A recognised code changes the order's status to the target and returns to the scan page.
        await app.Until(() => App.dt.LayDonHang(don.id).IdTrangThaiDonHang == daGiao.id);
        await app.Until(() => app.CurrentPage is PageQuetMaVachDonHang);

        // An unknown code yields null, and the page adds a label made of the code, ": " and the
        // DuLieuSai text.
        Assert.Null(await app.OnUi(() => scan.XuLyMaVach("999999")));
        Assert.Contains(scan.GetVisualTreeDescendants().OfType<Label>(), l => l.Text == "999999: " + AppFixture.Text("DuLieuSai"));
        // The status-change switch is turned back off so later scans do not change statuses.
        Preferences.Set("QuetMa_CoChuyenTrangThai", false);
        await app.OnUi(() => scan.Navigation.PopAsync());
    }

    [Fact]
    public async Task An_orders_lines_and_charges_are_edited_from_its_page_and_the_total_follows()
    {
        // The order starts at 100000 from one line of quantity 1.
        var don = await Order(app, "Khách Sửa Đơn", 100000);
        var sua = await app.OnUi(async () => { var p = new Pages.ThemSuaXoa.DonHang.PageSuaDonHang(don.id); await Shell.Current.Navigation.PushAsync(p); return p; });
        await app.OnUi(() => sua.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == AppFixture.Text("ChiTietDonHang")).SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.ChiTietDonHang.PageQuanLyChiTietDonHang);
        var lines = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        var line = App.dt.LayDanhSachChiTietDonHang(don.id).Single();
        // SuaCommand is executed directly with the stored line, as the row's edit action would do.
        await app.OnUi(() => ((Pages.ThemSuaXoa.ChiTietDonHang.PageQuanLyChiTietDonHang)lines).SuaCommand.Execute(line));   // the row's swipe "edit"
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.ChiTietDonHang.PageSuaChiTietDonHang);
        var editLine = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        // The first entry is the quantity. Setting it to 3 makes the order 3 × 100000 = 300000.
        await app.OnUi(() => { editLine.GetVisualTreeDescendants().OfType<Entry>().First().Text = "3"; editLine.Field<Button>("btnLuu").SendClicked(); });
        await app.Until(() => app.CurrentPage == lines);
        Assert.Equal($"Giá trị đơn hàng: {300000:N0} đ", await app.OnUi(() => Task.FromResult(lines.Find<Label>("lblTongTien").Text)));
        await app.OnUi(() => lines.Find<Button>("btnThem").SendClicked());   // a second line, through the item chooser
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.ChiTietDonHang.PageThemChiTietDonHang);
        var addLine = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        await app.OnUi(() => addLine.Find<Button>("btnChonMatHang").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.MatHang.PageChonMatHang);
        await app.OnUi(() => { var lw = app.CurrentPage.Find<CollectionView>("lwMatHang"); lw.SelectedItem = ((IEnumerable<clsViewMatHang>)lw.ItemsSource).First(); });
        await app.Until(() => app.CurrentPage == addLine);
        // A second line of 2 × 5000 adds 10000, so the stored total becomes 310000.
        await app.OnUi(() => { addLine.Find<Entry>("txtSoLuong").Text = "2"; addLine.Find<Entry>("txtDonGia").Text = "5000"; addLine.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => app.CurrentPage == lines);
        Assert.Equal(310000, App.dt.LayChiTietDonHang(don.id).TongTien);
        await app.OnUi(() => lines.Navigation.PopAsync());

        await app.OnUi(() => sua.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == AppFixture.Text("TangGiam")).SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.ChiTietTangGiamDonHang.PageQuanLyChiTietTangGiamDonHang);
        var charges = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        await app.OnUi(() => charges.Find<Button>("btnThem").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.ChiTietTangGiamDonHang.PageThemChiTietTangGiam);
        var add = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        await app.OnUi(() =>
        {
            var picker = add.GetVisualTreeDescendants().OfType<Picker>().Single();
            // The only charge type with Loai 1 is chosen, with an amount of 30000. The total is
            // then expected to rise from 310000 to 340000.
            picker.SelectedItem = App.lstTangGiamDonHang.Single(x => x.Loai == 1);   // PHÍ SHIP
            add.GetVisualTreeDescendants().OfType<Entry>().First().Text = "30000";
            add.Field<Button>("btnLuu").SendClicked();
        });
        await app.Until(() => app.CurrentPage == charges);
        Assert.Equal(340000, App.dt.LayChiTietDonHang(don.id).TongTien);
        await app.OnUi(() => charges.Navigation.PopAsync());
        await app.OnUi(() => sua.Navigation.PopAsync());
    }

    [Fact]
    public async Task A_new_default_status_becomes_the_only_default_and_the_former_one_deletes()
    {
        // AddDefault adds a status through the add page with the default box ticked, then waits to
        // be back on the list.
        var list = await app.OnUi(async () => { var p = new PageQuanLyTrangThaiDonHang(false); await Shell.Current.Navigation.PushAsync(p); return p; });
        async Task AddDefault(string name)
        {
            await app.OnUi(() => list.Field<Button>("btnThem").SendClicked());
            await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.DonHang.PageThemTrangThaiDonHang);
            var them = await app.OnUi(() => Task.FromResult(app.CurrentPage));
            await app.OnUi(() =>
            {
                them.Find<Entry>("txtTenTrangThaiDonHang").Text = name;
                them.Find<CheckBox>("chkMacDinh").IsChecked = true;
                them.Find<Button>("btnThem").SendClicked();
            });
            await app.Until(() => app.CurrentPage == list);
        }
        await AddDefault("TẠM MẶC ĐỊNH");
        await AddDefault("CHỜ XÁC NHẬN");
        // The second default added replaces the first, leaving exactly one status flagged
        // IsMacDinhLucMoiTao.
        Assert.Equal("CHỜ XÁC NHẬN", App.dt.LayTrangThaiDonHangMacDinh().TenTrangThaiDonHang);
        Assert.Single(App.dt.LayDanhSachTrangThaiDonHang(), x => x.IsMacDinhLucMoiTao);
        // This snapshot is searched again after the rename. The test therefore relies on the edit
        // renaming the same object the list holds.
        var shown = await app.OnUi(() => Task.FromResult(((System.Collections.IEnumerable)list.Field<CollectionView>("lwDanhSach").ItemsSource).Cast<clsTrangThaiDonHang>().ToList()));
        Assert.Contains(shown, x => x.TenTrangThaiDonHang == "CHỜ XÁC NHẬN");
        // the former default's edit page no longer ticks it, and renaming it keeps one default
        await app.OnUi(() => { list.Field<CollectionView>("lwDanhSach").SelectedItem = shown.Single(x => x.TenTrangThaiDonHang == "TẠM MẶC ĐỊNH"); list.Field<Button>("btnSua").SendClicked(); });
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.PageSuaTrangThaiDonHang);
        var sua = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        Assert.False(await app.OnUi(() => Task.FromResult(sua.Find<CheckBox>("chkMacDinh").IsChecked)));
        await app.OnUi(() => { sua.Find<Entry>("txtTenTrangThaiDonHang").Text = "TẠM CŨ"; sua.Find<Button>("btnSua").SendClicked(); });
        await app.Until(() => app.CurrentPage == list);
        // Renaming the former default must not flag it default again. The one default is still the
        // newer status.
        Assert.Equal("CHỜ XÁC NHẬN", Assert.Single(App.dt.LayDanhSachTrangThaiDonHang(), x => x.IsMacDinhLucMoiTao).TenTrangThaiDonHang);
        // the former default deletes
        await app.OnUi(() => { list.Field<CollectionView>("lwDanhSach").SelectedItem = shown.Single(x => x.TenTrangThaiDonHang == "TẠM CŨ"); list.Field<Button>("btnXoa").SendClicked(); });
        // The former default deletes once it is no longer the default.
        await app.Until(() => App.dt.LayDanhSachTrangThaiDonHang().All(x => x.TenTrangThaiDonHang != "TẠM CŨ"));
        await app.OnUi(() => list.Navigation.PopAsync());
    }

    [Fact]
    public async Task The_advanced_filter_keeps_the_orders_of_the_chosen_customer()
    {
        // Two customers with orders, so the filter has one to keep and one to drop.
        await Order(app, "Lọc Khách Một", 1);
        await Order(app, "Lọc Khách Hai", 2);
        var list = await app.OnUi(async () => { var p = new PageQuanLyDonHang(); await Shell.Current.Navigation.PushAsync(p); return p; });
        await app.OnUi(() => list.Field<ImageButton>("btnLocNangCao").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.DonHang.PageLocDonHang);
        var loc = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        await app.OnUi(() => loc.Find<Button>("btnChonKhachHang").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.DonHang.PageChonKhachHang);
        var chon = await app.OnUi(() => Task.FromResult((Pages.ThemSuaXoa.DonHang.PageChonKhachHang)app.CurrentPage));
        await app.OnUi(() => chon.Field<Entry>("txtTimKiem").Text = "Lọc Khách Hai");
        await app.OnUi(() => { var lw = chon.Field<CollectionView>("lwDanhSach"); lw.SelectedItem = ((IEnumerable<clsViewKhachHang>)lw.ItemsSource).Single(); });
        await app.Until(() => app.CurrentPage == loc);
        // Picking a customer fills the filter's customer field before the filter is applied.
        Assert.Equal("Lọc Khách Hai", await app.OnUi(() => Task.FromResult(loc.Find<Entry>("txtKhachHang").Text)));
        await app.OnUi(() => loc.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == AppFixture.Text("ApDung")).SendClicked());
        await app.Until(() => app.CurrentPage == list);
        var shown = await app.OnUi(() => Task.FromResult(((IEnumerable<clsViewDonHang>)list.Field<CollectionView>("lwDonHang").ItemsSource).ToList()));
        Assert.NotEmpty(shown);
        // After applying the filter, every order shown must belong to the chosen customer.
        Assert.All(shown, x => Assert.Equal("Lọc Khách Hai", x.TenKhachHang));
        await app.OnUi(() => list.Navigation.PopAsync());
    }
}
