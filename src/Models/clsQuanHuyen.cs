/*
 * Maps a row of tbQuanHuyen, linked to its province by IdTinhThanh. The [Ignore] members are
 * computed on each read and never stored. TenNganGonKhongDau is TenNganGon passed through
 * mdlGlobals.BoDauTiengViet. TinhThanh asks App.dt for the province and is null while App.dt is
 * null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace FacebookLivePrinter.Models
{
    /// <summary>
    /// A district row stored in the local SQLite table tbQuanHuyen.
    /// </summary>
    [Table("tbQuanHuyen")]
    public class clsQuanHuyen : ObservableObject
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        [NotNull, MaxLength(50)]
        public string Ten { get; set; }
        [NotNull, MaxLength(50), Indexed]
        public string TenNganGon { get; set; }
        [NotNull, MaxLength(50)]
        public string TenKhongDau { get; set; }
        [Ignore]
        public string TenNganGonKhongDau => mdlGlobals.BoDauTiengViet(TenNganGon);
        [NotNull, MaxLength(5)]
        public string Ma { get; set; }
        [Indexed]
        public int IdTinhThanh { get; set; }
        public string? MaGHN { get; set; }
        public string? TenJT { get; set; }
        public DateTime? LanCuoiDongBo { get; set; }
        [Ignore]
        public clsTinhThanh? TinhThanh => App.dt?.LayTinhThanh(IdTinhThanh);
    }
}
