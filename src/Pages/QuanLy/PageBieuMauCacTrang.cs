/*
 * Concrete forms built on PageBieuMau. Adding and editing an item share one form, which checks the
 * code, name, type and code uniqueness before saving, then raises the subclass's event. Further
 * forms cover an item name, an order line, an order charge and a Facebook account, plus two
 * carrier settings pages that supply only a title and a settings type. A save writes through
 * App.dt and pops the page; a failed check shows a message and keeps the page open.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.MatHang
{
    /// <summary>Adds an item (PageThemMatHang) or edits one (PageSuaMatHang).</summary>
    public abstract class PageMatHangBieuMau : PageBieuMau
    {
        /// <summary>
        /// Edited in place: the form's values are written onto this object, which the add or edit
        /// event then passes on.
        /// </summary>
        protected readonly clsMatHang MatHang;
        readonly Entry txtMa, txtTen, txtDonVi, txtQuyCach, txtMaVach, txtGiaLe, txtGiaSi, txtGiaNhap, txtTonKho, txtGhiChu;
        readonly Picker pickerLoai, pickerNhan;
        readonly Switch swNgungKinhDoanh;

        protected PageMatHangBieuMau(string tieuDe, clsMatHang matHang) : base(tieuDe)
        {
            MatHang = matHang;
            txtMa = ONhap(NgonNgu.MaMatHang, matHang.MaMatHang);
            txtTen = ONhap(NgonNgu.TenMatHang, matHang.TenMatHang);
            var lstLoai = App.dt.LayDanhSachLoaiMatHang();   // every type: the type list's search refills App.lstLoaiMatHang
            pickerLoai = OChon(NgonNgu.LoaiMatHang, lstLoai, x => x.id == matHang.IdLoaiMatHang, nameof(clsLoaiMatHang.TenLoai));
            var btnChonLoai = new Button { Text = NgonNgu.ChonLoaiMatHang };
            btnChonLoai.Clicked += async (s, e) =>
            {
                var page = new LoaiMatHang.PageChonLoaiMatHang();
                // After a type is chosen, the picker's list is reloaded so that a type added in
                // the chooser appears. The choice is then matched by id rather than by the event's
                // object.
                page.LoaiMatHangDuocChon += (_, loai) =>
                {
                    pickerLoai.ItemsSource = lstLoai = App.dt.LayDanhSachLoaiMatHang();   // with a type added from the chooser
                    pickerLoai.SelectedItem = lstLoai.FirstOrDefault(x => x.id == loai.id);
                };
                await Navigation.PushAsync(page);
            };
            // Rows are appended in order, so this button sits directly under the type picker.
            pnlMain.Add(btnChonLoai);
            pickerNhan = OChon(NgonNgu.NhanMatHang, App.lstNhanMatHang, x => x.id == matHang.IdNhanMatHang, nameof(clsNhanMatHang.TenNhan));
            txtDonVi = ONhap(NgonNgu.DonVi, matHang.DonVi);
            txtQuyCach = ONhap(NgonNgu.QuyCach, matHang.QuyCach);
            txtMaVach = ONhap(NgonNgu.MaVach, matHang.MaVach);
            txtGiaLe = ONhap(NgonNgu.GiaBanLe, matHang.GiaBanLe, true);
            txtGiaSi = ONhap(NgonNgu.GiaBanSi, matHang.GiaBanSi, true);
            txtGiaNhap = ONhap(NgonNgu.GiaNhap, matHang.GiaNhap, true);
            txtTonKho = ONhap(NgonNgu.TonKho, matHang.TonKho, true);
            txtGhiChu = ONhap(NgonNgu.GhiChu, matHang.GhiChu);
            swNgungKinhDoanh = OBat(NgonNgu.NgungKinhDoanh, matHang.IsNgungKinhDoanh);
        }

        protected abstract void DaLuu();

        protected override async Task Luu()
        {
            if (string.IsNullOrWhiteSpace(txtMa.Text)) { await BaoLoi("VuiLongNhapMaMatHang"); return; }
            if (string.IsNullOrWhiteSpace(txtTen.Text)) { await BaoLoi("VuiLongNhapTenMatHang"); return; }
            if (pickerLoai.SelectedItem is not clsLoaiMatHang loai) { await BaoLoi("VuiLongChonLoaiMatHang"); return; }
            // Uniqueness ignores case and surrounding spaces, and skips the item itself by id, so
            // editing without changing the code passes. For example, an existing "ab1" blocks a
            // new " AB1 ".
            if (App.dt.LayDanhSachViewMatHang().Any(x => x.id != MatHang.id && string.Equals(x.MaMatHang, txtMa.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
            { await BaoLoi("MaMatHangDaTonTai"); return; }
            MatHang.MaMatHang = txtMa.Text.Trim();
            MatHang.TenMatHang = txtTen.Text.Trim();
            MatHang.IdLoaiMatHang = loai.id;
            // No label picked saves null.
            MatHang.IdNhanMatHang = (pickerNhan.SelectedItem as clsNhanMatHang)?.id;
            MatHang.DonVi = txtDonVi.Text;
            MatHang.QuyCach = txtQuyCach.Text;
            MatHang.MaVach = txtMaVach.Text;
            // Numeric fields that do not parse are saved as 0.
            MatHang.GiaBanLe = So(txtGiaLe);
            MatHang.GiaBanSi = So(txtGiaSi);
            MatHang.GiaNhap = So(txtGiaNhap);
            MatHang.TonKho = So(txtTonKho);
            MatHang.GhiChu = txtGhiChu.Text;
            MatHang.IsNgungKinhDoanh = swNgungKinhDoanh.IsToggled;
            // The accent-stripped copies of the name and code are recomputed on every save, so
            // they follow the edited text.
            MatHang.TenMatHangKhongDau = clsDungChung.KhongBoDauHoacBoDau(true, MatHang.TenMatHang);
            MatHang.MaMatHangKhongDau = clsDungChung.KhongBoDauHoacBoDau(true, MatHang.MaMatHang);
            // DaLuu and the page close happen only after a successful write. On failure, the
            // object already holds the new values but the page stays open.
            if (!App.dt.ThemHoacSuaMatHang(MatHang)) { await BaoLoi("GapLoi"); return; }
            DaLuu();
            await Navigation.PopAsync();
        }
    }

    public class PageThemMatHang : PageMatHangBieuMau
    {
        public event EventHandler<clsMatHang> ThemMatHang;

        /// <summary>
        /// A new item starts with the first item type, or 0 when none exist, plus a default unit
        /// text and the current time.
        /// </summary>
        public PageThemMatHang() : base(NgonNgu.ThemVietThuong, new clsMatHang { NgayTao = DateTime.Now, DonVi = "cái", IdLoaiMatHang = App.dt.LayDanhSachLoaiMatHang().FirstOrDefault()?.id ?? 0 }) { }

        protected override void DaLuu() => ThemMatHang?.Invoke(this, MatHang);
    }

    public class PageSuaMatHang : PageMatHangBieuMau
    {
        public event EventHandler<clsMatHang> SuaMatHang;

        /// <summary>
        /// A null item opens the form on a fresh object stamped with the current time.
        /// </summary>
        public PageSuaMatHang(clsMatHang? matHang) : base(NgonNgu.SuaVietThuong, matHang ?? new clsMatHang { NgayTao = DateTime.Now }) { }

        protected override void DaLuu() => SuaMatHang?.Invoke(this, MatHang);
    }
}

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TenMatHang
{
    public class PageSuaTenMatHang : PageBieuMau
    {
        public event EventHandler<clsTenMatHang> SuaTenMatHang;
        readonly clsTenMatHang tenMatHang;
        readonly Entry txtTenMatHang;

        public PageSuaTenMatHang(clsTenMatHang tenMatHang) : base(NgonNgu.SuaVietThuong)
        {
            this.tenMatHang = tenMatHang;
            txtTenMatHang = ONhap(NgonNgu.TenMatHang, tenMatHang.TenMatHang);
        }

        protected override async Task Luu()
        {
            // Text is trimmed before the empty check, so a name of spaces alone is refused.
            string ten = txtTenMatHang.Text?.Trim();
            if (string.IsNullOrEmpty(ten)) { await BaoLoi("VuiLongNhapTenMatHang"); return; }
            tenMatHang.TenMatHang = ten;
            // The accent-free copy is derived from the trimmed name.
            tenMatHang.TenMatHangKhongDau = mdlGlobals.BoDauTiengViet(ten);
            App.dt.ThemHoacSuaTenMatHang(tenMatHang);
            SuaTenMatHang?.Invoke(this, tenMatHang);
            await Navigation.PopAsync();
        }
    }
}

namespace FacebookLivePrinter.Pages.ThemSuaXoa.ChiTietDonHang
{
    /// <summary>Edits a line of an order: quantity, price, discounts and note.</summary>
    public class PageSuaChiTietDonHang : PageBieuMau
    {
        readonly clsChiTietDonHang chiTiet;
        readonly Entry txtSoLuong, txtDonGia, txtChietKhauPhanTram, txtChietKhauTien, txtGhiChu;

        public PageSuaChiTietDonHang(clsChiTietDonHang chiTietDonHang) : base(chiTietDonHang.TenMatHang)
        {
            chiTiet = chiTietDonHang;
            txtSoLuong = ONhap(NgonNgu.SoLuong, chiTiet.SoLuong, true);
            txtDonGia = ONhap(NgonNgu.DonGia, chiTiet.DonGia, true);
            txtChietKhauPhanTram = ONhap(NgonNgu.ChietKhauPhanTram, chiTiet.ChietKhauPhanTram, true);
            txtChietKhauTien = ONhap(NgonNgu.ChietKhauTien, chiTiet.ChietKhauTien, true);
            txtGhiChu = ONhap(NgonNgu.GhiChu, chiTiet.GhiChu);
        }

        protected override async Task Luu()
        {
            // Quantity must be above zero and the percent discount must be within 0 to 100, so 120
            // or -5 is refused. The price and the money discount have no range check.
            if (So(txtSoLuong) <= 0) { await Toast.Make("Số lượng không hợp lệ").Show(); return; }
            if (So(txtChietKhauPhanTram) is < 0 or > 100) { await BaoLoi("ChietKhauKhongHopLe"); return; }
            // Each field is parsed again with So, and unparsable text counts as 0; an empty
            // quantity is therefore already refused by the check above.
            chiTiet.SoLuong = So(txtSoLuong);
            chiTiet.DonGia = So(txtDonGia);
            chiTiet.ChietKhauPhanTram = So(txtChietKhauPhanTram);
            chiTiet.ChietKhauTien = So(txtChietKhauTien);
            chiTiet.GhiChu = txtGhiChu.Text;
            App.dt.CapNhatChiTietDonHang(chiTiet);
            await Navigation.PopAsync();
        }
    }
}

namespace FacebookLivePrinter.Pages.ThemSuaXoa.ChiTietTangGiamDonHang
{
    /// <summary>Adds a charge or deduction (shipping fee, deposit, ...) to an order.</summary>
    public class PageThemChiTietTangGiam : PageBieuMau
    {
        readonly clsDonHang donHang;
        readonly Picker pickerTangGiam;
        readonly Entry txtSoTien, txtGhiChu;

        public PageThemChiTietTangGiam(clsDonHang donHang) : base(NgonNgu.TangGiam)
        {
            this.donHang = donHang;
            // The always-false predicate leaves the picker with no selection, so a charge must be
            // picked before saving.
            pickerTangGiam = OChon(NgonNgu.TangGiam, App.lstTangGiamDonHang, x => false, nameof(clsTangGiamDonHang.TenKhoangTangGiam));
            txtSoTien = ONhap(NgonNgu.SoTien, 0, true);
            txtGhiChu = ONhap(NgonNgu.GhiChu, "");
            // Picking a charge overwrites the amount with that charge's default, discarding any
            // amount typed before the pick.
            pickerTangGiam.SelectedIndexChanged += (s, e) =>
            {
                if (pickerTangGiam.SelectedItem is clsTangGiamDonHang tg) txtSoTien.Text = tg.SoTienMacDinh.ToString();
            };
        }

        protected override async Task Luu()
        {
            if (pickerTangGiam.SelectedItem is not clsTangGiamDonHang tg) { await BaoLoi("VuiLongChonMotDong"); return; }
            // The new row's order number follows the order's current last one, e.g. a last number
            // of 3 gives 4.
            App.dt.ThemChiTietTangGiamDonHang(new clsChiTietTangGiamDonHang
            {
                IdDonHang = donHang.id,
                IdTangGiamDonHang = tg.id,
                SoTien = So(txtSoTien),
                GhiChu = txtGhiChu.Text,
                NgayTao = DateTime.Now,
                ThuTu = App.dt.LayThuTuCuoiChiTietTangGiamDonHang(donHang.id) + 1,
            });
            await Navigation.PopAsync();
        }
    }
}

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoanDayDon
{
    public class PageCaiDatThongSoGiaoHangNhanh : PageCaiDatThongSo<clsThongSoGHN>
    {
        /// <summary>
        /// Only the title and the settings type vary; the rows and the saving come from
        /// PageCaiDatThongSo.
        /// </summary>
        public PageCaiDatThongSoGiaoHangNhanh(string thongSoJson) : base("GHN", thongSoJson) { }
    }

    public class PageCaiDatThongSoBest : PageCaiDatThongSo<clsThongSoBest>
    {
        public PageCaiDatThongSoBest(string thongSoJson) : base("BEST", thongSoJson) { }
    }
}

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoan
{
    /// <summary>
    /// Adds a Facebook account that reads the comments, or renews one: the account's name, user id,
    /// access token and cookie, as Facebook gives them after signing in on its page.
    /// </summary>
    public class PageDangNhapFacebook : PageBieuMau
    {
        public event EventHandler<clsTaiKhoan> LuuThanhCong;
        readonly clsTaiKhoan taiKhoan;
        readonly Entry txtTen, txtUserID, txtToken, txtCookie;

        public PageDangNhapFacebook(clsTaiKhoan? taiKhoan) : base("Đăng nhập facebook")
        {
            // Without an account, a fresh one is created, marked in use and stamped with the
            // current time.
            this.taiKhoan = taiKhoan ?? new clsTaiKhoan { TaoLuc = DateTime.Now, SuDung = true };
            txtTen = ONhap(NgonNgu.TenFacebook, this.taiKhoan.TenFacebook);
            txtUserID = ONhap("UID", this.taiKhoan.UserID);
            txtToken = ONhap("Token", this.taiKhoan.Token);
            txtCookie = ONhap("Cookie", this.taiKhoan.Cookie);
        }

        public void Close() => Navigation.PopAsync();

        protected override async Task Luu()
        {
            // Only the token is required. A blank name falls back to the UID text, and the login
            // name is set to the same display name.
            if (string.IsNullOrWhiteSpace(txtToken.Text)) { await BaoLoi("DuLieuSai"); return; }
            taiKhoan.TenFacebook = string.IsNullOrWhiteSpace(txtTen.Text) ? txtUserID.Text : txtTen.Text.Trim();
            taiKhoan.TaiKhoan = taiKhoan.TenFacebook;
            taiKhoan.UserID = txtUserID.Text?.Trim();
            taiKhoan.Token = txtToken.Text.Trim();
            taiKhoan.Cookie = txtCookie.Text?.Trim();
            taiKhoan.LanCuoiSuDung = DateTime.Now;
            App.dt.ThemHoacSuaTaiKhoan(taiKhoan);
            // A new account goes to the front of the in-memory account list; one already in the
            // list keeps its place.
            if (!App.lstTaiKhoan.Contains(taiKhoan)) App.lstTaiKhoan.Insert(0, taiKhoan);
            LuuThanhCong?.Invoke(this, taiKhoan);
            Close();
        }
    }
}
