/*
 * Holds a flat set of mutable properties with defaults and no behaviour. Every string except Token
 * starts as an empty string, numbers start at zero unless an initializer says otherwise, and
 * nothing here validates or links the values.
 */
using System;

namespace FacebookLivePrinter.Models
{
    public class clsThongSoBest
    {
        public string TaiKhoanBest { get; set; } = "";
        public string MatKhauBest { get; set; } = "";
        /// <summary>
        /// Token has no initializer, so it is null until assigned, unlike every other string here;
        /// readers must handle null.
        /// </summary>
        public string Token { get; set; }
        public int MaDonHangRieng { get; set; }
        public int KieuNoiDungHang { get; set; }
        public int LoaiDonHang { get; set; }
        public int KieuVanChuyen { get; set; }
        public int KhoiLuongGram { get; set; }
        public string NoiDungHang { get; set; } = "";
        public int IdPhuongXaGui { get; set; }
        public int IdPhuongXaTra { get; set; }
        public int KieuTienThuHo { get; set; }
        public int TienThuHo { get; set; }
        public int KieuBaoHiem { get; set; }
        public int SoTienBaoHiem { get; set; }
        public int CongGiaTriBaoHiem { get; set; }
        public int KieuChuyenToiTram { get; set; }
        public int KieuGhiChu { get; set; }
        public bool AnSDTGui { get; set; }
        public bool AnSDTNhan { get; set; }
        public string TenNguoiGui { get; set; } = "";
        public string SDTGui { get; set; } = "";
        public string DiaChiGui { get; set; } = "";
        public string TenNguoiTra { get; set; } = "";
        public string SDTTra { get; set; } = "";
        public string DiaChiTra { get; set; } = "";
        public string GhiChu { get; set; } = "";
        /// <summary>
        /// Starts at DateTime.MinValue, so comparing against that value tells whether it was ever
        /// set.
        /// </summary>
        public System.DateTime LanCuoiKetNoi { get; set; } = DateTime.MinValue;
        public int ChieuCaoMm { get; set; }
        public int ChieuDaiMm { get; set; }
        public int ChieuRongMm { get; set; }
        /// <summary>
        /// Defaults to 1 rather than 0; with HienNoiDungHangHoa starting true, these are the only
        /// non-zero, non-false defaults in the class.
        /// </summary>
        public int SoLuongKien { get; set; } = 1;
        public string TenSPKM1 { get; set; } = "";
        public string TenSPKM2 { get; set; } = "";
        public bool HienNoiDungHangHoa { get; set; } = true;
    }
}
