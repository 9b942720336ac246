/*
 * Defines a delivery-unit row stored in the SQLite table tbDonViGiaoHang. It has change-notifying
 * short and full names, a default flag, a note and a KhongSuaXoa flag, plus an auto-incremented id
 * key.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace FacebookLivePrinter.Models
{
    [SQLite.Table("tbDonViGiaoHang")]
    public partial class clsDonViGiaoHang : ObservableObject
    {
        [ObservableProperty]
        string _TenRutGon;
        [ObservableProperty]
        string _TenDayDu;
        [ObservableProperty]
        bool _MacDinh;
        [ObservableProperty]
        string _GhiChu;
        [ObservableProperty]
        bool _KhongSuaXoa;
        [SQLite.AutoIncrement]
        [SQLite.PrimaryKey]
        public int id { get; set; }
    }
}
