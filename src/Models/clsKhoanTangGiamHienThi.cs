/*
 * Holds one entry for display. Its private fields become generated observable properties, and two
 * read-only strings are derived from IsCongTien.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace FacebookLivePrinter.Models
{
    public partial class clsKhoanTangGiamHienThi : ObservableObject
    {
        [ObservableProperty]
        private int _id;

        [ObservableProperty]
        private int _idTangGiamDonHang;

        [ObservableProperty]
        private string _tenKhoangTangGiam;

        [ObservableProperty]
        private float _soTien;

        [ObservableProperty]
        private bool _isCongTien;

        [ObservableProperty]
        private string _ghiChu;

        [ObservableProperty]
        private int _thuTu;

        /// <summary>
        /// When IsCongTien is true these give "+" and "#007F00"; when it is false they give "-" and
        /// "#FF0000".
        /// </summary>
        public string DauHienThi => IsCongTien ? "+" : "-";
        public string MauHienThi => IsCongTien ? "#007F00" : "#FF0000";
    }
}
