/*
 * Carries one comment together with its joined nick, broadcast, customer and order data for the
 * livestream list. The members that can change after loading are observable, so the row on screen
 * updates in place; the others are set once at load. tBinhLuan copies the stored columns back into
 * a new clsBinhLuan on each read, for saving. The CapNhat methods copy a customer's or an order's
 * new values onto this row.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace FacebookLivePrinter.Models
{
    /// <summary>
    /// A comment as the livestream list shows it: the tbBinhLuan columns and the columns that the
    /// comment queries of ServiceDatabase join in (nick, broadcast, customer, order). Not a table.
    /// </summary>
    public partial class clsViewBinhLuan : ObservableObject
    {
        public int id { get; set; }
        public string NoiDungBinhLuan { get; set; }
        public DateTime BinhLuanLuc { get; set; }
        public string IDChat { get; set; }
        public string SoDienThoaiBatDuoc { get; set; }
        public string MaHangBatDuoc { get; set; }
        /// <summary>
        /// Null when the comment has no closing number. The group ticket prints such comments
        /// without bold and leaves them out of its closing count.
        /// </summary>
        [ObservableProperty]
        public partial int? SoChot { get; set; }
        [ObservableProperty]
        public partial int TongSoChot { get; set; }
        public int IdNick { get; set; }
        public int IdLanLivestream { get; set; }
        public int? IdKhachHang { get; set; }
        /// <summary>
        /// A change here, or to SoDonHang, also raises a notice for SoDonHangString, which is
        /// computed from both.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SoDonHangString))]
        public partial int? IdDonHang { get; set; }
        [ObservableProperty]
        public partial string GhiChu { get; set; }

        public string TenNguoiBinhLuan { get; set; }
        public string UIDNguoiBinhLuan { get; set; }
        public string NickNguoiBinhLuan { get; set; }
        public string DuongDanAnhNguoiBinhLuan { get; set; }
        public int? SoLanLivestream { get; set; }
        public string TaiKhoanLanLivestream { get; set; }
        [ObservableProperty]
        public partial string TenKhachHang { get; set; }
        [ObservableProperty]
        public partial int? SoKhachHang { get; set; }
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SoDonHangString))]
        public partial int? SoDonHang { get; set; }
        /// <summary>
        /// Not observable, so a change to NgayTaoDon alone never refreshes SoDonHangString.
        /// </summary>
        public DateTime? NgayTaoDon { get; set; }
        [ObservableProperty]
        public partial string SoDienThoaiKhachHang { get; set; }
        [ObservableProperty]
        public partial string DiaChiKhachHang { get; set; }
        [ObservableProperty]
        public partial string TenLoaiKhachHang { get; set; }
        [ObservableProperty]
        public partial string MauLoaiKhachHang { get; set; }
        [ObservableProperty]
        public partial string TenNhanKhachHang { get; set; }
        [ObservableProperty]
        public partial string MauNhanKhachHang { get; set; }
        [ObservableProperty]
        public partial string TenPhuongXaKhachHang { get; set; }

        /// <summary>The first letter of the commenter's name, shown where there is no avatar.</summary>
        public string ChuCaiDau => string.IsNullOrEmpty(TenNguoiBinhLuan) ? "?" : TenNguoiBinhLuan.Substring(0, 1).ToUpper();

        /// <summary>
        /// Example: 14:05:09 in broadcast 3 gives "14:05:09 - L3". A null SoLanLivestream leaves
        /// just "L" after the dash.
        /// </summary>
        public string BinhLuanLucVaSoLanLivestream => $"{BinhLuanLuc:HH:mm:ss} - L{SoLanLivestream}";

        /// <summary>The order code as clsDonHang.MaDonHang builds it, e.g. "12-050324".</summary>
        public string SoDonHangString => IdDonHang == null ? "" : $"{SoDonHang}-{NgayTaoDon:ddMMyy}";

        /// <summary>The stored row behind this view.</summary>
        public clsBinhLuan tBinhLuan => new clsBinhLuan
        {
            id = id,
            NoiDungBinhLuan = NoiDungBinhLuan,
            BinhLuanLuc = BinhLuanLuc,
            IDChat = IDChat,
            SoDienThoaiBatDuoc = SoDienThoaiBatDuoc,
            MaHangBatDuoc = MaHangBatDuoc,
            SoChot = SoChot,
            TongSoChot = TongSoChot,
            IdNick = IdNick,
            IdLanLivestream = IdLanLivestream,
            IdKhachHang = IdKhachHang,
            IdDonHang = IdDonHang,
            GhiChu = GhiChu,
        };

        /// <summary>
        /// The order must be saved already, since its id becomes IdDonHang.
        /// </summary>
        public void CapNhatThongTinDonHang(clsDonHang donHang)
        {
            // The date is set first because it raises no notice of its own. The SoDonHangString
            // notices raised by the next two lines then pick up the new date.
            NgayTaoDon = donHang.NgayTao;
            SoDonHang = donHang.SoDonHang;
            IdDonHang = donHang.id;
        }

        /// <summary>
        /// Copies every customer field the row shows. Each observable field that changes raises its
        /// own notice, but IdKhachHang is plain and raises none.
        /// </summary>
        public void CapNhatThongTinKhachHang(clsKhachHang khachHang)
        {
            IdKhachHang = khachHang.id;
            TenKhachHang = khachHang.TenKhachHang;
            SoKhachHang = khachHang.So;
            SoDienThoaiKhachHang = khachHang.SoDienThoai;
            DiaChiKhachHang = khachHang.DiaChi;
            TenLoaiKhachHang = khachHang.TenLoaiKhachHang;
            MauLoaiKhachHang = khachHang.MauLoaiKhachHang;
            TenNhanKhachHang = khachHang.TenNhanKhachHang;
            MauNhanKhachHang = khachHang.MauNhanKhachHang;
            TenPhuongXaKhachHang = khachHang.TenPhuongXa;
        }

        /// <summary>
        /// Copies only the phone number and leaves the other customer fields as they are.
        /// </summary>
        public void CapNhatSoDienThoaiKhachHang(clsKhachHang khachHang) => SoDienThoaiKhachHang = khachHang.SoDienThoai;

        public void CapNhatSoKhachHang(int so) => SoKhachHang = so;
    }
}
