/*
 * Holds a mutable set of decimals, ints and strings with defaults, plus one read-only property
 * computed from four address strings. Nothing here validates the values or keeps the parts
 * consistent with each other.
 */
namespace FacebookLivePrinter.Models
{
    public class clsThongSoJT
    {
        public string MaShop { get; set; } = "";
        public string MatKhau { get; set; } = "";
        public int LoaiDon { get; set; } = 1;
        public int MaDonHangRieng { get; set; }
        public int XacMinhDiaChiTheo { get; set; } = 1;
        public int KieuChuyenToiTram { get; set; } = 1;
        public int GoiCuoc { get; set; }
        public int HinhThucThanhToan { get; set; } = 1;
        public int PhatHang { get; set; } = 1;
        public int LoaiHangHoa { get; set; }
        public int CoKhaiGia { get; set; }
        public int KieuGiaTriHangHoa { get; set; }
        /// <summary>
        /// Starts at 0.02, and SoTienBaoHiem and SoTienThuHo start at 1000, so a new instance has
        /// non-zero values in these three decimals.
        /// </summary>
        public decimal KhoiLuong { get; set; } = 0.02M;
        public decimal ChieuCao { get; set; }
        public decimal ChieuRong { get; set; }
        public decimal ChieuDai { get; set; }
        public decimal KhoiLuongTheTich { get; set; }
        public int IdPhuongGui { get; set; }
        public decimal SoTienBaoHiem { get; set; } = 1000M;
        public string TenNguoiGui { get; set; } = "";
        public string SDTGui { get; set; } = "";
        public string DiaChiGui { get; set; } = "";
        public string PhuongXaGui { get; set; } = "";
        public string MaPhuongXaGui { get; set; } = "";
        public string QuanHuyenGui { get; set; } = "";
        public string TinhThanhGui { get; set; } = "";
        /// <summary>
        /// Rebuilt on every read with no trimming or empty checks: with DiaChiGui "A", PhuongXaGui
        /// "B" and the other two empty, it returns "A, B, , ".
        /// </summary>
        public string DiaChiGuiDayDu
        {
            get
            {
                return $"{DiaChiGui}, {PhuongXaGui}, {QuanHuyenGui}, {TinhThanhGui}";
            }
        }
        /// <summary>
        /// Starts with a fixed non-empty text rather than an empty string.
        /// </summary>
        public string LyDoHuyDon { get; set; } = "Nhập sai thông tin";
        public bool AnSDTGui { get; set; }
        public bool AnSDTNhan { get; set; }
        public int KieuTienThuHo { get; set; }
        public decimal SoTienThuHo { get; set; } = 1000M;
        public string GhiChu { get; set; } = "";
        public int PhuongThucVanChuyen { get; set; }
        /// <summary>
        /// Both are plain strings, so nothing here checks their format.
        /// </summary>
        public string LayHangSomNhatLuc { get; set; } = "";
        public string LayHangTreNhatLuc { get; set; } = "";
        public int KieuGhiChuTaiXe { get; set; }
        public int KieuKyNhan { get; set; }
    }
}
