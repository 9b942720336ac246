using System.Net.Http.Json;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages;
using Xunit;

namespace FacebookLivePrinter.Tests;

[Collection("App")]
public class LivestreamTests(AppFixture app)
{
    /// <summary>
    /// One static HttpClient serves every instance, since xUnit creates a new class instance for
    /// each test.
    /// </summary>
    static readonly HttpClient http = new();

    async Task Comment(string postId, string uid, string name, string text)
        => (await http.PostAsJsonAsync($"{app.Servers.BaseUrl}/facebook/{postId}/comments", new { from = new { id = uid, name }, message = text })).EnsureSuccessStatusCode();

    /// <summary>A Facebook account and a followed broadcast of the post, as the management pages save them.</summary>
    async Task<clsLanLivestream> Follow(string postId, string token = "token-ok")
    {
        return await app.OnUi(() =>
        {
            // An account with a given token is added only once in the run, and later calls reuse
            // it.
            if (!App.lstTaiKhoan.Any(x => x.Token == token))
            {
                var tk = new clsTaiKhoan { TenFacebook = "Shop " + token, TaiKhoan = "Shop " + token, UserID = "100", Token = token, TaoLuc = DateTime.Now, SuDung = true };
                App.dt.ThemHoacSuaTaiKhoan(tk);
                // It goes to the front because the broadcast below takes App.lstTaiKhoan[0] as its
                // account.
                App.lstTaiKhoan.Insert(0, tk);
            }
            // So is one more than the number of broadcasts already listed, DangChon marks the
            // broadcast as followed, and the link ends with the post id.
            var lan = new clsLanLivestream { So = App.lstLanLivestream.Count + 1, IdTaiKhoan = App.lstTaiKhoan[0].id, Link = $"https://www.facebook.com/shop/videos/{postId}", TaoLuc = DateTime.Now, DangChon = true };
            App.dt.ThemHoacSuaLanLivestream(lan);
            // Inserting at the front lets the tests read the new broadcast as
            // App.lstLanLivestream[0].
            App.lstLanLivestream.Insert(0, lan);
            return Task.FromResult(lan);
        });
    }

    /// <summary>
    /// For every broadcast it clears DangChon, cancels its polling token when there is one, and
    /// saves the change, so no later test keeps receiving its comments.
    /// </summary>
    Task UnfollowAll() => app.OnUi(() => { foreach (var l in App.lstLanLivestream) { l.DangChon = false; l.ctsTheoDoi?.Cancel(); App.dt.ThemHoacSuaLanLivestream(l); } });

    /// <summary>
    /// Routing to PageQuanLy before PageLivestream makes the test enter the livestream tab anew
    /// each time.
    /// </summary>
    async Task<PageLivestream> OpenLivestream()
    {
        await app.OnUi(() => Shell.Current.GoToAsync("///PageQuanLy"));
        await app.OnUi(() => Shell.Current.GoToAsync("///PageLivestream"));
        await app.Until(() => Shell.Current.CurrentPage is PageLivestream);
        return await app.OnUi(() => Task.FromResult((PageLivestream)Shell.Current.CurrentPage));
    }

