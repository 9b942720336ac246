/*
 * Checks that printing reaches the TCP printer endpoint run by the shared fixture. Each test
 * starts a print through a page button or through clsDungChung.InBinhLuan. NextJob then waits for
 * the next file in app.Servers.PrintJobs(), and the bytes are searched with Has or decoded as
 * Latin1. Tests change static App print settings (InTheoAnh, BoDauKhiIn, CodePage, port) and set
 * them back at the end, because tests in the "App" collection share the fixture and its state. A
 * null result from InBinhLuan counts as success and a non-null result as an error.
 */
using System.Text;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages;
using Xunit;

namespace FacebookLivePrinter.Tests;

[Collection("App")]
public class PrintingTests(AppFixture app)
{
    /// <summary>The bytes of the next print job the printer stand-in receives.</summary>
    async Task<byte[]> NextJob(int before)
    {
        // Polls every 50 ms until the job count exceeds before, and gives up after 15 s with the
        // last five log lines in the message. It then waits 100 ms more and reads the job at index
        // before, which is the first job added since the count was taken. Example: before = 3
        // waits for a fourth job and returns the bytes of PrintJobs()[3].
        var sw = System.Diagnostics.Stopwatch.StartNew();
        while (app.Servers.PrintJobs().Length <= before)
        {
            if (sw.ElapsedMilliseconds > 15000) throw new TimeoutException("no print job; log: " + string.Join(" / ", app.Log.TakeLast(5)));
            await Task.Delay(50);
        }
        await Task.Delay(100);
        return File.ReadAllBytes(app.Servers.PrintJobs()[before]);
    }

    /// <summary>
    /// Turns both arrays into uppercase hex strings and checks that the job's string contains the
    /// part's string, so a byte run such as 1B 61 01 is found anywhere in the job.
    /// </summary>
    static bool Has(byte[] job, params byte[] part) => Convert.ToHexString(job).Contains(Convert.ToHexString(part));
    /// <summary>
    /// Encodes the text with Latin1, the same encoding the tests use to decode jobs, so each
    /// character left after accent removal maps to one byte.
    /// </summary>
    static bool Has(byte[] job, string text) => Has(job, Encoding.Latin1.GetBytes(text));

    [Fact]
    public async Task Test_print_from_settings_reaches_the_printer_and_a_wrong_address_is_reported()
    {
        // Opens settings by absolute route and waits until Shell reports PageCaiDat before taking
        // the page, so the entries used below exist.
        await app.OnUi(() => Shell.Current.GoToAsync("///PageCaiDat"));
        await app.Until(() => Shell.Current.CurrentPage is PageCaiDat);
        var page = await app.OnUi(() => Task.FromResult((PageCaiDat)Shell.Current.CurrentPage));
        // Counting jobs before the click lets NextJob return exactly the test print.
        int jobs = app.Servers.PrintJobs().Length;
        await app.OnUi(() =>
        {
            // Accent removal with code page 0 sends the greeting as plain bytes that match
            // RemoveVietnameseSigns output.
            App.BoDauKhiIn = true;
            App.CodePage = 0;
            page.Find<Entry>("txtIPMayIn").Text = "127.0.0.1";
            page.Find<Entry>("txtPortMayIn").Text = app.Servers.PrinterPort.ToString();
            page.Find<Button>("btnInThu").SendClicked();
        });
        var job = await NextJob(jobs);
        // Expects the ESC/POS sequences ESC a 1, ESC t 0 and GS V 0 somewhere in the job.
        Assert.True(Has(job, 0x1B, (byte)'a', 1) && Has(job, 0x1B, (byte)'t', 0) && Has(job, 0x1D, (byte)'V', 0));
        Assert.True(Has(job, clsDungChung.RemoveVietnameseSigns(AppFixture.Text("XinChaoMauInThu")) + "Facebook Live Printer."));
        // A successful test print leaves the port typed on the page stored under strPortMayIn.
        Assert.Equal(app.Servers.PrinterPort.ToString(), Preferences.Get("strPortMayIn", ""));

        var log = app.LogFromNow();
        await app.OnUi(() =>
        {
            // Port 1 on loopback is expected to refuse the connection, so the test print must end
            // in an alert holding the GapLoiHaiCham text.
            page.Find<Entry>("txtPortMayIn").Text = "1";
            page.Find<Button>("btnInThu").SendClicked();
        });
        await app.Until(() => log().Any(l => l.StartsWith("alert")));
        Assert.Contains(AppFixture.Text("GapLoiHaiCham"), log().First(l => l.StartsWith("alert")));
        // The count stays at jobs + 1, so the failed attempt added no job.
        Assert.Equal(jobs + 1, app.Servers.PrintJobs().Length);
        // Writes the working port back and reloads the printer settings into App, so later tests
        // in the collection print to the fixture again.
        await app.OnUi(() => { Preferences.Set("strPortMayIn", app.Servers.PrinterPort.ToString()); App.LoadThongSoMayIn(); });
    }

