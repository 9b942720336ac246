// Stand-ins of the servers the app calls, in one small web program bound to 127.0.0.1:
// - the account server (sign-in and licence): it always refuses sign-in, membership checks and
//   renewal; payments answer unpaid; its data calls (address lists, update check, online backup)
//   work on what its data folder holds;
// - Facebook's comments (Graph API shape): comments posted to it, served newest first in pages;
// - the carriers' order APIs (GHN, BEST, J&T): an order is stored and gets a tracking code,
//   cancelling removes it;
// - the network printer: a TCP listener that writes each job's bytes to a file.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FacebookLivePrinter.Servers;

public sealed class StandIns : IAsyncDisposable
{
    readonly WebApplication app;
    readonly TcpListener printer;
    readonly CancellationTokenSource stop = new();
    public string BaseUrl { get; private set; } = "";
    public int PrinterPort { get; }
    public string DataFolder { get; }
    /// <summary>Every request: "METHOD /path?query".</summary>
    public ConcurrentQueue<string> Requests { get; } = new();
    /// <summary>Comments posted to Facebook, by post id, oldest first.</summary>
    public ConcurrentDictionary<string, List<JsonObject>> Comments { get; } = new();
    /// <summary>The carriers' stored orders, by "carrier/tracking code".</summary>
    public ConcurrentDictionary<string, JsonNode?> Orders { get; } = new();
    /// <summary>Access tokens Facebook refuses.</summary>
    public ConcurrentBag<string> RefusedTokens { get; } = new();
    int soDon;

    /// <summary>The app's settings that point it at these stand-ins.</summary>
    public IReadOnlyDictionary<string, string> Settings => new Dictionary<string, string>
    {
        ["strApiUrl"] = BaseUrl + "/api/",
        ["strFacebookApi"] = BaseUrl + "/facebook",
        ["strGHNApi"] = BaseUrl + "/ghn",
        ["strBestApi"] = BaseUrl + "/best",
        ["strJTApi"] = BaseUrl + "/jt",
        ["strIPMayIn"] = "127.0.0.1",
        ["strPortMayIn"] = PrinterPort.ToString(),
    };

    StandIns(WebApplication app, TcpListener printer, string data)
    {
        this.app = app;
        this.printer = printer;
        DataFolder = data;
        PrinterPort = ((IPEndPoint)printer.LocalEndpoint).Port;
    }

    /// <summary>Starts everything; port 0 takes a free port.</summary>
    public static async Task<StandIns> StartAsync(int port, int printerPort, string dataFolder)
    {
        Directory.CreateDirectory(dataFolder);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();
        var printer = new TcpListener(IPAddress.Loopback, printerPort);
        printer.Start();
        var s = new StandIns(app, printer, dataFolder);
        s.Map();
        await app.StartAsync();
        s.BaseUrl = app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
            .Features.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>()!.Addresses.First().TrimEnd('/');
        _ = s.PrinterLoop();
        return s;
    }

    static IResult Json(object? value, int status = 200) => Results.Text(JsonSerializer.Serialize(value), "application/json", Encoding.UTF8, status);
    static IResult Refused(string message, int code, object? data = null, int status = 400)
        => Json(new { message, code, data = data is null ? null : JsonSerializer.Serialize(data) }, status);
    static async Task<JsonNode?> Body(HttpRequest r) { try { return await JsonNode.ParseAsync(r.Body); } catch (JsonException) { return null; } }
    string File(string name) => Path.Combine(DataFolder, name);
    /// <summary>A data file: the data folder's own, else the one shipped beside the stand-ins.</summary>
    IResult FromFile(string name, string whenMissing)
    {
        var path = System.IO.File.Exists(File(name)) ? File(name) : Path.Combine(AppContext.BaseDirectory, "data", name);
        return Results.Text(System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : whenMissing, "application/json");
    }

    /// <summary>Users signed up, by user name: e-mail and password.</summary>
    public ConcurrentDictionary<string, (string Email, string MatKhau)> Users { get; } = new();
    /// <summary>Password reset codes issued, by e-mail (sent by mail on the real server).</summary>
    public ConcurrentDictionary<string, string> ResetCodes { get; } = new();