    [Fact]
    public async Task Comments_of_followed_broadcasts_are_saved_once_with_code_and_phone_taken_out()
    {
        await UnfollowAll();
        // The 200 ms poll delay is set in the preferences and on App, which keeps the waits in
        // these tests short.
        Preferences.Set("DelayLayComment", 200);
        App.DelayLayComment = 200;
        // The pattern matches a whole word made of A and digits, so "chốt A12 nhé" yields A12;
        // CapNhatRegex must run for the new preference to be used.
        Preferences.Set("strRegexBatMa", @"\bA\d+\b");
        await app.OnUi(() => App.CapNhatRegex());
        // These two comments exist before anything is followed, so the first poll must pick them
        // up as well.
        await Comment("9000001", "u1", "Lan Anh", "chốt A12 nhé");
        await Comment("9000001", "u2", "Minh", "sdt 0912345678");
        await Follow("9000001");
        await Follow("9000002");
        await Comment("9000002", "u1", "Lan Anh", "A7 size M");
        var page = await OpenLivestream();
        var list = page.Field<RangeObservableCollection<clsViewBinhLuan>>("lstBinhLuan");
        // Three comments are expected: two on post 9000001 and one on 9000002. A fourth is posted
        // after the page is open.
        await app.Until(() => list.Count == 3);
        await Comment("9000001", "u2", "Minh", "thêm A3");
        await app.Until(() => list.Count == 4);
        await Task.Delay(600);   // more polls of the same pages
        var stored = App.dt.LayDanhSachBinhLuan();
        // The prefix selects the comments of posts 9000001 and 9000002, and only four were posted,
        // so repeated polls must not store any comment twice.
        Assert.Equal(4, stored.Count(x => x.IDChat.StartsWith("900000")));
        // No (IDChat, broadcast) pair may appear twice anywhere in the stored table.
        Assert.Equal(stored.Count, stored.Select(x => (x.IDChat, x.IdLanLivestream)).Distinct().Count());
        // u1 commented on both posts and u2 commented twice, yet each is stored as a single nick.
        Assert.Equal(2, App.dt.LayDanhSachNick().Count(x => x.UID is "u1" or "u2"));
        var a12 = await app.OnUi(() => Task.FromResult(list.Single(x => x.NoiDungBinhLuan == "chốt A12 nhé")));
        Assert.Equal("A12", a12.MaHangBatDuoc);
        Assert.Equal("Lan Anh", a12.TenNguoiBinhLuan);
        // The phone number in "sdt 0912345678" must be taken out into SoDienThoaiBatDuoc.
        Assert.NotNull(list.Single(x => x.NoiDungBinhLuan == "sdt 0912345678").SoDienThoaiBatDuoc);
        await UnfollowAll();
    }

    /// <summary>Follows a new broadcast with the given comments and waits until the list shows them.</summary>
    async Task<(PageLivestream page, RangeObservableCollection<clsViewBinhLuan> list)> Broadcast(string postId, params (string uid, string name, string text)[] comments)
    {
        await UnfollowAll();
        App.DelayLayComment = 200;
        foreach (var c in comments) await Comment(postId, c.uid, c.name, c.text);
        await Follow(postId);
        var page = await OpenLivestream();
        var list = page.Field<RangeObservableCollection<clsViewBinhLuan>>("lstBinhLuan");
        // Requires exactly the given number of comments, all on the newest broadcast, so comments
        // left from earlier broadcasts cannot satisfy the wait.
        await app.Until(() => list.Count == comments.Length && list.All(x => x.IdLanLivestream == App.lstLanLivestream[0].id));
        return (page, list);
    }

    /// <summary>The card the list shows for a comment, built by the page's own template.</summary>
    async Task<View> Card(PageLivestream page, clsViewBinhLuan comment) => await app.OnUi(() =>
    {
        // The card comes from the CollectionView's ItemTemplate and is bound to the comment, so it
        // has the same named buttons as a list row.
        var card = (View)page.Field<CollectionView>("lwBinhLuan").ItemTemplate.CreateContent();
        card.BindingContext = comment;
        return Task.FromResult(card);
    });

