/*
 * Carries out one entry of the per-comment menu on a chosen comment. TacVuBinhLuan looks up the
 * linked customer and a phone number once, then branches on the entry's kind to open a page,
 * print, share, open a profile or chat, dial, store a note or label the customer. A kind without a
 * case, such as 5, does nothing.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Extensions;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.NghiepVu;
using FacebookLivePrinter.Pages.NghiepVu.BanHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.KhachHang;
using FacebookLivePrinter.Services;

namespace FacebookLivePrinter.Pages;

// The per-comment menu that PageLivestream.NutBam.cs builds (its entries' kinds 0 to 10), each joined to the
// code that does what the entry names.
public partial class PageLivestream
{
    async Task TacVuBinhLuan(int tacVu, clsViewBinhLuan binhLuan)
    {
        // The customer is loaded only when the comment is linked to one; entries 1 and 10 stop
        // with a message while it is null.
        var khachHang = binhLuan.IdKhachHang == null ? null : App.dt.LayKhachHang(binhLuan.IdKhachHang.Value);
        // The customer's stored number wins over the comment's own number field; both may be null,
        // which entry 9 checks before dialing.
        string soDienThoai = binhLuan.SoDienThoaiKhachHang ?? binhLuan.SoDienThoaiBatDuoc;
        switch (tacVu)
        {
            case 0: // Xem mẫu in
                await Navigation.PushAsync(new PageXemMauIn(binhLuan));
                break;
            case 1: // Sửa khách hàng
                if (khachHang == null) { await mdlGlobals.ThongBaoOK(this, "KhachHangChuaLuu"); break; }
                var pageSua = new PageSuaKhachHang(khachHang);
                pageSua.SuaKhachHang += KhachHangDaThayDoi;
                await Navigation.PushAsync(pageSua);
                break;
            case 2: // In bình luận
                // Printing runs on a thread-pool thread so the page stays responsive; a non-null
                // result is an error text shown as a toast.
                string loi = await Task.Run(() => clsDungChung.InBinhLuan(binhLuan));
                if (loi != null) await Toast.Make(loi).Show();
                break;
            case 3: // Xem Facebook
                mdlGlobals.MoLink("https://facebook.com/" + binhLuan.UIDNguoiBinhLuan);
                break;
            case 4: // Share thông tin
                await Share.Default.RequestAsync(new ShareTextRequest
                {
                    Title = binhLuan.TenNguoiBinhLuan,
                    Text = khachHang?.ThongTinKhachHang ?? $"{binhLuan.TenNguoiBinhLuan}\n{binhLuan.NoiDungBinhLuan}\n{soDienThoai}",
                });
                break;
            case 6: // Bán hàng
                // A comment without an order is first closed into one by ChotDon. The selling page
                // opens only if an order id now exists and the closing mode is not 1.
                if (binhLuan.IdDonHang == null) await ChotDon(binhLuan);
                if (binhLuan.IdDonHang != null && kieuChotDon != 1)
                    await Navigation.PushAsync(new PageBanHang(App.dt.LayDonHang(binhLuan.IdDonHang.Value)));
                break;
            case 7: // Nhập ghi chú
                var ghiChu = await this.ShowPopupAsync<string>(new PopupNhapGhiChuBinhLuan());
                // A cancelled or empty note leaves the stored comment untouched.
                if (!string.IsNullOrEmpty(ghiChu.Result))
                {
                    binhLuan.GhiChu = ghiChu.Result;
                    App.dt.SuaBinhLuan(binhLuan.tBinhLuan);
                }
                break;
            case 8: // Xem Zalo
                await ZaloHelper.MoZaloHoacHuongDanCaiDat(soDienThoai);
                break;
            case 9: // Gọi điện thoại
                if (!string.IsNullOrEmpty(soDienThoai) && PhoneDialer.Default.IsSupported) PhoneDialer.Default.Open(soDienThoai);
                break;
            case 10: // Gán nhãn
                if (khachHang == null) { await mdlGlobals.ThongBaoOK(this, "KhachHangChuaLuu"); break; }
                string huy = mdlGlobals.DaNgonNgu["Huy"].ToString();
                string chon = await DisplayActionSheetAsync(mdlGlobals.DaNgonNgu["ChonNhan"].ToString(), huy, null, App.lstNhanKhachHang.Select(x => x.TenNhan).ToArray());
                // Cancel, or a name not in the list, matches no label, so nothing is saved. On a
                // match, the customer is saved with that label and the current search is rerun to
                // refresh the list.
                if (App.lstNhanKhachHang.FirstOrDefault(x => x.TenNhan == chon) is clsNhanKhachHang nhan)
                {
                    khachHang.IdNhanKhachHang = nhan.id;
                    App.dt.ThemHoacSuaKhachHang(khachHang);
                    TimKiem(txtTimKiem.Text);
                }
                break;
        }
    }
}
