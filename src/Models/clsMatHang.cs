/*
 * Maps one row of the SQLite table tbMatHang to an observable object. Each [ObservableProperty]
 * field becomes a generated public property, named without the leading underscore, that raises
 * change notifications so bound views update on edits. sqlite-net reads and writes those public
 * properties as columns.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace FacebookLivePrinter.Models
{
    [Table("tbMatHang")]
    public partial class clsMatHang : ObservableObject
    {
        /// <summary>
        /// The database assigns id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        [ObservableProperty]
        private string? _MaMatHang;

        [ObservableProperty]
        private string? _TenMatHang;

        [ObservableProperty]
        private string? _DonVi;

        [ObservableProperty]
        private string? _QuyCach;

        [ObservableProperty]
        private string? _AnhDaiDien;

        // Các cột số có thể NULL
        [ObservableProperty]
        private float? _GiaBanSi;

        [ObservableProperty]
        private float? _GiaBanLe;

        [ObservableProperty]
        private float? _GiaNhap;

        [ObservableProperty]
        private float? _TonKho;

        [ObservableProperty]
        private string? _GhiChu;

        /// <summary>
        /// Not nullable, so an unset value is false.
        /// </summary>
        [ObservableProperty]
        private bool _isNgungKinhDoanh;

        /// <summary>
        /// Not nullable, so an unset date is DateTime.MinValue.
        /// </summary>
        [ObservableProperty]
        private DateTime _NgayTao;

        [ObservableProperty]
        private int _idLoaiMatHang;

        [ObservableProperty]
        private float? _GiamGia;

        [ObservableProperty]
        private string? _TenMatHangKhongDau;

        [ObservableProperty]
        private string? _MaVach;

        [ObservableProperty]
        private DateTime? _LanBanCuoi;

        [ObservableProperty]
        private int? _idNhanMatHang;

        [ObservableProperty]
        private string? _MaMatHangKhongDau;

        public override string ToString()
        {
            // For MaMatHang "A01" and TenMatHang "Tea" this gives "A01 | Tea"; a null part becomes
            // empty, giving " | Tea".
            return MaMatHang + " | " + TenMatHang;
        }

    }
}
