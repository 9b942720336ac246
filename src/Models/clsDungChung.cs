using System.Text;
using SkiaSharp;

namespace FacebookLivePrinter.Models
{
    /// <summary>
    /// Shared text helpers and the tickets sent to the network thermal printer (App.IPMayIn,
    /// App.PortMayIn): a comment, a person's comments in one group, and the carriers' labels.
    /// A ticket follows the print formats App.lstDinhDangIn, as text (ESC/POS) or as an image
    /// (App.InTheoAnh).
    /// </summary>
    public static class clsDungChung
    {
        const byte ESC = 27, GS = 29;

        public static string KhongBoDauHoacBoDau(bool boDau, string chuoi) => boDau ? RemoveVietnameseSigns(chuoi) : chuoi;

        static readonly System.Text.RegularExpressions.Regex DauKetHop = new(@"\p{IsCombiningDiacriticalMarks}+");

        /// <summary>The text without its Vietnamese accents, case kept; null or empty gives "".</summary>
        public static string RemoveVietnameseSigns(string chuoi)
        {
            if (string.IsNullOrEmpty(chuoi)) return "";
            // FormD splits each accented letter into base letter plus combining marks, so the
            // regex can drop the marks.
            var temp = chuoi.Normalize(NormalizationForm.FormD);
            // đ and Đ are separate letters, not base plus mark, so normalization leaves them and
            // they are mapped by hand.
            return DauKetHop.Replace(temp, string.Empty).Replace('đ', 'd').Replace('Đ', 'D');
        }

        // TCVN3 (ABC), the single-byte Vietnamese encoding of code pages 30, 31 and 52: each letter below
        // is written as the character at the same place in the second string. Upper-case accented
        // letters share the lower-case codes.
        const string Unicode = "àáảãạăằắẳẵặâầấẩẫậđèéẻẽẹêềếểễệìíỉĩịòóỏõọôồốổỗộơờớởỡợùúủũụưừứửữựỳýỷỹỵĂÂĐÊÔƠƯ";
        const string TCVN3 = "µ¸¶·¹¨»¾¼½Æ©ÇÊÈÉË®ÌÐÎÏÑªÒÕÓÔÖ×ÝØÜÞßãáâä«åèæçé¬êíëìîïóñòôõøö÷ùúýûüþ¡¢§£¤¥¦";

        public static string ConvertUnicodeToTCVN3(string chuoi)
        {
            if (string.IsNullOrEmpty(chuoi)) return chuoi ?? "";
            var sb = new StringBuilder();
            foreach (char c in chuoi.Normalize(NormalizationForm.FormC))
            {
                int i = Unicode.IndexOf(c);
                if (i < 0) i = Unicode.IndexOf(char.ToLower(c));
                sb.Append(i >= 0 ? TCVN3[i] : c);
            }
            return sb.ToString();
        }

        /// <summary>The text as the printer's code page expects it.</summary>
        static string ChuanBiChu(string chuoi)
        {
            if (App.BoDauKhiIn) return RemoveVietnameseSigns(chuoi);
            if (App.ChuyenSangTCVN3 || App.CodePage == 30 || App.CodePage == 31 || App.CodePage == 52) return ConvertUnicodeToTCVN3(chuoi);
            return chuoi;
        }

        /// <summary>The phone network of a Vietnamese mobile number, from its prefix.</summary>
        static string NhaMang(string soDienThoai)
        {
            if (string.IsNullOrEmpty(soDienThoai) || soDienThoai.Length < 3) return "";
            string dau = soDienThoai.Substring(0, 3);
            if ("086 096 097 098 032 033 034 035 036 037 038 039".Contains(dau)) return "Viettel";
            if ("089 090 093 070 079 077 076 078".Contains(dau)) return "Mobifone";
            if ("088 091 094 083 084 085 081 082".Contains(dau)) return "Vinaphone";
            if ("092 056 058".Contains(dau)) return "Vietnamobile";
            return "";
        }

        /// <summary>The text of one print content code for a comment; null when there is nothing to print.</summary>
        static string NoiDung(int maNoiDungIn, clsViewBinhLuan bl) => maNoiDungIn switch
        {
            1 => $"Live {bl.SoLanLivestream} - {bl.TaiKhoanLanLivestream}",
            2 => bl.SoKhachHang?.ToString(),
            3 => bl.TenKhachHang,
            4 => bl.SoDienThoaiKhachHang,
            5 => string.Join(", ", new[] { bl.DiaChiKhachHang, bl.TenPhuongXaKhachHang }.Where(s => !string.IsNullOrEmpty(s))),
            6 => bl.TenNguoiBinhLuan,
            7 => bl.NickNguoiBinhLuan,
            8 => bl.NoiDungBinhLuan,
            9 => bl.MaHangBatDuoc,
            10 => bl.SoDienThoaiBatDuoc,
            11 => bl.BinhLuanLuc.ToString("dd/MM/yyyy HH:mm:ss"),
            12 => DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"),
            13 => AppInfo.Current.Name,
            14 => NhaMang(bl.SoDienThoaiBatDuoc ?? bl.SoDienThoaiKhachHang),
            15 => bl.TongSoChot.ToString(),
            16 => App.GhiChuRiengMauIn,
            17 => bl.GhiChu,
            _ => null,
        };

