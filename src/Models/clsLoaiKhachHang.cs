/*
 * Maps rows of table tbLoaiKhachHang through sqlite-net, and the toolkit generates notifying
 * TenLoai, Mau and MacDinh properties from the fields below.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;
namespace FacebookLivePrinter.Models
{
    [Table("tbLoaiKhachHang")]
    public partial class clsLoaiKhachHang:ObservableObject
    {
        /// <summary>
        /// SQLite assigns id on insert, and it raises no change notification.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        [ObservableProperty]
        public string _TenLoai;
        [ObservableProperty]
        public string _Mau;
        [ObservableProperty]
        public bool _MacDinh;
    }
}
