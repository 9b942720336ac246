/*
 * Maps a row of tbNhanMatHang with generated change notices for TenNhan and Mau, so bound views
 * update as they are edited.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace FacebookLivePrinter.Models
{
    [Table("tbNhanMatHang")]
    public partial class clsNhanMatHang : ObservableObject
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        [ObservableProperty]
        public partial string? TenNhan { get; set; }

        [ObservableProperty]
        public partial string? Mau { get; set; }
    }
}
