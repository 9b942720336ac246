using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace FacebookLivePrinter.Models
{
    [Table("tbTrangThaiDonHang")]
    public partial class clsTrangThaiDonHang : ObservableObject
    {
        /// <summary>
        /// SQLite-net assigns id on insert, so a new record keeps 0 until it is saved.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// Fields are turned into generated public properties, which raise change notifications for
        /// bound screens and are the values SQLite-net stores.
        /// </summary>
        [ObservableProperty]
        string tenTrangThaiDonHang;

        [ObservableProperty]
        string moTraTrangThaiDonHang;

        // Đánh dấu trạng thái mặc định lúc mới tạo
        [ObservableProperty]
        bool isMacDinhLucMoiTao;

        // Đánh dấu trạng thái được tính vào doanh số
        [ObservableProperty]
        bool isTinhVaoDoanhSo;

        [ObservableProperty]
        string mauDaiDien;

        [ObservableProperty]
        int thuTu;

        // Trạng thái ẩn khỏi danh sách tìm kiếm
        [ObservableProperty]
        bool khongHienTrongTimKiem;
    }
}