    /// <summary>
    /// Being a property with a body, each use builds a fresh comment; the fixed date and accented
    /// strings keep the expected output the same on every run.
    /// </summary>
    static clsViewBinhLuan BinhLuan => new()
    {
        TenNguoiBinhLuan = "Nguyễn Thị Hoa", NickNguoiBinhLuan = "hoa.nguyen", NoiDungBinhLuan = "Chốt áo đỏ A12",
        MaHangBatDuoc = "A12", SoDienThoaiBatDuoc = "0912345678", BinhLuanLuc = new DateTime(2026, 12, 1, 20, 15, 0), SoLanLivestream = 3,
    };

    [Fact]
    public async Task A_comment_prints_as_text_in_the_print_formats_order_and_as_an_image()
    {
        // Text mode with accent removal and code page 0 lets the job be decoded as Latin1 and
        // searched for the accent-free strings.
        await app.OnUi(() => { App.InTheoAnh = false; App.BoDauKhiIn = true; App.CodePage = 0; });
        int jobs = app.Servers.PrintJobs().Length;
        // Runs InBinhLuan off the UI thread; a null result means it printed without error.
        Assert.Null(await Task.Run(() => clsDungChung.InBinhLuan(BinhLuan)));
        var job = await NextJob(jobs);
        string text = Encoding.Latin1.GetString(job);
        // format 6 (name, small) comes before format 8 (content, double size), which comes before 9 (code)
        Assert.True(text.IndexOf("Nguyen Thi Hoa") < text.IndexOf("Chot ao do A12") && text.IndexOf("Chot ao do A12") < text.IndexOf("\0A12\n"));
        // the content line: double width and height, left, not bold, not underlined
        Assert.True(Has(job, [.. new byte[] { 0x1B, (byte)'!', 0x30, 0x1B, (byte)'a', 0, 0x1B, (byte)'E', 0, 0x1B, (byte)'-', 0 }, .. Encoding.Latin1.GetBytes("Chot ao do A12")]));
        // No accented name reaches the job while BoDauKhiIn is set.
        Assert.DoesNotContain("Nguyễn", text);

        await app.OnUi(() => App.BoDauKhiIn = false);
        // With accents kept and CodePage 30, the content must arrive as the bytes from
        // ConvertUnicodeToTCVN3. This is the second job since the count, at index jobs + 1.
        App.CodePage = 30;
        Assert.Null(await Task.Run(() => clsDungChung.InBinhLuan(BinhLuan)));
        Assert.True(Has(await NextJob(jobs + 1), clsDungChung.ConvertUnicodeToTCVN3("Chốt áo đỏ")));
        App.CodePage = 0;

        await app.OnUi(() => App.InTheoAnh = true);
        Assert.Null(await Task.Run(() => clsDungChung.InBinhLuan(BinhLuan)));
        var image = await NextJob(jobs + 2);
        // Image mode sends the GS v 0 raster command and more than 1000 bytes instead of text.
        Assert.True(Has(image, 0x1D, 0x76, 0x30, 0x00) && image.Length > 1000);
        // Restores text mode and accent removal for the other tests.
        await app.OnUi(() => { App.InTheoAnh = false; App.BoDauKhiIn = true; });
    }

    [Fact]
    public async Task The_preview_shows_the_lines_the_printer_gets()
    {
        var page = await app.OnUi(() => Task.FromResult(new Pages.NghiepVu.PageXemMauIn(BinhLuan)));
        // Skip(1) drops the first label of pnlMain; the remaining labels are the preview lines,
        // which keep the accents that the printer job strips.
        var lines = await app.OnUi(() => Task.FromResult(page.Find<VerticalStackLayout>("pnlMain").Children.OfType<Label>().Skip(1).Select(l => l.Text).ToList()));
        Assert.Contains("Nguyễn Thị Hoa", lines);
        Assert.Contains("Chốt áo đỏ A12", lines);
        Assert.True(lines.IndexOf("Nguyễn Thị Hoa") < lines.IndexOf("Chốt áo đỏ A12"));
    }

    [Fact]
    public async Task An_unreachable_printer_is_an_error_not_a_print()
    {
        await app.OnUi(() => App.IPMayIn = "127.0.0.1");
        var port = App.PortMayIn;
        // Port 1 is refused as in the settings test, so InBinhLuan must return an error object
        // instead of null; the finally puts the previous port back even when the assertion fails.
        App.PortMayIn = "1";
        try { Assert.NotNull(await Task.Run(() => clsDungChung.InBinhLuan(BinhLuan))); }
        finally { App.PortMayIn = port; }
    }

