/*
 * Defines an order record stored in the SQLite table tbDonHang. Each [ObservableProperty] field
 * generates a change-notifying property that is saved as a column, and id is the auto-incremented
 * key. The [SQLite.Ignore] totals are not stored. They are recomputed on every read by querying
 * App.dt with this order's id, so they reflect the current line items and adjustments. TongTien
 * combines those queried sums with the order's discount fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ESCPOS_NET;
using System;
using System.Text.Json.Serialization;

namespace FacebookLivePrinter.Models
{
    [SQLite.Table("tbDonHang")]
    public partial class clsDonHang : ObservableObject
    {
        [ObservableProperty]
        int _SoDonHang;
        [ObservableProperty]
        DateTime _GhiDuLieuLuc;
        [ObservableProperty]
        string _GhiChu;
        [ObservableProperty]
        int _idKhachHang;
        [ObservableProperty]
        int _idTrangThaiDonHang;
        [ObservableProperty]
        float _ChietKhauPhanTram;
        [ObservableProperty]
        float _GiamTien;
        [ObservableProperty]
        DateTime _NgayTao;
        [ObservableProperty]
        int? _idBinhLuan;
        [ObservableProperty]
        string _MaVanDon;
        [ObservableProperty]
        int? _idDonViGiaoHang;
        [ObservableProperty]
        int? _idTaiKhoanDayDon;
        [ObservableProperty]
        string _MaDonHangLienKet;
        [ObservableProperty]
        string _GhiChuGiaoHang;
        [ObservableProperty]
        DateTime? _LanSuaCuoi;
        [ObservableProperty]
        DateTime? _DayDonLuc;
        [SQLite.AutoIncrement]
        [SQLite.PrimaryKey]
        public int id { get; set; }
        [SQLite.Ignore]
        public float CongTien
        {
            get
            {
                // Each read runs a new query by id, and nothing is cached. A null list leaves the
                // subtotal at 0.
                var listCTDH = App.dt.LayDanhSachChiTietDonHang(this.id);
                float congTien = 0;
                if (listCTDH != null)
                {
                    foreach (var ctDH in listCTDH)
                    {
                        congTien = congTien + ctDH.ThanhTien;
                    }
                }
                return congTien;
            }
        }
        [SQLite.Ignore]
        public string MaDonHang
        {
            get
            {
                // Built from the order number, a hyphen, then NgayTao as a two-digit day, month
                // and year, with no separator between them.
                return $"{SoDonHang}-{NgayTao.ToString("ddMMyy")}";
            }
        }
        [SQLite.Ignore]
        public float TongTangGiam
        {
            get
            {
                var listCTTG = App.dt.LayDanhSachChiTietTangGiamDonHang(this.id);
                float tongTien = 0;
                if (listCTTG != null)
                {
                    foreach (var ctTG in listCTTG)
                    {
                        // An adjustment with isCongTien true raises the total by SoTien, and one
                        // with false lowers it, so the sum can be negative.
                        if (ctTG.isCongTien)
                        {
                            tongTien = tongTien + ctTG.SoTien;
                        }
                        else
                        {
                            tongTien = tongTien - ctTG.SoTien;
                        }

                    }
                }
                return tongTien;
            }
        }
        [SQLite.Ignore]
        public float TongTien
        {
            get
            {
                // ChietKhauPhanTram is a percentage from 0 to 100, applied before the flat
                // GiamTien is taken off. For example, CongTien 200, 10 percent and GiamTien 5 give
                // 200 × 0.9 − 5 = 175. A TongTangGiam of +20 then returns 195.
                float tongTien = CongTien * (1 - (ChietKhauPhanTram / 100)) - GiamTien;
                //tổng tăng giảm
                var tongTG = TongTangGiam;
                return tongTien + tongTG;
            }
        }


    }
}
