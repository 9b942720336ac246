/*
 * Handles the order-management page's context menu. The list view's current selection is captured,
 * an action sheet of menu entries is shown, and the chosen entry's ThuTu number picks the action:
 * selling, editing, printing, printing carrier slips, cancelling pushed orders, pushing orders,
 * changing status, or selecting and deselecting everything. Carrier-specific work is chosen by
 * comparing a carrier name with the strings "GHN", "BEST" and "JT". The multi-order print and
 * cancel actions disable the whole page while they await and re-enable it in a finally block.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.DonHang;

namespace FacebookLivePrinter.Pages;

public partial class PageQuanLyDonHang : ContentPage
{
    /// <summary>
    /// Shows the menu built from lst under the title TieuDe and runs the chosen action on the
    /// orders that were selected when the menu opened. Actions that need one order use only the
    /// first selected item, and any other selected orders are ignored.
    /// </summary>
    public async Task DisplayPopupMenuContext(List<clsMenuQuanLy> lst, string TieuDe)
    {
        // The selection is copied before the first await. Changes to the list view's selection
        // while dialogs are open do not affect the action. A null SelectedItems gives an empty
        // list, which leads to the "choose a row" toast.
        List<clsViewDonHang> selectedOrders = lwDonHang.SelectedItems?.Cast<clsViewDonHang>().ToList() ?? new List<clsViewDonHang>();

        string action = await DisplayActionSheet(TieuDe, mdlGlobals.DaNgonNgu["Huy"].ToString(), null, lst.Select(m => m.TenMenu).ToArray());
        // The action sheet returns the cancel text or an empty result when it is dismissed. Either
        // one ends the method with no action.
        if (string.IsNullOrEmpty(action) || action == mdlGlobals.DaNgonNgu["Huy"].ToString()) return;

        // Matching is by the displayed text, so when two entries share a TenMenu the first one in
        // lst wins. The entry's ThuTu, not its position in the list, selects the branch below.
        var selectedMenu = lst.FirstOrDefault(m => m.TenMenu == action);
        if (selectedMenu == null) return;

        // Only ThuTu values 1 to 11 are handled. Any other number falls through the switch and
        // nothing happens.
        switch (selectedMenu.ThuTu)
        {
            case 1: // Bán hàng
                if (selectedOrders.Count > 0)
                {
                    var viewDonHang = selectedOrders[0];
                    // The view row is converted to the order model that the selling page takes.
                    var donHangBanHang = viewDonHang.ToDonHang();
                    await Navigation.PushAsync(new Pages.NghiepVu.BanHang.PageBanHang(donHangBanHang));
                }
                else
                    await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonMotDong"].ToString()).Show();
                break;
            case 2: // Sửa
                if (selectedOrders.Count > 0)
                {
                    var viewDonHang = selectedOrders[0];
                    // The edit page receives only the order's Id, not the view row.
                    await Navigation.PushAsync(new Pages.ThemSuaXoa.DonHang.PageSuaDonHang(viewDonHang.Id));
                }
                else
                    await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonMotDong"].ToString()).Show();
                break;
            case 3: // In
                if (selectedOrders.Count > 0)
                {
                    if (selectedOrders.Count > 1)
                    {
                        // A confirmation appears only when more than one order is selected, so a
                        // single order prints at once. "n0" adds group separators to the count, so
                        // 1234 shows as 1,234 under an English culture.
                        bool answer = await DisplayAlert(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), "In " + selectedOrders.Count.ToString("n0") + " đơn hàng?", mdlGlobals.DaNgonNgu["Co"].ToString(), mdlGlobals.DaNgonNgu["Khong"].ToString());
                        if (!answer) return;
                    }
                    // Disabling the page stops a second menu action from starting while the prints
                    // are awaited. The finally block re-enables it even if a print throws, but the
                    // exception still leaves this method.
                    this.IsEnabled = false;
                    try
                    {
                        foreach (var viewDonHang in selectedOrders)
                        {
                            // Orders print one after another in selection order. An exception here
                            // stops the remaining orders from printing.
                            await Pages.NghiepVu.BanHang.PageInDonHang.PrintOrderFromExternal(viewDonHang.Id);
                        }
                    }
                    finally
                    {
                        this.IsEnabled = true;
                    }
                }
                else
                    await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonMotDong"].ToString()).Show();
                break;
            case 10: // In phiếu giao hàng
                if (selectedOrders.Count > 0)
                {
                    if (selectedOrders.Count > 1)
                    {
                        bool answer = await DisplayAlert(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), "In " + selectedOrders.Count.ToString("n0") + " phiếu giao hàng?", mdlGlobals.DaNgonNgu["Co"].ToString(), mdlGlobals.DaNgonNgu["Khong"].ToString());
                        if (!answer) return;
                    }
                    this.IsEnabled = false;
                    try
                    {
                        var SoPhieuGiaoHangInThanhCong = 0;
                        foreach (var viewDonHang in selectedOrders)
                        {
                            // The default is a non-null text, so an order that matches none of the
                            // carrier names below counts as not printed.
                            string? KetQua = "Chưa đẩy đơn";
                            // Carrier names are matched exactly and are case-sensitive. An order
                            // with any other carrier name keeps KetQua as it is, so it is not
                            // counted as printed.
                            if (viewDonHang.TenDonViGiaoHang == "GHN")
                            {
                                KetQua = clsDungChung.InPhieuGHN(viewDonHang);
                            }
                            else if (viewDonHang.TenDonViGiaoHang == "BEST")
                            {
                                KetQua = clsDungChung.InPhieuBEST(viewDonHang);                                
                            }
                            else if (viewDonHang.TenDonViGiaoHang == "JT")
                            {
                                KetQua = clsDungChung.InPhieuJT(viewDonHang);
                            }
                            // Only a null result counts as a success. Any returned text is
                            // discarded without being shown.
                            if (KetQua == null)
                                SoPhieuGiaoHangInThanhCong++;

                            // Each slip is followed by a 200 ms pause, so five selected orders
                            // take at least one second in total.
                            await Task.Delay(200);
                        }
                        // Reports successes over all selected orders, for example "3/5" when two
                        // of five slips did not print.
                        await DisplayAlert("Đã in thành công " + SoPhieuGiaoHangInThanhCong.ToString() + "/" + selectedOrders.Count.ToString("n0") + " phiếu giao hàng", "", "Đóng");
                    }
                    finally
                    {
                        this.IsEnabled = true;
                    }
                }
                else
                    await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonMotDong"].ToString()).Show();
                break;
            case 11: // Hủy đã đẩy
                if (selectedOrders.Count > 0)
                {
                    // This filtered list decides whether to ask for confirmation, only when more
                    // than one order qualifies, and the summary divides by its count. The loop
                    // below goes through every selected order; ones never pushed have no carrier.
                    var selectedOrdersDaDay = selectedOrders.Where(donHang => !string.IsNullOrEmpty(donHang.MaVanDon) && donHang.DaDay).ToList();
                    // If only one of many selected orders is pushed, no confirmation is asked,
                    // although the loop still visits every selection.
                    if (selectedOrdersDaDay.Count > 1)
                    {
                        bool answer = await DisplayAlert(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), "Hủy " + selectedOrdersDaDay.Count.ToString("n0") + " đơn đã đẩy?", mdlGlobals.DaNgonNgu["Co"].ToString(), mdlGlobals.DaNgonNgu["Khong"].ToString());
                        if (!answer) return;
                    }
                    this.IsEnabled = false;
                    try
                    {
                        // Counts successful cancellations, despite reusing the printing counter's
                        // name.
                        var SoPhieuGiaoHangInThanhCong = 0;
                        foreach (var viewDonHang in selectedOrders)
                        {
                            if (viewDonHang.TenDonViGiaoHang == "GHN")
                            {
                                // A missing account Id is looked up as 0. If no account is found,
                                // the order is skipped with no toast and is not counted.
                                var taiKhoanDayDon = App.dt.LayTaiKhoanDayDon(viewDonHang.IdTaiKhoanDayDon ?? 0);
                                if (taiKhoanDayDon != null)
                                {
                                    var ghnClient = new Pages.NghiepVu.DayDon.clsGHN(taiKhoanDayDon);
                                    // The result is a pair: Item1 tells whether the cancel
                                    // succeeded, and Item2 holds the text shown in the toast when
                                    // it did not.
                                    var result = await ghnClient.HuyDonDaDay(viewDonHang.MaVanDon);
                                    if (result.Item1)
                                    {
                                        SoPhieuGiaoHangInThanhCong++;
                                        // The push fields are cleared on the view row before it is
                                        // converted and saved. Converting first would store the
                                        // old waybill data, and the order would still read as
                                        // pushed.
                                        viewDonHang.DayDonLuc = null;
                                        viewDonHang.IdTaiKhoanDayDon = null;
                                        viewDonHang.MaVanDon = null;
                                        viewDonHang.MaDonHangLienKet = null;
                                        viewDonHang.IdDonViGiaoHang = null;
                                        viewDonHang.DaDay = false;
                                        App.dt.CapNhatDonHang(viewDonHang.ToDonHang());
                                    }
                                    else
                                    {
                                        // A failed order only shows a toast, and the loop goes on
                                        // to the next order.
                                        await Toast.Make(result.Item2).Show();
                                    }
                                }
                            }
                            else if (viewDonHang.TenDonViGiaoHang == "BEST")
                            {
                                var taiKhoanDayDon = App.dt.LayTaiKhoanDayDon(viewDonHang.IdTaiKhoanDayDon ?? 0);
                                if (taiKhoanDayDon != null)
                                {
                                    var bestClient = new Pages.NghiepVu.DayDon.clsBest(taiKhoanDayDon);
                                    var result = await bestClient.HuyDonDaDay(viewDonHang.MaVanDon);
                                    if (result.Item1)
                                    {
                                        SoPhieuGiaoHangInThanhCong++;
                                        viewDonHang.DayDonLuc = null;
                                        viewDonHang.IdTaiKhoanDayDon = null;
                                        viewDonHang.MaVanDon = null;
                                        viewDonHang.MaDonHangLienKet = null;
                                        viewDonHang.IdDonViGiaoHang = null;
                                        viewDonHang.DaDay = false;
                                        App.dt.CapNhatDonHang(viewDonHang.ToDonHang());
                                    }
                                    else
                                    {
                                        await Toast.Make(result.Item2).Show();
                                    }
                                }
                            }
                            else if (viewDonHang.TenDonViGiaoHang == "JT")
                            {
                                var taiKhoanDayDon = App.dt.LayTaiKhoanDayDon(viewDonHang.IdTaiKhoanDayDon ?? 0);
                                if (taiKhoanDayDon != null)
                                {
                                    var jtClient = new Pages.NghiepVu.DayDon.clsJT(taiKhoanDayDon);
                                    // J&T's cancellation also needs the order's code as the push sent
                                    // it and the cancel reason, both from the account's J&T settings.
                                    var result = await jtClient.HuyDonDaDay(Pages.NghiepVu.DayDon.clsDonViVanChuyen.MaDonGui(viewDonHang, taiKhoanDayDon.ThongSoJT.MaDonHangRieng), viewDonHang.MaVanDon, taiKhoanDayDon.ThongSoJT.LyDoHuyDon);
                                    if (result.Item1)
                                    {
                                        SoPhieuGiaoHangInThanhCong++;
                                        viewDonHang.DayDonLuc = null;
                                        viewDonHang.IdTaiKhoanDayDon = null;
                                        viewDonHang.MaVanDon = null;
                                        viewDonHang.MaDonHangLienKet = null;
                                        viewDonHang.IdDonViGiaoHang = null;
                                        viewDonHang.DaDay = false;
                                        App.dt.CapNhatDonHang(viewDonHang.ToDonHang());
                                    }
                                    else
                                    {
                                        await Toast.Make(result.Item2).Show();
                                    }
                                }
                            }
                        }
                        // The list is re-searched only when at least one order changed, so a run
                        // with no successes keeps the current view.
                        if (SoPhieuGiaoHangInThanhCong > 0)
                        {
                            TimKiem();
                        }
                        // The denominator is the count of pushed orders, not of selected ones. For
                        // example, with 4 selected, 3 pushed and 2 cancelled, the alert shows
                        // "2/3".
                        await DisplayAlert("Đã hủy thành công " + SoPhieuGiaoHangInThanhCong.ToString() + "/" + selectedOrdersDaDay.Count.ToString("n0") + " đơn đã đẩy", "", "Đóng");
                    }
                    finally
                    {
                        this.IsEnabled = true;
                    }
                }
                else
                    await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonMotDong"].ToString()).Show();
                break;
            case 4: // Đẩy đơn tự động
                if (selectedOrders.Count > 0)
                {
                    // The first carrier flagged MacDinh is the default. Without one, nothing is
                    // pushed.
                    var DonViGiaoHangMacDinh = App.lstDonViGiaoHang.FirstOrDefault(x => x.MacDinh);
                    if (DonViGiaoHangMacDinh == null)
                    {
                        await DisplayAlert("Lỗi", "Chưa chọn đơn vị vận chuyển mặc định", "Đóng");
                        return;
                    }
                    // Only accounts of the default carrier are searched, and the first flagged
                    // TaiKhoanChinh is used.
                    var TaiKhoanDayDonChinh = App.dt.LayDanhSachTaiKhoanDayDonTheoIDDonViGiaoHang(DonViGiaoHangMacDinh.id).FirstOrDefault(x => x.TaiKhoanChinh);
                    if (TaiKhoanDayDonChinh == null)
                    {
                        await DisplayAlert("Lỗi", "Chưa chọn tài khoản đẩy đơn chính cho " + DonViGiaoHangMacDinh.TenDayDu, "Đóng");
                        return;
                    }
                    // Names are compared exactly here. A default carrier whose short name matches
                    // none of the three opens no page and shows no message.
                    if (DonViGiaoHangMacDinh.TenRutGon == "GHN")
                    {
                        // The whole selection list is handed to the push page along with the main
                        // account.
                        var pageDayDon = new Pages.NghiepVu.DayDon.PageDayDonGHN(selectedOrders, TaiKhoanDayDonChinh);
                        await Navigation.PushAsync(pageDayDon);
                    }
                    else if (DonViGiaoHangMacDinh.TenRutGon == "BEST")
                    {
                        var pageDayDon = new Pages.NghiepVu.DayDon.PageDayDonBEST(selectedOrders, TaiKhoanDayDonChinh);
                        await Navigation.PushAsync(pageDayDon);
                    }
                    else if (DonViGiaoHangMacDinh.TenRutGon == "JT")
                    {
                        var pageDayDon = new Pages.NghiepVu.DayDon.PageDayDonJT(selectedOrders, TaiKhoanDayDonChinh);
                        await Navigation.PushAsync(pageDayDon);
                    }
                }
                else
                    await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonMotDong"].ToString()).Show();
                break;
            case 5: // In đơn hàng (PageInDonHang)
                if (selectedOrders.Count > 0)
                {
                    var viewDonHang = selectedOrders[0];
                    // Opens the print page for the first selected order only.
                    await Navigation.PushAsync(new Pages.NghiepVu.BanHang.PageInDonHang(viewDonHang.ToDonHang(), false));
                }
                else
                    await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonMotDong"].ToString()).Show();
                break;
            case 6: // Đổi TTĐH
                if (selectedOrders.Count > 0)
                {
                    var pageChonTrangThaiDonHang = new PageChonTrangThaiDonHang();
                    // The handler is attached before the picker page is pushed, so it is in place
                    // when the picker raises the event. The lambda captures the selection
                    // snapshot, so the chosen status goes to exactly the orders selected when the
                    // menu opened.
                    pageChonTrangThaiDonHang.TrangThaiDonHangDuocChon += (s, t) =>
                    {
                        foreach (var viewDonHang in selectedOrders)
                        {
                            // Each order is reloaded from storage and only its status is changed.
                            // Other fields are not overwritten from the view row. Orders no longer
                            // found are skipped.
                            var donHangGoc = App.dt.LayDonHang(viewDonHang.Id);
                            if (donHangGoc != null)
                            {
                                donHangGoc.IdTrangThaiDonHang = t.id;
                                App.dt.CapNhatDonHang(donHangGoc);
                            }
                        }
                        // The list is reloaded once after all updates, not after each order.
                        LoadDanhSachDonHang();
                    };
                    await Navigation.PushAsync(pageChonTrangThaiDonHang);
                }
                else
                    await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonMotDong"].ToString()).Show();
                break;
            case 7: // Chọn Tất cả
                SelectAllOrders();
                break;
            case 8: // Bỏ chọn
                lwDonHang.SelectedItems.Clear();
                // The selection-changed handler is called directly with null event args, so that
                // handler must cope with a null argument.
                lwDonHang_SelectionChanged(lwDonHang, null);
                break;
            case 9: // Đẩy đơn tùy chọn
                if (selectedOrders.Count > 0)
                {
                    await XuLyDayDonTuyChon(selectedOrders);
                }
                else
                    await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonMotDong"].ToString()).Show();
                break;
        }
    }
    /// <summary>
    /// Lets the user pick a carrier and then one of its accounts, and opens that carrier's push
    /// page for donHangList. Cancelling either picker ends quietly. Any exception, including one
    /// thrown while building a push page, is caught and shown in an error alert.
    /// </summary>
    private async Task XuLyDayDonTuyChon(List<clsViewDonHang> donHangList)
    {
        try
        {
            // Only carriers flagged KhongSuaXoa are offered.
            var danhSachDonViGiaoHang = App.lstDonViGiaoHang.Where(x => x.KhongSuaXoa).ToList();
            if (danhSachDonViGiaoHang == null || danhSachDonViGiaoHang.Count == 0)
            {
                await DisplayAlert(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), mdlGlobals.DaNgonNgu["KhongCoDonViGiaoHang"].ToString(), mdlGlobals.DaNgonNgu["Dong"].ToString());
                return;
            }
            var tenDonViList = danhSachDonViGiaoHang.Select(d => d.TenDayDu).ToList();
            string actionTitle = mdlGlobals.DaNgonNgu["ChonDonViGiaoHang"].ToString();
            string cancelButtonText = mdlGlobals.DaNgonNgu["Huy"].ToString();
            string selectedDonViGiaoHangName = await DisplayActionSheet(actionTitle, cancelButtonText, null, tenDonViList.ToArray());
            if (selectedDonViGiaoHangName == cancelButtonText || string.IsNullOrEmpty(selectedDonViGiaoHangName))
                return;
            // The carrier is matched by full name, so a duplicate TenDayDu resolves to the first
            // match.
            var selectedDonViGiaoHang = danhSachDonViGiaoHang.FirstOrDefault(d => d.TenDayDu == selectedDonViGiaoHangName);
            if (selectedDonViGiaoHang == null)
                return;
            var danhSachTaiKhoanDayDon = App.dt.LayDanhSachTaiKhoanDayDonTheoIDDonViGiaoHang(selectedDonViGiaoHang.id);
            if (danhSachTaiKhoanDayDon == null || danhSachTaiKhoanDayDon.Count == 0)
            {
                // The localized template receives the carrier's full name as its first format
                // argument.
                await DisplayAlert(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), string.Format(mdlGlobals.DaNgonNgu["KhongCoTaiKhoanDayDon"].ToString(), selectedDonViGiaoHang.TenDayDu), mdlGlobals.DaNgonNgu["Dong"].ToString());
                return;
            }
            var tenTaiKhoanList = danhSachTaiKhoanDayDon.Select(t => t.Ten).ToList();
            actionTitle = mdlGlobals.DaNgonNgu["ChonTaiKhoanDayDon"].ToString();
            string selectedTaiKhoanName = await DisplayActionSheet(actionTitle, cancelButtonText, null, tenTaiKhoanList.ToArray());
            if (selectedTaiKhoanName == cancelButtonText || string.IsNullOrEmpty(selectedTaiKhoanName))
                return;
            // The account is matched by name, so duplicate names resolve to the first account.
            var selectedTaiKhoan = danhSachTaiKhoanDayDon.FirstOrDefault(t => t.Ten == selectedTaiKhoanName);
            if (selectedTaiKhoan == null)
                return;
            // Upper-casing the short name means "ghn" also matches "GHN", unlike the exact
            // comparison in the automatic push. A null TenRutGon throws here and reaches the catch
            // below.
            switch (selectedDonViGiaoHang.TenRutGon.ToUpper())
            {
                case "GHN":
                    await Navigation.PushAsync(new Pages.NghiepVu.DayDon.PageDayDonGHN(donHangList, selectedTaiKhoan));
                    break;
                case "BEST":
                    await Navigation.PushAsync(new Pages.NghiepVu.DayDon.PageDayDonBEST(donHangList, selectedTaiKhoan));
                    break;
                case "JT":
                    await Navigation.PushAsync(new Pages.NghiepVu.DayDon.PageDayDonJT(donHangList, selectedTaiKhoan));
                    break;
                default:
                    // A carrier that is offered but has no push page gets an "unsupported" message
                    // with its full name.
                    await DisplayAlert(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), string.Format(mdlGlobals.DaNgonNgu["ChuaHoTroDonViGiaoHang"].ToString(), selectedDonViGiaoHang.TenDayDu), mdlGlobals.DaNgonNgu["Dong"].ToString());
                    break;
            }
        }
        catch (Exception ex)
        {
            // Only the exception message is shown, and the page stays where it was.
            await DisplayAlert(mdlGlobals.DaNgonNgu["Loi"].ToString(), ex.Message, mdlGlobals.DaNgonNgu["Dong"].ToString());
        }
    }
    /// <summary>
    /// Replaces the current selection with every item of danhSachDonHang. When that list is null,
    /// the selection ends up empty. Either way, the selection-changed handler is then notified.
    /// </summary>
    private void SelectAllOrders()
    {
        lwDonHang.SelectedItems.Clear();
        if (danhSachDonHang != null)
        {
            foreach (var item in danhSachDonHang)
            {
                lwDonHang.SelectedItems.Add(item);
            }
        }
        lwDonHang_SelectionChanged(lwDonHang, null);
    }

    /// <summary>
    /// Forwards to the menu button handler with a null sender and null event args.
    /// </summary>
    void btnTacVu_Clicked(System.Object sender, System.EventArgs e)
    {
        btnMenuItem_Clicked(null, null);
    }
}
