/*
 * Closes a viewer's comment as an order and keeps related records in step. ChotDon optionally
 * takes a note from a popup and gives the comment the next close number for its nick across the
 * sessions in lstIdLanLivestreamCu. It then copies the nick's new close total onto every stored
 * comment from that nick. Next it creates or fills in the linked customer, pushing each change
 * into the matching items of lstBinhLuan. It finally prints and calls ChotThanhDon when the
 * settings allow. KhachHangDaThayDoi reruns the current search whenever a customer changes.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Extensions;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.NghiepVu;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using static FacebookLivePrinter.Models.mdlGlobals;

namespace FacebookLivePrinter.Pages
{
    public partial class PageLivestream : ContentPage
    {
        /// <summary>
        /// Re-applies the text already in the search box, so the filtered list is rebuilt with the
        /// changed customer's data.
        /// </summary>
        private void KhachHangDaThayDoi(object sender, clsKhachHang khachHang)
        {
          
            TimKiem(txtTimKiem.Text);
        }
        async Task<string> ChotDon(clsViewBinhLuan BinhLuan)
        {
            // When BinhLuan is null, the numbering and customer steps are skipped and execution
            // goes straight to the printing and merging checks.
            if (BinhLuan != null)
            {
                if (App.NhapGhiChuKhiChot)
                {
                    PopupNhapGhiChuBinhLuan pop = new PopupNhapGhiChuBinhLuan();
                    // An empty or missing popup result leaves the note as it was and saves
                    // nothing.
                    var data = await this.ShowPopupAsync<string>(pop, PopupOptions.Empty);
                    if (!string.IsNullOrEmpty(data.Result))
                    {
                        string ghiChu = data.Result;
                        BinhLuan.GhiChu = ghiChu;
                        App.dt.SuaBinhLuan(BinhLuan.tBinhLuan);
                    }
                }
                // A missing maximum becomes 0, so a nick's first close gets 1. If the highest
                // stored close number is 3, this comment gets 4.
                int soChot = ((int?)App.dt.LaySoChotLonNhat(BinhLuan.IdNick, lstIdLanLivestreamCu.ToArray())).GetValueOrDefault() + 1;
                BinhLuan.SoChot = soChot;
                // Counts the comments in lstBinhLuan that already carry a close number and shows
                // the count with thousands separators.
                lblSoLuongDaChot.Text = lstBinhLuan.Where(x => x.SoChot != null).Count().ToString("n0");
                // Persists the close number through the underlying tBinhLuan record.
                App.dt.SuaBinhLuan(BinhLuan.tBinhLuan);

                // Runs after the save above, so the count is taken with the new close number
                // already stored.
                var soChotClick = App.dt.DemTongSoChotDon(BinhLuan.IdNick, lstIdLanLivestreamCu.ToArray());
                // The query is materialized with ToList before the loop saves each comment in
                // turn. Every comment of the nick, in the current or listed sessions, gets the
                // same total.
                foreach (var itm in App.dt.LayDanhSachBinhLuanChungNick(BinhLuan.IdNick, lstIdLanLivestreamCu.ToArray()).ToList())
                {
                    itm.TongSoChot = soChotClick;
                    App.dt.SuaBinhLuan(itm);

                    // Cập nhật trực tiếp vào ViewModel để OnPropertyChanged tự động
                    if (lstBinhLuan != null)
                    {
                        var viewItem = lstBinhLuan.Where(x => x != null && itm != null && x.id == itm.id).FirstOrDefault();
                        if (viewItem != null)
                        {
                            viewItem.TongSoChot = soChotClick;
                        }
                    }
                }

                // A comment without a linked customer needs a new customer, and that needs a
                // customer type marked as default.
                if (BinhLuan.IdKhachHang == null)
                {
                    //Kiểm tra xem có loại khách hàng nào được thiết lập là mặc định ko
                    var firstLoaiKH = App.lstLoaiKhachHang.Where(x => x != null && x.MacDinh).FirstOrDefault();
                    if (firstLoaiKH == null)
                    {

                        string KhongTimThayLoaiKhachHangMacDinh = DaNgonNgu["KhongTimThayLoaiKhachHangMacDinh"].ToString();
                        await Toast.Make(KhongTimThayLoaiKhachHangMacDinh, CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
                        // Returning the message skips printing and merging. Callers can tell
                        // failure from success because success returns null.
                        return KhongTimThayLoaiKhachHangMacDinh;
                    }
                    else
                    {
                        // The new customer takes the commenter's name, nick, the default type, the
                        // current time and any phone number caught from this comment.
                        var khachHang = new clsKhachHang();
                        khachHang.TenKhachHang = BinhLuan.TenNguoiBinhLuan;
                        khachHang.IdNick = BinhLuan.IdNick;
                        khachHang.IdLoaiKhachHang = firstLoaiKH.id;
                        khachHang.NgayTao = DateTime.Now;
                        khachHang.SoDienThoai = BinhLuan.SoDienThoaiBatDuoc;

                        // Gán nhãn khách hàng nếu cần
                        if (App.GanNhanKhachHangSauKhiChot && App.IdNhanKhachHang > 0)
                        {
                            khachHang.IdNhanKhachHang = App.IdNhanKhachHang;
                        }

                        // Falls back to a phone number caught from any comment of the same nick.
                        if (string.IsNullOrEmpty(khachHang.SoDienThoai))
                        {
                            var soDienThoai = App.dt.LaySoDienThoaiBatDuocTheoNick(BinhLuan.IdNick);
                            if (!string.IsNullOrEmpty(soDienThoai))
                            {
                                khachHang.SoDienThoai = soDienThoai;
                            }
                        }

                        // The number from SoKhachHangCuoi is assigned before the first save.
                        khachHang.So = App.dt.SoKhachHangCuoi();

                        // Saved before the loop below, which copies khachHang.id onto every
                        // comment of the nick and refreshes the matching view items.
                        App.dt.ThemHoacSuaKhachHang(khachHang);

                        // Cập nhật số khách hàng vào ViewModel
                        foreach (var itm in App.dt.LayDanhSachBinhLuanChungNick(BinhLuan.IdNick, lstIdLanLivestreamCu.ToArray()).ToList())
                        {
                            itm.IdKhachHang = khachHang.id;
                            App.dt.SuaBinhLuan(itm);

                            // Cập nhật trực tiếp vào ViewModel để OnPropertyChanged tự động
                            if (lstBinhLuan != null)
                            {
                                var viewItem = lstBinhLuan.Where(x => x != null && itm != null && x.id == itm.id).FirstOrDefault();
                                if (viewItem != null)
                                {
                                    viewItem.CapNhatThongTinKhachHang(khachHang);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // If no customer is found for the id, none of the customer updates below take
                    // place.
                    var khachHang = App.dt.LayKhachHang(BinhLuan.IdKhachHang ?? 0);
                    if (khachHang != null)
                    {
                        // Gán nhãn khách hàng nếu đã có nhãn và tùy chọn được bật
                        if (App.GanNhanKhachHangSauKhiChot && App.IdNhanKhachHang > 0 && khachHang.IdNhanKhachHang != null)
                        {
                            khachHang.IdNhanKhachHang = App.IdNhanKhachHang;
                            App.dt.ThemHoacSuaKhachHang(khachHang);
                        }

                        // Kiểm tra và cập nhật số khách hàng nếu chưa có
                        if (khachHang.So == 0)
                        {
                            khachHang.So = App.dt.SoKhachHangCuoi();
                            App.dt.ThemHoacSuaKhachHang(khachHang);

                            // Cập nhật số khách hàng vào ViewModel
                            foreach (var itm in App.dt.LayDanhSachBinhLuanChungNick(BinhLuan.IdNick, lstIdLanLivestreamCu.ToArray()).ToList())
                            {
                                // Only the view items are refreshed here. The stored comments are
                                // not saved again.
                                if (lstBinhLuan != null)
                                {
                                    var viewItem = lstBinhLuan.Where(x => x != null && itm != null && x.id == itm.id).FirstOrDefault();
                                    if (viewItem != null)
                                    {
                                        viewItem.CapNhatSoKhachHang(khachHang.So);
                                    }
                                }
                            }
                        }

                        // Kiểm tra và cập nhật số điện thoại nếu chưa có
                        if (string.IsNullOrEmpty(khachHang.SoDienThoai))
                        {
                            var soDienThoai = App.dt.LaySoDienThoaiBatDuocTheoNick(BinhLuan.IdNick);
                            if (!string.IsNullOrEmpty(soDienThoai))
                            {
                                khachHang.SoDienThoai = soDienThoai;
                                App.dt.ThemHoacSuaKhachHang(khachHang);

                                // Cập nhật số điện thoại vào ViewModel
                                foreach (var itm in App.dt.LayDanhSachBinhLuanChungNick(BinhLuan.IdNick, lstIdLanLivestreamCu.ToArray()).ToList())
                                {
                                    if (lstBinhLuan != null)
                                    {
                                        var viewItem = lstBinhLuan.Where(x => x != null && itm != null && x.id == itm.id).FirstOrDefault();
                                        if (viewItem != null)
                                        {
                                            viewItem.CapNhatSoDienThoaiKhachHang(khachHang);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Printing runs on a pool thread so the UI is not blocked, and it is awaited so it
            // finishes before any merge.
            if (App.InKhiChot)
            {
                await Task.Run(() => clsDungChung.InBinhLuan(BinhLuan));
            }

            // Áp dụng cách ghép đơn tự động nếu được bật
            if (kieuChotDon > 0 && kieuChotDon < 4) // Kiểm tra cách ghép đơn hợp lệ (1, 2 hoặc 3)
            {
                // Any kieuChotDon value outside 1 to 3, such as 0, leaves the comment unmerged.
                ChotThanhDon(BinhLuan);
            }

            // Null signals success; only the missing-default-type branch returns text.
            return null;

        }
    }
}
