/*
 * Represents one livestream session stored in the SQLite table tbLanLivestream, with observable
 * properties so list views update as fields change. Whether the session is live is derived from
 * KetThucLuc, where null means it has not ended. Properties marked [Ignore] hold runtime state,
 * such as the cancellation source and UI flags, that is not saved.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace FacebookLivePrinter.Models
{

    [Table("tbLanLivestream")]
    public partial class clsLanLivestream : ObservableObject
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; } = 0;

        [ObservableProperty]
        public partial int So { get; set; } //Số lần livestream
        [ObservableProperty]
        public partial int IdTaiKhoan { get; set; }
        [ObservableProperty]
        public partial string Link { get; set; }
        [ObservableProperty]
        public partial string PostID { get; set; }
        [ObservableProperty]
        public partial DateTime TaoLuc { get; set; }
        [ObservableProperty]
        public partial string GhiChu { get; set; }
        [ObservableProperty]
        public partial int SoBinhLuan { get; set; }
        [ObservableProperty]
        public partial int SoBinhLuanDaChot { get; set; }

        /// <summary>
        /// Null means the session is still running; setting a time marks it as ended.
        /// </summary>
        [ObservableProperty]
        public partial DateTime? KetThucLuc { get; set; }

        /// <summary>
        /// Generated hook that runs after KetThucLuc changes; the two status strings are computed
        /// without backing fields, so bound views would not refresh without these notices.
        /// </summary>
        partial void OnKetThucLucChanged(DateTime? value)
        {
            OnPropertyChanged(nameof(TextTrangThai));
            OnPropertyChanged(nameof(TrangThaiVaTen));
        }

        [ObservableProperty]
        public partial string Ten { get; set; }
        [ObservableProperty]
        public partial bool DangChon { get; set; }
        [ObservableProperty]
        public partial string IdCommentCuoi { get; set; }

        [Ignore]
        public bool HienNutChon { get; set; } = false;

        [Ignore]
        public bool DangChoKetNoiServer { get; set; } = false;

        /// <summary>
        /// Searches App.lstTaiKhoan on every read and returns "" when the list is null or no
        /// account has this id.
        /// </summary>
        [Ignore]
        public string TenTaiKhoan => App.lstTaiKhoan?.FirstOrDefault(x => x.id == IdTaiKhoan)?.TenFacebook ?? "";

        [Ignore]
        public CancellationTokenSource ctsTheoDoi { get; set; }

        /// <summary>
        /// Status mark is shown as live while KetThucLuc is null, paused once it is set.
        /// </summary>
        [Ignore]
        public string TextTrangThai => KetThucLuc == null ? "🔴" : "⏸";

        /// <summary>
        /// With So 3, Ten "Sale" and no end time this reads "🔴 #3-Sale".
        /// </summary>
        [Ignore]
        public string TrangThaiVaTen => TextTrangThai + " #" + So.ToString() + "-" + Ten;

    }


}
