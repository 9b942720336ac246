/*
 * Observable SQLite row for tbChiTietTangGiamDonHang that links an order to an entry found through
 * IdTangGiamDonHang. TenKhoangTangGiam and isCongTien read that entry through
 * App.dt.LayTangGiamDonHang on every get and are not stored.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;
using System;
namespace FacebookLivePrinter.Models
{
    [Table("tbChiTietTangGiamDonHang")]
    public partial class clsChiTietTangGiamDonHang : ObservableObject
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        [ObservableProperty]
        private int _idTangGiamDonHang;
        [ObservableProperty]
        private int _idDonHang;
        [ObservableProperty]
        private float _SoTien;
        [ObservableProperty]
        private string _GhiChu;
        [ObservableProperty]
        private DateTime _NgayTao;
        [ObservableProperty]
        private int _ThuTu;
        [ObservableProperty]
        private int? _idDonHangCu;
        [Ignore]
        public string TenKhoangTangGiam
        {
            get
            {
                // The lookup runs on each read. If it returns null, the result is an empty string
                // here and false in isCongTien.
                return App.dt.LayTangGiamDonHang(IdTangGiamDonHang)?.TenKhoangTangGiam ?? string.Empty;
            }
        }
        [Ignore]
        public bool isCongTien
        {
            get
            {
                return App.dt.LayTangGiamDonHang(IdTangGiamDonHang)?.IsCongTien ?? false;
            }
        }
    }
}
