/*
 * Fetches new comments for tracked livestreams, saves each one with its author nick and customer
 * link, and shows it in the list when it passes the current search filter. Fetching pages through
 * a post with an account from the pool and switches to another account when the service reports a
 * token error. It stops at the last comment id already stored for the livestream. Saved comments
 * can be closed into orders, automatically or by button, which reuses an order found for the
 * customer or creates one and can add a preselected item. The per-livestream button menu edits,
 * pauses, resumes or drops tracking by cancelling and replacing the livestream's ctsTheoDoi
 * source, and the scroll handler decides whether the list follows new items.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.NghiepVu.BanHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.LanLivestream;
using FacebookLivePrinter.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace FacebookLivePrinter.Pages
{
    public partial class PageLivestream : ContentPage
    {
        /// <summary>
        /// Collects comments newer than lls.IdCommentCuoi, in the order the service returns them.
        /// Paging stops at the first of these: the stop marker is met, an empty page arrives, no
        /// next page or cursor is reported, cancellation is requested, a non-token error occurs, or
        /// no replacement account is left. Whatever was gathered before the stop is returned, so a
        /// failure on a later page still yields the earlier pages.
        /// </summary>
        private async Task<List<FbComment>> LayCommentMoi(
        clsLanLivestream lls, string postId, CancellationToken ct)
        {
            var ketQua = new List<FbComment>();
            // The id of the last stored comment is the stop marker; if it never appears, paging
            // runs until the page cap or the end of the post.
            string mocDung = lls.IdCommentCuoi;
            string cursor = null;
            int trang = 0;
            // Caps the pages read in one call; with App.SoCommentMoiLanLay at 25, that is at most
            // 250 comments, since pages that fail with a token error are not counted.
            const int soTrangToiDa = 10;

            // When the pool has no account, an empty list is returned without calling the service.
            clsTaiKhoan tk = clsTaiKhoanPool.LayTaiKhoan(lls.IdTaiKhoan);
            if (tk == null)
            {
                AddLogMain("Không có tài khoản khả dụng trong pool.", Colors.Red, 3);
                return ketQua;
            }

            while (!ct.IsCancellationRequested && trang < soTrangToiDa)
            {
                trang++;
                // On the first pass cursor is null, so the service is asked for the first page of
                // the post.
                var kq = await clsFacebookCommentService.LayComment(
                    postId, tk.Token, tk.Cookie, App.SoCommentMoiLanLay, cursor, ct);

                if (!kq.ThanhCong)
                {
                    // Only a token error leads to a retry; any other failure ends paging with the
                    // comments gathered so far.
                    if (kq.TokenLoi)
                    {
                        // Token chết → đổi sang tài khoản khác
                        clsTaiKhoan taiKhoanKhac =
                            clsTaiKhoanPool.LayTaiKhoanKhac(tk.id);

                        if (taiKhoanKhac == null)
                        {
                            AddLogMain(
                                "Hết tài khoản thay thế.",
                                Colors.Red, 3);
                            break;
                        }

                        AddLogMain(
                            $"Token '{tk.TenFacebook}' lỗi: {kq.Loi}. " +
                            $"Đổi tài khoản...",
                            Colors.Red, 3);

                        tk = taiKhoanKhac;
                        cursor = null;  // bắt đầu lại từ đầu bài
                        trang--;        // không tính trang lỗi
                        continue;
                    }

                    // Lỗi khác → ghi log, dừng
                    AddLogMain(
                        "Lấy bình luận lỗi: " + kq.Loi, Colors.Red, 4);
                    break;
                }

                // An empty page ends paging even if the service still reports a next page.
                if (kq.Comments.Count == 0) break;

                bool gặpMốcDừng = false;
                foreach (var cmt in kq.Comments)
                {
                    // The match is exact on LegacyFbid; the marker and everything after it on the
                    // same page are left out of the result.
                    if (cmt.LegacyFbid == mocDung) { gặpMốcDừng = true; break; }
                    ketQua.Add(cmt);
                }

                if (gặpMốcDừng || !kq.HasNextPage
                    || string.IsNullOrEmpty(kq.EndCursor)) break;

                // The cursor from this page requests the next one on the following pass.
                cursor = kq.EndCursor;
            }

            return ketQua;
        }
        // Helper gọn cho background task
        private void AddLogMain(string msg, Color color, int indent)
            => MainThread.BeginInvokeOnMainThread(
                () => AddLog(msg, color, indent: indent, hienThiLenTrinhDuyet: true));

        /// <summary>
        /// Uses a new HttpClient per call. EnsureSuccessStatusCode throws on a non-success status
        /// before anything is written, and a file of the same name in the avatars folder under
        /// local application data is overwritten. Returns the full local path of the written file.
        /// </summary>
        public async Task<string> DownloadImageAsync(string imageUrl, string fileName)
        {
            using var client = new HttpClient();
            var response = await client.GetAsync(imageUrl);
            response.EnsureSuccessStatusCode();

            var image = await response.Content.ReadAsByteArrayAsync();

            // Get app's local storage directory
            var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "avatars");
            // CreateDirectory does nothing when the folder already exists, so repeated downloads
            // can call it every time.
            Directory.CreateDirectory(folderPath);
            var localPath = Path.Combine(folderPath, fileName);
            await File.WriteAllBytesAsync(localPath, image);

            return localPath; // Return local file path
        }

        /// <summary>
        /// Stores one fetched comment and shows it on the page. The order matters: the nick is
        /// found or created first because its id is needed for the close count and the customer
        /// lookup. Item code and phone are captured from the text before the insert, the row is
        /// then reloaded as a view so the list shows its stored form, and only then may auto-close
        /// run. A comment without an id, or already stored for this livestream, is skipped; any
        /// exception is logged and swallowed so the caller can go on with the next comment.
        /// </summary>
        private async Task LuuBinhLuanFacebook(FbComment cmt, int idLanLiveStream)
        {
            try
            {
                if (cmt == null || string.IsNullOrEmpty(cmt.LegacyFbid)) return;
                if (App.dt.BinhLuanDaCo(cmt.LegacyFbid, idLanLiveStream)) return;

                // Missing author fields become empty strings; an empty author id gets no avatar
                // link and is looked up as an empty UID.
                string authorId = cmt.AuthorId ?? "";
                string authorName = cmt.AuthorName ?? "";

                // Link avatar qua Graph API (public, không cần auth)
                string avatarUrl = string.IsNullOrEmpty(authorId)
                    ? null
                    : $"https://graph.facebook.com/{authorId}/picture?width=100&height=100";

                // ── Tìm hoặc tạo Nick ────────────────────────────────────
                clsNick nick = App.dt.LayNickTheoUID(authorId);
                // Stays empty unless the nick's name changes below; it lets the customer name
                // follow a rename only when the customer still carries the old nick name.
                string tenCu = "";  // để đồng bộ video comment

                if (nick != null)
                {
                    // Cập nhật tên nếu đổi
                    if (!string.IsNullOrEmpty(authorName) && nick.Ten != authorName)
                    {
                        tenCu = nick.Ten;
                        nick.Ten = authorName;
                        App.dt.ThemHoacSuaNick(nick);
                    }
                    // Cập nhật avatar nếu chưa có
                    if (string.IsNullOrEmpty(nick.DuongDanAnh) && avatarUrl != null)
                    {
                        // The avatar link is written only when the nick has none, so an existing
                        // path or link is kept.
                        nick.DuongDanAnh = avatarUrl;
                        nick.IDAnh = authorId;
                        App.dt.ThemHoacSuaNick(nick);
                    }
                }
                else
                {
                    // A new nick uses the author id as nick, UID and image id; TaoLuc is the
                    // comment time converted from Unix seconds to local time, while ThemLuc is the
                    // moment it is stored.
                    nick = new clsNick
                    {
                        Nick = authorId,
                        Ten = authorName,
                        UID = authorId,
                        DuongDanAnh = avatarUrl,
                        IDAnh = authorId,
                        TaoLuc = DateTimeOffset.FromUnixTimeSeconds(cmt.CreatedTime)
                                               .LocalDateTime,
                        ThemLuc = DateTime.Now
                    };
                    App.dt.ThemHoacSuaNick(nick);
                }

                // The ids in lstIdLanLivestreamCu bound both the close count and the lookup of the
                // nick's other comments; a null list becomes an empty array.
                int[] idLanLivestreamCu = lstIdLanLivestreamCu?.ToArray() ?? Array.Empty<int>();
                // A new comment starts not closed (SoChot null), and TongSoChot counts this nick's
                // closes over the livestreams listed above.
                var clsBinhLuan = new clsViewBinhLuan
                {
                    IDChat = cmt.LegacyFbid,
                    NoiDungBinhLuan = cmt.Text ?? "",
                    IdNick = nick.id,
                    SoChot = null,
                    TongSoChot = App.dt.DemTongSoChotDon(nick.id, idLanLivestreamCu),
                    BinhLuanLuc = DateTimeOffset.FromUnixTimeSeconds(cmt.CreatedTime).LocalDateTime,
                    IdLanLivestream = idLanLiveStream
                };

                // ── Bắt mã hàng + SĐT ────────────────────────────────────
                BatMaHang(clsBinhLuan);
                // Both captures run before ThemBinhLuan so the captured values are saved with the
                // row and are present for the auto-close check.
                BatSoDienThoai(clsBinhLuan);

                // ── Khách hàng ───────────────────────────────────────────
                clsKhachHang khach = App.dt.LayKhachHangTheoIdNick(nick.id);
                if (khach != null)
                {
                    // The customer name is changed only if it still equals the old nick name, so a
                    // name entered by hand is not replaced.
                    if (tenCu != "" && khach.TenKhachHang == tenCu)
                    {
                        khach.TenKhachHang = authorName;
                        App.dt.ThemHoacSuaKhachHang(khach);
                    }
                    clsBinhLuan.IdKhachHang = khach.id;

                    // Cập nhật SĐT và đồng bộ comment cũ
                    if (clsBinhLuan.SoDienThoaiBatDuoc != null
                        && string.IsNullOrEmpty(khach.SoDienThoai))
                    {
                        // A captured phone only fills an empty customer phone; an existing phone
                        // is never overwritten here.
                        khach.SoDienThoai = clsBinhLuan.SoDienThoaiBatDuoc;
                        App.dt.ThemHoacSuaKhachHang(khach);

                        // Đồng bộ comment cũ của cùng nick trên UI
                        var tatCaBL = App.dt.LayDanhSachBinhLuanChungNick(
                            nick.id, idLanLivestreamCu);
                        // Only rows currently held in lstBinhLuan are updated in place; comments
                        // of the nick that are not loaded are left as they are.
                        foreach (var itm in tatCaBL)
                            lstBinhLuan?
                                .FirstOrDefault(x => x.id == itm.id)?
                                .CapNhatSoDienThoaiKhachHang(khach);
                    }
                }

                // The reload by tbl.id below relies on ThemBinhLuan having set the id of the
                // inserted row.
                var tbl = clsBinhLuan.tBinhLuan;
                App.dt.ThemBinhLuan(tbl);

                var clsView = App.dt.LayViewBinhLuanTheoId(tbl.id);
                // If the stored row cannot be read back as a view, it is neither shown nor
                // auto-closed.
                if (clsView == null) return;

                // ── Lọc theo tìm kiếm ────────────────────────────────────
                string timKiem = txtTimKiem.Text;
                // 0 means plain text search; 1 to 5 mean name, nick, item code, phone and UID.
                // Each matching prefix drops exactly one leading character, so the search prefix
                // followed by abc searches abc with the chosen kind.
                int kieuTimKiem = 0;
                if (timKiem != null)
                {
                    if (timKiem.StartsWith(CauHinhTimKiem.TienToTimKiemTen))
                    { timKiem = timKiem[1..]; kieuTimKiem = 1; }
                    else if (timKiem.StartsWith(CauHinhTimKiem.TienToTimKiemNick))
                    { timKiem = timKiem[1..]; kieuTimKiem = 2; }
                    else if (timKiem.StartsWith(CauHinhTimKiem.TienToTimKiemMa))
                    { timKiem = timKiem[1..]; kieuTimKiem = 3; }
                    else if (timKiem.StartsWith(CauHinhTimKiem.TienToTimKiemSDT))
                    { timKiem = timKiem[1..]; kieuTimKiem = 4; }
                    else if (timKiem.StartsWith(CauHinhTimKiem.TienToTimKiemUID))
                    { timKiem = timKiem[1..]; kieuTimKiem = 5; }
                }

                // A filtered-out comment stays saved but is not shown; the count label reflects
                // shown rows only.
                if (BinhLuanThoaDieuKienLoc(clsView, timKiem, kieuTimKiem))
                    lstBinhLuan.Add(clsView);

                lblSoLuong.Text = lstBinhLuan.Count.ToString("n0");

                // ── Tự động chốt ─────────────────────────────────────────
                if (App.TuDongChot)
                {
                    // KieuTuDongChot 1 needs a captured item code, 2 a phone, and 3 both; any
                    // other value never closes automatically.
                    if ((App.KieuTuDongChot == 1 && !string.IsNullOrEmpty(clsView.MaHangBatDuoc))
                        || (App.KieuTuDongChot == 2 && !string.IsNullOrEmpty(clsView.SoDienThoaiBatDuoc))
                        || (App.KieuTuDongChot == 3
                            && !string.IsNullOrEmpty(clsView.SoDienThoaiBatDuoc)
                            && !string.IsNullOrEmpty(clsView.MaHangBatDuoc)))
                        await ChotDon(clsView);
                }
            }
            catch (Exception ex)
            {
                AddLog("Lỗi lưu bình luận FB: " + ex.Message,
                    Colors.Red, indent: 4, hienThiLenTrinhDuyet: true);
            }
        }

        /// <summary>
        /// Takes the first regex match and upper-cases it, so a12 becomes A12. With no regex the
        /// field is cleared; when the regex exists but does not match, the field is left as it was.
        /// </summary>
        private void BatMaHang(clsViewBinhLuan BinhLuan)
        {
            if (App.RegexBatMaHang != null)
            {
                if (App.RegexBatMaHang.IsMatch(BinhLuan.NoiDungBinhLuan))
                {
                    BinhLuan.MaHangBatDuoc = App.RegexBatMaHang.Match(BinhLuan.NoiDungBinhLuan).Value.ToUpper();
                }
            }
            else
            {
                BinhLuan.MaHangBatDuoc = null;
            }
        }
        /// <summary>
        /// Takes the first phone match, removes dashes and dots, trims it, then pads short forms.
        /// With no regex the field is cleared; with no match it is left as it was.
        /// </summary>
        private void BatSoDienThoai(clsViewBinhLuan BinhLuan)
        {
            if (App.RegexBatSoDienThoai != null)
            {
                if (App.RegexBatSoDienThoai.IsMatch(BinhLuan.NoiDungBinhLuan))
                {
                    BinhLuan.SoDienThoaiBatDuoc = App.RegexBatSoDienThoai.Match(BinhLuan.NoiDungBinhLuan).Value;
                    if (!string.IsNullOrEmpty(BinhLuan.SoDienThoaiBatDuoc))
                    {
                        BinhLuan.SoDienThoaiBatDuoc = BinhLuan.SoDienThoaiBatDuoc.Replace("-", "").Replace(".", "").Trim();
                        // Example: 123-456-789 becomes 123456789, nine characters, so it becomes
                        // 0123456789; a ten-character o123456789 or @123456789 has its first
                        // character replaced, also giving 0123456789.
                        if (BinhLuan.SoDienThoaiBatDuoc.Length == 9) { BinhLuan.SoDienThoaiBatDuoc = "0" + BinhLuan.SoDienThoaiBatDuoc; }
                        else if (BinhLuan.SoDienThoaiBatDuoc.Length == 10 && (BinhLuan.SoDienThoaiBatDuoc.StartsWith("o") || BinhLuan.SoDienThoaiBatDuoc.StartsWith("@"))) { BinhLuan.SoDienThoaiBatDuoc = "0" + BinhLuan.SoDienThoaiBatDuoc[1..]; }
                    }
                }
            }
            else
            {
                BinhLuan.SoDienThoaiBatDuoc = null;
            }
        }

        /// <summary>
        /// The button's ClassId holds the livestream id, and int.Parse throws if it is not numeric.
        /// The chosen action is recognised by comparing label text, so the three labels must
        /// differ. KetThucLuc being null means comments are currently being fetched, which picks
        /// the toggle label.
        /// </summary>
        private async void btnLanLivestream_Clicked(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            int idLanLivestream = int.Parse(btn.ClassId);
            clsLanLivestream LanLivestream = App.lstLanLivestream.FirstOrDefault(x => x.id == idLanLivestream);
            if (LanLivestream == null) { return; }

            string chon;
            string toggleText = LanLivestream.KetThucLuc == null ? "⏸ Ngưng lấy bình luận" : "🔴 Lấy tiếp bình luận";
            string suaText = "✏️ " + mdlGlobals.DaNgonNgu["SuaLanLivestream"].ToString();
            string boTheoDoiText = "🗑️ " + mdlGlobals.DaNgonNgu["BoTheoDoi"].ToString();

            chon = await DisplayActionSheetAsync(
                LanLivestream.Ten,
                "Huỷ",
                null,
                suaText,
                toggleText,
                boTheoDoiText);

            if (chon == suaText)
            {
                int idTaiKhoanCu = LanLivestream.IdTaiKhoan;
                // The account and fetching state are captured before the edit page opens so the
                // callback can tell whether the account changed.
                bool dangLay = LanLivestream.KetThucLuc == null;
                // The callback runs after the edit is saved: it refreshes the button text and
                // re-registers only when the account changed while fetching was on.
                await Navigation.PushAsync(new PageSuaLanLivestream(LanLivestream,
                    async () =>
                    {
                        btn.Text = LanLivestream.TrangThaiVaTen;

                        // Nếu đổi tài khoản và đang lấy comment → hủy cũ, đăng ký lại
                        if (LanLivestream.IdTaiKhoan != idTaiKhoanCu && dangLay)
                        {
                            // The old source is cancelled and cleared before registering again, so
                            // the previous fetch for this livestream is stopped before a new one
                            // starts.
                            LanLivestream.ctsTheoDoi?.Cancel();
                            LanLivestream.ctsTheoDoi = null;
                            await DangKyNhanComment(LanLivestream);
                            AddLog($"{LanLivestream.Ten} → đổi tài khoản, lấy lại bình luận.",
                                   Colors.Green, indent: 1,
                                   hienThiLenTrinhDuyet: true);
                        }
                    }));
            }
            else if (chon == boTheoDoiText)
            {
                // Không cho bỏ theo dõi khi đang chờ kết nối
                if (LanLivestream.DangChoKetNoiServer)
                {
                    // Dropping is refused while the livestream waits for a server connection; a
                    // short toast explains this and nothing changes.
                    var toastChoServer = Toast.Make(mdlGlobals.DaNgonNgu["LivestreamChoKetNoiKhongBoTheoDoi"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
                    await toastChoServer.Show();
                    return;
                }

                // Bỏ theo dõi & xóa clsLanLivestream dòng này trên pnlButton. Set DangChon của lstLanLivestreamDangChon bên quản lý lan livestream là false.
                await BoTheoDoi(idLanLivestream);

                // After BoTheoDoi the button is removed, the selected list is rebuilt from the
                // DangChon flags, and the comment list is re-filtered with the current search
                // text.
                pnlButton.Remove(btn);

                lstLanLivestreamDangChon = App.lstLanLivestream.Where(x => x.DangChon).ToList();
                TimKiem(txtTimKiem.Text);
            }
            else if (chon == toggleText)
            {
                // Toggle ngưng/tiếp tục lấy comment (KHÔNG hủy chọn)
                if (LanLivestream.KetThucLuc == null)
                {
                    // Pausing records an end time and cancels fetching; resuming clears the end
                    // time before registering again. Either way the livestream is saved and the
                    // button text updated.
                    LanLivestream.KetThucLuc = DateTime.Now;
                    LanLivestream.ctsTheoDoi?.Cancel();
                    LanLivestream.ctsTheoDoi = null;
                    AddLog($"{LanLivestream.Ten} → đã ngưng lấy bình luận.",
                           Colors.Orange, indent: 1,
                           hienThiLenTrinhDuyet: true);
                }
                else
                {
                    LanLivestream.KetThucLuc = null;
                    AddLog($"{LanLivestream.Ten} → tiếp tục lấy bình luận.",
                           Colors.Green, indent: 1,
                           hienThiLenTrinhDuyet: true);
                    await DangKyNhanComment(LanLivestream);
                }

                App.dt.ThemHoacSuaLanLivestream(LanLivestream);
                btn.Text = LanLivestream.TrangThaiVaTen;
            }
        }

        /// <summary>
        /// Clears the waiting flag, deselects and cancels the livestream, saves it, and removes its
        /// id from lstIdLanLivestreamCu, so later close counts and lookups of a nick's comments
        /// leave it out. An unknown id does nothing.
        /// </summary>
        private async Task BoTheoDoi(int idLanLivestream)
        {
            clsLanLivestream LanLivestream = App.lstLanLivestream.FirstOrDefault(x => x.id == idLanLivestream);
            if (LanLivestream != null)
            {
                // Reset flag chờ kết nối để cho phép bỏ theo dõi
                LanLivestream.DangChoKetNoiServer = false;

                LanLivestream.DangChon = false;
                LanLivestream.ctsTheoDoi?.Cancel();
                LanLivestream.ctsTheoDoi = null;
                App.dt.ThemHoacSuaLanLivestream(LanLivestream);

                // Cập nhật danh sách
                if (lstIdLanLivestreamCu?.Contains(idLanLivestream) == true)
                    lstIdLanLivestreamCu.Remove(idLanLivestream);
            }
        }

        /// <summary>
        /// The flag and the disabled menu item stop a second tap from opening the page twice.
        /// Without any Facebook account the user is sent to account management instead. The finally
        /// block waits 300 ms before re-enabling, whatever happened.
        /// </summary>
        private async void mnChonLive_Clicked(object sender, EventArgs e)
        {
            if (_dangXuLyChonLive) return;
            _dangXuLyChonLive = true;
            mnChonLive.IsEnabled = false;
            try
            {
                if (App.lstTaiKhoan.Count == 0)
                {
                    await mdlGlobals.ThongBaoOK(this, "CanKhaiBaoTaiKhoanFacebook", "");
                    await Navigation.PushAsync(new PageQuanLyTaiKhoan());
                    return;
                }
                await Navigation.PushAsync(new PageQuanLyLanLivestream(true));
            }
            catch (Exception ex) { await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message); }
            finally
            {
                // Chống double-fire và đảm bảo
                // mở được lại ngay cả khi Navigation thất bại trước đó.
                await Task.Delay(300);
                mnChonLive.IsEnabled = true;
                _dangXuLyChonLive = false;
            }
        }
        /// <summary>
        /// The row's binding context is the comment; it is selected first. A closed comment can be
        /// unclosed after confirmation: the closed-count label is recounted, the comment is saved,
        /// and the nick's total is recomputed over lstIdLanLivestreamCu and written to each of the
        /// nick's comments, both in storage and in visible rows. An unclosed comment goes to
        /// ChotDon.
        /// </summary>
        private async void btnChot_Clicked(object sender, EventArgs e)
        {
            clsViewBinhLuan BinhLuan = (sender as Button).BindingContext as clsViewBinhLuan;
            if (BinhLuan != null)
            {
                lwBinhLuan.SelectedItem = BinhLuan;
                if (BinhLuan.SoChot != null)
                {
                    if (await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["BoChotBinhLuanNay"].ToString()))
                    {
                        BinhLuan.SoChot = null;
                        lblSoLuongDaChot.Text = lstBinhLuan.Where(x => x.SoChot != null).Count().ToString("n0");

                        App.dt.SuaBinhLuan(BinhLuan.tBinhLuan);
                        int TongSoChot = App.dt.DemTongSoChotDon(BinhLuan.IdNick, [.. lstIdLanLivestreamCu]); ;
                        foreach (clsBinhLuan itm in App.dt.LayDanhSachBinhLuanChungNick(BinhLuan.IdNick, [.. lstIdLanLivestreamCu]).ToList())
                        {
                            itm.TongSoChot = TongSoChot;
                            App.dt.SuaBinhLuan(itm);
                            if (lstBinhLuan != null)
                            {
                                var lstBLU = lstBinhLuan.Where(x => x != null && itm != null && x.id == itm.id).FirstOrDefault();
                                if (lstBLU != null)
                                {
                                    lstBLU.TongSoChot = TongSoChot;
                                }
                            }
                        }
                    }
                }
                else
                {
                    await ChotDon(BinhLuan);
                }
            }
        }
        /// <summary>
        /// Turns a closed comment into an order. It needs a linked customer and a default order
        /// status, otherwise it logs and stops. An order already found for the customer across
        /// livestreams is reused; otherwise a new one is created for this comment with zero
        /// discounts. The comment then points at that order. Finally, kieuChotDon 1 opens the sales
        /// page for the order, and 2 adds the preselected item.
        /// </summary>
        private void ChotThanhDon(clsViewBinhLuan BinhLuan)
        {
            if (BinhLuan.IdKhachHang == null)
            {
                AddLog("Không thể chốt thành đơn vì bình luận chưa gắn với khách hàng.", Colors.Red, indent: 4, hienThiLenTrinhDuyet: true);
                return;
            }

            clsTrangThaiDonHang trangThaiMacDinh = App.dt.LayTrangThaiDonHangMacDinh();
            if (trangThaiMacDinh == null)
            {
                AddLog("Không thể chốt thành đơn vì không tìm thấy trạng thái đơn hàng mặc định.", Colors.Red, indent: 4, hienThiLenTrinhDuyet: true);
                return;
            }

            // The cast follows the null check on IdKhachHang above.
            clsDonHang donCu = App.dt.LayDonHangDaCoTrongCacLanLivestream((int)BinhLuan.IdKhachHang);
            if (donCu == null)
            {
                // Tạo đơn hàng mới cho khách hàng
                clsDonHang DonHangMoi = new clsDonHang
                {
                    NgayTao = DateTime.Now,
                    GhiDuLieuLuc = DateTime.Now,
                    IdKhachHang = (int)BinhLuan.IdKhachHang,
                    IdTrangThaiDonHang = trangThaiMacDinh.id,
                    IdBinhLuan = BinhLuan.id,
                    ChietKhauPhanTram = 0f,
                    GiamTien = 0f,
                    GhiChu = null,
                    GhiChuGiaoHang = null
                };
                donCu = DonHangMoi;
                int idDonHang = App.dt.ThemDonHang(donCu);
                // An id above zero counts as success; on failure the method logs and returns
                // before any kieuChotDon step.
                if (idDonHang > 0)
                {
                    BinhLuan.IdDonHang = idDonHang;
                    BinhLuan.CapNhatThongTinDonHang(donCu);
                    App.dt.SuaBinhLuan(BinhLuan.tBinhLuan);

                    // Adjustments whose default amount is zero are skipped; ThuTu is copied so the
                    // new lines keep their configured order.
                    var lstTGDHNgamDinh = App.lstTangGiamDonHang.Where(x => x.SoTienMacDinh != 0f).ToList();
                    if (lstTGDHNgamDinh != null && lstTGDHNgamDinh.Count > 0)
                    {
                        foreach (var tgNganDinh in lstTGDHNgamDinh)
                        {
                            var chiTiet = new clsChiTietTangGiamDonHang
                            {
                                IdDonHang = idDonHang,
                                IdTangGiamDonHang = tgNganDinh.id,
                                SoTien = tgNganDinh.SoTienMacDinh,
                                IdDonHangCu = null,
                                NgayTao = DateTime.Now,
                                ThuTu = tgNganDinh.ThuTu
                            };
                            App.dt.ThemChiTietTangGiamDonHang(chiTiet);
                        }
                    }
                }
                else
                {
                    AddLog("Thêm đơn hàng thất bại", Colors.Red, indent: 4, hienThiLenTrinhDuyet: true);
                    return;
                }
            }
            else
            {
                // Cập nhật đơn hàng đã có
                BinhLuan.IdDonHang = donCu.id;
                BinhLuan.CapNhatThongTinDonHang(donCu);
                App.dt.SuaBinhLuan(BinhLuan.tBinhLuan);
            }

            if (kieuChotDon == 1)
            {
                PageBanHang PageBanHang = new PageBanHang(donCu);
                // The navigation is not awaited, so the method finishes while the page is being
                // pushed.
                _ = Navigation.PushAsync(PageBanHang);
            }


            if (kieuChotDon == 2)
            {
                if (idMatHangChonSan == 0)
                {
                    AddLog("Không thể thêm mặt hàng vào đơn hàng vì chưa chọn mặt hàng chọn sẵn.", Colors.Red, indent: 4, hienThiLenTrinhDuyet: true);
                }
                else
                {
                    // The preselected item is looked up only to copy its code; name and price come
                    // from the page's own preselected values.
                    var lstMatHang = App.dt.LayMatHang(idMatHangChonSan);
                    if (lstMatHang == null)
                    {
                        AddLog("Không thể thêm mặt hàng vào đơn hàng vì không tìm thấy mặt hàng chọn sẵn.", Colors.Red, indent: 4, hienThiLenTrinhDuyet: true);
                    }
                    else if (string.IsNullOrEmpty(TenMatHangChonSan))
                    {
                        AddLog("Không thể thêm mặt hàng vào đơn hàng vì chưa có tên mặt hàng chọn sẵn.", Colors.Red, indent: 4, hienThiLenTrinhDuyet: true);
                    }
                    else
                    {
                        // Adds one unit of the preselected item at DonGiaMatHangChonSan to the
                        // reused or new order.
                        var chiTietDonHang = new clsChiTietDonHang
                        {
                            IdDonHang = donCu.id,
                            IdMatHang = idMatHangChonSan,
                            TenMatHang = TenMatHangChonSan,
                            MaMatHang = lstMatHang.MaMatHang,
                            SoLuong = 1f,
                            DonGia = DonGiaMatHangChonSan,
                            NgayTao = DateTime.Now,
                            GhiChu = string.Empty
                        };
                        App.dt.ThemChiTietDonHang(chiTietDonHang);
                    }
                }
            }
        }

        /// <summary>
        /// The list counts as at the bottom when the last visible index is the last item, e.g.
        /// index 49 of 50 items. At the bottom new items keep the last one in view and the
        /// scroll-down button hides. Otherwise the current items stay in place and the button
        /// shows. The mode is written only when it differs.
        /// </summary>
        private void lwBinhLuan_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            DangOCuoi = (e.LastVisibleItemIndex == lstBinhLuan.Count() - 1);
            btnCuonXuong.IsVisible = !DangOCuoi;
            if (DangOCuoi)
            {
                if (lwBinhLuan.ItemsUpdatingScrollMode == ItemsUpdatingScrollMode.KeepItemsInView)
                {
                    lwBinhLuan.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView;
                }
            }
            else
            {
                // Đang Sroll lên => Không scroll
                if (lwBinhLuan.ItemsUpdatingScrollMode == ItemsUpdatingScrollMode.KeepLastItemInView)
                {
                    lwBinhLuan.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepItemsInView;
                }
            }
        }
    }
}
