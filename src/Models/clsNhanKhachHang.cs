/*
 * Maps rows of the SQLite table tbNhanKhachHang. Its two fields generate the observable properties
 * TenNhan and Mau, and the database sets id.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace FacebookLivePrinter.Models
{
    [Table("tbNhanKhachHang")]
    public partial class clsNhanKhachHang : ObservableObject
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        [ObservableProperty]
        public string _TenNhan;

        [ObservableProperty]
        public string _Mau;
    }
}
