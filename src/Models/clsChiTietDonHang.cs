/*
 * SQLite row for tbChiTietDonHang that is also observable. CommunityToolkit generates the public
 * properties from the underscored fields. Any change to SoLuong, DonGia, ChietKhauPhanTram or
 * ChietKhauTien also raises PropertyChanged for the computed ThanhTien, so bound views refresh the
 * line total.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;
using SQLite;
using System;
using System.Runtime.CompilerServices;
namespace FacebookLivePrinter.Models
{
    [Table("tbChiTietDonHang")]
    public partial class clsChiTietDonHang : ObservableObject
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        [ObservableProperty]
        private string _TenMatHang;
        [ObservableProperty]
        private string _MaMatHang;
        /// <summary>
        /// The generated property is IdDonHang, because the toolkit drops the underscore and
        /// upper-cases the first letter.
        /// </summary>
        [ObservableProperty]
        private int _idDonHang;
        [ObservableProperty]
        private int _idMatHang;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ThanhTien))]
        private float _SoLuong;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ThanhTien))]
        private float _DonGia;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ThanhTien))]
        private float _ChietKhauPhanTram;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ThanhTien))]
        private float _ChietKhauTien;
        [ObservableProperty]
        private string _GhiChu;
        [ObservableProperty]
        private DateTime _NgayTao;

        /// <summary>
        /// Not stored. The percentage is applied first and the fixed amount is subtracted after it:
        /// 2 × 50000 × (1 − 10/100) − 5000 = 85000.
        /// </summary>
        [Ignore]
        public float ThanhTien { get => SoLuong * DonGia * (1 - ChietKhauPhanTram / 100) - ChietKhauTien; }
        [ObservableProperty]
        private int? _idDonHangCu;
    }
}
