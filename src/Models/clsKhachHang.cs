/*
 * Holds one customer row of the SQLite table tbKhachHang as an observable object for UI binding.
 * Most fields are generated observable properties. The four foreign-key ids are written by hand:
 * when one of them changes, its setter looks up the related type, label, ward or nick record
 * through App.dt and copies display names and colours into [Ignore] properties, then raises change
 * notices for them by hand. ThongTinKhachHang builds a multi-line text summary by querying those
 * lookups again on every read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FacebookLivePrinter.Services;
using SQLite;
using System.Text;

namespace FacebookLivePrinter.Models
{
    [Table("tbKhachHang")]
    public partial class clsKhachHang : ObservableObject
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// Generated partial property: the toolkit supplies the backing storage and raises
        /// PropertyChanged when the value changes.
        /// </summary>
        [ObservableProperty]
        public partial string? TenKhachHang { get; set; }

        [ObservableProperty]
        public partial string? DiaChi { get; set; }

        [ObservableProperty]
        public partial string? SoDienThoai { get; set; }

        [ObservableProperty]
        public partial bool MacDinh { get; set; }

        /// <summary>
        /// Backing fields for the id properties below; writing them directly skips the setters, so
        /// the cached names and colours are not refreshed.
        /// </summary>
        public int _idLoaiKhachHang;
        public int? _idNhanKhachHang;
        public int? _idPhuongXa;
        public int? _idNick;

        public int IdLoaiKhachHang
        {
            get => _idLoaiKhachHang;
            set
            {
                // SetProperty returns true only when the value actually changes, so assigning the
                // same id again does no lookup and raises no extra notices.
                if (SetProperty(ref _idLoaiKhachHang, value, nameof(IdLoaiKhachHang)))
                {
                    TenLoaiKhachHang = LoaiKhachHang.TenLoai;
                    MauLoaiKhachHang = LoaiKhachHang.Mau;
                    // The cached name and colour are plain auto-properties that raise nothing
                    // themselves, so the setter announces them after filling them.
                    OnPropertyChanged(nameof(TenLoaiKhachHang));
                    OnPropertyChanged(nameof(MauLoaiKhachHang));
                }
            }
        }

        public int? IdNhanKhachHang
        {
            get => _idNhanKhachHang;
            set
            {
                if (SetProperty(ref _idNhanKhachHang, value, nameof(IdNhanKhachHang)))
                {
                    // A null id, or a lookup that finds nothing, leaves both name and colour null
                    // through the null-conditional access.
                    TenNhanKhachHang = NhanKhachHang?.TenNhan;
                    MauNhanKhachHang = NhanKhachHang?.Mau;
                    OnPropertyChanged(nameof(TenNhanKhachHang));
                    OnPropertyChanged(nameof(MauNhanKhachHang));
                }
            }
        }

        [ObservableProperty]
        public partial int So { get; set; }

        public int? IdPhuongXa
        {
            get => _idPhuongXa;
            set
            {
                if (SetProperty(ref _idPhuongXa, value, nameof(IdPhuongXa)))
                {
                    // Only the ward's full name is cached; there is no colour for this relation.
                    TenPhuongXa = PhuongXa?.TenDayDu;
                    OnPropertyChanged(nameof(TenPhuongXa));
                }
            }
        }
        [ObservableProperty]
        public partial string? GhiChu { get; set; }

        [ObservableProperty]
        public partial DateTime NgayTao { get; set; }
        public int? IdNick
        {
            get => _idNick;
            set
            {
                if (SetProperty(ref _idNick, value, nameof(IdNick)))
                {
                    // Each use of Nick runs a fresh App.dt.LayNick call, so this block performs
                    // three lookups for the same id.
                    TenNick = Nick?.Nick;
                    OnPropertyChanged(nameof(TenNick));
                    TenFacebook = Nick?.Ten;
                    OnPropertyChanged(nameof(TenFacebook));
                    IDFacebook = Nick?.UID;
                    OnPropertyChanged(nameof(IDFacebook));
                }
            }
        }

        /// <summary>
        /// Excluded from the table; filled only by the IdNick setter.
        /// </summary>
        [Ignore]
        public string? TenNick { get; set; }
        [Ignore]
        public string? TenFacebook { get; set; }
        [Ignore]
        public string? IDFacebook { get; set; }

        /// <summary>
        /// Private lookup properties are not cached: each read calls App.dt again, and a null id
        /// short-circuits to null without a query for the nullable ones.
        /// </summary>
        [Ignore]
        private clsLoaiKhachHang LoaiKhachHang => App.dt.LayLoaiKhachHang(IdLoaiKhachHang);

        [Ignore]
        private clsNhanKhachHang? NhanKhachHang => IdNhanKhachHang == null ? null : App.dt.LayNhanKhachHang(IdNhanKhachHang.Value);

        [Ignore]
        private clsNick? Nick => IdNick == null ? null : App.dt.LayNick(IdNick.Value);

        [Ignore]
        private clsPhuongXa? PhuongXa => IdPhuongXa == null ? null : App.dt.LayPhuongXa(IdPhuongXa.Value);

        [Ignore]
        public string? TenNhanKhachHang { get; set; }
        [Ignore]
        public string? MauNhanKhachHang { get; set; }
        [Ignore]
        public string? TenLoaiKhachHang { get; set; }
        [Ignore]
        public string? MauLoaiKhachHang { get; set; }
        [Ignore]
        public string? TenPhuongXa { get; set; }
        [Ignore]
        public string ThongTinKhachHang
        {
            get
            {

                // Computed on every read and reads through the live lookups, not the cached
                // Ten/Mau fields, so it reflects the database at read time.
                var sb = new StringBuilder();

                sb.AppendLine("Thông tin khách hàng:");
                sb.AppendLine($"ID: {id}");
                sb.AppendLine($"Số: {So}");
                sb.AppendLine($"Tên khách hàng: {TenKhachHang}");
                sb.AppendLine($"Địa chỉ: {DiaChi}");
                // The ward line appears only when the id is set and the lookup returns a record;
                // the label line below is always written, with an empty value when there is none.
                if (PhuongXa != null)
                    sb.AppendLine($"Địa phương: {PhuongXa.TenDayDu}");
                sb.AppendLine($"SĐT: {SoDienThoai}");
                sb.AppendLine($"Ghi chú: {GhiChu}");
                sb.AppendLine($"Ngày tạo: {NgayTao}");
                sb.AppendLine($"Tên nhãn: {NhanKhachHang?.TenNhan}");
                sb.AppendLine($"Tên loại: {LoaiKhachHang.TenLoai}");

                // All four account lines are skipped when there is no nick id or no matching
                // record.
                if (Nick != null)
                {
                    sb.AppendLine($"Tên Facebook: {TenFacebook}");
                    sb.AppendLine($"Nick Facebook: {TenNick}");
                    sb.AppendLine($"Link Profile: {"https://Facebook.com/" + TenNick}");
                    sb.AppendLine($"UID Facebook: {Nick?.UID}");
                }

                return sb.ToString();
            }
        }
    }
}
