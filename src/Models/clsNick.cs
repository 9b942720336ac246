/*
 * Maps a row of tbNick through SQLite attributes, and the database assigns id on insert. Ten, Nick
 * and DuongDanAnh raise change notices so bound views follow edits; the other columns are plain
 * properties. UID is indexed for lookups.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace FacebookLivePrinter.Models
{
    /// <summary>
    /// A Facebook user seen in a livestream's comments, stored in tbNick.
    /// </summary>
    [Table("tbNick")]
    public partial class clsNick : ObservableObject
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        [ObservableProperty]
        public partial string? Ten { get; set; }
        [Indexed]
        public string? UID { get; set; }
        [ObservableProperty]
        public partial string? Nick { get; set; }
        [ObservableProperty]
        public partial string? DuongDanAnh { get; set; }
        public string? IDAnh { get; set; }
        public DateTime TaoLuc { get; set; }
        public DateTime ThemLuc { get; set; }
    }
}
