/*
 * Maps rows of table tbLoaiMatHang through sqlite-net, and the toolkit generates notifying MaLoai,
 * TenLoai and SoLuongMatHang properties from the private fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;
namespace FacebookLivePrinter.Models
{
    [Table("tbLoaiMatHang")]
    public partial class clsLoaiMatHang : ObservableObject
    {
        
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        [ObservableProperty]
        private string _MaLoai;
        [ObservableProperty]
        private string _TenLoai;
        /// <summary>
        /// The property target puts Ignore on the generated SoLuongMatHang, so that value lives in
        /// memory only and is not stored as a column.
        /// </summary>
        [ObservableProperty]
        [property: Ignore]
        private int _SoLuongMatHang;
    }
}
