using System.Net.Http.Json;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages;
using Xunit;

namespace FacebookLivePrinter.Tests;

[Collection("App")]
public class LivestreamTests(AppFixture app)
{
    static readonly HttpClient http = new();

    async Task Comment(string postId, string uid, string name, string text)
        => (await http.PostAsJsonAsync($"{app.Servers.BaseUrl}/facebook/{postId}/comments", new { from = new { id = uid, name }, message = text })).EnsureSuccessStatusCode();

    /// <summary>A Facebook account and a followed broadcast of the post, as the management pages save them.</summary>
    async Task<clsLanLivestream> Follow(string postId, string token = "token-ok")
    {
        return await app.OnUi(() =>
        {
            if (!App.lstTaiKhoan.Any(x => x.Token == token))
            {
                var tk = new clsTaiKhoan { TenFacebook = "Shop " + token, TaiKhoan = "Shop " + token, UserID = "100", Token = token, TaoLuc = DateTime.Now, SuDung = true };
                App.dt.ThemHoacSuaTaiKhoan(tk);
                App.lstTaiKhoan.Insert(0, tk);
            }
            var lan = new clsLanLivestream { So = App.lstLanLivestream.Count + 1, IdTaiKhoan = App.lstTaiKhoan[0].id, Link = $"https://www.facebook.com/shop/videos/{postId}", TaoLuc = DateTime.Now, DangChon = true };
            App.dt.ThemHoacSuaLanLivestream(lan);
            App.lstLanLivestream.Insert(0, lan);
            return Task.FromResult(lan);
        });
    }

    async Task<PageLivestream> OpenLivestream()
    {
        await app.OnUi(() => Shell.Current.GoToAsync("///PageLivestream"));
        await app.Until(() => Shell.Current.CurrentPage is PageLivestream);
        return await app.OnUi(() => Task.FromResult((PageLivestream)Shell.Current.CurrentPage));
    }

    [Fact]
    public async Task Comments_of_followed_broadcasts_are_saved_once_with_code_and_phone_taken_out()
    {
        Preferences.Set("DelayLayComment", 200);
        App.DelayLayComment = 200;
        Preferences.Set("strRegexBatMa", @"\bA\d+\b");
        await app.OnUi(() => App.CapNhatRegex());
        await Comment("9000001", "u1", "Lan Anh", "chốt A12 nhé");
        await Comment("9000001", "u2", "Minh", "sdt 0912345678");
        await Follow("9000001");
        await Follow("9000002");
        await Comment("9000002", "u1", "Lan Anh", "A7 size M");
        var page = await OpenLivestream();
        var list = page.Field<RangeObservableCollection<clsViewBinhLuan>>("lstBinhLuan");
        await app.Until(() => list.Count == 3);
        await Comment("9000001", "u2", "Minh", "thêm A3");
        await app.Until(() => list.Count == 4);
        await Task.Delay(600);   // more polls of the same pages
        var stored = App.dt.LayDanhSachBinhLuan();
        Assert.Equal(4, stored.Count(x => x.IDChat.StartsWith("900000")));
        Assert.Equal(stored.Count, stored.Select(x => (x.IDChat, x.IdLanLivestream)).Distinct().Count());
        Assert.Equal(2, App.dt.LayDanhSachNick().Count(x => x.UID is "u1" or "u2"));
        var a12 = await app.OnUi(() => Task.FromResult(list.Single(x => x.NoiDungBinhLuan == "chốt A12 nhé")));
        Assert.Equal("A12", a12.MaHangBatDuoc);
        Assert.Equal("Lan Anh", a12.TenNguoiBinhLuan);
        Assert.NotNull(list.Single(x => x.NoiDungBinhLuan == "sdt 0912345678").SoDienThoaiBatDuoc);
        await app.OnUi(() => { foreach (var l in App.lstLanLivestream) { l.DangChon = false; l.ctsTheoDoi?.Cancel(); App.dt.ThemHoacSuaLanLivestream(l); } });
    }
}
