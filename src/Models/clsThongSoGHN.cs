/*
 * Holds a flat, mutable set of integer, string and boolean properties with no logic. Every string
 * starts empty, so none is null unless a caller assigns null, and integers start at zero except
 * where an initializer sets 1.
 */
namespace FacebookLivePrinter.Models
{
    public  class clsThongSoGHN
    {
        public int IDShop { get; set; }
        public int KhoiLuong { get; set; }
        public int ChieuCao { get; set; }
        public int ChieuRong { get; set; }
        public int ChieuDai { get; set; }
        public int IDKieuGoiCuoc { get; set; }
        public string NoiDungHang { get; set; } = "";
        public string MaKhuyenMai { get; set; } = "";
        public string GhiChuChoTaiXe { get; set; } = "";
        public int TienThuKhiGiaoThatBai { get; set; }
        public int MaDonHangRieng { get; set; }
        /// <summary>
        /// KieuGoiCuoc, HinhThucThanhToan and XemThuHang start at 1, not 0, so a fresh instance
        /// already carries a value of 1 in each of these.
        /// </summary>
        public int KieuGoiCuoc { get; set; } = 1;
        public int KieuTienThuHo { get; set; }
        public int TienThuHo { get; set; }
        public int HinhThucThanhToan { get; set; } = 1;
        public int KieuNoiDungHang { get; set; }
        public int XemThuHang { get; set; } = 1;
        public int KieuChuyenToiTram { get; set; }
        public int IdTram { get; set; }
        public int KieuBaoHiem { get; set; }
        public int SoTienBaoHiem { get; set; }
        public int KieuGiaTriDonHang { get; set; }
        public int GiaTriDonHang { get; set; }
        public int KieuGhiChuTaiXe { get; set; }
        public string TenNguoiGui { get; set; } = "";
        public string SDTGui { get; set; } = "";
        public string DiaChiGui { get; set; } = "";
        public string MaPhuongGui { get; set; } = "";
        public string SDTTra { get; set; } = "";
        public string DiaChiTra { get; set; } = "";
        public string MaPhuongTra { get; set; } = "";
        public int CaLayHang { get; set; }
        public int CongGiaTriDonHang { get; set; }
        public int CongGiaTriBaoHiem { get; set; }
        public bool AnSDTGui { get; set; }
        public bool AnSDTNhan { get; set; }
        /// <summary>
        /// The only boolean that starts true; AnSDTGui and AnSDTNhan start false.
        /// </summary>
        public bool HienNoiDungHangHoa { get; set; } = true;
        /// <summary>
        /// An int while MaPhuongGui and MaPhuongTra are strings, so the values can't be compared or
        /// copied between them without conversion.
        /// </summary>
        public int MaQuanTra { get; set; }
    }
}
