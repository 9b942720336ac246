using FacebookLivePrinter.Pages;
using FacebookLivePrinter.Pages.TaiKhoan;
using Xunit;

namespace FacebookLivePrinter.Tests;

/// <summary>
/// Joining the "App" collection makes xUnit inject the single AppFixture through the primary
/// constructor and share it with the other test classes; tests of one collection do not run in
/// parallel.
/// </summary>
[Collection("App")]
public class AccountTests(AppFixture app)
{
    [Fact]
    public async Task Sign_up_checks_the_passwords_then_registers_and_fills_the_login()
    {
        // LoginPage routes to //DangNhap and returns the page only once the shell shows it, so the
        // Find calls below work on the visible login page.
        var login = await app.LoginPage();
        await app.OnUi(() => login.Find<Label>("lnkDangKy").Tap());
        await app.Until(() => app.CurrentPage is PageDangKy);
        // The cast runs inside OnUi because CurrentPage reads the modal stack and Shell state,
        // which belong to the UI thread.
        var page = await app.OnUi(() => Task.FromResult((PageDangKy)app.CurrentPage));
        // The snapshot is taken after the sign-up page is open, so log()[0] below is the first
        // line produced by the submit and not an earlier alert.
        var log = app.LogFromNow();
        await app.OnUi(() =>
        {
            page.Find<Entry>("txtTenDangNhap").Text = "shopnew";
            page.Find<Entry>("txtEmail").Text = "shop@new.vn";
            page.Find<Entry>("txtMatKhau").Text = "abc123";
            // The confirmation differs from the password in its last character, so the first
            // submit must be stopped with the mismatch alert.
            page.Find<Entry>("txtNhacLaiMatKhau").Text = "abc124";
            page.Find<Button>("btnDangKy").SendClicked();
        });
        await app.Until(() => log().Any(l => l.StartsWith("alert")));
        // Text looks the key up in DaNgonNgu, so the assertion holds in whichever language the app
        // is set to.
        Assert.Contains(AppFixture.Text("HaiMatKhauKhongKhop"), log()[0]);
        // Only the confirmation is corrected; the other fields keep their typed values, and
        // success shows as the app returning to the login page.
        await app.OnUi(() => { page.Find<Entry>("txtNhacLaiMatKhau").Text = "abc123"; page.Find<Button>("btnDangKy").SendClicked(); });
        await app.Until(() => app.CurrentPage is PageDangNhap);
        Assert.Equal(("shop@new.vn", "abc123"), app.Servers.Users["shopnew"]);
        // The login page captured before sign-up is the instance that receives the new user name.
        Assert.Equal("shopnew", await app.OnUi(() => Task.FromResult(login.Find<Entry>("txtTenDangNhap").Text)));
    }

    [Fact]
    public async Task A_password_is_reset_with_the_code_the_server_issued()
    {
        app.Servers.Users["resetme"] = ("reset@me.vn", "old");
        var login = await app.LoginPage();
        await app.OnUi(() => login.Find<Label>("lnkQuenMatKhau").Tap());
        await app.Until(() => app.CurrentPage is PageQuenMatKhau);
        var page = await app.OnUi(() => Task.FromResult((PageQuenMatKhau)app.CurrentPage));
        await app.OnUi(() => { page.Find<Entry>("txtEmail").Text = "reset@me.vn"; page.Find<Button>("btnGui").SendClicked(); });
        await app.Until(() => app.CurrentPage is PageDatMatKhauMoi);
        var moi = await app.OnUi(() => Task.FromResult((PageDatMatKhauMoi)app.CurrentPage));
        var log = app.LogFromNow();
        // The first attempt must be refused with an alert before the correct code is entered.
        await app.OnUi(() =>
        {
            moi.Find<Entry>("txtMaXacNhan").Text = "000000";
            // The chained assignment gives both password fields the same value, so only the code
            // can cause the refusal.
            moi.Find<Entry>("txtMatKhau").Text = moi.Find<Entry>("txtNhacLaiMatKhau").Text = "new-pass";
            moi.Find<Button>("btnDatlai").SendClicked();
        });
        await app.Until(() => log().Any(l => l.StartsWith("alert")));
        Assert.Contains("Mã xác nhận không đúng.", log()[0]);
        await app.OnUi(() => { moi.Find<Entry>("txtMaXacNhan").Text = app.Servers.ResetCodes["reset@me.vn"]; moi.Find<Button>("btnDatlai").SendClicked(); });
        await app.Until(() => app.CurrentPage is PageDangNhap);
        // Each Users value is a tuple whose MatKhau element is the password the server now holds.
        Assert.Equal("new-pass", app.Servers.Users["resetme"].MatKhau);
    }

