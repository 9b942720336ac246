using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.NghiepVu.CaiDat;

/// <summary>
/// Repairs of the nick avatars: keep a local copy of the web avatars still in the image cache,
/// clear the avatars of old nicks, or clear them all.
/// </summary>
public class PageSuaLoiDuLieu : ContentPage
{
    readonly Label lblKetQua = new();

    public PageSuaLoiDuLieu()
    {
        Title = NgonNgu.SuaLoiDuLieu;
        Button Nut(string chu, Func<Task<string>> viec)
        {
            var nut = new Button { Text = chu };
            nut.Clicked += async (s, e) =>
            {
                IsEnabled = false;
                try { lblKetQua.Text = await viec(); await Toast.Make(lblKetQua.Text).Show(); }
                finally { IsEnabled = true; }
            };
            return nut;
        }
        Content = new VerticalStackLayout
        {
            Padding = 10,
            Spacing = 5,
            Children =
            {
                Nut("Lưu ảnh đại diện về máy", LuuAnhVeMay),
                Nut("Xóa ảnh đại diện nick cũ (quá 119 ngày)", () => { App.dt.XoaAnhDaiDienNick(); return Task.FromResult(NgonNgu.SuaLoiDuLieu); }),
                Nut("Xóa ảnh đại diện tất cả nick", async () =>
                {
                    if (!await mdlGlobals.ThongBaoCauHoi(this, "Xóa ảnh đại diện tất cả nick")) return "";
                    App.dt.XoaAnhDaiDienTatCaNick();
                    return NgonNgu.SuaLoiDuLieu;
                }),
                lblKetQua,
            },
        };
    }

    /// <summary>Copies web avatars (500 at a time) out of the image cache; counts the ones copied.</summary>
    async Task<string> LuuAnhVeMay()
    {
        var lst = App.dt.LayDanhSachNickCoAnhLaDuongLinkTop2000();
        int daLuu = 0;
        foreach (var nick in lst)
            if (await App.SaveImageFromCacheAsync(nick)) daLuu++;
        return $"{daLuu:n0}/{lst.Count:n0}";
    }
}