    [Fact]
    public async Task Search_prefixes_and_avatar_filter_the_list()
    {
        var (page, list) = await Broadcast("9100001", ("s1", "Hoa Trần", "lấy áo đỏ"), ("s2", "Bình", "0987654321 A55"), ("s1", "Hoa Trần", "thêm quần"));
        // Search sets the text, then waits for the expected count and for the delayed-search timer
        // to stop, so the count it checks is the final one.
        async Task Search(string text, int shown)
        {
            await app.OnUi(() => page.Field<Entry>("txtTimKiem").Text = text);
            await app.Until(() => list.Count == shown && !page.Field<IDispatcherTimer>("trmTimKiemCham").IsRunning);
        }
        // Of the three comments, two are by Hoa Trần. "!hoa tran" gives her 2 comments without
        // accents, "@s2" and "$s2" each give the one comment by s2, "ao do" finds "lấy áo đỏ",
        // "*0000" gives none, and empty text gives all 3.
        await Search("!hoa tran", 2);
        await Search("@s2", 1);
        await Search("$s2", 1);
        await Search("ao do", 1);
        await Search("*0000", 0);
        await Search("", 3);
        // Picks a comment through Hoa Trần's IdNick; tapping the avatar on its card narrows the
        // list to that nick's 2 comments.
        var card = await Card(page, list.First(x => x.IdNick == list.First(y => y.TenNguoiBinhLuan == "Hoa Trần").IdNick));
        await app.OnUi(() => card.Find<Border>("btnAnhDaiDien").Tap());
        await app.Until(() => list.Count == 2 && list.All(x => x.TenNguoiBinhLuan == "Hoa Trần"));
        await Search("", 3);
    }

