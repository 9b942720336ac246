/*
 * Drives the settings page and the pages it opens, then checks the results through Preferences,
 * static App fields, the database in App.dt, files on disk and the request list of app.Servers.
 * Most checks wait on fixture log lines starting with alert, toast, quit, file saved: or browser:.
 * LogFromNow returns a function over lines logged after the call, so lines from earlier tests do
 * not match. Several tests restart with app.StartApp after a quit before reading state again.
 * Changed preferences are set back so the shared "App" collection state stays usable.
 */
using FacebookLivePrinter.Pages;
using Xunit;

namespace FacebookLivePrinter.Tests;

[Collection("App")]
public class SettingsTests(AppFixture app)
{
    /// <summary>
    /// Goes through PageQuanLy first so PageCaiDat is reached by a real route change, waits for it
    /// to be current, and returns it cast on the UI thread.
    /// </summary>
    async Task<PageCaiDat> Settings()
    {
        await app.OnUi(() => Shell.Current.GoToAsync("///PageQuanLy"));
        await app.OnUi(() => Shell.Current.GoToAsync("///PageCaiDat"));
        await app.Until(() => Shell.Current.CurrentPage is PageCaiDat);
        return await app.OnUi(() => Task.FromResult((PageCaiDat)Shell.Current.CurrentPage));
    }

    [Fact]
    public async Task Print_settings_are_saved_and_a_negative_line_count_is_refused()
    {
        var page = await Settings();
        var log = app.LogFromNow();
        await app.OnUi(() =>
        {
            // A negative count is refused with an alert, and the stored value must not become -2;
            // 4 is only Get's default when the key is absent.
            page.Find<Entry>("txtSoDongChenCuoi").Text = "-2";
            page.Find<Button>("btnLuuCauHinhInAn").SendClicked();
        });
        await app.Until(() => log().Any(l => l.StartsWith("alert")));
        // log()[0] is the first line since LogFromNow, which is the alert awaited above.
        Assert.Contains(AppFixture.Text("SoDongChenCuoiPhaiLonHon0"), log()[0]);
        Assert.NotEqual(-2, Preferences.Get("intSoDongChenCuoi", 4));
        await app.OnUi(() =>
        {
            page.Find<Entry>("txtSoDongChenCuoi").Text = "6";
            // The line count and CodePage 30 are saved together; the wait checks both App fields
            // and the assertion checks both stored preferences.
            page.Find<Entry>("txtCodePage").Text = "30";
            page.Find<Button>("btnLuuCauHinhInAn").SendClicked();
        });
        await app.Until(() => App.SoDongChenCuoiKhiIn == 6 && App.CodePage == 30);
        Assert.Equal((6, 30), (Preferences.Get("intSoDongChenCuoi", 0), Preferences.Get("intCodePage", 0)));
        // Saves 0 and 4 back and waits for CodePage to return to 0.
        await app.OnUi(() => { page.Find<Entry>("txtCodePage").Text = "0"; page.Find<Entry>("txtSoDongChenCuoi").Text = "4"; page.Find<Button>("btnLuuCauHinhInAn").SendClicked(); });
        await app.Until(() => App.CodePage == 0);
    }

    /// <summary>Taps a backup button with the account server out of reach: an error is shown and the app goes on.</summary>
    async Task BackupWithTheServerDown(Page page, string button)
    {
        // Keeps the current API URL so the finally can restore it.
        var api = Preferences.Get("strApiUrl", "");
        // Binding to port 0 lets the OS pick a free loopback port. Stopping the listener at once
        // leaves a URL on that port with no server, so the request fails to connect.
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        Preferences.Set("strApiUrl", $"http://127.0.0.1:{((System.Net.IPEndPoint)free.LocalEndpoint).Port}/api/");
        free.Stop();
        try
        {
            var log = app.LogFromNow();
            await app.OnUi(() => page.Find<Button>(button).SendClicked());
            await app.Until(() => log().Any(l => l.StartsWith("alert")));
            // The failure must surface as an alert with the GapLoiHaiCham text.
            Assert.Contains(AppFixture.Text("GapLoiHaiCham"), log().First(l => l.StartsWith("alert")));
        }
        finally { Preferences.Set("strApiUrl", api); }
    }

