/*
 * Checks the first start's seeding and then a second start. It asserts the seeded lookup rows and
 * the downloaded province, district and ward tree, then counts seeded rows straight from the
 * database file. It restarts with a saved token and expects the login page, a refusal alert, the
 * same row counts and no new address download.
 */
using FacebookLivePrinter.Pages;
using Xunit;

namespace FacebookLivePrinter.Tests;

[Collection("App")]
public class StartTests(AppFixture app)
{
    /// <summary>
    /// Opens a separate connection on ServiceDatabase.dbPath and disposes it after counting the
    /// rows of T.
    /// </summary>
    static int SQLiteCount<T>() where T : new()
    {
        using var db = new SQLite.SQLiteConnection(Services.ServiceDatabase.dbPath);
        return db.Table<T>().Count();
    }

    [Fact]
    public async Task Start_seeds_the_database_once_and_lands_on_login_and_a_saved_token_is_refused()
    {
        await app.Until(() => Shell.Current.CurrentPage is PageDangNhap);
        Assert.Contains(app.Servers.Requests, r => r == "POST /api/LayDiaPhuong");
        Assert.Contains(App.dt.LayDanhSachLoaiKhachHang(), x => x.TenLoai == "NEW" && x.MacDinh);
        Assert.Contains(App.dt.LayDanhSachLoaiMatHang(), x => x.TenLoai == "MẶC ĐỊNH");
        Assert.Equal("MHMD", App.dt.LayMatHangDauTien().MaMatHang);
        // Both sides are sorted, so the order in which names are stored does not matter, but
        // duplicates still would.
        Assert.Equal(new[] { "Mù", "Xả", "Bom", "Áo" }.Order(), App.dt.LayDanhSachTenMatHang().Select(x => x.TenMatHang).Order());
        Assert.True(App.dt.LayTrangThaiDonHangMacDinh().IsMacDinhLucMoiTao);
        // Sorted by Loai, "PHÍ SHIP" must come before "TIỀN CỌC".
        Assert.Equal(new[] { "PHÍ SHIP", "TIỀN CỌC" }, App.dt.LayDanhSachTangGiamDonHang().OrderBy(x => x.Loai).Select(x => x.TenKhoangTangGiam));
        Assert.Equal(new[] { "BEST", "GHN", "JT" }, App.dt.LayDanhSachDonViGiaoHang().Select(x => x.TenRutGon).Order());
        // The SoThuTu values must be exactly 1 through 17, each one once.
        Assert.Equal(Enumerable.Range(1, 17), App.dt.LayDanhSachDinhDangIn().Select(x => x.SoThuTu).Order());
        // the first download of the address list: provinces, districts and wards joined to their parents
        var hanoi = App.dt.LayDanhSachTinhThanh().Single(x => x.Ten == "Thành phố Hà Nội");
        // Single requires the downloaded data to hold just one district for this province.
        var badinh = App.dt.LayDanhSachQuanHuyenTheoTinhThanh(hanoi.id).Single();
        Assert.Equal(("Quận Ba Đình", "Ba Đình"), (badinh.Ten, badinh.TenNganGon));
        Assert.Equal(new[] { "Phường Phúc Xá", "Phường Trúc Bạch" }, App.dt.LayDanhSachPhuongXaTheoQuanHuyen(badinh.id).Select(x => x.Ten).Order());
        // Seeded row counts before the restart. Equal counts afterwards mean the second start
        // added no rows.
        var before = new[] { SQLiteCount<Models.clsLoaiKhachHang>(), SQLiteCount<Models.clsMatHang>(), SQLiteCount<Models.clsTenMatHang>(),
            SQLiteCount<Models.clsTrangThaiDonHang>(), SQLiteCount<Models.clsTangGiamDonHang>(), SQLiteCount<Models.clsDonViGiaoHang>(), SQLiteCount<Models.clsDinhDangIn>() };

        // Second start, now with a saved token: the account server refuses it and the app goes back to login.
        Preferences.Set("token", "saved-token");
        var log = app.LogFromNow();
        // Address downloads are counted before the restart and compared at the end.
        var downloads = app.Servers.Requests.Count(r => r == "POST /api/LayDiaPhuong");
        await app.StartApp();
        // Waits for the login page and an alert together, since the login page alone could still
        // be the one from before the restart.
        await app.Until(() => Shell.Current.CurrentPage is PageDangNhap && log().Any(l => l.StartsWith("alert")));
        Assert.Contains(app.Servers.Requests, r => r.StartsWith("GET /api/ThongTinThanhVienMobile"));
        Assert.Contains(log(), l => l.Contains("Phiên đăng nhập không hợp lệ."));
        var after = new[] { SQLiteCount<Models.clsLoaiKhachHang>(), SQLiteCount<Models.clsMatHang>(), SQLiteCount<Models.clsTenMatHang>(),
            SQLiteCount<Models.clsTrangThaiDonHang>(), SQLiteCount<Models.clsTangGiamDonHang>(), SQLiteCount<Models.clsDonViGiaoHang>(), SQLiteCount<Models.clsDinhDangIn>() };
        Assert.Equal(before, after);
        Assert.Equal(downloads, app.Servers.Requests.Count(r => r == "POST /api/LayDiaPhuong"));   // a start with provinces asks nothing
        // Removes the token so that later tests do not start with it.
        Preferences.Remove("token");
    }
}
