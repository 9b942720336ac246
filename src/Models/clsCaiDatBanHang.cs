using Microsoft.Maui.Storage;
namespace FacebookLivePrinter.Models
{
    public static class clsCaiDatBanHang
    {
        // Khóa lưu trữ trong Preferences
        private const string KEY_CO_XAC_NHAN_SO_LUONG_DON_GIA = "CoXacNhanSoLuongDonGia";
        /// <summary>
        /// Preference keys; renaming one loses the value already stored under the old key.
        /// </summary>
        private const string KEY_DON_GIA_CHI_GO_PHAN_NGAN = "DonGiaChiGoPhanNgan";
        private const string KEY_SO_DONG_MAT_HANG_HIEN_THI = "SoDongMatHangHienThi";
        private const string KEY_KIEU_BAN_HANG = "KieuBanHang";
        private const string KEY_ID_MAT_HANG_MAC_DINH = "IdMatHangMacDinh";
        // Giá trị mặc định
        private const bool DEFAULT_CO_XAC_NHAN_SO_LUONG_DON_GIA = true;
        private const bool DEFAULT_DON_GIA_CHI_GO_PHAN_NGAN = false;
        private const int DEFAULT_SO_DONG_MAT_HANG_HIEN_THI = 10;
        private const int DEFAULT_KIEU_BAN_HANG = 1;
        private const int DEFAULT_ID_MAT_HANG_MAC_DINH = 0;
        /// <summary>
        /// Cờ biến đánh dấu yêu cầu xác nhận số lượng và đơn giá khi thêm vào đơn hàng
        /// </summary>
        public static bool CoXacNhanSoLuongDonGia
        {
            get => Preferences.Get(KEY_CO_XAC_NHAN_SO_LUONG_DON_GIA, DEFAULT_CO_XAC_NHAN_SO_LUONG_DON_GIA);
            set => Preferences.Set(KEY_CO_XAC_NHAN_SO_LUONG_DON_GIA, value);
        }

        /// <summary>
        /// Cờ biến đánh dấu chỉ nhập phần ngàn khi nhập số lượng, đơn giá khi thêm vào đơn hàng
        /// Ví dụ nhập 2 trong số lượng thì hệ thống sẽ tự hiểu là 2000, nhập 50 trong đơn giá thì hệ thống sẽ tự hiểu là 50000
        /// </summary>
        public static bool DonGiaChiGoPhanNgan
        {
            get => Preferences.Get(KEY_DON_GIA_CHI_GO_PHAN_NGAN, DEFAULT_DON_GIA_CHI_GO_PHAN_NGAN);
            set => Preferences.Set(KEY_DON_GIA_CHI_GO_PHAN_NGAN, value);
        }

        /// <summary>
        /// Số lượng mặt hàng hiển thị trên màn hình (khi getList từ Database) -> Partial load, lần sau kéo từ dưới lên sẽ update thêm số lượng trên
        /// </summary>
        public static int SoDongMatHangHienThi
        {
            get => Preferences.Get(KEY_SO_DONG_MAT_HANG_HIEN_THI, DEFAULT_SO_DONG_MAT_HANG_HIEN_THI);
            set => Preferences.Set(KEY_SO_DONG_MAT_HANG_HIEN_THI, value);
        }

        /// <summary>
        /// 1. Bán hàng theo số lượng --> nhập chữ trong bình luận coi là số lượng
        /// 2. Bán hàng theo mã mặt hàng --> nhập chữ hệ thống sẽ hiểu nhập mã mặt hàng
        /// 3. Bán hàng theo mặt hàng mặc định (trong trường hợp Admin chỉ bán mỗi một mặt hàng) --> Nhập chữ, hệ thống tự hiểu nhập mặt hàng mặc định, và chữ là số lượng
        /// </summary>
        public static int KieuBanHang
        {
            get => Preferences.Get(KEY_KIEU_BAN_HANG, DEFAULT_KIEU_BAN_HANG);
            set => Preferences.Set(KEY_KIEU_BAN_HANG, value);
        }

        /// <summary>
        /// Id mặt hàng mặc định khi khách bình luận
        /// </summary>
        public static int IdMatHangMacDinh
        {
            get => Preferences.Get(KEY_ID_MAT_HANG_MAC_DINH, DEFAULT_ID_MAT_HANG_MAC_DINH);
            set => Preferences.Set(KEY_ID_MAT_HANG_MAC_DINH, value);
        }
        /// <summary>
        /// Writes every default back into Preferences, so stored choices are overwritten, not just
        /// cleared.
        /// </summary>
        public static void ThietLapMacDinh()
        {
            CoXacNhanSoLuongDonGia = DEFAULT_CO_XAC_NHAN_SO_LUONG_DON_GIA;
            DonGiaChiGoPhanNgan = DEFAULT_DON_GIA_CHI_GO_PHAN_NGAN;
            SoDongMatHangHienThi = DEFAULT_SO_DONG_MAT_HANG_HIEN_THI;
            KieuBanHang = DEFAULT_KIEU_BAN_HANG;
            IdMatHangMacDinh = DEFAULT_ID_MAT_HANG_MAC_DINH;
        }
    }
}
