/*
 * Holds one payment method: its name, an ordering number, details, and a bank account number and
 * holder.
 */
namespace FacebookLivePrinter.Pages.TaiKhoan
{
    public class clsHinhThucThanhToan
    {
        public int Id { get; set; }
        public string TenHinhThuc { get; set; }
        public int SoThuTu { get; set; }
        public string ThongTinChiTiet { get; set; }
        public string SoTaiKhoan { get; set; }
        public string ChuTaiKhoan { get; set; }
    }
}
