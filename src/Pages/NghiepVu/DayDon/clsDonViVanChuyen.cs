/*
 * Turns a stored order into a shipment request for one of three carriers and sends it as JSON over
 * HTTP. Each carrier class wraps one pushing account and its parameter set, checks an order with
 * KiemTraDonHangDuDieuKien, maps it to the carrier's body with its Chuyen… method, posts it with
 * its Day…Async method and can cancel a pushed tracking code. CapNhatDonHangSauKhiDay then writes
 * a successful push onto the order, which makes the common check reject that order afterwards.
 * Every carrier shares one static HttpClient and looks the customer's address up through App.dt on
 * each call. The network methods return failures as values (false plus a message) instead of
 * throwing.
 */
using System.Net.Http.Headers;
using System.Text;
using FacebookLivePrinter.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FacebookLivePrinter.Pages.NghiepVu.DayDon
{
    /// <summary>
    /// What the three carrier clients share: the account, the customer's address behind an order,
    /// the JSON calls to the carrier's API and the order update after a push.
    /// </summary>
    public abstract class clsDonViVanChuyen
    {
        /// <summary>
        /// One client for all instances and all three carriers; after 60 seconds the send throws,
        /// and the carrier methods' catch blocks turn that into a returned message.
        /// </summary>
        protected static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(60) };
        /// <summary>
        /// Supplies the id and carrier id stamped on the order after a push; each subclass also
        /// reads its own parameter set from it.
        /// </summary>
        protected readonly clsTaiKhoanDayDon taiKhoan;

        protected clsDonViVanChuyen(clsTaiKhoanDayDon taiKhoanDayDon) => taiKhoan = taiKhoanDayDon;

        /// <summary>The customer's ward, district and province, or null when the customer has no ward.</summary>
        protected static (clsKhachHang khach, clsPhuongXa phuong, clsQuanHuyen quan, clsTinhThanh tinh) DiaChi(clsViewDonHang donHang)
        {
            // The chain stops at the first missing link: no customer or no ward id leaves the
            // ward, district and province null, and a ward without a district leaves the province
            // null.
            var khach = App.dt.LayKhachHang(donHang.IdKhachHang);
            var phuong = khach?.IdPhuongXa == null ? null : App.dt.LayPhuongXa(khach.IdPhuongXa.Value);
            var quan = phuong?.QuanHuyen;
            return (khach, phuong, quan, quan?.TinhThanh);
        }

        /// <summary>The checks every carrier makes; null when the order can be pushed.</summary>
        protected static string KiemTraChung(clsViewDonHang donHang)
        {
            // Either flag counts as already pushed, and it is tested before any database lookup.
            if (donHang.DaDay || !string.IsNullOrEmpty(donHang.MaVanDon)) return "Đơn hàng đã được đẩy";
            var (khach, phuong, _, _) = DiaChi(donHang);
            if (khach == null) return "Đơn hàng chưa có khách hàng";
            if (string.IsNullOrWhiteSpace(khach.SoDienThoai)) return "Khách hàng chưa có số điện thoại";
            if (string.IsNullOrWhiteSpace(khach.DiaChi)) return "Khách hàng chưa có địa chỉ";
            // The ward is the last link checked, so after a null result callers may use the ward
            // directly, but district and province can still be null.
            if (phuong == null) return "Khách hàng chưa có phường/xã";
            return null;
        }

        /// <summary>The order code sent to the carrier: the shop's order code, or the order id.</summary>
        internal static string MaDonGui(clsViewDonHang donHang, int maDonHangRieng) => maDonHangRieng == 0 ? donHang.MaDonHang : donHang.Id.ToString();

        /// <summary>
        /// Returns the default text when listing is off or the order has no lines; otherwise lines
        /// with quantities 2 and 1.5 give "2xShirt, 1.5xCap", since "0.##" drops trailing zeros.
        /// </summary>
        protected static string NoiDungHang(clsViewDonHang donHang, string macDinh, bool hienNoiDung)
        {
            if (!hienNoiDung) return macDinh;
            var lst = App.dt.LayDanhSachChiTietDonHang(donHang.Id) ?? new();
            return lst.Count == 0 ? macDinh : string.Join(", ", lst.Select(x => $"{x.SoLuong:0.##}x{x.TenMatHang}"));
        }

        /// <summary>Posts the body as JSON, with the carrier's headers when given.</summary>
        protected static async Task<HttpResponseMessage> PostAsync(string url, object body, Action<HttpRequestHeaders> header = null)
        {
            // The request is disposed when this method returns; the response is handed back and
            // the caller owns it.
            using var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"),
            };
            // Headers go on this request only, not on the shared client's defaults, so two
            // carriers never see each other's credentials.
            header?.Invoke(request.Headers);
            // A non-success HTTP status does not throw here; each caller decides success from the
            // response body or the status it checks.
            return await client.SendAsync(request);
        }

        /// <summary>
        /// The body is read whatever the status code, so the carrier's JSON error reaches the
        /// caller; an empty body becomes an empty object whose lookups all give null, and a
        /// non-JSON body throws inside the callers' try blocks.
        /// </summary>
        protected static async Task<JObject> GuiAsync(string url, object body, Action<HttpRequestHeaders> header = null)
        {
            using var response = await PostAsync(url, body, header);
            string text = await response.Content.ReadAsStringAsync();
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        /// <summary>Saves the tracking code on the order and, when given, its new status.</summary>
        public void CapNhatDonHangSauKhiDay(clsViewDonHang donHang, string maVanDon, string maDonHangLienKet, int? idTrangThai)
        {
            donHang.MaVanDon = maVanDon;
            donHang.MaDonHangLienKet = maDonHangLienKet;
            donHang.IdDonViGiaoHang = taiKhoan.IdDonViGiaoHang;
            donHang.IdTaiKhoanDayDon = taiKhoan.id;
            donHang.DayDonLuc = DateTime.Now;
            donHang.DaDay = true;
            if (idTrangThai != null) donHang.IdTrangThaiDonHang = idTrangThai.Value;
            // Only the converted order is written; the view object passed in keeps the new values
            // for the caller.
            App.dt.CapNhatDonHang(donHang.ToDonHang());
        }
    }

    /// <summary>Giao Hàng Nhanh: the shop API (address in the setting "strGHNApi", token App.GHNApiToken).</summary>
    public class clsGHN : clsDonViVanChuyen
    {
        /// <summary>
        /// Falls back to a default parameter set in the constructor when the account has none, so
        /// it is never null.
        /// </summary>
        readonly clsThongSoGHN thongSo;
        /// <summary>
        /// Read from preferences on every access, so a changed address takes effect on the next
        /// call; each endpoint path is appended to it.
        /// </summary>
        public static string DiaChiApi => Preferences.Get("strGHNApi", "https://online-gateway.ghn.vn/shiip/public-api");

        public clsGHN(clsTaiKhoanDayDon taiKhoanDayDon) : base(taiKhoanDayDon) => thongSo = taiKhoanDayDon.ThongSoGHN ?? new clsThongSoGHN();

        /// <summary>
        /// GHN authenticates each request with the app token and this account's shop id.
        /// </summary>
        void Header(HttpRequestHeaders h)
        {
            h.Add("Token", App.GHNApiToken);
            h.Add("ShopId", thongSo.IDShop.ToString());
        }

        public (string, string) LayThongTinTaiKhoan() => (taiKhoan.Ten, $"Shop {thongSo.IDShop} - {thongSo.TenNguoiGui} {thongSo.SDTGui}");

        public string KiemTraDonHangDuDieuKien(clsViewDonHang donHang)
        {
            var loi = KiemTraChung(donHang);
            if (loi != null) return loi;
            var (_, phuong, quan, _) = DiaChi(donHang);
            // The ward is known to exist here; GHN also needs the ward's code and the district's
            // code, and the district may still be null.
            if (string.IsNullOrEmpty(phuong.MaGHN) || string.IsNullOrEmpty(quan?.MaGHN)) return "Phường/xã chưa có mã GHN";
            return null;
        }

        public object ChuyenDonHangSangDonGHN(clsViewDonHang donHang)
        {
            var (khach, phuong, quan, _) = DiaChi(donHang);
            // Mode 0 sends the order total truncated to whole units (150000.7 becomes 150000); any
            // other mode sends the fixed amount.
            int thuHo = thongSo.KieuTienThuHo == 0 ? (int)donHang.TongTien : thongSo.TienThuHo;
            // Assumes KiemTraDonHangDuDieuKien passed: customer, ward and district are
            // dereferenced directly, and a non-numeric district code is sent as 0.
            return new
            {
                payment_type_id = thongSo.HinhThucThanhToan,
                note = thongSo.GhiChuChoTaiXe,
                required_note = thongSo.XemThuHang == 1 ? "CHOXEMHANGKHONGTHU" : "KHONGCHOXEMHANG",
                client_order_code = MaDonGui(donHang, thongSo.MaDonHangRieng),
                from_name = thongSo.TenNguoiGui,
                from_phone = thongSo.SDTGui,
                from_address = thongSo.DiaChiGui,
                from_ward_code = thongSo.MaPhuongGui,
                return_phone = thongSo.SDTTra,
                return_address = thongSo.DiaChiTra,
                return_ward_code = thongSo.MaPhuongTra,
                to_name = khach.TenKhachHang,
                to_phone = khach.SoDienThoai,
                to_address = khach.DiaChi,
                to_ward_code = phuong.MaGHN,
                to_district_id = int.TryParse(quan.MaGHN, out var q) ? q : 0,
                cod_amount = thuHo,
                content = NoiDungHang(donHang, thongSo.NoiDungHang, thongSo.HienNoiDungHangHoa),
                weight = thongSo.KhoiLuong,
                length = thongSo.ChieuDai,
                width = thongSo.ChieuRong,
                height = thongSo.ChieuCao,
                insurance_value = thongSo.KieuBaoHiem == 0 ? 0 : thongSo.SoTienBaoHiem,
                service_type_id = thongSo.KieuGoiCuoc,
                coupon = thongSo.MaKhuyenMai,
                pick_shift = new[] { thongSo.CaLayHang },
            };
        }

        /// <summary>(success, tracking code, the shop's order code, message).</summary>
        public async Task<(bool, string, string, string)> DayDonGHNAsync(object donGHN)
        {
            try
            {
                var kq = await GuiAsync(DiaChiApi + "/v2/shipping-order/create", donGHN, Header);
                // Success is the "code" field of the JSON body being 200, not the HTTP status; the
                // shop's order code is recovered by reading client_order_code back out of the body
                // that was sent.
                if ((int?)kq["code"] == 200)
                    return (true, (string)kq["data"]?["order_code"], JObject.FromObject(donGHN)["client_order_code"]?.ToString(), (string)kq["message"]);
                // On failure the carrier's message is returned, or the whole JSON reply when it
                // has none.
                return (false, null, null, (string)kq["message"] ?? kq.ToString());
            }
            catch (Exception ex)
            {
                // Timeouts, network errors and unparseable replies all end here as a plain
                // message.
                return (false, null, null, ex.Message);
            }
        }

        public async Task<(bool, string)> HuyDonDaDay(string maVanDon)
        {
            try
            {
                // GHN takes a list of codes; this sends exactly one.
                var kq = await GuiAsync(DiaChiApi + "/v2/switch-status/cancel", new { order_codes = new[] { maVanDon } }, Header);
                return ((int?)kq["code"] == 200, (string)kq["message"]);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }
    }

    /// <summary>BEST Express: sign-in for a token, then orders (address in the setting "strBestApi").</summary>
    public class clsBest : clsDonViVanChuyen
    {
        readonly clsThongSoBest thongSo;
        public static string DiaChiApi => Preferences.Get("strBestApi", "https://ems.best-inc.vn/api");

        public clsBest(clsTaiKhoanDayDon taiKhoanDayDon) : base(taiKhoanDayDon) => thongSo = taiKhoanDayDon.ThongSoBest ?? new clsThongSoBest();

        /// <summary>
        /// Uses the token KetNoiBest stored; before any sign-in the bearer value is an empty
        /// string.
        /// </summary>
        void Header(HttpRequestHeaders h) => h.Authorization = new AuthenticationHeaderValue("Bearer", Preferences.Get("BESTToken", ""));

        public (string shopname, string info) LayThongTinTaiKhoan() => (taiKhoan.Ten, $"{thongSo.TaiKhoanBest} - {thongSo.TenNguoiGui} {thongSo.SDTGui}");

        /// <summary>Signs in and keeps the token in "BESTToken"; returns the error, or null.</summary>
        public async Task<string> KetNoiBest(string taiKhoanBest, string matKhauBest, bool luuToken)
        {
            try
            {
                // Sign-in is the one call without the header callback, since there is no token
                // yet.
                var kq = await GuiAsync(DiaChiApi + "/auth/login", new { username = taiKhoanBest, password = matKhauBest });
                string token = (string)kq["token"];
                // A reply without a token is a failed sign-in, reported with the carrier's message
                // or a fixed fallback.
                if (string.IsNullOrEmpty(token)) return (string)kq["message"] ?? "Đăng nhập thất bại";
                // With luuToken false the credentials are only tested; later calls keep using the
                // previously stored token.
                if (luuToken) Preferences.Set("BESTToken", token);
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// BEST gets names rather than codes, so only the common checks apply; a missing district
        /// or province is sent as null.
        /// </summary>
        public string KiemTraDonHangDuDieuKien(clsViewDonHang donHang) => KiemTraChung(donHang);

        /// <summary>
        /// Unlike GHN, the order total is sent as is, without truncation.
        /// </summary>
        public object ChuyenDonHangSangDonBest(clsViewDonHang donHang)
        {
            var (khach, phuong, quan, tinh) = DiaChi(donHang);
            return new
            {
                orderCode = MaDonGui(donHang, thongSo.MaDonHangRieng),
                senderName = thongSo.TenNguoiGui,
                senderPhone = thongSo.SDTGui,
                senderAddress = thongSo.DiaChiGui,
                receiverName = khach.TenKhachHang,
                receiverPhone = khach.SoDienThoai,
                receiverAddress = khach.DiaChi,
                receiverWard = phuong.Ten,
                receiverDistrict = quan?.Ten,
                receiverProvince = tinh?.Ten,
                cod = thongSo.KieuTienThuHo == 0 ? donHang.TongTien : thongSo.TienThuHo,
                insuranceValue = thongSo.KieuBaoHiem == 0 ? 0 : thongSo.SoTienBaoHiem,
                weight = thongSo.KhoiLuongGram,
                length = thongSo.ChieuDaiMm,
                width = thongSo.ChieuRongMm,
                height = thongSo.ChieuCaoMm,
                packages = thongSo.SoLuongKien,
                goods = NoiDungHang(donHang, thongSo.NoiDungHang, thongSo.HienNoiDungHangHoa),
                note = thongSo.GhiChu,
            };
        }

        /// <summary>(success, tracking code, the carrier's message, the error when it failed).</summary>
        public async Task<(bool maKetQua, string maVanDon, string message, string loi)> DayDonBestAsync(object donBest, string ghiChu)
        {
            try
            {
                var kq = await GuiAsync(DiaChiApi + "/order/create", donBest, Header);
                // A missing or non-true "success" field counts as failure.
                bool thanhCong = (bool?)kq["success"] == true;
                // The error slot is null on success; on failure it holds the message, or the raw
                // JSON when there is none.
                return (thanhCong, (string)kq["billCode"], (string)kq["message"], thanhCong ? null : (string)kq["message"] ?? kq.ToString());
            }
            catch (Exception ex)
            {
                // The exception message fills both the message and the error slot.
                return (false, null, ex.Message, ex.Message);
            }
        }

        public async Task<(bool, string)> HuyDonDaDay(string maVanDon)
        {
            try
            {
                var kq = await GuiAsync(DiaChiApi + "/order/cancel", new { billCode = maVanDon }, Header);
                return ((bool?)kq["success"] == true, (string)kq["message"]);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>Downloads the labels of the tracking codes as one PDF into the cache folder.</summary>
        public async Task<(bool thanhCong, string duongDanFile, string thongBao)> TaiPhieuPDFBest(List<string> maVanDons)
        {
            try
            {
                // Posts directly instead of through GuiAsync because the reply is PDF bytes, not
                // JSON.
                using var response = await PostAsync(DiaChiApi + "/order/label", new { billCodes = maVanDons }, Header);
                // A failed status is reported by its enum name, for example "Unauthorized".
                if (!response.IsSuccessStatusCode) return (false, null, response.StatusCode.ToString());
                // The name has one-second resolution, so two downloads in the same second write to
                // the same path and the later one replaces the earlier.
                string path = Path.Combine(FileSystem.CacheDirectory, $"BEST_{DateTime.Now:yyyyMMddHHmmss}.pdf");
                await File.WriteAllBytesAsync(path, await response.Content.ReadAsByteArrayAsync());
                return (true, path, null);
            }
            catch (Exception ex)
            {
                return (false, null, ex.Message);
            }
        }
    }

    /// <summary>J&amp;T Express: orders as clsDonHangUploadJT (address in the setting "strJTApi").</summary>
    public class clsJT : clsDonViVanChuyen
    {
        readonly clsThongSoJT thongSo;
        public static string DiaChiApi => Preferences.Get("strJTApi", "https://ylopenapi.jtexpress.vn/webopenplatformapi/api");

        public clsJT(clsTaiKhoanDayDon taiKhoanDayDon) : base(taiKhoanDayDon) => thongSo = taiKhoanDayDon.ThongSoJT ?? new clsThongSoJT();

        public (string, string) LayThongTinTaiKhoan() => (taiKhoan.Ten, $"{thongSo.MaShop} - {thongSo.TenNguoiGui} {thongSo.SDTGui}");

        public string KiemTraDonHangDuDieuKien(clsViewDonHang donHang)
        {
            var loi = KiemTraChung(donHang);
            if (loi != null) return loi;
            var (_, phuong, quan, tinh) = DiaChi(donHang);
            // J&T takes names at all three levels, so each must have a J&T name; district and
            // province are null-checked because they may be missing.
            if (string.IsNullOrEmpty(phuong.TenJT) || string.IsNullOrEmpty(quan?.TenJT) || string.IsNullOrEmpty(tinh?.TenJT))
                return "Địa phương chưa có tên J&T";
            return null;
        }

        public clsDonHangUploadJT ChuyenDonHangSangDonJT(clsViewDonHang donHang)
        {
            var (khach, phuong, quan, tinh) = DiaChi(donHang);
            // Also used for the item list, so an order without lines sends an empty list.
            var chiTiet = App.dt.LayDanhSachChiTietDonHang(donHang.Id) ?? new();
            // The COD picker: none, the order's total, the total plus the amount set, the amount set.
            double thuHo = thongSo.KieuTienThuHo switch { 0 => 0, 1 => donHang.TongTien, 2 => donHang.TongTien + (double)thongSo.SoTienThuHo, _ => (double)thongSo.SoTienThuHo };
            // Example for COD mode 2: total 200000 plus a set amount 30000 gives 230000, sent as
            // text with no decimals in codMoney and kept as a number in TongTienThuHo. Quantities
            // are truncated to int (1.5 becomes 1), and the shop code and password travel in the
            // body because J&T calls here use no header callback.
            return new clsDonHangUploadJT
            {
                customerCode = thongSo.MaShop,
                password = thongSo.MatKhau,
                txlogisticId = MaDonGui(donHang, thongSo.MaDonHangRieng),
                orderType = thongSo.LoaiDon,
                selfAddress = thongSo.XacMinhDiaChiTheo == 1 ? 0 : 1,
                serviceType = thongSo.KieuChuyenToiTram == 1 ? "1" : "6",
                payType = thongSo.HinhThucThanhToan == 0 ? "PP_PM" : (thongSo.HinhThucThanhToan == 1 ? "PP_CASH" : "CC_CASH"),
                goodsType = thongSo.LoaiHangHoa == 0 ? "bm000010" : "bm000001",
                deliveryType = thongSo.PhatHang,
                sender = new clsNguoiGuiJT { name = thongSo.TenNguoiGui, mobile = thongSo.SDTGui, address = thongSo.DiaChiGui, area = thongSo.PhuongXaGui, city = thongSo.QuanHuyenGui, prov = thongSo.TinhThanhGui },
                receiver = new clsNguoiNhanJT { name = khach.TenKhachHang, mobile = khach.SoDienThoai, address = khach.DiaChi, area = phuong.TenJT, city = quan.TenJT, prov = tinh.TenJT },
                items = chiTiet.Select(x => new clsHangHoaJT { itemname = x.TenMatHang, number = (int)x.SoLuong, itemvalue = x.ThanhTien }).ToList(),
                packageInfo = new clsThongTinDonHangJT { weight = thongSo.KhoiLuong, length = thongSo.ChieuDai, width = thongSo.ChieuRong, height = thongSo.ChieuCao },
                sendStartTime = thongSo.LayHangSomNhatLuc,
                sendEndTime = thongSo.LayHangTreNhatLuc,
                goodsValue = thongSo.CoKhaiGia == 1 ? (double)thongSo.SoTienBaoHiem : 0,
                codMoney = thuHo.ToString("0"),
                isInsured = thongSo.CoKhaiGia,
                remark = thongSo.GhiChu,
                TongTienThuHo = thuHo,
                idDonHang = donHang.Id,
            };
        }

        /// <summary>(success, tracking code, the shop's order code, message).</summary>
        public async Task<(bool, string, string, string)> DayDonJTAsync(clsDonHangUploadJT upload, string ghiChu)
        {
            try
            {
                // The reply is mapped onto a typed result; an empty body yields an object with
                // null fields, which then counts as failure.
                var kq = (await GuiAsync(DiaChiApi + "/order/addOrder", upload)).ToObject<clsKetQuaTaoDonJT>();
                // Success is code "1" as text; the shop's order code comes from the reply, or from
                // the request when the reply lacks it.
                return kq.code == "1" ? (true, kq.data?.billCode, kq.data?.txlogisticId ?? upload.txlogisticId, kq.msg) : (false, null, null, kq.msg);
            }
            catch (Exception ex)
            {
                return (false, null, null, ex.Message);
            }
        }

        /// <summary>
        /// Cancelling needs both the code the shop sent (txlogisticId) and the tracking code, plus
        /// a reason, with the credentials again in the body.
        /// </summary>
        public async Task<(bool, string)> HuyDonDaDay(string maKhachHang, string maVanDon, string lyDo)
        {
            try
            {
                var kq = await GuiAsync(DiaChiApi + "/order/cancelOrder", new { customerCode = thongSo.MaShop, password = thongSo.MatKhau, txlogisticId = maKhachHang, billCode = maVanDon, reason = lyDo });
                return ((string)kq["code"] == "1", (string)kq["msg"]);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }
    }

    /// <summary>
    /// Property names are lower-case because they are serialised as the J&amp;T field names.
    /// </summary>
    public class clsNguoiGuiJT
    {
        public string name { get; set; }
        public string mobile { get; set; }
        public string address { get; set; }
        public string area { get; set; }
        public string city { get; set; }
        public string prov { get; set; }
        /// <summary>
        /// Only name, phone and address are required; area, city and province are not checked here.
        /// </summary>
        public bool KiemTraDieuKienUp() => !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(mobile) && !string.IsNullOrEmpty(address);
    }

    /// <summary>
    /// Has the same shape and check as the sender.
    /// </summary>
    public class clsNguoiNhanJT : clsNguoiGuiJT { }

    public class clsHangHoaJT
    {
        public string itemname { get; set; }
        public int number { get; set; }
        public double itemvalue { get; set; }
        /// <summary>
        /// A line quantity of 0.5 truncates to 0 during mapping and fails this check.
        /// </summary>
        public bool KiemTraDieuKienUp() => !string.IsNullOrEmpty(itemname) && number > 0;
    }

    /// <summary>
    /// Package size and weight, copied from the account's parameters and not from the order.
    /// </summary>
    public class clsThongTinDonHangJT
    {
        public decimal weight { get; set; }
        public decimal length { get; set; }
        public decimal width { get; set; }
        public decimal height { get; set; }
    }
}
