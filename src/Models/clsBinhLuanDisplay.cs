/*
 * Holds one comment's values for display. Each optional value is paired with a Co flag, which the
 * card uses to show or hide that part. The class has no logic, so whoever fills it must keep each
 * flag in step with its value.
 */
namespace FacebookLivePrinter.Models
{
    /// <summary>A comment as the card of a nick's comment list shows it.</summary>
    public class clsBinhLuanDisplay
    {
        public string NoiDung { get; set; }
        public int SoLivestream { get; set; }
        public DateTime NgayBinhLuan { get; set; }
        public int SoChot { get; set; }
        /// <summary>
        /// SoChot is an int and so never null, which is why this separate flag must say whether a
        /// closing number exists.
        /// </summary>
        public bool CoSoChot { get; set; }
        public int TongSoChot { get; set; }
        public bool CoTongSoChot { get; set; }
        public string MaDonHang { get; set; }
        public bool CoMaDonHang { get; set; }
        public string SoDienThoaiBatDuoc { get; set; }
        public bool CoSoDienThoai { get; set; }
        public string MaHangBatDuoc { get; set; }
        public bool CoMaHang { get; set; }
        public string GhiChu { get; set; }
        public bool CoGhiChu { get; set; }
        public bool CoThongTinBatDuoc { get; set; }
        public int IdLanLivestream { get; set; }
    }
}
