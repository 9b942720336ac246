using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.NghiepVu;
#if ANDROID
#endif

using ClosedXML.Excel;
using Newtonsoft.Json;
using System.IO;
using FFImageLoading.Maui;
using FacebookLivePrinter.Pages.NghiepVu.BanHang;

namespace FacebookLivePrinter.Pages;

public partial class PageLivestream : ContentPage
{
    #region Giao diện

    async void btnMenuItem_Clicked(object sender, EventArgs e)
    {
        if (lwBinhLuan.SelectedItem == null)
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonMotDong"].ToString(), ToastDuration.Short, 14).Show();
            return;
        }

        if (lstMenuContext == null)
        {
            lstMenuContext = new List<clsMenuQuanLy>
                {
                    new clsMenuQuanLy($"📝  {mdlGlobals.DaNgonNgu["NhapGhiChu"]}", "\uDB80\uDF9A", 7, 7),
                    new clsMenuQuanLy($"📘  {mdlGlobals.DaNgonNgu["XemFacebook"]}", "\uDB80\uDF84", 3, 3),
                    new clsMenuQuanLy($"💬  {mdlGlobals.DaNgonNgu["XemZalo"]}", "\uDB82\uDF21", 8, 8),
                    new clsMenuQuanLy($"📞  {mdlGlobals.DaNgonNgu["GoiDienThoai"]}", "\uDB80\uDFF2", 9, 9),
                    new clsMenuQuanLy($"📤  {mdlGlobals.DaNgonNgu["ShareThongTin"]}", "\uDB81\uDC96", 4, 4),
                    new clsMenuQuanLy($"👁\uFE0F  {mdlGlobals.DaNgonNgu["XemMauIn"]}", "\uDB81\uDC2A", 0, 0),
                    new clsMenuQuanLy($"🖨\uFE0F  {mdlGlobals.DaNgonNgu["InBinhLuan"]}", "\uDB81\uDC2A", 2, 2),
                    new clsMenuQuanLy($"✏\uFE0F  {mdlGlobals.DaNgonNgu["SuaKhachHang"]}", "\uDB80\uDFEB", 1, 1),
                    new clsMenuQuanLy($"🏷\uFE0F  {mdlGlobals.DaNgonNgu["GanNhan"]}", "\uDB82\uDECB", 10, 10),
                    new clsMenuQuanLy($"💰  {mdlGlobals.DaNgonNgu["BanHang"]}", "\uDB80\uDDC1", 6, 6),
                };
        }

        await DisplayPopupMenuContext(lstMenuContext, mdlGlobals.DaNgonNgu["ChonTacVu"].ToString());
    }

    private void btnQuetQRCode_Clicked(object sender, EventArgs e)
    {
        PageScanQRCode pageScan = new PageScanQRCode();
        pageScan.TimThayNick += (sender, kq) =>
        {
            txtTimKiem.Text = $"@{kq}";
        };
        Navigation.PushAsync(pageScan);
    }

    private void btnAnhDaiDien_Clicked(object sender, TappedEventArgs e)
    {
        txtTimKiem.TextChanged -= txtTimKiem_TextChanged;
        txtTimKiem.Text = $"@{((sender as Border).BindingContext as clsViewBinhLuan).NickNguoiBinhLuan}";
        btnXoaTimKiem.IsVisible = true;
        TimKiem(txtTimKiem.Text);
        txtTimKiem.TextChanged += txtTimKiem_TextChanged;
    }

    private void LoadImage_Error(object sender, CachedImageEvents.ErrorEventArgs e)
    {
        try
        {
            var avatar = sender as CachedImage;
            if (avatar.Source != null && e.Exception.Message.ToLower().Contains("access denied"))
            {
                //Xóa đường dẫn avatar
                var idCanXoa = avatar.ClassId;
                if (!string.IsNullOrEmpty(idCanXoa))
                {
                    App.dt.DatDuongDanAnhBangNull(idCanXoa);
                }

                avatar.Source = null;
            }
        }
        catch { }
    }

    private void mnKieuChotDon_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new PageCaiDatChotDon());
    }
    private void btnTacVu_Clicked(object sender, EventArgs e)
    {
        clsViewBinhLuan cmtHienTai = (sender as Button).BindingContext as clsViewBinhLuan;
        lwBinhLuan.SelectedItem = cmtHienTai;
        btnMenuItem_Clicked(null, null);
    }
    #endregion
}
