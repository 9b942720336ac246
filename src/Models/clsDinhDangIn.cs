/*
 * Maps each row of the tbDinhDangIn SQLite table to an observable object. Each
 * [ObservableProperty] field gets a generated property that raises change notifications when it is
 * set. Every field from _CoIn onward has a matching ...Nhom field, which gives two parallel sets
 * of the same options.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace FacebookLivePrinter.Models
{
    [Table("tbDinhDangIn")]
    public partial class clsDinhDangIn : ObservableObject
    {        
        /// <summary>
        /// SQLite assigns this key when the row is inserted, because of AutoIncrement.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int id { get; set; }

        [ObservableProperty]
        public int _SoThuTu;

        [ObservableProperty]
        public string _MoTa;

        [ObservableProperty]
        public bool _CoIn;

        [ObservableProperty]
        public bool _InDam;

        [ObservableProperty]
        public bool _InNghieng;

        [ObservableProperty]
        public bool _GachChan;

        [ObservableProperty]
        public int _SizeChu;

        [ObservableProperty]
        public int _CanhChu;

        [ObservableProperty]
        public int _MaNoiDungIn;

        /// <summary>
        /// This starts at 20, as does _SizeChuInAnhNhom, while the other size fields start at 0.
        /// </summary>
        [ObservableProperty]
        public int _SizeChuInAnh = 20;

        /// <summary>
        /// This starts true, while its per-row counterpart _CoIn starts false.
        /// </summary>
        [ObservableProperty]
        public bool _CoInNhom = true;

        [ObservableProperty]
        public bool _InDamNhom;

        [ObservableProperty]
        public bool _InNghiengNhom;

        [ObservableProperty]
        public bool _GachChanNhom;

        [ObservableProperty]
        public int _SizeChuNhom;

        [ObservableProperty]
        public int _CanhChuNhom;

        [ObservableProperty]
        public int _MaNoiDungInNhom;

        [ObservableProperty]
        public int _SizeChuInAnhNhom = 20;
    }
}