    [Fact]
    public async Task The_database_is_backed_up_online_to_the_account_server()
    {
        var page = await Settings();
        // Uploaded backups land under DataFolder/backups/MaPhanMem; files already there are
        // recorded so only the new one is checked.
        var folder = Path.Combine(app.Servers.DataFolder, "backups", App.MaPhanMem);
        var before = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.db") : [];
        var log = app.LogFromNow();
        await app.OnUi(() => page.Find<Button>("btnSaoLuu").SendClicked());
        await app.Until(() => log().Any(l => l.StartsWith("toast")));
        // log()[0] is the toast because LogFromNow started just before the click.
        Assert.Equal("toast: " + AppFixture.Text("SaoLuuThanhCong"), log()[0]);
        // Assert.Single fails if the backup wrote no new .db file or more than one.
        var file = Assert.Single(Directory.GetFiles(folder, "*.db").Except(before));
        // An SQLite database file begins with the text "SQLite format 3", so this confirms the
        // upload is a database.
        Assert.Equal("SQLite format 3", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 15));
        // The upload posts to UploadFileBackup with a FileName starting with DBMain.
        Assert.Contains(app.Servers.Requests, r => r.StartsWith("POST /api/UploadFileBackup?FileName=DBMain"));
        await BackupWithTheServerDown(page, "btnSaoLuu");
    }

    [Fact]
    public async Task Debug_mode_starts_the_troubleshooting_page_and_leaves_it()
    {
        var page = await Settings();
        // Turning debug mode on stores CheDoDebug and quits the app, so the test waits for both.
        await app.OnUi(() => page.Find<Button>("btnMoCheDoDebug").SendClicked());
        await app.Until(() => Preferences.Get("CheDoDebug", false) && app.Log.Contains("quit"));
        // Starts the phone platform again on the UI thread; with CheDoDebug set, the window's
        // NavigationPage must show PageXuLySuCo.
        var window = await app.OnUi(() => Task.FromResult(FacebookLivePrinter.Platform.Phone.Start(app.Ui, MauiProgram.CreateMauiApp, app.DataFolder, app.User)));
        var xuLy = await app.OnUi(() => Task.FromResult(((NavigationPage)window.Page).CurrentPage as PageXuLySuCo));
        Assert.NotNull(xuLy);
        var log = app.LogFromNow();
        await app.OnUi(() => xuLy.Find<Button>("btnBackup").SendClicked());
        // The offline backup saves a .db file through the file saver, and its path is taken from
        // that log line later.
        await app.Until(() => log().Any(l => l.StartsWith("file saved: ") && l.EndsWith(".db")));
        await app.OnUi(() => xuLy.Find<Button>("btnBackupOnline").SendClicked());
        // The online backup must post to UploadFileBackup and show the success toast.
        await app.Until(() => app.Servers.Requests.Count(r => r.StartsWith("POST /api/UploadFileBackup")) > 0 && log().Any(l => l.StartsWith("toast: " + AppFixture.Text("SaoLuuThanhCong"))));
        await BackupWithTheServerDown(xuLy, "btnBackupOnline");
        // each restore replaces the database with the copy made above and quits
        var saved = log().First(l => l.StartsWith("file saved: ") && l.EndsWith(".db"))["file saved: ".Length..];
        foreach (var (button, uid) in new[] { ("btnRestoreOffline", "after-offline-backup"), ("btnRestoreOnline", "after-online-backup") })
        {
            // Adds a nick that exists only after the backup; its absence after the restore shows
            // the database was replaced.
            await app.OnUi(() => App.dt.ThemHoacSuaNick(new Models.clsNick { Ten = uid, UID = uid, TaoLuc = DateTime.Now }));
            // Queues the saved path as the next file pick for this restore button.
            app.User.FilePicks.Enqueue(saved);
            var quit = app.LogFromNow();
            await app.OnUi(() => xuLy.Find<Button>(button).SendClicked());
            await app.Until(() => quit().Contains("quit"));
            // Each restore must log the PhucHoiDuLieuThanhCongTatMoLai message before quitting.
            Assert.Contains(quit(), l => l.Contains(AppFixture.Text("PhucHoiDuLieuThanhCongTatMoLai")));
            Assert.Null(App.dt.LayNickTheoUID(uid));
        }
        // Leaving the troubleshooting page clears CheDoDebug, and after a restart the window holds
        // the normal Shell again.
        await app.OnUi(() => xuLy.Find<Button>("btnQuayLaiCheDoThuong").SendClicked());
        await app.Until(() => !Preferences.Get("CheDoDebug", true));
        await app.StartApp();
        Assert.IsAssignableFrom<Shell>(app.Window.Page);
    }

    [Fact]
    public async Task The_data_repair_page_clears_only_the_avatars_of_nicks_older_than_119_days()
    {
        var page = await Settings();
        // Nicks aged 120 and 100 days sit on either side of the cutoff in the test name, and both
        // have avatar URLs.
        var (old, recent) = (new Models.clsNick { Ten = "Nick cũ", UID = "old-avatar", DuongDanAnh = "https://a/old.jpg", TaoLuc = DateTime.Now.AddDays(-120) },
                             new Models.clsNick { Ten = "Nick mới", UID = "recent-avatar", DuongDanAnh = "https://a/new.jpg", TaoLuc = DateTime.Now.AddDays(-100) });
        await app.OnUi(() => { App.dt.ThemHoacSuaNick(old); App.dt.ThemHoacSuaNick(recent); page.Find<Button>("btnSuaLoiDuLieu").SendClicked(); });
        await app.Until(() => app.CurrentPage is Pages.NghiepVu.CaiDat.PageSuaLoiDuLieu);
        var sua = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        var log = app.LogFromNow();
        // Finds the repair button by its caption prefix; Single fails if no button matches or more
        // than one does.
        await app.OnUi(() => sua.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text.StartsWith("Xóa ảnh đại diện nick cũ")).SendClicked());
        await app.Until(() => log().Any(l => l.StartsWith("toast")));
        // Only the older nick loses DuongDanAnh; the newer one keeps its URL.
        Assert.Null(App.dt.LayNickTheoUID("old-avatar").DuongDanAnh);
        Assert.Equal("https://a/new.jpg", App.dt.LayNickTheoUID("recent-avatar").DuongDanAnh);
        await app.OnUi(() => sua.Navigation.PopAsync());
    }

    [Fact]
    public async Task The_sql_console_shows_a_select_runs_an_update_and_reports_a_wrong_statement()
    {
        var page = await Settings();
        await app.OnUi(() => page.Find<Button>("btnThucThiTruyVan").SendClicked());
        await app.Until(() => app.CurrentPage is Pages.NghiepVu.CaiDat.PageThucThiTruyVan);
        var sql = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        // The console's run button is the first Button in the visual tree.
        var run = sql.GetVisualTreeDescendants().OfType<Button>().First();
        async Task<string> Run(string query)
        {
            var alerts = app.LogFromNow();
            // Clearing editorResult first stops an earlier result from ending the wait at once.
            await app.OnUi(() => { sql.Find<Editor>("editorResult").Text = ""; sql.Find<Editor>("editorQuery").Text = query; run.SendClicked(); });
            // && binds tighter than ||, so the wait ends either on a non-empty result not starting
            // with ⏳ or on any alert, which is how the failing statement below ends.
            await app.Until(() => sql.Find<Editor>("editorResult").Text is { Length: > 0 } t && !t.StartsWith("⏳") || alerts().Any(l => l.StartsWith("alert")));
            return await app.OnUi(() => Task.FromResult(sql.Find<Editor>("editorResult").Text));
        }
        // A SELECT writes its rows to editorResult, which must contain the PHÍ SHIP name.
        Assert.Contains("PHÍ SHIP", await Run("SELECT TenKhoangTangGiam FROM tbTangGiamDonHang ORDER BY Loai"));
        await Run("UPDATE tbTangGiamDonHang SET MoTa = 'sửa bằng SQL' WHERE Loai = 1");
        // The UPDATE is checked through the data layer, so it must have changed the database
        // itself.
        Assert.Equal("sửa bằng SQL", App.dt.LayDanhSachTangGiamDonHang().Single(x => x.Loai == 1).MoTa);
        var log = app.LogFromNow();
        await Run("SELECT * FROM khong_co_bang");
        // SQLite's "no such table" message must reach the alert.
        Assert.Contains(log(), l => l.StartsWith("alert") && l.Contains("no such table: khong_co_bang"));
        await app.OnUi(() => sql.Navigation.PopAsync());
    }

    [Fact]
    public async Task The_database_is_exported_through_the_file_saver_and_restored_from_a_picked_file()
    {
        var page = await Settings();
        var log = app.LogFromNow();
        await app.OnUi(() => page.Find<Button>("btnXuatDatabase").SendClicked());
        await app.Until(() => log().Any(l => l.StartsWith("file saved: ")));
        // Takes the exported path from the log line written by the file saver.
        var file = log().First(l => l.StartsWith("file saved: "))["file saved: ".Length..];
        Assert.Equal("SQLite format 3", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 15));

        // restore from the exported file, picked by the user: the database is replaced and the app quits
        await app.OnUi(() => App.dt.ThemHoacSuaNick(new Models.clsNick { Ten = "Sau xuất", UID = "after-export", TaoLuc = DateTime.Now }));
        // The nick added above is not in the exported copy, so after the restore and restart it
        // must be gone.
        app.User.FilePicks.Enqueue(file);
        await app.OnUi(() => page.Find<Button>("btnPhucHoiDatabase").SendClicked());
        // Restoring quits the app, and StartApp then opens it on the restored database.
        await app.Until(() => log().Contains("quit"));
        await app.StartApp();
        Assert.Null(App.dt.LayNickTheoUID("after-export"));
    }

    [Fact]
    public async Task Close_settings_are_saved_and_a_regex_that_does_not_compile_is_reported()
    {
        var page = await Settings();
        var log = app.LogFromNow();
        await app.OnUi(() =>
        {
            page.Find<Switch>("swTuDongChot").IsToggled = true;
            page.Find<RadioButton>("rdoChotKhiBatMat").IsChecked = true;
            // "([A-" does not compile, so the alert carries the .NET parse message. The switch and
            // the radio choice are still saved, as the next assertion checks.
            page.Find<Entry>("txtRegexBatMa").Text = "([A-";
            page.Find<Button>("btnLuuCauHinhChot").SendClicked();
        });
        await app.Until(() => log().Any(l => l.StartsWith("alert")));
        Assert.Contains("Invalid pattern '([A-'", log()[0]);
        Assert.Equal((true, 1), (App.TuDongChot, App.KieuTuDongChot));
        await app.OnUi(() =>
        {
            page.Find<Switch>("swTuDongChot").IsToggled = false;
            page.Find<Entry>("txtRegexBatMa").Text = @"\bA\d+\b";
            page.Find<Button>("btnLuuCauHinhChot").SendClicked();
        });
        // Waits until the new pattern is in App.RegexBatMaHang and auto-close is off.
        await app.Until(() => App.RegexBatMaHang?.ToString() == @"\bA\d+\b" && !App.TuDongChot);
        // \bA\d+\b matches a whole word of A followed by digits, so A77 is picked out of the
        // sentence.
        Assert.Equal("A77", App.RegexBatMaHang.Match("lấy A77 nha").Value);
    }

    [Fact]
    public async Task Comment_fetch_settings_are_saved_and_a_zero_count_is_refused()
    {
        var page = await Settings();
        var log = app.LogFromNow();
        await app.OnUi(() =>
        {
            page.Find<Entry>("txtSoCommentNapToanBo").Text = "300";
            // A batch size of zero is refused with an alert, and the App field must keep a
            // non-zero value.
            page.Find<Entry>("txtSoCommentMoiLanLay").Text = "0";
            page.Find<Entry>("txtDelayLayComment").Text = "200";
            page.Find<Button>("btnLuuCauHinhLayBinhLuan").SendClicked();
        });
        await app.Until(() => log().Any(l => l.StartsWith("alert")));
        Assert.NotEqual(0, App.SoCommentMoiLanLay);
        await app.OnUi(() => { page.Find<Entry>("txtSoCommentMoiLanLay").Text = "25"; page.Find<Button>("btnLuuCauHinhLayBinhLuan").SendClicked(); });
        await app.Until(() => App.SoCommentMoiLanLay == 25);
        // Once the count is valid, all three values reach both Preferences and App.
        Assert.Equal((300, 25, 200), (Preferences.Get("SoCommentNapToanBo", 0), Preferences.Get("SoCommentMoiLanLay", 0), Preferences.Get("DelayLayComment", 0)));
        Assert.Equal((300, 200), (App.SoCommentNapToanBo, App.DelayLayComment));
    }

    [Fact]
    public async Task The_printer_help_link_opens_in_the_browser()
    {
        var page = await Settings();
        var log = app.LogFromNow();
        // Tapping the help label opens the browser, which the fixture logs together with the
        // target address.
        await app.OnUi(() => page.Find<Label>("lblLayIPMayIn").Tap());
        await app.Until(() => log().Contains("browser: https://youtu.be/-8rptThYgyE"));
    }

    [Fact]
    public async Task The_online_backup_is_restored_over_the_database()
    {
        var page = await Settings();
        var log = app.LogFromNow();
        // Makes an online backup first, so the restore has a copy that lacks the nick added next.
        await app.OnUi(() => page.Find<Button>("btnSaoLuu").SendClicked());
        await app.Until(() => log().Contains("toast: " + AppFixture.Text("SaoLuuThanhCong")));
        await app.OnUi(() => App.dt.ThemHoacSuaNick(new Models.clsNick { Ten = "Sau sao lưu", UID = "after-backup", TaoLuc = DateTime.Now }));
        await app.OnUi(() => page.Find<Button>("btnPhucHoi").SendClicked());
        await app.Until(() => log().Contains("quit"));
        // The online restore asks the server for the last backup through
        // LayThongTinFileBackupCuoi.
        Assert.Contains(app.Servers.Requests, r => r.StartsWith("POST /api/LayThongTinFileBackupCuoi"));
        Assert.Contains(log(), l => l.Contains(AppFixture.Text("PhucHoiDuLieuThanhCongTatMoLai")));
        await app.StartApp();
        Assert.Null(App.dt.LayNickTheoUID("after-backup"));
    }

    [Fact]
    public async Task The_language_chosen_in_settings_applies_on_the_next_start()
    {
        var page = await Settings();
        // Choosing English and applying stores en-US under NgonNguQuocGia and quits; the language
        // only shows after StartApp.
        await app.OnUi(() => { page.Find<RadioButton>("rdoTiengAnh").IsChecked = true; page.Find<Button>("btnApDungNgonNgu").SendClicked(); });
        await app.Until(() => app.Log.Last() == "quit");
        Assert.Equal("en-US", Preferences.Get("NgonNguQuocGia", ""));
        try
        {
            await app.StartApp();
            // After the restart NgonNgu is en, and the sign-in button on PageDangNhap reads "Sign
            // in".
            Assert.Equal("en", App.NgonNgu);
            Assert.Equal("Sign in", await app.OnUi(() => Task.FromResult(((Pages.PageDangNhap)Shell.Current.CurrentPage).Find<Button>("btnDangNhap").Text)));
        }
        finally
        {
            // Removes the stored language and restarts, so later tests run in Vietnamese again,
            // which the last assertion checks through AppFixture.Text.
            Preferences.Remove("NgonNguQuocGia");
            await app.StartApp();
        }
        Assert.Equal("Đăng nhập", AppFixture.Text("DangNhap"));
    }
}
