/*
 * Holds four order pages: a popup that asks for a note, an order editor, a receipt page, and a
 * barcode-scanning page. The receipt page and its static PrintOrderFromExternal both print from
 * TaoDong, which reloads the order from App.dt on each call. The scanning page loads its action
 * settings from Preferences into tacVu. The settings page sends back new settings through
 * CaiDatDaThayDoi, and LuuCaiDat stores them in both places. Each code, typed or scanned, goes
 * through XuLyMaVach, which can change the status, push the order to a carrier and print a label,
 * then logs one summary line.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.NghiepVu.DayDon;
using FacebookLivePrinter.Pages.ThemSuaXoa.ChiTietDonHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.ChiTietTangGiamDonHang;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.NghiepVu
{
    /// <summary>The note typed when a comment is closed; the recent notes are offered as choices.</summary>
    public class PopupNhapGhiChuBinhLuan : Popup<string>
    {
        public PopupNhapGhiChuBinhLuan()
        {
            var txtGhiChu = new Entry { Placeholder = NgonNgu.NhapGhiChu };
            var btnDongY = new Button { Text = NgonNgu.Luu };
            btnDongY.Clicked += async (s, e) =>
            {
                // A blank or whitespace-only entry becomes empty, or null when the Entry has no
                // text; the popup still closes with that value, but it is not stored as a recent
                // note.
                string ghiChu = txtGhiChu.Text?.Trim();
                if (!string.IsNullOrEmpty(ghiChu)) App.LuuGhiChuGanDay(ghiChu);
                await CloseAsync(ghiChu);
            };
            var pnlGanDay = new VerticalStackLayout { Spacing = 2 };
            // Each recent note becomes a button that only fills the entry, so the user can still
            // edit it before saving.
            foreach (var ghiChu in App.LayDanhSachGhiChuGanDay(10))
            {
                var btn = new Button { Text = ghiChu, Style = Application.Current!.Resources["StyleTrongSuot"] as Style };
                // The foreach variable is fresh on each pass, so each button fills in its own
                // note, not the last one.
                btn.Clicked += (s, e) => txtGhiChu.Text = ghiChu;
                pnlGanDay.Add(btn);
            }
            WidthRequest = 300;
            BackgroundColor = Colors.White;
            Content = new VerticalStackLayout { Padding = 10, Spacing = 5, Children = { new Label { Text = NgonNgu.NhapGhiChu, FontAttributes = FontAttributes.Bold }, txtGhiChu, pnlGanDay, btnDongY } };
        }
    }
}

namespace FacebookLivePrinter.Pages.ThemSuaXoa.DonHang
{
    /// <summary>Edits an order: status, discounts and notes, and opens its lines and its charges.</summary>
    public class PageSuaDonHang : PageBieuMau
    {
        /// <summary>Raised with the saved order, before the page closes.</summary>
        public event EventHandler<clsDonHang> SuaDonHang;
        readonly clsDonHang donHang;
        readonly Picker pickerTrangThai;
        readonly Entry txtChietKhauPhanTram, txtGiamTien, txtGhiChu, txtGhiChuGiaoHang;

        /// <summary>
        /// The order is read once by id and then edited in place; Luu writes that same object back.
        /// </summary>
        public PageSuaDonHang(int idDonHang) : base(NgonNgu.SuaDonHang)
        {
            donHang = App.dt.LayDonHang(idDonHang);
            pnlMain.Add(new Label { Text = "#" + donHang.MaDonHang, FontAttributes = FontAttributes.Bold, FontSize = 18 });
            // Preselects the status whose id matches the order's current status.
            pickerTrangThai = OChon(NgonNgu.TrangThaiDonHang, App.lstTrangThaiDonHang, x => x.id == donHang.IdTrangThaiDonHang, nameof(clsTrangThaiDonHang.TenTrangThaiDonHang));
            txtChietKhauPhanTram = ONhap(NgonNgu.ChietKhauPhanTram, donHang.ChietKhauPhanTram, true);
            txtGiamTien = ONhap(NgonNgu.ChietKhauTien, donHang.GiamTien, true);
            txtGhiChu = ONhap(NgonNgu.GhiChu, donHang.GhiChu);
            txtGhiChuGiaoHang = ONhap(NgonNgu.GhiChuGiaoHang, donHang.GhiChuGiaoHang);
            var btnChiTiet = new Button { Text = NgonNgu.ChiTietDonHang };
            // The lines and charges pages get the same order object this page edits.
            btnChiTiet.Clicked += (s, e) => Navigation.PushAsync(new PageQuanLyChiTietDonHang(donHang));
            var btnTangGiam = new Button { Text = NgonNgu.TangGiam };
            btnTangGiam.Clicked += (s, e) => Navigation.PushAsync(new PageQuanLyChiTietTangGiamDonHang(donHang));
            pnlMain.Add(new HorizontalStackLayout { Spacing = 5, Children = { btnChiTiet, btnTangGiam } });
        }

        protected override async Task Luu()
        {
            // Checked before any field is set, so a discount of 120 or -5 stops the save with the
            // order object still unchanged.
            if (So(txtChietKhauPhanTram) is < 0 or > 100) { await BaoLoi("ChietKhauKhongHopLe"); return; }
            // With no status selected, the order keeps the status it had.
            if (pickerTrangThai.SelectedItem is clsTrangThaiDonHang tt) donHang.IdTrangThaiDonHang = tt.id;
            donHang.ChietKhauPhanTram = So(txtChietKhauPhanTram);
            donHang.GiamTien = So(txtGiamTien);
            donHang.GhiChu = txtGhiChu.Text;
            donHang.GhiChuGiaoHang = txtGhiChuGiaoHang.Text;
            // The edit time is stamped just before the order is written back.
            donHang.LanSuaCuoi = DateTime.Now;
            App.dt.CapNhatDonHang(donHang);
            // Raised before PopAsync, so listeners get the saved order while this page is still on
            // the stack.
            SuaDonHang?.Invoke(this, donHang);
            await Navigation.PopAsync();
        }
    }
}

namespace FacebookLivePrinter.Pages.NghiepVu.BanHang
{
    /// <summary>
    /// An order's receipt: shown as it prints, printed on the thermal printer with the print
    /// button (at once when inNgay is set).
    /// </summary>
    public class PageInDonHang : ContentPage
    {
        readonly int idDonHang;

        /// <summary>
        /// Only the id is kept, so each print calls TaoDong again and reads the order's current
        /// data from the database.
        /// </summary>
        public PageInDonHang(clsDonHang donHang, bool inNgay)
        {
            idDonHang = donHang.id;
            Title = NgonNgu.InDonHang;
            var mnCaiDat = new ToolbarItem { Text = NgonNgu.CaiDatThongSo };
            mnCaiDat.Clicked += (s, e) => Navigation.PushAsync(new PageCaiDatThongSoDonHang());
            ToolbarItems.Add(mnCaiDat);
            var pnl = new VerticalStackLayout { Padding = 10, Spacing = 2 };
            // The preview is built from the same lines that In sends to the printer, so what is
            // shown matches what prints, as of the time the page was built.
            foreach (var v in clsDungChung.TaoMauIn(TaoDong(idDonHang)))
                pnl.Add(v);
            var btnIn = new Button { Text = NgonNgu.InDonHang };
            btnIn.Clicked += async (s, e) => await In();
            pnl.Add(btnIn);
            Content = new ScrollView { Content = pnl };
            // With inNgay the page prints once after it loads; the button can still print again.
            if (inNgay) Loaded += async (s, e) => await In();
        }

        async Task In()
        {
            // A null result means the print worked; then the toast shows the printed message
            // followed by App.IPMayIn, otherwise it shows the error text.
            string loi = await PrintOrderFromExternal(idDonHang);
            await Toast.Make(loi ?? mdlGlobals.DaNgonNgu["DaInMauInThuToiMayIn"].ToString() + App.IPMayIn).Show();
        }

        /// <summary>
        /// The receipt's lines: the shop header and the reminders set on PageCaiDatThongSoDonHang,
        /// the order, customer, items (with their codes when CoInKemMaMatHang), charges and total.
        /// </summary>
        static List<clsDungChung.DongIn> TaoDong(int idDonHang)
        {
            var dh = App.dt.LayChiTietDonHang(idDonHang);
            var dongs = new List<clsDungChung.DongIn>();
            // Null or empty text adds no line, so a customer with no phone or address, or a blank
            // setting, leaves no gap on the receipt.
            void Them(string chu, bool dam = false, int canh = 0, int size = 1) { if (!string.IsNullOrEmpty(chu)) dongs.Add(new(chu, size, canh, dam, false, false, size > 1 ? 30 : 20)); }
            // An order that cannot be found gives an empty list, so nothing is shown or sent.
            if (dh == null) return dongs;
            // The shop texts come from Preferences and fall back to the given defaults until set
            // on the settings page.
            Them(Preferences.Get("TenShop", "TÊN CỬA HÀNG CỦA BẠN"), true, 1, 2);
            Them(Preferences.Get("ThongTinShop1", "Địa chỉ"), false, 1);
            Them(Preferences.Get("ThongTinShop2", "Thông tin liên hệ"), false, 1);
            Them(Preferences.Get("TenPhieu", "ĐƠN HÀNG"), true, 1, 2);
            Them(dh.MaDonHang, true, 1, 4);
            Them(dh.NgayTao.ToString("dd/MM/yyyy HH:mm"), false, 1);
            Them(dh.TenKhachHang, true);
            Them(dh.SoDienThoaiKhachHang);
            Them(dh.DiaChiKhachHang);
            foreach (var ct in App.dt.LayDanhSachChiTietDonHang(idDonHang) ?? new())
                Them($"{(App.CoInKemMaMatHang ? ct.MaMatHang + " " : "")}{ct.TenMatHang}: {ct.SoLuong:0.##} x {ct.DonGia:N0} = {ct.ThanhTien:N0}");
            foreach (var tg in App.dt.LayDanhSachChiTietTangGiamDonHang(idDonHang) ?? new())
                Them($"{tg.TenKhoangTangGiam}: {(tg.isCongTien ? "+" : "-")}{tg.SoTien:N0}");
            // The total is bold and uses size 2 and alignment 2, unlike the centred headers, which
            // use alignment 1.
            Them($"{NgonNgu.TongTienHaiCham} {dh.TongTien:N0}", true, 2, 2);
            Them(dh.GhiChu);
            Them(Preferences.Get("GhiChuNhacNho1", "Kiểm tra hàng trước khi nhận"), false, 1);
            Them(Preferences.Get("GhiChuNhacNho2", "Cảm ơn quý khách đã mua hàng"), false, 1);
            return dongs;
        }

        /// <summary>Prints an order's receipt; returns null when it was printed, else the error.</summary>
        public static Task<string> PrintOrderFromExternal(int idDonHang)
            => Task.Run(() => clsDungChung.Gui(TaoDong(idDonHang), App.InTheoAnh));
    }

    /// <summary>
    /// Scans orders' barcodes (the order id) and does to each what PageTacVuKhiQuetMaVachDonHang
    /// set: change its status, push it to a carrier, print its label.
    /// </summary>
    public class PageQuetMaVachDonHang : ContentPage
    {
        /// <summary>
        /// The numeric keyboard matches the parse in XuLyMaVach, which takes only an integer order
        /// id.
        /// </summary>
        readonly Entry txtMaDonHang = new() { Placeholder = NgonNgu.TienToTimKiemMaVach, Keyboard = Keyboard.Numeric };
        readonly VerticalStackLayout pnlKetQua = new() { Spacing = 2 };
        /// <summary>
        /// Each key and default here must match the keys LuuCaiDat writes, or saved settings would
        /// not come back on the next visit.
        /// </summary>
        TacVuKhiQuetEventArgs tacVu = new()
        {
            CoChuyenTrangThai = Preferences.Get("QuetMa_CoChuyenTrangThai", false),
            IdTrangThaiDich = Preferences.Get("QuetMa_IdTrangThaiDich", 0),
            CoDayDon = Preferences.Get("QuetMa_CoDayDon", false),
            ChiDayKhiChuaDayTruocDo = Preferences.Get("QuetMa_ChiDayKhiChuaDayTruocDo", true),
            IdDonViGiaoHang = Preferences.Get("QuetMa_IdDonViGiaoHang", 0),
            IdTaiKhoanDayDon = Preferences.Get("QuetMa_IdTaiKhoanDayDon", 0),
            CoInPhieuGiaoHang = Preferences.Get("QuetMa_CoInPhieuGiaoHang", false),
            NoiDuoiMaDonHang = Preferences.Get("QuetMa_NoiDuoiMaDonHang", ""),
        };

        public PageQuetMaVachDonHang()
        {
            Title = "Quét mã vạch đơn hàng";
            var mnCaiDat = new ToolbarItem { Text = NgonNgu.CaiDat };
            mnCaiDat.Clicked += async (s, e) =>
            {
                // The settings page starts from the values now in use.
                var page = new PageTacVuKhiQuetMaVachDonHang(tacVu.CoChuyenTrangThai, tacVu.IdTrangThaiDich, tacVu.CoDayDon, tacVu.ChiDayKhiChuaDayTruocDo, tacVu.IdDonViGiaoHang, tacVu.IdTaiKhoanDayDon, tacVu.CoInPhieuGiaoHang, tacVu.NoiDuoiMaDonHang);
                page.CaiDatDaThayDoi += (s2, moi) => LuuCaiDat(moi);
                await Navigation.PushAsync(page);
            };
            ToolbarItems.Add(mnCaiDat);
            var btnQuet = new Button { Text = "Quét" };
            btnQuet.Clicked += async (s, e) =>
            {
                var page = new PageScanBarCode();
                // Every code the scanner page reports goes through the same handler as a code
                // typed into the box.
                page.MaVachDaQuet += async (s2, ma) => await XuLyMaVach(ma);
                await Navigation.PushAsync(page);
            };
            txtMaDonHang.Completed += async (s, e) => await XuLyMaVach(txtMaDonHang.Text);
            Content = new ScrollView { Content = new VerticalStackLayout { Padding = 10, Spacing = 5, Children = { btnQuet, txtMaDonHang, pnlKetQua } } };
        }

        void LuuCaiDat(TacVuKhiQuetEventArgs moi)
        {
            // The new settings apply to the next scan at once and are also kept for later
            // sessions.
            tacVu = moi;
            Preferences.Set("QuetMa_CoChuyenTrangThai", moi.CoChuyenTrangThai);
            Preferences.Set("QuetMa_IdTrangThaiDich", moi.IdTrangThaiDich);
            Preferences.Set("QuetMa_CoDayDon", moi.CoDayDon);
            Preferences.Set("QuetMa_ChiDayKhiChuaDayTruocDo", moi.ChiDayKhiChuaDayTruocDo);
            Preferences.Set("QuetMa_IdDonViGiaoHang", moi.IdDonViGiaoHang);
            Preferences.Set("QuetMa_IdTaiKhoanDayDon", moi.IdTaiKhoanDayDon);
            Preferences.Set("QuetMa_CoInPhieuGiaoHang", moi.CoInPhieuGiaoHang);
            Preferences.Set("QuetMa_NoiDuoiMaDonHang", moi.NoiDuoiMaDonHang ?? "");
        }

        /// <summary>
        /// Inserting at index 0 puts the newest result at the top of the log.
        /// </summary>
        void Ghi(string noiDung, Color mau) => pnlKetQua.Insert(0, new Label { Text = noiDung, TextColor = mau });

        /// <summary>Finds the order of a scanned code and does the set actions; returns what was done.</summary>
        public async Task<string> XuLyMaVach(string ma)
        {
            // The box is cleared first, so the next scan or typed code starts empty even when this
            // one fails.
            txtMaDonHang.Text = "";
            // Input that is not an integer, or an id with no order, logs a red line and returns
            // null; no action is run.
            if (!int.TryParse(ma?.Trim(), out int id) || App.dt.LayChiTietDonHang(id) is not clsViewDonHang dh)
            {
                Ghi($"{ma}: {mdlGlobals.DaNgonNgu["DuLieuSai"]}", Colors.Red);
                return null;
            }
            var ketQua = new List<string> { dh.MaDonHang };
            // A status change needs both the switch on and a target id above zero; the default id
            // of 0 turns it off.
            if (tacVu.CoChuyenTrangThai && tacVu.IdTrangThaiDich > 0)
            {
                dh.IdTrangThaiDonHang = tacVu.IdTrangThaiDich;
                App.dt.CapNhatDonHang(dh.ToDonHang());
                ketQua.Add(App.dt.LayTrangThaiDonHang(tacVu.IdTrangThaiDich)?.TenTrangThaiDonHang);
            }
            // The order's own carrier wins; the setting is used only when the order has none, so
            // an order on carrier 2 with the setting on 5 uses 2.
            var donVi = App.dt.LayDonViGiaoHang(dh.IdDonViGiaoHang ?? tacVu.IdDonViGiaoHang);
            // With ChiDayKhiChuaDayTruocDo set, an order already pushed (DaDay) is skipped. A
            // missing carrier or account also skips the push without logging anything.
            if (tacVu.CoDayDon && !(tacVu.ChiDayKhiChuaDayTruocDo && dh.DaDay) && donVi != null && App.dt.LayTaiKhoanDayDon(tacVu.IdTaiKhoanDayDon) is clsTaiKhoanDayDon tk)
            {
                (bool thanhCong, string maVanDon, string maLienKet, string loi) kq = (false, null, null, donVi.TenRutGon);
                // kq starts as failed, with the carrier's short name as its error. So for a name
                // the switch does not list, that name is what gets logged.
                clsDonViVanChuyen vanChuyen = null;
                switch (donVi.TenRutGon)
                {
                    case "GHN":
                        var ghn = new clsGHN(tk);
                        (vanChuyen, kq) = (ghn, await ghn.DayDonGHNAsync(ghn.ChuyenDonHangSangDonGHN(dh)));
                        break;
                    case "BEST":
                        var best = new clsBest(tk);
                        var kqBest = await best.DayDonBestAsync(best.ChuyenDonHangSangDonBest(dh), "");
                        (vanChuyen, kq) = (best, (kqBest.maKetQua, kqBest.maVanDon, dh.MaDonHang, kqBest.loi));
                        break;
                    case "JT":
                        var jt = new clsJT(tk);
                        (vanChuyen, kq) = (jt, await jt.DayDonJTAsync(jt.ChuyenDonHangSangDonJT(dh), ""));
                        break;
                }
                // Only a successful push writes the tracking data back to the order, through the
                // carrier object that made it.
                if (kq.thanhCong) vanChuyen.CapNhatDonHangSauKhiDay(dh, kq.maVanDon, kq.maLienKet, null);
                ketQua.Add(kq.thanhCong ? kq.maVanDon : kq.loi);
            }
            if (tacVu.CoInPhieuGiaoHang && donVi != null)
            {
                // Any short name other than GHN or BEST prints the JT label.
                string loiIn = donVi.TenRutGon switch { "GHN" => clsDungChung.InPhieuGHN(dh), "BEST" => clsDungChung.InPhieuBEST(dh), _ => clsDungChung.InPhieuJT(dh) };
                ketQua.Add(loiIn ?? NgonNgu.InDonHang);
            }
            // Empty parts are dropped. A full run logs "order code | status name | tracking number
            // or error | print result", and the same text is returned.
            string dong = string.Join(" | ", ketQua.Where(x => !string.IsNullOrEmpty(x)));
            Ghi(dong, Colors.Green);
            return dong;
        }
    }
}
