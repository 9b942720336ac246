/*
 * Defines the concrete list pages built on PageDanhSach<T>. Each one supplies its rows, the row
 * view, the text for the selected row and its add, edit and delete steps. Most pages show a shared
 * App collection and remove a deleted row from it. The customer and nick pages rebuild their rows
 * from the database on each reload. Two subclasses open the customer and status lists in choosing
 * mode and pass the chosen row on through their own events.
 */
using System.Collections;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.DonHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.KhachHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.LanLivestream;
using FacebookLivePrinter.Pages.ThemSuaXoa.NhanKhachHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.NhanMatHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.Nick;
using FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoan;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages
{
    /// <summary>The Facebook accounts that read the comments.</summary>
    public class PageQuanLyTaiKhoan : PageDanhSach<clsTaiKhoan>
    {
        /// <summary>
        /// No search box and no choosing mode, so the search text passed to DanhSach is ignored.
        /// </summary>
        public PageQuanLyTaiKhoan() : base(NgonNgu.TaiKhoanFacebookLayBinhLuan, false, false) { }

        protected override IEnumerable DanhSach(string tuKhoa) => App.lstTaiKhoan;
        protected override View TaoDong() => new VerticalStackLayout { Children = { Chu("TenFacebook", true), Chu("UserID"), Chu("GhiChu") } };
        protected override string MoTa(clsTaiKhoan item) => item.TenFacebook;

        protected override async Task Them()
        {
            var page = new PageDangNhapFacebook(null);
            // The reload is posted to the main thread because it resets the CollectionView and the
            // count label.
            page.LuuThanhCong += (s, tk) => MainThread.BeginInvokeOnMainThread(NapLai);
            await Navigation.PushAsync(page);
        }

        protected override Task Sua(clsTaiKhoan item) => Navigation.PushAsync(new PageSuaTaiKhoan(item));

        protected override async Task<bool> Xoa(clsTaiKhoan item)
        {
            // The row is deleted from the database first, then removed from the shared list.
            // Returning true makes the base page reset the selection label and reload.
            await App.dt.XoaTaiKhoan(item.id);
            App.lstTaiKhoan.Remove(item);
            return true;
        }
    }

    /// <summary>Customer labels.</summary>
    public class PageQuanLyNhanKhachHang : PageDanhSach<clsNhanKhachHang>
    {
        public PageQuanLyNhanKhachHang() : base(NgonNgu.NhanKhachHang, false, false) { }

        protected override IEnumerable DanhSach(string tuKhoa) => App.lstNhanKhachHang;
        protected override View TaoDong() => The("TenNhan", "Mau");
        protected override string MoTa(clsNhanKhachHang item) => item.TenNhan;

        protected override Task Them()
        {
            var page = new PageThemNhanKhachHang();
            page.ThemNhanKhachHang += (s, nhan) => NapLai();
            return Navigation.PushAsync(page);
        }

        protected override Task Sua(clsNhanKhachHang item) => Navigation.PushAsync(new PageSuaNhanKhachHang(item));

        protected override async Task<bool> Xoa(clsNhanKhachHang item)
        {
            await App.dt.XoaNhanKhachHang(item.id);
            App.lstNhanKhachHang.Remove(item);
            return true;
        }
    }

    /// <summary>
    /// Broadcasts. With chonLive the user ticks the broadcasts the Livestream tab follows (DangChon).
    /// </summary>
    public class PageQuanLyLanLivestream : PageDanhSach<clsLanLivestream>
    {
        public PageQuanLyLanLivestream(bool chonLive) : base(NgonNgu.LanLivestream, false, false)
        {
            // Set after the base constructor has run; the checkbox visibility reads it later, when
            // TaoDong builds each row.
            ChonLive = chonLive;
        }

        readonly bool ChonLive;

        protected override IEnumerable DanhSach(string tuKhoa) => App.lstLanLivestream;

        protected override View TaoDong()
        {
            var chk = new CheckBox { IsVisible = ChonLive, VerticalOptions = LayoutOptions.Center };
            // The checkbox is bound to the broadcast's DangChon, and each change is saved through
            // ThemHoacSuaLanLivestream.
            chk.SetBinding(CheckBox.IsCheckedProperty, "DangChon");
            chk.CheckedChanged += (s, e) =>
            {
                if (chk.BindingContext is clsLanLivestream lan) App.dt.ThemHoacSuaLanLivestream(lan);
            };
            return new HorizontalStackLayout { Spacing = 5, Children = { chk, new VerticalStackLayout { Children = { Chu("TrangThaiVaTen", true), Chu("Link"), Chu("TaoLuc", false, "{0:dd/MM/yyyy HH:mm}") } } } };
        }

        protected override string MoTa(clsLanLivestream item) => item.TrangThaiVaTen;

        protected override Task Them()
        {
            var page = new PageThemLanLivestream(ChonLive);
            page.ThemLanLivestream += (s, lan) => NapLai();
            return Navigation.PushAsync(page);
        }

        protected override Task Sua(clsLanLivestream item) => Navigation.PushAsync(new PageSuaLanLivestream(item));

        protected override async Task<bool> Xoa(clsLanLivestream item)
        {
            await App.dt.XoaLanLivestream(item.id);
            App.lstLanLivestream.Remove(item);
            return true;
        }
    }

    /// <summary>
    /// Customers, searched by name, number (#), nick (@), phone (*) or UID ($) as set in
    /// clsTimKiemKhachHang. With chonKhachHang a tap chooses the customer.
    /// </summary>
    public class PageQuanLyKhachHang : PageDanhSach<clsViewKhachHang>
    {
        protected readonly clsTimKiemKhachHang CauHinh = new();

        /// <summary>
        /// Opens with the search box; chonKhachHang turns on choosing mode.
        /// </summary>
        public PageQuanLyKhachHang(bool chonKhachHang) : base(NgonNgu.KhachHang, chonKhachHang, true)
        {
            var mnCauHinh = new ToolbarItem { Text = NgonNgu.CauHinhTimKiemTuKhoa };
            mnCauHinh.Clicked += async (s, e) =>
            {
                var kq = await CommunityToolkit.Maui.Extensions.PopupExtensions.ShowPopupAsync<bool>(this, new NghiepVu.PopupCauHinhTimKiemKhachHang(CauHinh));
                // The list reloads only when the settings popup returns true.
                if (kq.Result) NapLai();
            };
            ToolbarItems.Add(mnCauHinh);
        }

        protected override IEnumerable DanhSach(string tuKhoa)
        {
            // The shared collection is cleared and refilled rather than replaced, so anything
            // already bound to App.lstKhachHang sees the new rows.
            App.lstKhachHang ??= new RangeObservableCollection<clsViewKhachHang>();
            App.lstKhachHang.Clear();
            // A type or label id of 0 means "any"; both filters and the keyword must match.
            App.lstKhachHang.AddRange(App.dt.LayDanhSachViewKhachHang()
                .Where(x => (CauHinh.idLoaiKhachHang == 0 || x.IdLoaiKhachHang == CauHinh.idLoaiKhachHang)
                         && (CauHinh.idNhanKhachHang == 0 || x.IdNhanKhachHang == CauHinh.idNhanKhachHang)
                         && KhopTuKhoa(x, tuKhoa)));
            return App.lstKhachHang;
        }

        bool KhopTuKhoa(clsViewKhachHang x, string tuKhoa)
        {
            if (string.IsNullOrEmpty(tuKhoa)) return true;
            // Drops the first character, so each prefix is taken as one character; with "#" as the
            // number prefix, "#12" matches only the customer whose So is 12.
            string sau = tuKhoa.Substring(1);
            // The prefixes are tried in order: number, nick, phone, UID. Text with none of them
            // searches the name.
            if (tuKhoa.StartsWith(CauHinh.TienToTimKiemSo)) return x.So?.ToString() == sau;
            if (tuKhoa.StartsWith(CauHinh.TienToTimKiemNick)) return Co(x.Nick, sau);
            if (tuKhoa.StartsWith(CauHinh.TienToTimKiemSDT)) return (x.SoDienThoai ?? "").Contains(sau);
            if (tuKhoa.StartsWith(CauHinh.TienToTimKiemUID)) return x.UID == sau;
            // CoBoDau compares both sides with Vietnamese accents removed; otherwise the match is
            // a plain case-insensitive substring.
            return CauHinh.CoBoDau ? Co(x.TenKhachHang, tuKhoa) : (x.TenKhachHang ?? "").Contains(tuKhoa, StringComparison.OrdinalIgnoreCase);
        }

        protected override View TaoDong() => new VerticalStackLayout
        {
            Children =
            {
                new HorizontalStackLayout { Spacing = 5, Children = { Chu("So", true, "#{0}"), Chu("TenKhachHang", true), The("TenLoai", "MauLoai"), The("TenNhan", "MauNhan") } },
                Chu("SoDienThoai"),
                Chu("DiaChi"),
            },
        };

        protected override string MoTa(clsViewKhachHang item) => item.TenKhachHang;

        protected override Task Them()
        {
            var page = new PageThemKhachHang();
            page.ThemKhachHang += (s, khach) => NapLai();
            return Navigation.PushAsync(page);
        }

        /// <summary>
        /// The edit page takes the underlying customer record, not the view row.
        /// </summary>
        protected override Task Sua(clsViewKhachHang item) => Navigation.PushAsync(new PageSuaKhachHang(item.tKhachHang));

        protected override async Task<bool> Xoa(clsViewKhachHang item)
        {
            // No list removal is needed, since DanhSach rebuilds the collection from the database
            // on the reload that follows.
            await App.dt.XoaKhachHang(item.id);
            return true;
        }
    }

    /// <summary>Facebook users seen in the comments; a nick opens its comment list.</summary>
    public class PageQuanLyNick : PageDanhSach<clsNick>
    {
        readonly clsTimKiemNick CauHinh = new();

        public PageQuanLyNick() : base(NgonNgu.NickBinhLuan, false, true)
        {
            // Nicks are only seen in comments, never added by hand, so the add button is hidden
            // and Them does nothing.
            btnThem.IsVisible = false;
            var mnCauHinh = new ToolbarItem { Text = NgonNgu.CauHinhTimKiemTuKhoa };
            mnCauHinh.Clicked += async (s, e) =>
            {
                var kq = await CommunityToolkit.Maui.Extensions.PopupExtensions.ShowPopupAsync<bool>(this, new NghiepVu.PopupCauHinhTimKiemNick(CauHinh));
                if (kq.Result) NapLai();
            };
            ToolbarItems.Add(mnCauHinh);
        }

        protected override IEnumerable DanhSach(string tuKhoa)
        {
            var ds = App.dt.LayDanhSachNick().AsEnumerable();
            if (!string.IsNullOrEmpty(tuKhoa))
            {
                // As on the customer page, the first character is taken as the prefix. Plain text
                // matches either the name or the nick.
                string sau = tuKhoa.Substring(1);
                if (tuKhoa.StartsWith(CauHinh.TienToTimKiemNick)) ds = ds.Where(x => Co(x.Nick, sau));
                else if (tuKhoa.StartsWith(CauHinh.TienToTimKiemUID)) ds = ds.Where(x => x.UID == sau);
                else if (tuKhoa.StartsWith(CauHinh.TienToTimKiemTen)) ds = ds.Where(x => Co(x.Ten, sau));
                else ds = ds.Where(x => CauHinh.CoBoDau ? Co(x.Ten, tuKhoa) || Co(x.Nick, tuKhoa)
                    : (x.Ten ?? "").Contains(tuKhoa, StringComparison.OrdinalIgnoreCase) || (x.Nick ?? "").Contains(tuKhoa, StringComparison.OrdinalIgnoreCase));
            }
            // A new collection is built and assigned to App.lstNick on each reload.
            App.lstNick = new RangeObservableCollection<clsNick>(ds);
            return App.lstNick;
        }

        protected override View TaoDong() => new VerticalStackLayout { Children = { Chu("Ten", true), Chu("Nick"), Chu("UID") } };
        protected override string MoTa(clsNick item) => item.Ten;
        protected override Task Them() => Task.CompletedTask;
        /// <summary>
        /// For nicks, "edit" opens the nick's comment list.
        /// </summary>
        protected override Task Sua(clsNick item) => Navigation.PushAsync(new PageDanhSachBinhLuan(item));

        protected override async Task<bool> Xoa(clsNick item)
        {
            await App.dt.XoaNick(item.id);
            return true;
        }
    }

    /// <summary>Order statuses. With chonTrangThai a tap chooses the status.</summary>
    public class PageQuanLyTrangThaiDonHang : PageDanhSach<clsTrangThaiDonHang>
    {
        public PageQuanLyTrangThaiDonHang(bool chonTrangThai) : base(NgonNgu.TrangThaiDonHang, chonTrangThai, false) { }

        protected override IEnumerable DanhSach(string tuKhoa) => App.lstTrangThaiDonHang;
        protected override View TaoDong() => The("TenTrangThaiDonHang", "MauDaiDien");
        protected override string MoTa(clsTrangThaiDonHang item) => item.TenTrangThaiDonHang;

        protected override Task Them()
        {
            var page = new PageThemTrangThaiDonHang();
            page.ThemTrangThaiDonHang += (s, t) => NapLai();
            return Navigation.PushAsync(page);
        }

        protected override Task Sua(clsTrangThaiDonHang item) => Navigation.PushAsync(new ThemSuaXoa.PageSuaTrangThaiDonHang(item));

        protected override async Task<bool> Xoa(clsTrangThaiDonHang item)
        {
            // Returning false makes the base page leave the selection label and the list as they
            // are.
            if (App.dt.LayTrangThaiDonHangMacDinh()?.id == item.id) return false;   // the database holds which is the default now
            await App.dt.XoaTrangThaiDonHang(item.id);
            App.lstTrangThaiDonHang.Remove(item);
            return true;
        }
    }

    /// <summary>Item labels.</summary>
    public class PageQuanLyNhanMatHang : PageDanhSach<clsNhanMatHang>
    {
        public PageQuanLyNhanMatHang() : base(NgonNgu.NhanMatHang, false, false) { }

        protected override IEnumerable DanhSach(string tuKhoa) => App.lstNhanMatHang;
        protected override View TaoDong() => The("TenNhan", "Mau");
        protected override string MoTa(clsNhanMatHang item) => item.TenNhan;

        protected override Task Them()
        {
            var page = new PageThemNhanMatHang();
            page.ThemNhanMatHang += (s, n) => NapLai();
            return Navigation.PushAsync(page);
        }

        protected override Task Sua(clsNhanMatHang item) => Navigation.PushAsync(new PageSuaNhanMatHang(item));

        protected override async Task<bool> Xoa(clsNhanMatHang item)
        {
            await App.dt.XoaNhanMatHang(item.id);
            App.lstNhanMatHang.Remove(item);
            return true;
        }
    }
}

namespace FacebookLivePrinter.Pages.ThemSuaXoa.DonHang
{
    /// <summary>The customer list in choosing mode (the order filter).</summary>
    public class PageChonKhachHang : PageQuanLyKhachHang
    {
        public event EventHandler<clsKhachHang> KhachHangDuocChon;

        public PageChonKhachHang() : base(true)
        {
            // The chosen view row is passed on as its customer record.
            DuocChon += (s, khach) => KhachHangDuocChon?.Invoke(this, khach.tKhachHang);
        }
    }
}

namespace FacebookLivePrinter.Pages
{
    /// <summary>The status list in choosing mode (changing the status of orders).</summary>
    public class PageChonTrangThaiDonHang : PageQuanLyTrangThaiDonHang
    {
        public event EventHandler<clsTrangThaiDonHang> TrangThaiDonHangDuocChon
        {
            // Handlers attach straight to the base DuocChon, so they get the tapped status row
            // just before the page pops.
            add => DuocChon += value;
            remove => DuocChon -= value;
        }

        public PageChonTrangThaiDonHang() : base(true) { }
    }
}
