/*
 * Drives the login page through AppFixture on the UI thread, then checks what the app did from the
 * fixture's log of alerts and popups and from its record of server requests. The theory checks
 * that an empty user name or password raises the alert with the matching text and sends no sign-in
 * request. The fact checks that a refused sign-in posts to the account server, stores no token and
 * opens the renewal popup.
 */
using FacebookLivePrinter.Pages;
using Xunit;

namespace FacebookLivePrinter.Tests;

[Collection("App")]
public class LoginTests(AppFixture app)
{
    [Theory]
    [InlineData("", "secret", "VuiLongNhapTenDangNhapHoacEmail")]
    [InlineData("shop", "", "VuiLongNhapMatKhau")]
    public async Task An_empty_field_is_asked_for(string user, string password, string message)
    {
        var page = await app.LoginPage();
        var log = app.LogFromNow();
        // The request record keeps growing, so its count is taken here and the final check skips
        // that many entries to look only at requests sent after the click.
        int requests = app.Servers.Requests.Count;
        await app.OnUi(() =>
        {
            page.Find<Entry>("txtTenDangNhap").Text = user;
            page.Find<Entry>("txtMatKhau").Text = password;
            page.Find<Button>("btnDangNhap").SendClicked();
        });
        // The click handler finishes asynchronously, so the test polls the log until an alert line
        // shows up before reading it.
        await app.Until(() => log().Any(l => l.StartsWith("alert")));
        Assert.Contains(AppFixture.Text(message), log().First(l => l.StartsWith("alert")));
        Assert.DoesNotContain(app.Servers.Requests.Skip(requests), r => r.Contains("DangNhapMobile"));
    }

    [Fact]
    public async Task The_account_server_refuses_sign_in_and_asks_for_renewal()
    {
        var page = await app.LoginPage();
        var log = app.LogFromNow();
        await app.OnUi(() =>
        {
            page.Find<Entry>("txtTenDangNhap").Text = "shop";
            page.Find<Entry>("txtMatKhau").Text = "secret";
            page.Find<Button>("btnDangNhap").SendClicked();
        });
        await app.Until(() => log().Contains("popup: PopupThongBaoGiaHan"));
        Assert.Contains(app.Servers.Requests, r => r == "POST /api/DangNhapMobile");
        // A refused sign-in must leave no token behind.
        Assert.False(Preferences.ContainsKey("token"));
        var popup = await app.OnUi(() => Task.FromResult(app.CurrentPage.GetVisualTreeDescendants().OfType<Pages.NghiepVu.PopupThongBaoGiaHan>().Single()));
        Assert.Equal("Tài khoản cần gia hạn để tiếp tục sử dụng.", await app.OnUi(() => Task.FromResult(popup.Find<Label>("lblThongBao").Text)));
        await app.OnUi(() => popup.CloseAsync());
    }
}
