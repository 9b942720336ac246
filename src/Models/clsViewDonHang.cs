using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace FacebookLivePrinter.Models
{
    public partial class clsViewDonHang :  ObservableObject
    {

        /// <summary>
        /// The toolkit generates a public property for each field, such as Id, SoDonHang or
        /// IdKhachHang, and raises change notifications when it is set.
        /// </summary>
        [ObservableProperty] private  int _id;
        [ObservableProperty] private int _SoDonHang;
        [ObservableProperty] private DateTime _GhiDuLieuLuc;
        [ObservableProperty] private string _GhiChu;
        [ObservableProperty] private int _idKhachHang;
        [ObservableProperty] private int _idTrangThaiDonHang;
        [ObservableProperty] private float _ChietKhauPhanTram;
        [ObservableProperty] private float _GiamTien;
        [ObservableProperty] private DateTime _NgayTao;
        [ObservableProperty] private int? _idBinhLuan;
        [ObservableProperty] private string _MaVanDon;
        [ObservableProperty] private int? _idDonViGiaoHang;
        [ObservableProperty] private int? _idTaiKhoanDayDon;
        [ObservableProperty] private string _MaDonHangLienKet;
        [ObservableProperty] private string _GhiChuGiaoHang;
        [ObservableProperty] private DateTime? _LanSuaCuoi;
        [ObservableProperty] private DateTime? _DayDonLuc;
        [ObservableProperty] private string _TenKhachHang;
        [ObservableProperty] private string _SoDienThoaiKhachHang;
        [ObservableProperty] private string _DiaChiKhachHang;
        [ObservableProperty] private string _TenTrangThaiDonHang;
        [ObservableProperty] private string _MauTrangThaiDonHang;
        [ObservableProperty] private string _TenDonViGiaoHang;
        [ObservableProperty] private string _TenTaiKhoanDayDon;
        [ObservableProperty] private bool _DaDay;
        /// <summary>
        /// These fields are public, but the computed getters below read them through the generated
        /// properties.
        /// </summary>
        [ObservableProperty] public float _TongTien;
        [ObservableProperty] public float _CongTien;
        [ObservableProperty] public float _TongTangGiam;
        [ObservableProperty] public int _SoChiTietDonHang;
        [ObservableProperty] public float _TongSoLuong;

        [SQLite.Ignore] public string SoLuongMon
        {
            // The "n0" format rounds to whole numbers with culture grouping, so 3 details and 1250
            // units give "3|1,250" under a comma-grouping culture.
            get => SoChiTietDonHang.ToString("n0") + "|" + TongSoLuong.ToString("n0");
        }
        [SQLite.Ignore] public string MaDonHang
        {
            // SoDonHang 42 gives "#42-" followed by the NgayTao day, month and two-digit year,
            // each padded to two digits.
            get => $"#{SoDonHang}-{NgayTao.ToString("ddMMyy")}";
        }
        [SQLite.Ignore] public float SoTienGiamPhanTram {
            // A CongTien of 200000 at ChietKhauPhanTram 10 gives 20000, computed in float.
            get => CongTien * (ChietKhauPhanTram) / 100;
        }
        public clsDonHang ToDonHang()
        {
            // Totals, DaDay and the name, phone, address and color strings are not included.
            return new clsDonHang
            {
                id = Id,
                SoDonHang= SoDonHang,
                 GhiDuLieuLuc= GhiDuLieuLuc,
                  GhiChu= GhiChu,
                   IdKhachHang= IdKhachHang,
                    IdTrangThaiDonHang= IdTrangThaiDonHang,
                     ChietKhauPhanTram= ChietKhauPhanTram,
                      GiamTien= GiamTien,
                       NgayTao= NgayTao,
                        IdBinhLuan= IdBinhLuan,
                         MaVanDon= MaVanDon,
                          IdDonViGiaoHang= IdDonViGiaoHang,
                           IdTaiKhoanDayDon= IdTaiKhoanDayDon,
                            MaDonHangLienKet= MaDonHangLienKet,
                             GhiChuGiaoHang= GhiChuGiaoHang,
                              LanSuaCuoi= LanSuaCuoi,
                               DayDonLuc= DayDonLuc

            };
        }
    }
}