    void Map()
    {
        app.Use(async (ctx, next) => { Requests.Enqueue($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString}"); await next(); });
        MapAccount();
        MapFacebook();
        MapCarriers();
    }

    void MapAccount()
    {
        // Sign-in and licence: always refused.
        app.MapPost("/api/DangNhapMobile", () => Refused("Tài khoản cần gia hạn để tiếp tục sử dụng.", -7,
            new { ThongBao = "Tài khoản cần gia hạn để tiếp tục sử dụng.", LinkGiaHan = BaseUrl + "/gia-han", LinkLienHe = BaseUrl + "/lien-he", Token = (string?)null }));
        app.MapMethods("/api/ThongTinThanhVienMobile", ["GET", "POST"], () => Refused("Phiên đăng nhập không hợp lệ.", -1, status: 401));
        // Sign-up and password reset are no licence check: kept for real.
        app.MapPost("/api/DangKyMobile", async (HttpRequest r) =>
        {
            var b = await Body(r);
            string user = (string?)b?["TenDangNhap"] ?? "", email = (string?)b?["Email"] ?? "";
            if (user == "" || email == "" || string.IsNullOrEmpty((string?)b?["MatKhau"])) return Refused("Thiếu thông tin đăng ký.", -1);
            if (Users.Values.Any(u => u.Email == email) || !Users.TryAdd(user, (email, (string)b!["MatKhau"]!)))
                return Refused("Tên đăng nhập hoặc email đã được sử dụng.", -3);
            return Json("Đăng ký thành công.");
        });
        app.MapPost("/api/YeuCauMaXacNhanDoiMatKhau", async (HttpRequest r) =>
        {
            var email = (string?)(await Body(r))?["Email"] ?? "";
            if (!Users.Values.Any(u => u.Email == email)) return Refused("Email chưa được đăng ký.", -4);
            ResetCodes[email] = Random.Shared.Next(100000, 999999).ToString();
            return Json("Mã xác nhận đã được gửi tới email.");
        });
        app.MapPost("/api/DatMatKhauMoiMobile", async (HttpRequest r) =>
        {
            var b = await Body(r);
            string email = (string?)b?["Email"] ?? "";
            if (!ResetCodes.TryGetValue(email, out var code) || code != (string?)b?["MaXacNhan"]) return Refused("Mã xác nhận không đúng.", -5);
            var user = Users.First(u => u.Value.Email == email).Key;
            Users[user] = (email, (string?)b?["MatKhauMoi"] ?? "");
            ResetCodes.TryRemove(email, out _);
            return Json("Đặt mật khẩu mới thành công.");
        });
        // Renewal and payment: unpaid.
        app.MapMethods("/api/DichVu/TaoQRCodeChuyenKhoanMobile", ["GET", "POST"], () => Refused("Chưa thanh toán.", -2, status: 402));
        app.MapMethods("/api/DichVu/LayDanhSachHinhThucThanhToan", ["GET", "POST"], () => Json(Array.Empty<object>()));
        // Data calls, on what the data folder holds.
        app.MapMethods("/api/LayDiaPhuong", ["GET", "POST"], () => FromFile("LayDiaPhuong.json", "[]"));
        app.MapMethods("/api/LayDiaPhuongChuan", ["GET", "POST"], () => FromFile("LayDiaPhuongChuan.json", "[]"));
        app.MapMethods("/api/CheckUpdate", ["GET", "POST"], () => FromFile("CheckUpdate.json", ""));
        app.MapPost("/api/UploadFileBackup", async (HttpRequest r, string FileName, string MaPhanMem, string? PhienBan) =>
        {
            var folder = Directory.CreateDirectory(Path.Combine(DataFolder, "backups", MaPhanMem)).FullName;
            await using (var f = System.IO.File.Create(Path.Combine(folder, Path.GetFileName(FileName)))) await r.Body.CopyToAsync(f);
            System.IO.File.WriteAllText(Path.Combine(folder, Path.GetFileName(FileName) + ".version"), PhienBan ?? "");
            return Json("OK");
        });
        app.MapMethods("/api/LayThongTinFileBackupCuoi", ["GET", "POST"], (string MaPhanMem) =>
        {
            var folder = Path.Combine(DataFolder, "backups", MaPhanMem);
            var last = Directory.Exists(folder) ? new DirectoryInfo(folder).GetFiles("*.db").OrderBy(f => f.LastWriteTimeUtc).LastOrDefault() : null;
            if (last is null) return Results.Text("", "application/json");
            return Json(new
            {
                PhienBanBackup = System.IO.File.ReadAllText(last.FullName + ".version"),
                BackupLuc = last.LastWriteTime,
                Link = $"{BaseUrl}/backups/{Uri.EscapeDataString(MaPhanMem)}/{Uri.EscapeDataString(last.Name)}",
            });
        });
        app.MapGet("/backups/{maPhanMem}/{file}", (string maPhanMem, string file) =>
        {
            var path = Path.Combine(DataFolder, "backups", Path.GetFileName(maPhanMem), Path.GetFileName(file));
            return System.IO.File.Exists(path) ? Results.File(path, "application/x-sqlite3") : Results.NotFound();
        });
    }

    void MapFacebook()
    {
        // A shared (short) link redirects to the post, as Facebook's /share/ links do.
        app.MapGet("/share/v/{postId}", (string postId) => Results.Redirect($"https://www.facebook.com/watch/?v={postId}"));
        // A comment: { "from": { "id", "name" }, "message" } (id and created_time are set here).
        app.MapPost("/facebook/{postId}/comments", async (string postId, HttpRequest r) =>
        {
            // Any request may post a comment here, with no access token, and the author is
            // whatever "from" the body names, while Facebook takes the author from the token.
            var c = (await Body(r))?.AsObject() ?? new JsonObject();
            var list = Comments.GetOrAdd(postId, _ => new List<JsonObject>());
            lock (list)
            {
                c["id"] ??= $"{postId}_{list.Count + 1}";
                c["created_time"] ??= DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss+0000");
                list.Add(c);
            }
            return Json(new { id = (string?)c["id"] });
        });
        // Graph's order, filter and fields parameters are not read: comments always come newest
        // first with every field as posted.
        app.MapGet("/facebook/{postId}/comments", (string postId, int? limit, string? after, string? access_token) =>
        {
            // Any non-empty token not in RefusedTokens is accepted, while Facebook checks the
            // token itself, its expiry and its permissions.
            if (string.IsNullOrEmpty(access_token) || RefusedTokens.Contains(access_token))
                return Json(new { error = new { message = "Invalid OAuth access token.", code = 190 } }, 400);
            var list = Comments.GetOrAdd(postId, _ => new List<JsonObject>());
            JsonObject[] newestFirst;
            lock (list) newestFirst = list.AsEnumerable().Reverse().ToArray();
            // Cursors are plain offsets into the newest-first list, and next is the word "next"
            // rather than the URL of the following page that Graph returns. With 5 comments,
            // limit=2 and after=2, the third and fourth newest come back, the after cursor is 4
            // and next is set because 2+2<5.
            int start = int.TryParse(after, out var a) ? a : 0, take = Math.Max(1, limit ?? 25);
            var page = newestFirst.Skip(start).Take(take).Select(c => c.DeepClone()).ToArray();
            bool more = start + take < newestFirst.Length;
            return Json(new
            {
                data = page,
                paging = new { cursors = new { before = start.ToString(), after = (start + page.Length).ToString() }, next = more ? "next" : null },
            });
        });
    }

    string NewCode(string carrier) => $"{carrier}{Interlocked.Increment(ref soDon):D8}";

    void MapCarriers()
    {
        app.MapPost("/ghn/v2/shipping-order/create", async (HttpRequest r) =>
        {
            var order = await Body(r);
            // Only to_phone is checked, no Token or ShopId header is asked for as GHN's API does,
            // and data holds just order_code.
            if (string.IsNullOrEmpty((string?)order?["to_phone"])) return Json(new { code = 400, message = "to_phone is required" }, 400);
            var code = NewCode("GHN");
            Orders[$"GHN/{code}"] = order;
            return Json(new { code = 200, message = "Success", data = new { order_code = code } });
        });
        app.MapPost("/ghn/v2/switch-status/cancel", async (HttpRequest r) =>
        {
            var codes = (await Body(r))?["order_codes"]?.AsArray().Select(c => (string?)c) ?? [];
            bool all = codes.All(c => Orders.TryRemove($"GHN/{c}", out _));
            return all ? Json(new { code = 200, message = "Success" }) : Json(new { code = 400, message = "Order not found" }, 400);
        });

        var bestTokens = new ConcurrentBag<string>();
        app.MapPost("/best/auth/login", async (HttpRequest r) =>
        {
            var b = await Body(r);
            if (string.IsNullOrEmpty((string?)b?["username"]) || string.IsNullOrEmpty((string?)b?["password"]))
                return Json(new { message = "Sai tài khoản hoặc mật khẩu" }, 401);
            var token = Guid.NewGuid().ToString("N");
            bestTokens.Add(token);
            return Json(new { token });
        });
        bool BestAuthorized(HttpRequest r) => bestTokens.Contains(r.Headers.Authorization.ToString().Replace("Bearer ", ""));
        app.MapPost("/best/order/create", async (HttpRequest r) =>
        {
            if (!BestAuthorized(r)) return Json(new { success = false, message = "Unauthorized" }, 401);
            var code = NewCode("BEST");
            Orders[$"BEST/{code}"] = await Body(r);
            return Json(new { success = true, billCode = code, message = "OK" });
        });
        app.MapPost("/best/order/cancel", async (HttpRequest r) =>
        {
            var code = (string?)(await Body(r))?["billCode"];
            bool ok = BestAuthorized(r) && Orders.TryRemove($"BEST/{code}", out _);
            return Json(new { success = ok, message = ok ? "OK" : "Order not found" });
        });
        app.MapPost("/best/order/label", async (HttpRequest r) =>
        {
            if (!BestAuthorized(r)) return Results.Unauthorized();
            var codes = (await Body(r))?["billCodes"]?.AsArray().Select(c => (string?)c) ?? [];
            var text = "%PDF-1.4\n% labels: " + string.Join(", ", codes) + "\n%%EOF\n";
            return Results.Bytes(Encoding.ASCII.GetBytes(text), "application/pdf");
        });

        app.MapPost("/jt/order/addOrder", async (HttpRequest r) =>
        {
            var order = await Body(r);
            if (string.IsNullOrEmpty((string?)order?["customerCode"])) return Json(new { code = "0", msg = "customerCode is required" });
            var code = NewCode("JT");
            Orders[$"JT/{code}"] = order;
            return Json(new { code = "1", msg = "success", data = new { billCode = code, txlogisticId = (string?)order?["txlogisticId"] } });
        });
        app.MapPost("/jt/order/cancelOrder", async (HttpRequest r) =>
        {
            var b = await Body(r);
            var key = $"JT/{(string?)b?["billCode"]}";   // the order J&T was given under that code
            bool ok = Orders.TryGetValue(key, out var order) && (string?)order?["txlogisticId"] == (string?)b?["txlogisticId"] && Orders.TryRemove(key, out _);
            return Json(new { code = ok ? "1" : "0", msg = ok ? "success" : "Order not found" });
        });
    }

    /// <summary>
    /// Each connection is one job, written to printer/job-N.bin. The status request (ESC v) is
    /// answered with a ready byte; a connection that only asks the status is no job.
    /// </summary>
    async Task PrinterLoop()
    {
        var folder = Directory.CreateDirectory(Path.Combine(DataFolder, "printer")).FullName;
        int n = 0;
        while (!stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await printer.AcceptTcpClientAsync(stop.Token); }
            catch (Exception) { return; }
            _ = Task.Run(async () =>
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var job = new MemoryStream();
                    var buffer = new byte[4096];
                    int read;
                    try
                    {
                        while ((read = await stream.ReadAsync(buffer, stop.Token)) > 0)
                        {
                            job.Write(buffer, 0, read);
                            // A real ESC/POS printer reacts to ESC v wherever it comes in the
                            // stream. Here it is seen only when both bytes arrive in one read with
                            // nothing else held for the job, and the answer is always a zero byte.
                            if (job.Length == 2 && buffer[0] == 0x1B && buffer[1] == (byte)'v')
                            {
                                job.SetLength(0);
                                await stream.WriteAsync(new byte[] { 0x00 }, stop.Token);
                            }
                        }
                    }
                    catch (Exception) { }
                    if (job.Length > 0)
                        await System.IO.File.WriteAllBytesAsync(Path.Combine(folder, $"job-{Interlocked.Increment(ref n):D4}.bin"), job.ToArray());
                }
            });
        }
    }

    /// <summary>The print jobs received so far, oldest first.</summary>
    public string[] PrintJobs() => Directory.Exists(File("printer")) ? Directory.GetFiles(File("printer"), "job-*.bin").Order().ToArray() : [];

    public async ValueTask DisposeAsync()
    {
        stop.Cancel();
        printer.Stop();
        await app.StopAsync();
        await app.DisposeAsync();
    }
}
