/*
 * Row model for the SQLite table tbBinhLuan, mapped through sqlite-net attributes; the id key is
 * assigned by the database when a row is inserted.
 */
using System;
using SQLite;
namespace FacebookLivePrinter.Models
{
    [Table("tbBinhLuan")]
    public class clsBinhLuan
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string NoiDungBinhLuan { get; set; }
        public DateTime BinhLuanLuc { get; set; }
        public string IDChat { get; set; }
        public string SoDienThoaiBatDuoc { get; set; }
        public string MaHangBatDuoc { get; set; }
        /// <summary>
        /// SoChot, IdKhachHang and IdDonHang are nullable, so they can be stored as NULL, while the
        /// plain int columns default to 0.
        /// </summary>
        public int? SoChot { get; set; }
        public int TongSoChot { get; set; }
        public int IdNick { get; set; }
        public int IdLanLivestream {  get; set; }
        public int? IdKhachHang { get; set; }
        public int? IdDonHang { get; set; }
        public string GhiChu { get; set; }
    }
}