        /// <summary>A line of a ticket with the style of its print format.</summary>
        internal record DongIn(string Chu, int SizeChu, int CanhChu, bool InDam, bool InNghieng, bool GachChan, int SizeChuInAnh);

        static List<DongIn> TaoDong(clsViewBinhLuan bl)
        {
            var lst = new List<DongIn>();
            foreach (var dd in (App.lstDinhDangIn ?? new()).Where(x => x.CoIn).OrderBy(x => x.SoThuTu))
            {
                string chu = NoiDung(dd.MaNoiDungIn, bl);
                if (!string.IsNullOrEmpty(chu))
                    lst.Add(new DongIn(chu, dd.SizeChu, dd.CanhChu, dd.InDam, dd.InNghieng, dd.GachChan, dd.SizeChuInAnh));
            }
            return lst;
        }

        static byte[] MaHoa(string chu)
            => ChuanBiChu(chu).Select(c => c < 256 ? (byte)c : (byte)'?').ToArray();

        /// <summary>ESC/POS text: code page, then each line with its size, alignment and emphasis.</summary>
        static byte[] TaoLenhChu(IEnumerable<DongIn> dongs)
        {
            var ms = new MemoryStream();
            void Ghi(params byte[] b) => ms.Write(b);
            Ghi(ESCPOSCommands.INIT);
            Ghi(ESC, (byte)'t', (byte)App.CodePage);
            foreach (var d in dongs)
            {
                byte kieu = d.SizeChu switch { 0 => 1, 2 => 0x20, 3 => 0x10, 4 => 0x30, _ => 0 };
                Ghi(ESC, (byte)'!', kieu);
                Ghi(ESC, (byte)'a', (byte)Math.Clamp(d.CanhChu, 0, 2));
                Ghi(ESC, (byte)'E', (byte)(d.InDam ? 1 : 0));
                Ghi(ESC, (byte)'-', (byte)(d.GachChan ? 1 : 0));
                Ghi(MaHoa(d.Chu));
                Ghi(ESCPOSCommands.LF);
            }
            Ghi(ESC, (byte)'!', 0);
            for (int i = 0; i < App.SoDongChenCuoiKhiIn; i++) Ghi(ESCPOSCommands.LF);
            Ghi(ESCPOSCommands.CUT_FULL);
            return ms.ToArray();
        }

        /// <summary>The lines drawn one under the other, as one raster image job.</summary>
        static byte[] TaoLenhAnh(IEnumerable<DongIn> dongs)
        {
            int rong = App.MaxWidthImage > 0 ? App.MaxWidthImage : 384;
            var anhs = dongs.Select(d => ThermalPrinter.CreateTextImage(d.Chu, rong, d.SizeChuInAnh, d.InDam, d.InNghieng)).ToList();
            try
            {
                int cao = Math.Max(1, anhs.Sum(a => a.Height + App.GianCachHaiDong));
                using var anh = new SKBitmap(rong, cao);
                using (var canvas = new SKCanvas(anh))
                {
                    canvas.Clear(SKColors.White);
                    int y = 0;
                    foreach (var a in anhs) { canvas.DrawBitmap(a, 0, y); y += a.Height + App.GianCachHaiDong; }
                }
                return ThermalPrinter.CreateImagePrintData(anh);
            }
            finally
            {
                anhs.ForEach(a => a.Dispose());
            }
        }

