/*
 * Plain data holders: clsQRCodeChuyenKhoan carries a VIP package request, and clsKetQuaQRCode a
 * reply with a success flag, message, Base64 QR image and transfer details.
 */
namespace FacebookLivePrinter.Pages.TaiKhoan
{
    public class clsQRCodeChuyenKhoan
    {
        public int SoTien { get; set; }
        public int SoThang { get; set; }
        public string TenGoiVIP { get; set; }
        public string MaGoiVIP { get; set; }
    }

    public class clsKetQuaQRCode
    {
        public bool ThanhCong { get; set; }
        public string ThongBao { get; set; }
        public string QRCodeBase64 { get; set; }
        public string ThongTinChuyenKhoan { get; set; }
    }
}
