/*
 * Maps one row of table tbTinhThanh for SQLite, with id auto-assigned as the primary key and
 * TenNganGon indexed non-uniquely for lookups.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;
using System;
using System.Reflection.Emit;
using SkiaSharp;
using System.Reflection.Metadata;

namespace FacebookLivePrinter.Models
{
    [Table("tbTinhThanh")]
    public class clsTinhThanh : ObservableObject
    {
        [PrimaryKey, AutoIncrement, Indexed(Name = "FK_IdTinhThanh", Order = 1, Unique = true)]
        public int id { get; set; }
        [NotNull, MaxLength(50)] // tên tỉnh thành
        public string Ten { get; set; }
        [NotNull, MaxLength(50), Indexed(Name = "IX_TenNganGonTinhThanh", Order = 1, Unique = false)] // tên tỉnh thành
        public string TenNganGon { get; set; }
        [NotNull, MaxLength(50)]
        public string TenKhongDau { get; set; }
        /// <summary>
        /// Derived on each read by dropping a leading "tinh" (4 chars) or "thanh pho" (9 chars) and
        /// trimming; "thanh pho ha noi" gives "ha noi". Throws if TenKhongDau is null.
        /// </summary>
        public string TenNganGonKhongDau
        {
            get
            {
                if (TenKhongDau.StartsWith("tinh")) return TenKhongDau.Substring(4).Trim();
                if (TenKhongDau.StartsWith("thanh pho")) return TenKhongDau.Substring(9).Trim();
                return TenKhongDau;
            }
        }
        [NotNull, MaxLength(5)]
        public string Ma { get; set; }
        /// <summary>
        /// Nullable, as are TenJT and LanCuoiDongBo, unlike the NotNull columns above.
        /// </summary>
        public string? MaGHN { get; set; }
        public string? TenJT { get; set; }
        public DateTime? LanCuoiDongBo { get; set; }
    }
}