    [Fact]
    public async Task The_information_tab_is_refused_membership_offers_an_update_and_logs_out()
    {
        // The test expects the information tab's request with this token to be refused; it checks
        // the resulting alert and the GET request.
        await app.OnUi(() => { App.Token = "member-token"; });
        var log = app.LogFromNow();
        // The triple-slash route is absolute, so it switches straight to the tab and makes the
        // page load its member information.
        await app.OnUi(() => Shell.Current.GoToAsync("///PageThongTin"));
        // The alert and the redirect to login are awaited together, because the test needs both
        // before it reads the log.
        await app.Until(() => log().Any(l => l.StartsWith("alert")) && app.CurrentPage is PageDangNhap);
        Assert.Contains("Phiên đăng nhập không hợp lệ.", log().First(l => l.StartsWith("alert")));
        Assert.Contains(app.Servers.Requests, r => r.StartsWith("GET /api/ThongTinThanhVienMobile") );

        // The app has already left the tab for the login page, so the tab page is taken from the
        // Shell's current content; GetOrCreateContent returns the page that the shell holds for
        // that item.
        var thongTin = await app.OnUi(() => Task.FromResult((Shell.Current.CurrentItem.CurrentItem.CurrentItem as IShellContentController).GetOrCreateContent()));
        File.WriteAllText(Path.Combine(app.Servers.DataFolder, "CheckUpdate.json"),
            Newtonsoft.Json.JsonConvert.SerializeObject(new { OldVersion = "1.0.0", NewVersion = "9.9.9", UpdateContent = "Sửa lỗi in", UpdateDate = DateTime.Today, ProductCode = App.MaPhanMem }));
        log = app.LogFromNow();
        await app.OnUi(() => thongTin.Find<Label>("lblKiemTraPhienBanMoi").Tap());
        await app.Until(() => log().Contains("popup: PopupThongBaoCapNhat"));
        // The file is deleted as soon as the popup shows, so later checks in the run find no
        // pending update.
        File.Delete(Path.Combine(app.Servers.DataFolder, "CheckUpdate.json"));
        // Exactly one update popup is expected in the visual tree, and it is closed before the
        // logout step.
        await app.OnUi(() => app.CurrentPage.GetVisualTreeDescendants().OfType<Pages.NghiepVu.PopupThongBaoCapNhat>().Single().CloseAsync());

        log = app.LogFromNow();
        await app.OnUi(() => thongTin.Find<Button>("btnDangXuat").SendClicked());   // logout, answered yes
        // The location must be exactly //DangNhap, the absolute login route, and the current page
        // must be a login page.
        await app.Until(() => Shell.Current.CurrentState.Location.OriginalString == "//DangNhap" && Shell.Current.CurrentPage is PageDangNhap);
        Assert.Contains("Bạn có muốn đăng xuất?", log().First(l => l.StartsWith("alert")));
        // Logout must clear the in-memory token and also the stored one. The "?" default would
        // come back if the key were missing, so an empty string proves the key was written empty.
        Assert.True(App.Token == null && Preferences.Get("token", "?") == "");
        Assert.IsNotType<TabBar>(await app.OnUi(() => Task.FromResult(Shell.Current.CurrentItem)));   // no tab bar
    }

    [Fact]
    public async Task The_login_language_radios_switch_the_texts_and_are_saved()
    {
        var login = await app.LoginPage();
        // The culture is captured first because the radios change the process-wide culture, and
        // later tests compare against localized texts.
        var culture = await app.OnUi(() => Task.FromResult(System.Globalization.CultureInfo.CurrentCulture));
        await app.OnUi(() => login.Find<RadioButton>("rdoTiengAnh").IsChecked = true);
        Assert.Equal("Sign in", await app.OnUi(() => Task.FromResult(login.Find<Button>("btnDangNhap").Text)));
        // The choice is saved under NgonNguQuocGia as a culture name: en-US here, vi-VN after the
        // switch back.
        Assert.Equal("en-US", Preferences.Get("NgonNguQuocGia", ""));
        // Text reads DaNgonNgu, so strings looked up outside the page also follow the switch.
        Assert.Equal("Please enter password", AppFixture.Text("VuiLongNhapMatKhau"));
        await app.OnUi(() => login.Find<RadioButton>("rdoTiengViet").IsChecked = true);
        Assert.Equal("Đăng nhập", await app.OnUi(() => Task.FromResult(login.Find<Button>("btnDangNhap").Text)));
        Assert.Equal("vi-VN", Preferences.Get("NgonNguQuocGia", ""));
        // Both the thread culture and DaNgonNgu are set back to the captured culture, so the rest
        // of the run sees the language it started with.
        await app.OnUi(() => { System.Globalization.CultureInfo.CurrentCulture = culture; Models.mdlGlobals.DaNgonNgu.SetCulture(culture); });
    }

    [Fact]
    public async Task The_renewal_page_is_refused_by_the_licence_server_and_goes_to_login()
    {
        await app.OnUi(() => App.Token = "renewal-token");
        var log = app.LogFromNow();
        // The page is pushed directly instead of through a route, and opening it runs its licence
        // check with the token set above.
        await app.OnUi(() => Shell.Current.Navigation.PushAsync(new PageGiaHan()));
        await app.Until(() => log().Any(l => l.StartsWith("alert")) && app.CurrentPage is PageDangNhap);
        Assert.Contains("Phiên đăng nhập không hợp lệ.", log()[0]);
        // The token is cleared so the next test starts without a sign-in.
        await app.OnUi(() => App.Token = null);
    }
}