    [Fact]
    public async Task An_order_prints_its_number_customer_lines_and_total()
    {
        // Creates an order for the customer "Khách In Đơn" with a single line of 75000 through
        // OrderTests.Order.
        var don = await OrderTests.Order(app, "Khách In Đơn", 75000);
        await app.OnUi(() => App.InTheoAnh = false);
        // Pushes a new order list page and returns it from the UI thread, so its fields can then
        // be read with Field.
        var list = await app.OnUi(async () => { var p = new PageQuanLyDonHang(); await Shell.Current.Navigation.PushAsync(p); return p; });
        var lw = list.Field<CollectionView>("lwDonHang");
        await app.OnUi(() => list.Field<Entry>("txtTimKiem").Text = "Khách In Đơn");
        // Waits until the search filter leaves exactly one order, the one created above, before
        // selecting it.
        await app.Until(() => ((IEnumerable<clsViewDonHang>)lw.ItemsSource).Count() == 1);
        await app.OnUi(() => lw.SelectedItems.Add(((IEnumerable<clsViewDonHang>)lw.ItemsSource).Single()));
        int jobs = app.Servers.PrintJobs().Length;
        // Queues the answer the menu prompt will receive: the InDonHang text with the ChonTatCa
        // text in parentheses.
        app.User.Answers.Enqueue(AppFixture.Text("InDonHang") + " (" + AppFixture.Text("ChonTatCa") + ")");
        await app.OnUi(() => list.Field<ImageButton>("btnMenuItem").SendClicked());
        // Decodes the job as Latin1, so the customer name is matched without accents.
        var text = Encoding.Latin1.GetString(await NextJob(jobs));
        var dh = App.dt.LayChiTietDonHang(don.id);
        Assert.Contains(dh.MaDonHang, text);
        Assert.Contains("Khach In Don", text);
        Assert.True(text.IndexOf("TEN CUA HANG CUA BAN") < text.IndexOf(dh.MaDonHang));   // the shop header set on PageCaiDatThongSoDonHang
        // N0 uses the current culture's thousands separator, e.g. "1 x 75,000 = 75,000" under an
        // English culture, for both the line and the total.
        Assert.Contains($"1 x {75000:N0} = {75000:N0}", text);
        Assert.Contains($"{dh.TongTien:N0}", text);
        await app.OnUi(() => list.Navigation.PopAsync());
    }

    [Fact]
    public async Task Moving_a_print_format_up_changes_the_next_print()
    {
        // Passing through PageQuanLy first makes the move to PageCaiDat a real route change before
        // waiting for the settings page.
        await app.OnUi(() => Shell.Current.GoToAsync("///PageQuanLy"));
        await app.OnUi(() => Shell.Current.GoToAsync("///PageCaiDat"));
        await app.Until(() => Shell.Current.CurrentPage is PageCaiDat);
        await app.OnUi(() => Shell.Current.CurrentPage.Find<Button>("btnQuanLyDinhDangIn").SendClicked());
        await app.Until(() => app.CurrentPage is PageQuanLyDinhDangIn);
        var page = await app.OnUi(() => Task.FromResult(app.CurrentPage));
        var lw = page.Find<CollectionView>("lwDinhDangIn");
        // Selects the row with MaNoiDungIn 9 and moves it up one place. The assertion reads
        // SoThuTu from the database, so the move must be saved there.
        await app.OnUi(() => { App.InTheoAnh = false; App.BoDauKhiIn = true; lw.SelectedItem = App.lstDinhDangIn.Single(x => x.MaNoiDungIn == 9); page.Find<Button>("btnLen").SendClicked(); });
        Assert.True(App.dt.LayDanhSachDinhDangIn().Single(x => x.MaNoiDungIn == 9).SoThuTu < App.dt.LayDanhSachDinhDangIn().Single(x => x.MaNoiDungIn == 8).SoThuTu);
        int jobs = app.Servers.PrintJobs().Length;
        Assert.Null(await Task.Run(() => clsDungChung.InBinhLuan(BinhLuan)));
        var text = Encoding.Latin1.GetString(await NextJob(jobs));
        // After the move, the code line prints before the content line, the reverse of the order
        // checked in the earlier test.
        Assert.True(text.IndexOf("\0A12\n") < text.IndexOf("Chot ao do A12"));
        // Moving row 9 down again puts it back below row 8.
        await app.OnUi(() => { lw.SelectedItem = App.lstDinhDangIn.Single(x => x.MaNoiDungIn == 9); page.Find<Button>("btnXuong").SendClicked(); });
        Assert.True(App.dt.LayDanhSachDinhDangIn().Single(x => x.MaNoiDungIn == 9).SoThuTu > App.dt.LayDanhSachDinhDangIn().Single(x => x.MaNoiDungIn == 8).SoThuTu);
        // the comment row moved above the nick keeps its caption when the app starts again
        var caption = App.lstDinhDangIn.Single(x => x.MaNoiDungIn == 8).MoTa;
        // Moves row 8 up past row 7, then restarts the app. The check reads both captions from the
        // database to confirm each row kept its own caption after the swap.
        await app.OnUi(() => { lw.SelectedItem = App.lstDinhDangIn.Single(x => x.MaNoiDungIn == 8); page.Find<Button>("btnLen").SendClicked(); });
        await app.OnUi(() => page.Navigation.PopAsync());
        await app.StartApp();
        var rows = App.dt.LayDanhSachDinhDangIn();
        Assert.Equal((caption, "Nick Facebook"), (rows.Single(x => x.MaNoiDungIn == 8).MoTa, rows.Single(x => x.MaNoiDungIn == 7).MoTa));
    }
}