    [Fact]
    public async Task Closing_a_comment_numbers_it_creates_the_customer_and_the_order_with_the_preset_item()
    {
        var item = await app.OnUi(() => Task.FromResult(App.dt.LayMatHangDauTien()));
        // Printing on close is on and accents are removed when printing, so the ticket holds "chot
        // A1"; LoadThongSoMayIn applies these printer preferences.
        Preferences.Set("isInKhiChot", true);
        Preferences.Set("isBoDauKhiIn", true);
        Preferences.Set("InTheoAnh", false);
        Preferences.Set("NhapGhiChuKhiChot", false);
        App.LoadThongSoMayIn();
        // KieuChotDon 2, together with an item id and a unit price of 50000, makes the close add
        // that item at that price to the new order.
        Preferences.Set("KieuChotDon", 2);
        Preferences.Set("MatHangChotDonId", item.id);
        Preferences.Set("DonGiaBanChotDon", 50000f);
        var (page, list) = await Broadcast("9100002", ("c1", "Thu Hà", "chốt A1"));
        var comment = list.Single();
        var card = await Card(page, comment);
        // The job count is taken before the tap, so the new ticket is the file at index jobs.
        int jobs = app.Servers.PrintJobs().Length;
        await app.OnUi(() => card.Find<Button>("btnChot").SendClicked());
        // SoChot 1 is the first close number, and a non-null IdDonHang shows that the order was
        // created.
        await app.Until(() => comment.SoChot == 1 && comment.IdDonHang != null);
        await app.Until(() => app.Servers.PrintJobs().Length > jobs);   // InKhiChot: the closed comment is printed
        // Latin1 maps each byte of the job file to one character, so the ASCII text of the ticket
        // can be searched.
        Assert.Contains("chot A1", System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(app.Servers.PrintJobs()[jobs])));
        var khach = App.dt.LayKhachHang(comment.IdKhachHang.Value);
        Assert.Equal("Thu Hà", khach.TenKhachHang);
        // The new customer gets the default customer type, the one marked MacDinh.
        Assert.Equal(App.lstLoaiKhachHang.Single(x => x.MacDinh).id, khach.IdLoaiKhachHang);
        var line = Assert.Single(App.dt.LayDanhSachChiTietDonHang(comment.IdDonHang.Value));
        // The single order line must be the preset item with quantity 1 at 50000.
        Assert.Equal((item.id, 1f, 50000f), (line.IdMatHang, line.SoLuong, line.DonGia));
        Assert.Equal(1, App.dt.LayBinhLuan(comment.id).SoChot);
        // closed again with labelling after closing on: the labelled customer, numbered and with a phone, keeps the new label
        var nhan = await app.OnUi(() =>
        {
            var (cu, moi) = (new clsNhanKhachHang { TenNhan = "MỚI XEM" }, new clsNhanKhachHang { TenNhan = "ĐÃ CHỐT" });
            App.dt.ThemHoacSuaNhanKhachHang(cu);
            App.dt.ThemHoacSuaNhanKhachHang(moi);
            // The customer gets a phone number and the old label. GanNhanKhachHangSauKhiChot and
            // IdNhanKhachHang then name the label that the next close is expected to set.
            khach.SoDienThoai = "0912333444"; khach.IdNhanKhachHang = cu.id; App.dt.ThemHoacSuaKhachHang(khach);
            (App.GanNhanKhachHangSauKhiChot, App.IdNhanKhachHang) = (true, moi.id);
            return Task.FromResult(moi);
        });
        await app.OnUi(() => card.Find<Button>("btnChot").SendClicked());   // un-closed, then closed again
        // A tap on a closed comment un-closes it, which shows as SoChot returning to null.
        await app.Until(() => comment.SoChot == null);
        await app.OnUi(() => card.Find<Button>("btnChot").SendClicked());
        await app.Until(() => comment.SoChot != null);
        // The flag is cleared as soon as the close is done, so other tests do not relabel their
        // customers.
        App.GanNhanKhachHangSauKhiChot = false;
        Assert.Equal(nhan.id, App.dt.LayKhachHang(khach.id).IdNhanKhachHang);
        // Close type and print-on-close are set back, and LoadThongSoMayIn applies them again.
        Preferences.Set("KieuChotDon", 0);
        Preferences.Set("isInKhiChot", false);
        App.LoadThongSoMayIn();
    }

    [Fact]
    public async Task The_comment_menu_adds_a_note_and_tags_the_customer()
    {
        var (page, list) = await Broadcast("9100003", ("m1", "Tú", "A9"));
        var comment = list.Single();
        // The comment is selected first, and the menu opened next acts on this selection.
        await app.OnUi(() => page.Field<CollectionView>("lwBinhLuan").SelectedItem = comment);
        var log = app.LogFromNow();
        // The answer must match the menu entry text exactly, emoji and two spaces included,
        // followed by the localized label.
        app.User.Answers.Enqueue($"📝  {AppFixture.Text("NhapGhiChu")}");
        await app.OnUi(() => page.Field<ImageButton>("btnMenuItem").SendClicked());
        await app.Until(() => log().Contains("popup: PopupNhapGhiChuBinhLuan"));
        var popup = await app.OnUi(() => Task.FromResult(app.CurrentPage.GetVisualTreeDescendants().OfType<Pages.NghiepVu.PopupNhapGhiChuBinhLuan>().Single()));
        await app.OnUi(() =>
        {
            popup.GetVisualTreeDescendants().OfType<Entry>().First().Text = "size L";
            // The popup's last button is the one pressed to confirm the note.
            popup.GetVisualTreeDescendants().OfType<Button>().Last().SendClicked();
        });
        await app.Until(() => comment.GhiChu == "size L");
        Assert.Equal("size L", App.dt.LayBinhLuan(comment.id).GhiChu);
        // The note also joins the list of recent notes, read here with a limit of 5.
        Assert.Contains("size L", App.LayDanhSachGhiChuGanDay(5));
    }

    [Fact]
    public async Task Removing_a_customer_label_keeps_the_list_filtered()
    {
        // Four comments, of which only the first two contain A12, so the filter below leaves two
        // rows.
        var (page, list) = await Broadcast("9100014", ("n1", "Na", "A12 đỏ"), ("n2", "Nga", "A12 xanh"), ("n3", "Nhi", "B7"), ("n4", "Nụ", "C3"));
        var khach = await app.OnUi(() =>
        {
            var vip = new clsNhanKhachHang { TenNhan = "GỠ THỬ" };
            App.dt.ThemHoacSuaNhanKhachHang(vip);
            // The label is also added to App.lstNhanKhachHang, and the second answer picks it by
            // name.
            App.lstNhanKhachHang.Add(vip);
            var kh = new clsKhachHang { TenKhachHang = "Na", IdNhanKhachHang = vip.id, IdLoaiKhachHang = App.lstLoaiKhachHang[0].id, NgayTao = DateTime.Now };
            App.dt.ThemHoacSuaKhachHang(kh);
            // The stored comment is linked to the customer, so its row in the filtered list
            // carries the customer id.
            var bl = App.dt.LayBinhLuan(list.Single(x => x.NoiDungBinhLuan == "A12 đỏ").id);
            bl.IdKhachHang = kh.id;
            App.dt.SuaBinhLuan(bl);
            return Task.FromResult(kh);
        });
        await app.OnUi(() => page.Field<Entry>("txtTimKiem").Text = "A12");
        await app.Until(() => list.Count == 2 && list.Any(x => x.IdKhachHang == khach.id) && !page.Field<IDispatcherTimer>("trmTimKiemCham").IsRunning);
        // Two answers are queued in order: first the menu entry, then the label to remove.
        app.User.Answers.Enqueue($"🔖  {AppFixture.Text("GoNhanKhachHang")}");
        app.User.Answers.Enqueue("GỠ THỬ");
        await app.OnUi(() => ((IMenuItemController)page.Field<ToolbarItem>("mnConext")).Activate());
        await app.Until(() => App.dt.LayKhachHang(khach.id).IdNhanKhachHang == null);
        // After the removal the list still holds only the 2 filtered rows, not all 4 comments.
        Assert.Equal(2, await app.OnUi(() => Task.FromResult(list.Count)));
        await app.OnUi(() => page.Field<Entry>("txtTimKiem").Text = "");
        await UnfollowAll();
    }

    [Fact]
    public async Task The_comment_menu_shares_a_comment_with_no_customer_on_three_lines()
    {
        var (page, list) = await Broadcast("9100011", ("h1", "Hà Vy", "cho em F2"));
        await app.OnUi(() => page.Field<CollectionView>("lwBinhLuan").SelectedItem = list.Single());
        var log = app.LogFromNow();
        app.User.Answers.Enqueue($"📤  {AppFixture.Text("ShareThongTin")}");
        await app.OnUi(() => page.Field<ImageButton>("btnMenuItem").SendClicked());
        await app.Until(() => log().Any(l => l.StartsWith("share text: ")));
        // With no customer linked, the shared text is the name, then the comment, then an empty
        // third line, each ended by a newline.
        Assert.Equal("share text: Hà Vy\ncho em F2\n", log().Single(l => l.StartsWith("share text: ")));
    }

    [Fact]
    public async Task A_refused_token_switches_to_another_account()
    {
        await UnfollowAll();
        app.Servers.RefusedTokens.Add("token-dead");
        // This adds the token-live account, which sits in the account list next to the refused one
        // inserted below.
        await Follow("9100004", "token-live");
        await app.OnUi(() =>
        {
            var dead = new clsTaiKhoan { TenFacebook = "Dead", TaiKhoan = "Dead", Token = "token-dead", TaoLuc = DateTime.Now, SuDung = true };
            App.dt.ThemHoacSuaTaiKhoan(dead);
            App.lstTaiKhoan.Insert(0, dead);
            App.lstLanLivestream[0].IdTaiKhoan = dead.id;   // the broadcast reads with the refused account
            App.dt.ThemHoacSuaLanLivestream(App.lstLanLivestream[0]);
        });
        await Comment("9100004", "t1", "Khoa", "đặt B2");
        var page = await OpenLivestream();
        var list = page.Field<RangeObservableCollection<clsViewBinhLuan>>("lstBinhLuan");
        await app.Until(() => list.Any(x => x.NoiDungBinhLuan == "đặt B2"));
        // Requests with each token for the post show that reads were made both with the refused
        // account and with the live one.
        Assert.Contains(app.Servers.Requests, r => r.Contains("/9100004/") && r.Contains("access_token=token-dead"));
        Assert.Contains(app.Servers.Requests, r => r.Contains("/9100004/") && r.Contains("access_token=token-live"));
        await UnfollowAll();
    }

    [Fact]
    public async Task A_broadcast_added_from_Them_live_with_a_short_link_is_followed()
    {
        await UnfollowAll();
        await Follow("9100005");   // makes sure an account exists
        await UnfollowAll();
        var page = await OpenLivestream();
        // mnChonLive opens the broadcast list page.
        await app.OnUi(() => ((IMenuItemController)page.Field<ToolbarItem>("mnChonLive")).Activate());
        await app.Until(() => app.CurrentPage is PageQuanLyLanLivestream);
        var list = await app.OnUi(() => Task.FromResult((PageQuanLyLanLivestream)app.CurrentPage));
        await app.OnUi(() => list.Field<Button>("btnThem").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.ThemSuaXoa.LanLivestream.PageThemLanLivestream);
        var them = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        await Clipboard.Default.SetTextAsync($"{app.Servers.BaseUrl}/share/v/9100006");
        await app.OnUi(() => them.Find<Button>("btnDan").SendClicked());
        await app.Until(() => them.Find<Label>("lblPostID").Text == "9100006");
        await app.OnUi(() => { them.Find<Entry>("txtTen").Text = "Live tối"; them.Find<Button>("btnThem").SendClicked(); });
        await app.Until(() => app.CurrentPage is PageQuanLyLanLivestream);
        var lan = App.lstLanLivestream[0];
        Assert.Equal(("Live tối", "9100006"), (lan.Ten, lan.PostID));
        await app.OnUi(() =>
        {
            var row = (View)list.Field<CollectionView>("lwDanhSach").ItemTemplate.CreateContent();
            row.BindingContext = lan;
            // The row is built from the list's own template and bound to the broadcast; checking
            // its box must save DangChon, which is then read from the database.
            row.GetVisualTreeDescendants().OfType<CheckBox>().Single().IsChecked = true;   // "follow this one"
        });
        Assert.True(App.dt.LayDanhSachLanLivestream().Single(x => x.id == lan.id).DangChon);
        await Comment("9100006", "k1", "Kim", "A1");
        // Popping back to the livestream page lets its list pick up the newly followed broadcast.
        await app.OnUi(() => list.Navigation.PopAsync());
        var comments = page.Field<RangeObservableCollection<clsViewBinhLuan>>("lstBinhLuan");
        await app.Until(() => comments.Any(x => x.NoiDungBinhLuan == "A1" && x.IdLanLivestream == lan.id));
        await UnfollowAll();
    }

    [Fact]
    public async Task Printing_by_group_prints_one_ticket_a_person_and_cancel_prints_nothing()
    {
        var (page, list) = await Broadcast("9100007", ("g1", "An", "A1"), ("g2", "Bảo", "A2"), ("g1", "An", "A3"));
        // Group queues the menu entry, opens the print-type popup, chooses text printing, and then
        // confirms or cancels.
        async Task Group(bool confirm)
        {
            var log = app.LogFromNow();
            app.User.Answers.Enqueue($"🖨️  {AppFixture.Text("InTheoNhom")}");
            await app.OnUi(() => ((IMenuItemController)page.Field<ToolbarItem>("mnConext")).Activate());
            await app.Until(() => log().Contains("popup: PopupChonKieuIn"));
            await app.OnUi(() =>
            {
                var popup = app.CurrentPage.GetVisualTreeDescendants().OfType<Pages.NghiepVu.PopupChonKieuIn>().Single();
                popup.Find<RadioButton>("rdoInChu").IsChecked = true;
                popup.Find<Button>(confirm ? "btnXacNhan" : "btnHuy").SendClicked();
            });
        }
        int jobs = app.Servers.PrintJobs().Length;
        await Group(confirm: false);
        // Cancelling is checked by waiting half a second and finding no new print job.
        await Task.Delay(500);
        Assert.Equal(jobs, app.Servers.PrintJobs().Length);
        await Group(confirm: true);
        // Two people commented, so confirming must print two tickets: one for An and one for Bảo.
        await app.Until(() => app.Servers.PrintJobs().Length == jobs + 2);
        await Task.Delay(200);
        var tickets = app.Servers.PrintJobs().Skip(jobs).Select(f => System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(f))).ToList();
        // An's ticket must carry both A1 and A3, and Bảo's ticket must carry A2 but not A1.
        Assert.Single(tickets, t => t.Contains(" A1") && t.Contains(" A3") && t.Contains("2 / 0"));
        Assert.Single(tickets, t => t.Contains(" A2") && !t.Contains(" A1"));
        await UnfollowAll();
    }

    [Fact]
    public async Task A_scanned_Facebook_QR_code_searches_for_the_nick()
    {
        var (page, list) = await Broadcast("9100008", ("qr1", "Quyên", "A5"), ("qr2", "Sơn", "A6"));
        await app.OnUi(() => page.Field<ImageButton>("btnQuetQRCode").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.NghiepVu.PageScanQRCode);
        var camera = await app.OnUi(() => Task.FromResult(app.CurrentPage.Find<Camera.MAUI.CameraView>("cameraView")));
        await app.Until(() => camera.IsRunning);
        // Frame draws a QR code of the profile link as a 300 by 300 RGB image, and ProcessFrame
        // feeds it to the camera view.
        var (rgb, w, h) = PageExtensions.Frame(ZXing.BarcodeFormat.QR_CODE, "https://Facebook.com/@qr2", 300, 300);
        await app.OnUi(() => camera.ProcessFrame(rgb, w, h));
        // The scan returns to the livestream page with @qr2 in the search box, so the list narrows
        // to Sơn's comment A6.
        await app.Until(() => app.CurrentPage is PageLivestream && page.Field<Entry>("txtTimKiem").Text == "@qr2");
        await app.Until(() => list.Count == 1 && list[0].NoiDungBinhLuan == "A6");
        await app.OnUi(() => page.Field<Entry>("txtTimKiem").Text = "");
        await UnfollowAll();
    }

    [Fact]
    public async Task The_log_popup_copies_and_clears_the_page_log()
    {
        var (page, _) = await Broadcast("9100009", ("l1", "Lý", "A1"));
        var log = app.LogFromNow();
        await app.OnUi(() => ((IMenuItemController)page.Field<ToolbarItem>("mnXemLog")).Activate());
        await app.Until(() => log().Contains("popup: PopupXemLog"));
        var popup = await app.OnUi(() => Task.FromResult(app.CurrentPage.GetVisualTreeDescendants().OfType<Pages.NghiepVu.PopupXemLog>().Single()));
        var lines = page.Field<System.Collections.ObjectModel.ObservableCollection<clsLog>>("lstLog");
        // The page log already has lines because the broadcast has been read.
        Assert.NotEmpty(lines);
        await app.OnUi(() => popup.Find<Button>("btnCopy").SendClicked());
        await app.Until(() => log().Any(l => l.StartsWith("clipboard <- ")));
        // Copy sends the log to the clipboard, and the newest line's text must appear in what was
        // copied.
        Assert.Contains(lines.Last().NoiDung, log().Last(l => l.StartsWith("clipboard <- ")));
        var before = lines.ToList();
        await app.OnUi(() => { popup.Find<Button>("btnXoa").SendClicked(); popup.Find<Button>("btDong").SendClicked(); });
        Assert.Empty(lines.Intersect(before));   // the broadcast still being read may log anew
        await UnfollowAll();
    }

    [Fact]
    public async Task With_two_broadcasts_followed_the_chosen_one_opens_in_the_browser()
    {
        await UnfollowAll();
        await Follow("9100010");
        await Follow("9100011");
        var page = await OpenLivestream();
        // Waits until the page has registered both followed broadcasts.
        await app.Until(() => page.Field<List<int>>("lstIdLanLivestreamCu").Count == 2);
        var log = app.LogFromNow();
        app.User.Answers.Enqueue($"🎥  {AppFixture.Text("XemLive")}");
        await app.OnUi(() => ((IMenuItemController)page.Field<ToolbarItem>("mnConext")).Activate());
        await app.Until(() => log().Contains("popup: PopupChonLanLivestream"));
        await app.OnUi(() =>
        {
            var picker = app.CurrentPage.Find<Picker>("pickerLanLivestream");
            // The broadcast is matched by post id or by the end of its link, since Follow sets
            // only the link.
            picker.SelectedItem = ((IEnumerable<clsLanLivestream>)picker.ItemsSource).Single(x => x.PostID == "9100011" || x.Link.EndsWith("9100011"));
        });
        await app.Until(() => log().Contains("browser: https://www.facebook.com/shop/videos/9100011"));
        await app.Until(() => app.CurrentPage is PageLivestream);
        await UnfollowAll();
    }

    [Fact]
    public async Task A_broadcast_button_pauses_resumes_and_unfollows()
    {
        var (page, list) = await Broadcast("9100012", ("p1", "Phúc", "A1"));
        var lan = App.lstLanLivestream[0];
        // Each followed broadcast has a button in pnlButton whose ClassId is the broadcast id.
        var button = await app.OnUi(() => Task.FromResult(page.Field<StackLayout>("pnlButton").Children.OfType<Button>().Single(b => b.ClassId == lan.id.ToString())));
        app.User.Answers.Enqueue("⏸ Ngưng lấy bình luận");
        await app.OnUi(() => button.SendClicked());
        // Pausing must store an end time, KetThucLuc, for the broadcast.
        await app.Until(() => App.dt.LayLanLivestream(lan.id).KetThucLuc != null);
        await Comment("9100012", "p2", "Phong", "A2 khi ngưng");
        // Three poll intervals plus 200 ms give a running poller time to have stored the comment,
        // so its absence shows the pause held.
        await Task.Delay(3 * App.DelayLayComment + 200);
        Assert.DoesNotContain(App.dt.LayDanhSachBinhLuan(), x => x.NoiDungBinhLuan == "A2 khi ngưng");

        app.User.Answers.Enqueue("🔴 Lấy tiếp bình luận");
        await app.OnUi(() => button.SendClicked());
        await app.Until(() => list.Any(x => x.NoiDungBinhLuan == "A2 khi ngưng"));
        // Resuming picks up the comment posted during the pause and clears KetThucLuc.
        Assert.Null(App.dt.LayLanLivestream(lan.id).KetThucLuc);

        app.User.Answers.Enqueue("🗑️ " + AppFixture.Text("BoTheoDoi"));
        await app.OnUi(() => button.SendClicked());
        // Unfollowing clears DangChon, removes the broadcast's button and empties the comment
        // list.
        await app.Until(() => !App.dt.LayLanLivestream(lan.id).DangChon);
        Assert.Empty(await app.OnUi(() => Task.FromResult(page.Field<StackLayout>("pnlButton").Children.OfType<Button>().Where(b => b.ClassId == lan.id.ToString()).ToList())));
        Assert.Empty(list);
    }

    [Fact]
    public async Task The_page_menu_exports_the_comments_to_Excel_and_shares_the_file()
    {
        var (page, _) = await Broadcast("9100013", ("e1", "Én", "A1 xuất excel"));
        var log = app.LogFromNow();
        app.User.Answers.Enqueue($"📗  {AppFixture.Text("XuatExcel")}");
        await app.OnUi(() => ((IMenuItemController)page.Field<ToolbarItem>("mnConext")).Activate());
        await app.Until(() => log().Any(l => l.StartsWith("share file: ")));
        // The log line carries the shared file's path after its prefix, and the range slice strips
        // the prefix.
        var file = log().First(l => l.StartsWith("share file: "))["share file: ".Length..];
        using var wb = new ClosedXML.Excel.XLWorkbook(file);
        // The exported workbook must have a Comment sheet with the comment text in one of its used
        // cells.
        Assert.Contains(wb.Worksheet("Comment").CellsUsed(), c => c.GetString() == "A1 xuất excel");
        await UnfollowAll();
    }
}
