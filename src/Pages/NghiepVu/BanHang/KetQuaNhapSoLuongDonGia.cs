/*
 * Holds a SoLuong and DonGia pair as floats, with no validation.
 */
namespace FacebookLivePrinter.Pages.NghiepVu.BanHang
{
    public class KetQuaNhapSoLuongDonGia
    {
        public float SoLuong { get; set; }
        public float DonGia { get; set; }
    }
}
