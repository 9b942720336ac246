/*
 * Shows a form for adding a delivery-unit entry with a short name, full name, note and default
 * flag, and saves it when the add button is pressed. The click handler validates the input, may
 * clear the existing default, and saves through App.dt.ThemHoacSuaDonViGiaoHang. It then adds the
 * entry to the shared App.lstDonViGiaoHang list, raises ThemDonViGiaoHang and pops the page.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.DonViGiaoHang;

public partial class PageThemDonViGiaoHang : ContentPage
{
    /// <summary>
    /// Raised with the new entry only after it is saved and added to the shared list, just before
    /// the page closes.
    /// </summary>
    public EventHandler<clsDonViGiaoHang>? ThemDonViGiaoHang;

    public PageThemDonViGiaoHang()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Checks run in order, and the first failure shows a localized toast and returns without
    /// saving anything.
    /// </summary>
    private async void btnThem_Clicked(object sender, EventArgs e)
    {
        // Kiểm tra tên rút gọn
        if (string.IsNullOrWhiteSpace(txtTenRutGon.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenRutGon"].ToString(), ToastDuration.Short, 14).Show();
            return;
        }

        // Kiểm tra tên đầy đủ
        if (string.IsNullOrWhiteSpace(txtTenDayDu.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenDayDu"].ToString(), ToastDuration.Short, 14).Show();
            return;
        }

        // Kiểm tra trùng tên rút gọn
        if (App.lstDonViGiaoHang.Any(x => x.TenRutGon.Equals(txtTenRutGon.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            // Matches when a stored short name equals the trimmed input ignoring case, so an input
            // of " ghn " clashes with a stored "GHN".
            await Toast.Make(mdlGlobals.DaNgonNgu["TenRutGonDaCo"].ToString(), ToastDuration.Short, 14).Show();
            return;
        }

        // Kiểm tra trùng tên đầy đủ
        if (App.lstDonViGiaoHang.Any(x => x.TenDayDu.Equals(txtTenDayDu.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["TenDayDuDaCo"].ToString(), ToastDuration.Short, 14).Show();
            return;
        }

        // Xử lý đơn vị giao hàng mặc định
        if (chkMacDinh.IsChecked)
        {
            // Only the first entry flagged as default is found and cleared.
            clsDonViGiaoHang donViGiaoHangMacDinh = App.lstDonViGiaoHang.FirstOrDefault(x => x.MacDinh);
            if (donViGiaoHangMacDinh != null)
            {
                bool xacNhan = await DisplayAlertAsync(
                    mdlGlobals.DaNgonNgu["ThongBao"].ToString(),
                    mdlGlobals.DaNgonNgu["DaCoDonViGiaoHangMacDinh"].ToString(),
                    mdlGlobals.DaNgonNgu["TiepTuc"].ToString(),
                    mdlGlobals.DaNgonNgu["Huy"].ToString());

                if (!xacNhan)
                {
                    // Cancelling leaves both the old default and the form unchanged.
                    return;
                }

                // Bỏ mặc định ở cái cũ
                donViGiaoHangMacDinh.MacDinh = false;
                // The old default is saved with its flag cleared before the new entry is saved.
                App.dt.ThemHoacSuaDonViGiaoHang(donViGiaoHangMacDinh);
            }
        }

        // GhiChu stays null when the note field has no text.
        clsDonViGiaoHang donViGiaoHang = new clsDonViGiaoHang
        {
            TenRutGon = txtTenRutGon.Text.Trim(),
            TenDayDu = txtTenDayDu.Text.Trim(),
            GhiChu = txtGhiChu.Text?.Trim(),
            MacDinh = chkMacDinh.IsChecked
        };

        App.dt.ThemHoacSuaDonViGiaoHang(donViGiaoHang);

        // Thêm vào danh sách
        if (App.lstDonViGiaoHang.Count > 0)
        {
            // A non-empty list gets the new entry at index 0, so it appears first.
            App.lstDonViGiaoHang.Insert(0, donViGiaoHang);
        }
        else
        {
            App.lstDonViGiaoHang.Add(donViGiaoHang);
        }

        ThemDonViGiaoHang?.Invoke(this, donViGiaoHang);
        await Navigation.PopAsync();
    }
}
