/*
 * Edits one delivery-unit record passed in by the caller. The constructor fills the form from that
 * record, and both save buttons run the same validate-and-save routine. That routine rejects empty
 * names and names already used by another entry in App.lstDonViGiaoHang. It may also clear the
 * default flag on another entry after asking the user. It then writes the fields back into the
 * same object, saves it through App.dt, raises SuaDonViGiaoHang and closes the page.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.DonViGiaoHang;

public partial class PageSuaDonViGiaoHang : ContentPage
{
    /// <summary>
    /// The record is changed in place on save, so the caller's instance holds the new values
    /// afterwards.
    /// </summary>
    readonly clsDonViGiaoHang donViGiaoHang;

    /// <summary>
    /// Sửa đơn vị giao hàng (DonViGiaoHang)
    /// </summary>
    public EventHandler<clsDonViGiaoHang>? SuaDonViGiaoHang;

    /// <summary>
    /// Khởi tạo trang sửa đơn vị giao hàng (DonViGiaoHang)
    /// </summary>
    /// <param name="donViGiaoHang"></param>
    public PageSuaDonViGiaoHang(clsDonViGiaoHang donViGiaoHang)
    {
        InitializeComponent();

        this.donViGiaoHang = donViGiaoHang;

        CapNhatHienThi();
    }

    private void CapNhatHienThi()
    {
        chkKhongSuaXoa.IsChecked = donViGiaoHang.KhongSuaXoa;
        txtTenRutGon.Text = donViGiaoHang.TenRutGon;
        txtTenDayDu.Text = donViGiaoHang.TenDayDu;
        txtGhiChu.Text = donViGiaoHang.GhiChu;
        chkMacDinh.IsChecked = donViGiaoHang.MacDinh;

        // A locked record keeps both names read-only, while the note and the default flag can
        // still be edited.
        if (chkKhongSuaXoa.IsChecked == true)
        {
            txtTenRutGon.IsEnabled = false;
            txtTenDayDu.IsEnabled = false;
        }
    }

    private async void btnSua_Clicked(object sender, EventArgs e)
    {
        await CapNhatDonViGiaoHang();
    }

    private async void btnSuaTop_Clicked(object sender, EventArgs e)
    {
        await CapNhatDonViGiaoHang();
    }

    private async Task CapNhatDonViGiaoHang()
    {
        if (string.IsNullOrEmpty(txtTenRutGon.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenRutGon"].ToString(), ToastDuration.Short).Show();
            return;
        }

        if (string.IsNullOrEmpty(txtTenDayDu.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenDayDu"].ToString(), ToastDuration.Short).Show();
            return;
        }

        // The record's own id is skipped so it can keep its own name. For example, saving "ABC" as
        // "abc " passes, but "abc" fails if another entry is named "ABC".
        if (App.lstDonViGiaoHang.Any(x => x.id != donViGiaoHang.id && x.TenRutGon.Equals(txtTenRutGon.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["TenRutGonDaCo"].ToString(), ToastDuration.Short).Show();
            return;
        }

        if (App.lstDonViGiaoHang.Any(x => x.id != donViGiaoHang.id && x.TenDayDu.Equals(txtTenDayDu.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["TenDayDuDaCo"].ToString(), ToastDuration.Short).Show();
            return;
        }

        // Bỏ mặc định của đơn vị giao hàng khác đang là mặc định
        clsDonViGiaoHang? donViGiaoHangMacDinh = App.lstDonViGiaoHang.FirstOrDefault(x => x.MacDinh && x.id != donViGiaoHang.id);
        // The prompt appears only when this record is set as default and another one already is.
        // Cancelling returns before anything is changed.
        if (chkMacDinh.IsChecked && donViGiaoHangMacDinh != null)
        {
            if (!await DisplayAlertAsync(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), mdlGlobals.DaNgonNgu["DaCoTaiKhoanChinh"].ToString(), mdlGlobals.DaNgonNgu["TiepTuc"].ToString(), mdlGlobals.DaNgonNgu["Huy"].ToString()))
            {
                return;
            }  

            // The other record is saved with its flag cleared before this one is saved as default.
            donViGiaoHangMacDinh.MacDinh = false;
            App.dt.ThemHoacSuaDonViGiaoHang(donViGiaoHangMacDinh);
        }

        // Cập nhật dữ liệu
        donViGiaoHang.TenRutGon = txtTenRutGon.Text.Trim();
        donViGiaoHang.TenDayDu = txtTenDayDu.Text.Trim();
        // The note may be null, and ?. keeps it null instead of throwing.
        donViGiaoHang.GhiChu = txtGhiChu.Text?.Trim();
        donViGiaoHang.KhongSuaXoa = chkKhongSuaXoa.IsChecked;
        donViGiaoHang.MacDinh = chkMacDinh.IsChecked;

        App.dt.ThemHoacSuaDonViGiaoHang(donViGiaoHang);

        // Subscribers receive the same instance after it has been saved, and then the page is
        // popped.
        SuaDonViGiaoHang?.Invoke(this, donViGiaoHang);
        await Navigation.PopAsync();
    }
}
