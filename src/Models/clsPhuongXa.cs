/*
 * Maps a row of tbPhuongXa and adds computed members that are not stored: the short name passed
 * through mdlGlobals.BoDauTiengViet, the parent district fetched from App.dt by IdQuanHuyen, and a
 * full name joined from ward, district and province. Every read of QuanHuyen or TenDayDu calls
 * App.dt again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace FacebookLivePrinter.Models
{
    /// <summary>
    /// A ward row stored in the local SQLite table tbPhuongXa.
    /// </summary>
    [Table("tbPhuongXa")]
    public class clsPhuongXa : ObservableObject
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        [NotNull, MaxLength(50)]
        public string Ten { get; set; }
        [NotNull, MaxLength(50), Indexed]
        public string TenNganGon { get; set; }
        [NotNull, MaxLength(50)]
        public string TenKhongDau { get; set; }
        /// <summary>
        /// Worked out again on each read from TenNganGon. [Ignore] keeps it out of the table.
        /// </summary>
        [Ignore]
        public string TenNganGonKhongDau => mdlGlobals.BoDauTiengViet(TenNganGon);
        [NotNull, MaxLength(5)]
        public string Ma { get; set; }
        [Indexed]
        public int IdQuanHuyen { get; set; }
        public string? MaGHN { get; set; }
        public string? TenJT { get; set; }
        public string? MaJT { get; set; }
        public DateTime? LanCuoiDongBo { get; set; }
        /// <summary>
        /// Null while App.dt is null or when the lookup finds no district.
        /// </summary>
        [Ignore]
        public clsQuanHuyen? QuanHuyen => App.dt?.LayQuanHuyen(IdQuanHuyen);
        /// <summary>Ward, district, province: "Phường X, Quận Y, Tỉnh Z".</summary>
        [Ignore]
        public string TenDayDu
        {
            get
            {
                // Read into locals so that each TenDayDu read looks up the district and province
                // only once.
                var quan = QuanHuyen;
                var tinh = quan?.TinhThanh;
                // Empty or missing parts are left out. A ward whose district is not found gives
                // just its own name, and if every part is empty the result is "".
                return string.Join(", ", new[] { Ten, quan?.Ten, tinh?.Ten }.Where(s => !string.IsNullOrEmpty(s)));
            }
        }
    }
}