        /// <summary>Sends a job to the printer; returns null when it was printed, else the error.</summary>
        internal static string Gui(List<DongIn> dongs, bool inAnh)
        {
            try
            {
                byte[] lenh = inAnh ? TaoLenhAnh(dongs) : TaoLenhChu(dongs);
                int port = int.TryParse(App.PortMayIn, out var p) ? p : 9100;
                bool daIn = Task.Run(() => ThermalPrinter.PrintAsync(lenh, App.IPMayIn, port)).GetAwaiter().GetResult();
                return daIn ? null : mdlGlobals.DaNgonNgu["GapLoi"].ToString();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>Prints the ticket of one comment; returns null when it was printed, else the error.</summary>
        public static string InBinhLuan(clsViewBinhLuan binhLuan)
        {
            if (binhLuan == null) return "null";
            return Gui(TaoDong(binhLuan), App.InTheoAnh);
        }

        /// <summary>
        /// One ticket for one person: the group print formats (the *Nhom fields) for the person's
        /// details, then each of the comments, with "soTo/tongTo" when the group spans several tickets.
        /// </summary>
        public static string InBinhLuanTheoNhomMotNguoi(clsNick nick, List<clsViewBinhLuan> lstBinhLuan, List<int> lstIdLanLivestream, int soTo, int tongTo, bool inAnh)
        {
            if (lstBinhLuan == null || lstBinhLuan.Count == 0) return "null";
            var dau = lstBinhLuan[0];
            var dongs = new List<DongIn>();
            foreach (var dd in (App.lstDinhDangIn ?? new()).Where(x => x.CoInNhom).OrderBy(x => x.SoThuTu))
            {
                if (dd.MaNoiDungInNhom is 8 or 9 or 10 or 11 or 17 || dd.MaNoiDungIn is 8 or 9 or 10 or 11 or 17) continue;
                string chu = NoiDung(dd.MaNoiDungInNhom == 0 ? dd.MaNoiDungIn : dd.MaNoiDungInNhom, dau);
                if (!string.IsNullOrEmpty(chu))
                    dongs.Add(new DongIn(chu, dd.SizeChuNhom, dd.CanhChuNhom, dd.InDamNhom, dd.InNghiengNhom, dd.GachChanNhom, dd.SizeChuInAnhNhom));
            }
            if (tongTo > 1) dongs.Add(new DongIn($"{soTo}/{tongTo}", 1, 1, true, false, false, 20));
            foreach (var bl in lstBinhLuan)
            {
                string dong = $"{bl.BinhLuanLuc:HH:mm} {bl.NoiDungBinhLuan}";
                if (!string.IsNullOrEmpty(bl.GhiChu)) dong += $" ({bl.GhiChu})";
                dongs.Add(new DongIn(dong, 1, 0, bl.SoChot != null, false, false, 20));
            }
            dongs.Add(new DongIn($"{lstBinhLuan.Count} / {lstBinhLuan.Count(x => x.SoChot != null)}", 1, 2, true, false, false, 20));
            return Gui(dongs, inAnh);
        }

        /// <summary>The lines of a comment's ticket as labels, for the preview page.</summary>
        public static List<View> TaoMauIn(clsViewBinhLuan binhLuan) => TaoMauIn(TaoDong(binhLuan));

        /// <summary>The lines of a ticket as labels, for the previews.</summary>
        internal static List<View> TaoMauIn(IEnumerable<DongIn> dongs)
        {
            return dongs.Select(d => (View)new Label
            {
                Text = d.Chu,
                FontSize = App.InTheoAnh ? d.SizeChuInAnh : d.SizeChu switch { 0 => 12, 1 => 14, _ => 24 },
                FontAttributes = (d.InDam ? FontAttributes.Bold : FontAttributes.None) | (d.InNghieng ? FontAttributes.Italic : FontAttributes.None),
                TextDecorations = d.GachChan ? TextDecorations.Underline : TextDecorations.None,
                HorizontalTextAlignment = d.CanhChu switch { 1 => TextAlignment.Center, 2 => TextAlignment.End, _ => TextAlignment.Start },
            }).ToList();
        }

        /// <summary>A carrier's label: tracking code, order, receiver, cash on delivery and goods.</summary>
        static string InPhieu(string donVi, clsViewDonHang donHang)
        {
            if (donHang == null) return "null";
            if (string.IsNullOrEmpty(donHang.MaVanDon)) return mdlGlobals.DaNgonNgu["MaVanDonHaiCham"].ToString();
            var chiTiet = App.dt.LayDanhSachChiTietDonHang(donHang.Id) ?? new();
            var dongs = new List<DongIn>
            {
                new(donVi, 4, 1, true, false, false, 40),
                new(donHang.MaVanDon, 4, 1, true, false, false, 40),
                new(donHang.MaDonHang + " - " + donHang.NgayTao.ToString("dd/MM/yyyy HH:mm"), 1, 1, false, false, false, 20),
                new(donHang.TenKhachHang, 2, 0, true, false, false, 30),
                new(donHang.SoDienThoaiKhachHang, 2, 0, true, false, false, 30),
                new(donHang.DiaChiKhachHang, 1, 0, false, false, false, 20),
            };
            dongs.AddRange(chiTiet.Select(x => new DongIn($"{x.SoLuong:0.##} x {x.TenMatHang}", 1, 0, false, false, false, 20)));
            dongs.Add(new DongIn($"COD: {donHang.TongTien:N0}", 4, 2, true, false, false, 40));
            return Gui(dongs, App.InTheoAnh);
        }

        public static string InPhieuGHN(clsViewDonHang donHang) => InPhieu("GHN", donHang);

        public static string InPhieuBEST(clsViewDonHang donHang) => InPhieu("BEST", donHang);

        public static string InPhieuJT(clsViewDonHang donHang) => InPhieu("J&T", donHang);
    }
}
