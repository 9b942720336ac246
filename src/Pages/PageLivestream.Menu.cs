/*
 * Handles the livestream page's comment-list controls: the scroll-to-bottom button, the main
 * action-sheet menu, the search box with its delay timer, the filter popup, the log popup and a
 * context menu built from clsMenuQuanLy entries. Most actions work on lstBinhLuan, the comments
 * currently shown. They also use lstIdLanLivestreamCu (ids of the opened sessions) and
 * lstLanLivestreamDangChon (the selected session objects), and write changes back through App.dt.
 * Both menus show display labels and map the tapped label back to an action key through a tuple
 * list, then switch on that key. Several actions end by calling TimKiem with the current search
 * text so the list reflects the changes.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using ClosedXML.Excel;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.NghiepVu;
using FacebookLivePrinter.Services;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace FacebookLivePrinter.Pages;

public partial class PageLivestream : ContentPage
{
    /// <summary>
    /// Jumps to the last comment, hides the button and sets DangOCuoi to record that the view is at
    /// the bottom. If the list was in KeepItemsInView mode, it switches to KeepLastItemInView so
    /// newly added comments keep the end of the list visible.
    /// </summary>
    private void btnCuonXuong_Clicked(object sender, EventArgs e)
    {
        // Guards the empty case, where Count - 1 would be -1 and is not a valid index for
        // ScrollTo.
        if (lstBinhLuan.Count > 0)
        {
            lwBinhLuan.ScrollTo(lstBinhLuan.Count - 1, position: ScrollToPosition.End, animate: false);
            btnCuonXuong.IsVisible = false;
            DangOCuoi = true;
            if (lwBinhLuan.ItemsUpdatingScrollMode == ItemsUpdatingScrollMode.KeepItemsInView)
                lwBinhLuan.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView;
        }
    }
    /// <summary>
    /// Opens the session picker only when more than one session is open; the "XemLive" case handles
    /// a single session itself by opening its link. The popup receives the sessions loaded for
    /// every id in lstIdLanLivestreamCu.
    /// </summary>
    public async Task DisplayPopupMoLanLivestream()
    {
        if (lstIdLanLivestreamCu.Count > 1)
        {
            PopupChonLanLivestream popup = new PopupChonLanLivestream(App.dt.LayDanhSacLanLivestreamTheoDanhSachID(lstIdLanLivestreamCu.ToArray()));
            await this.ShowPopupAsync(popup);
        }
    }
    /// <summary>
    /// Cancels the session's tracking token source and clears the field. A session that has not
    /// ended (KetThucLuc is null) is registered for comments again, and the method stops there. An
    /// ended session is only reported, as a toast and a red log line. Because the method is async
    /// void, callers that loop over sessions do not wait for it.
    /// </summary>
    private async void ResetLivestream(clsLanLivestream lls)
    {
        if (lls is null)
            return;

        lls.ctsTheoDoi?.Cancel();
        lls.ctsTheoDoi = null;
        if (lls.KetThucLuc is null)
        {
            DangKyNhanComment(lls);
            return;
        }
        // The message is the session name, the localized "ended" text, the end time as day/month
        // hour:minute:second, and a full stop.
        string strLoi = lls.Ten + mdlGlobals.DaNgonNgu["DaKetThuc"].ToString() + lls.KetThucLuc?.ToString("dd/MM HH:mm:ss") + ".";

        // A failing toast is swallowed so that the log line below is still written.
        try
        {
            await Toast.Make(strLoi).Show();
        }
        catch { }
        AddLog(strLoi, Colors.Red, FontAttributes.None, 1);
        return;
    }
    /// <summary>
    /// Only shows an alert with the text "iOS only".
    /// </summary>
    private async void TestBopMP3Audio()
    {
        await DisplayAlertAsync("Platform", "iOS only", "OK");
    }
    /// <summary>
    /// Each tuple pairs the localized label shown in the sheet with the fixed key that the switch
    /// tests. Only the labels come from mdlGlobals.DaNgonNgu, so the keys stay the same whatever
    /// the language.
    /// </summary>
    public async Task DisplayPopupMenu()
    {
        var menu = new List<(string Emoji, string Action)>
        {
            ("♻️  Reset",   "Reset"),
            ($"📗  {mdlGlobals.DaNgonNgu["XuatExcel"]}",   "XuatExcel"),
            ($"🔄  {mdlGlobals.DaNgonNgu["CapNhat"]}",   "CapNhat"),
            ($"🎥  {mdlGlobals.DaNgonNgu["XemLive"]}",   "XemLive"),
            ($"⏫  {mdlGlobals.DaNgonNgu["CuonTop"]}",   "CuonTop"),
            ($"⏬  {mdlGlobals.DaNgonNgu["CuonBot"]}",   "CuonBot"),
            ($"🆔  {mdlGlobals.DaNgonNgu["BatLaiMa"]}",   "BatLaiMa"),
            ($"📞  {mdlGlobals.DaNgonNgu["BatLaiSoDienThoai"]}",   "BatLaiSDT"),
            ($"🔢  {mdlGlobals.DaNgonNgu["DemLaiTongSoChot"]}",   "DemLaiTongSoChot"),
            ($"🖨️  {mdlGlobals.DaNgonNgu["InTheoNhom"]}",   "InTheoNhom"),
            ($"🖨️  {mdlGlobals.DaNgonNgu["InLanLuot"]}",   "InLanLuot"),
            ($"👁️  {mdlGlobals.DaNgonNgu["XemMauIn"]}",   "XemMauIn"),
            ($"🔖  {mdlGlobals.DaNgonNgu["GoNhanKhachHang"]}", "GoNhanKhachHang"),
            ($"🚪  {mdlGlobals.DaNgonNgu["TatApp"]}",   "TatApp")
        };
        string huy = mdlGlobals.DaNgonNgu["Huy"].ToString();
        // The localized cancel text is passed as the cancel button; the sheet has no title and no
        // destructive button.
        var action = await DisplayActionSheetAsync(null, huy, null, menu.Select(m => m.Emoji).ToArray());

        // A dismissed sheet returns null or empty, and the cancel button returns its own text;
        // both end the method.
        if (string.IsNullOrEmpty(action) || action == huy)
            return;

        // Looks up the tapped label to find its key. If two labels were identical, the first entry
        // would win. If nothing matches, the default tuple has a null Action, which the next check
        // catches.
        var selected = menu.FirstOrDefault(m => m.Emoji == action);
        if (selected.Action == null)
            return;
        switch (selected.Action)
        {
            case "XuatExcel":
                // Converts a copy of the displayed comments into a DataTable, writes it as a
                // worksheet named "Comment" and saves the workbook in the app cache directory. The
                // tick count in the file name gives each export its own name. The share sheet then
                // lets the user choose where to send the file.
                var dt = mdlGlobals.ToDataTable(lstBinhLuan.ToList());
                using (var wb = new XLWorkbook())
                {
                    var ws = wb.Worksheets.Add(dt, "Comment");
                    string fileName = "Comment_" + DateTime.Now.Ticks.ToString() + ".xlsx";
                    string file = Path.Combine(FileSystem.CacheDirectory, fileName);
                    wb.SaveAs(file);
                    await Toast.Make(mdlGlobals.DaNgonNgu["ChonNoiShareFile"].ToString()).Show();
                    await Microsoft.Maui.ApplicationModel.DataTransfer.Share.Default.RequestAsync(new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFileRequest
                    {
                        Title = "Share file Excel",
                        File = new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFile(file)
                    });
                }
                break;
            // Resets every selected session without asking first; the context menu's "Reset" asks
            // for confirmation. Each ResetLivestream call runs without being awaited.
            case "Reset":
                foreach (var lls in lstLanLivestreamDangChon)
                {
                    ResetLivestream(lls);
                }
                break;
            // Both scroll cases check for an empty list before scrolling to the first or last
            // index.
            case "CuonTop":
                if (lstBinhLuan.Count > 0)
                    lwBinhLuan.ScrollTo(0, position: ScrollToPosition.Start, animate: false);
                break;
            case "CuonBot":
                if (lstBinhLuan.Count > 0)
                    lwBinhLuan.ScrollTo(lstBinhLuan.Count - 1, position: ScrollToPosition.End, animate: false);
                break;
            // Turns off the three filters (comments with a code, closing comments, comments with a
            // phone number), then runs the search again with the current text.
            case "CapNhat":
                CauHinhTimKiem.LocBinhLuanCoMa = false;
                CauHinhTimKiem.LocBinhLuanChot = false;
                CauHinhTimKiem.LocBinhLuanCoSDT = false;
                TimKiem(txtTimKiem.Text);
                break;
            // With one open session, loads it and opens its link if it exists. With several, shows
            // the picker. With none, does nothing.
            case "XemLive":
                if (lstIdLanLivestreamCu.Count == 1)
                {
                    clsLanLivestream lls = App.dt.LayLanLivestream(lstIdLanLivestreamCu[0]);
                    if (lls is not null)
                        mdlGlobals.MoLink(lls.Link);
                }
                else if (lstIdLanLivestreamCu.Count > 1)
                {
                    await DisplayPopupMoLanLivestream();
                }
                break;
            // Runs code detection again on every displayed comment. Only when the detected code
            // changed does it load the stored comment by id, copy in just the new code and save
            // it, so other stored fields keep their stored values. For example, a comment whose
            // code was empty and is now detected as a code is saved once; unchanged comments cause
            // no writes.
            case "BatLaiMa":
                if (lstBinhLuan.Count > 0)
                {
                    foreach (var itm in lstBinhLuan)
                    {
                        var maCu = itm.MaHangBatDuoc;
                        BatMaHang(itm);
                        if (itm.MaHangBatDuoc != maCu)
                        {
                            clsBinhLuan blCopy = App.dt.LayBinhLuan(itm.id);
                            if (blCopy != null)
                            {
                                blCopy.MaHangBatDuoc = itm.MaHangBatDuoc;
                                App.dt.SuaBinhLuan(blCopy);
                            }
                        }
                    }
                }
                break;
            // Same pattern as the code rescan, applied to the detected phone number.
            case "BatLaiSDT":
                if (lstBinhLuan.Count > 0)
                {
                    foreach (var itm in lstBinhLuan)
                    {
                        string sdtCu = itm.SoDienThoaiBatDuoc;
                        BatSoDienThoai(itm);
                        if (itm.SoDienThoaiBatDuoc != sdtCu)
                        {
                            clsBinhLuan blCopy = App.dt.LayBinhLuan(itm.id);
                            if (blCopy != null)
                            {
                                blCopy.SoDienThoaiBatDuoc = itm.SoDienThoaiBatDuoc;
                                App.dt.SuaBinhLuan(blCopy);
                            }
                        }
                    }
                }
                break;
            // After the user confirms a prompt with the count in "n0" format, prints each comment
            // of a copied list one at a time. It waits App.DelayInLienTuc between prints and
            // disables gridMain for the whole run.
            case "InLanLuot":
                if (lstBinhLuan.Count > 0)
                {
                    if (await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["InLanLuot"].ToString() + " " + lstBinhLuan.Count.ToString("n0") + " comments?"))
                    {
                        await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChoQuaTrinhIn"].ToString()).Show();
                        gridMain.IsEnabled = false;
                        foreach (var itm in lstBinhLuan.ToList())
                        {
                            clsDungChung.InBinhLuan(itm);
                            await Task.Delay(App.DelayInLienTuc);
                        }
                        gridMain.IsEnabled = true;
                    }
                }
                break;
            // Prints one group per distinct nick. The prompt shows nicks over comments; for
            // example, 10 comments from 3 nicks give "3/10", and the sheets are numbered 1 of 3, 2
            // of 3 and 3 of 3. Each group holds that nick's displayed comments sorted by
            // BinhLuanLuc, plus the distinct session ids of all displayed comments.
            case "InTheoNhom":
                if (lstBinhLuan.Count > 0)
                {
                    bool InAnh = false;
                    List<int> lstIdNick = lstBinhLuan.Select(x => x.IdNick).Distinct().ToList();
                    PopupChonKieuIn popupIn = new PopupChonKieuIn(mdlGlobals.DaNgonNgu["InTheoNhomVoi"].ToString() + " " + lstIdNick.Count().ToString("n0") + "/" + lstBinhLuan.Count.ToString("n0") + " comments?");
                    var resultIn = await this.ShowPopupAsync<int>(popupIn);
                    // Popup result 1 prints with images and 2 prints without. Tapping outside the
                    // popup, or any other result, cancels before printing starts.
                    if (resultIn.WasDismissedByTappingOutsideOfPopup) return;
                    switch (resultIn.Result)
                    {
                        case 1:
                            InAnh = true;
                            break;
                        case 2:
                            InAnh = false;
                            break;
                        default:
                            return;
                    }
                    gridMain.IsEnabled = false;
                    List<int> lstIdLanLivestream = lstBinhLuan.Select(x => x.IdLanLivestream).Distinct().ToList();
                    await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChoQuaTrinhIn"].ToString()).Show();
                    gridMain.IsEnabled = false;
                    int SoTo = 0;
                    int TongTo = lstIdNick.Count;
                    foreach (int idNick in lstIdNick)
                    {
                        SoTo += 1;
                        clsDungChung.InBinhLuanTheoNhomMotNguoi(App.dt.LayNick(idNick), lstBinhLuan.Where(x => x.IdNick == idNick).OrderBy(x => x.BinhLuanLuc).ToList(), lstIdLanLivestream.ToList(), SoTo, TongTo, InAnh);
                        await Task.Delay(App.DelayInLienTuc);
                    }
                    gridMain.IsEnabled = true;
                }
                break;
            // Needs a selected row. The `as` cast passes null to the preview page if the selection
            // is not a clsViewBinhLuan.
            case "XemMauIn":
                if (lwBinhLuan.SelectedItem is not null)
                    await this.Navigation.PushAsync(new PageXemMauIn(lwBinhLuan.SelectedItem as clsViewBinhLuan));
                break;
            // Lets the user pick a customer label by name. If no labels exist, it shows a message
            // and stops. After confirmation, it clears that label from every customer linked to a
            // displayed comment, then refreshes the search.
            case "GoNhanKhachHang":
                    if (lstBinhLuan.Count > 0)
                    { 
                    List<string> lstTenNhan = App.lstNhanKhachHang.Select(x => x.TenNhan).ToList();
                    if (lstTenNhan.Count == 0)
                    {
                        await mdlGlobals.ThongBaoOK(this, "ChuaCoNhanKhachHang");
                        return;
                    }
                    string chon = await DisplayActionSheetAsync(mdlGlobals.DaNgonNgu["ChonNhanCanGo"].ToString(), mdlGlobals.DaNgonNgu["Huy"].ToString(), null, lstTenNhan.ToArray());
                    if (string.IsNullOrEmpty(chon) || chon == mdlGlobals.DaNgonNgu["Huy"].ToString()) return;
                    // Matches the chosen name to the first label with that name.
                    clsNhanKhachHang nhanChon = App.lstNhanKhachHang.FirstOrDefault(x => x.TenNhan == chon);
                    if (nhanChon is null) return;
                    if (await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["HoiGoNhanRaTatCaKhachHang"].ToString() + nhanChon.TenNhan + "?"))
                    {
                        foreach (var itm in lstBinhLuan)
                        {
                            if (itm.IdKhachHang != null)
                            {
                                clsKhachHang kh = App.dt.LayKhachHang((int)itm.IdKhachHang);
                                if (kh != null)
                                {
                                    // A customer linked to several comments is loaded each time,
                                    // but after the first clear the ids no longer match, so it is
                                    // saved only once. Customers carrying other labels are left
                                    // unchanged.
                                    if (kh.IdNhanKhachHang == nhanChon.id)
                                    {
                                        kh.IdNhanKhachHang = null;
                                        App.dt.ThemHoacSuaKhachHang(kh);
                                    }
                                }
                            }
                        }
                        TimKiem(txtTimKiem.Text);
                    }
                }
                break;
            // Sends a MessageData through the messenger before quitting. On iOS the process exits
            // through Environment.Exit(0); other platforms call Application.Current.Quit.
            case "TatApp":
                _messenger.Send(new MessageData("", false));
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                    System.Environment.Exit(0);
                else
                    Application.Current.Quit();
                break;
            // For each distinct nick among the displayed comments, counts its closing orders
            // across all open sessions. It then writes that total into every stored comment of the
            // nick in those sessions whose value differs, including comments hidden by the current
            // filter. Displayed rows with the same id are updated in place, and the toast reports
            // how many stored rows changed. For example, if a nick's count is 2 and two of its
            // three stored comments held 1, the toast reports 2.
            case "DemLaiTongSoChot":
                {
                    var distinctNickIds = lstBinhLuan.Select(itm => itm.IdNick).Distinct().ToList();
                    int tongDaCapNhat = 0;
                    foreach (int idNick in distinctNickIds)
                    {
                        int tongSoChot = App.dt.DemTongSoChotDon(idNick, lstIdLanLivestreamCu.ToArray());
                        var binhLuanNick = App.dt.LayDanhSachBinhLuanChungNick(idNick, lstIdLanLivestreamCu.ToArray()).ToList();
                        foreach (var itm in binhLuanNick)
                        {
                            if (itm.TongSoChot != tongSoChot)
                            {
                                itm.TongSoChot = tongSoChot;
                                App.dt.SuaBinhLuan(itm);
                                tongDaCapNhat++;
                            }
                            if (lstBinhLuan != null)
                            {
                                var match = lstBinhLuan.Where(x => x != null && itm != null && x.id == itm.id).FirstOrDefault();
                                if (match != null)
                                    match.TongSoChot = tongSoChot;
                            }
                        }
                    }
                    await Toast.Make(tongDaCapNhat.ToString("n0") + mdlGlobals.DaNgonNgu["DaDuocCapNhat"].ToString()).Show();
                }
                break;
        }
    }
    /// <summary>
    /// Opens the filter popup with the shared CauHinhTimKiem object. A true result applies the new
    /// delay to the search timer and runs the search again. A false result, or tapping outside,
    /// changes nothing here.
    /// </summary>
    public async Task DisplayPopupCauHinhTimKiem()
    {
        PopupCauHinhTimKiemBinhLuan popup = new PopupCauHinhTimKiemBinhLuan(CauHinhTimKiem);
        var result = await this.ShowPopupAsync<bool>(popup, PopupOptions.Empty, CancellationToken.None);
        if (result.WasDismissedByTappingOutsideOfPopup) return;
        if (result.Result)
        {
            trmTimKiemCham.Interval = TimeSpan.FromMilliseconds(CauHinhTimKiem.DelayTimKiem);
            TimKiem(txtTimKiem.Text);
        }
    }
    /// <summary>
    /// Menu-item handlers only open their popups; the async void handlers await them so the popup
    /// work stays on the UI flow.
    /// </summary>
    private async void mnConext_Clicked(object sender, EventArgs e)
    {
        await DisplayPopupMenu();
    }

    private async void btnLoc_Clicked(object sender, EventArgs e)
    {
        await DisplayPopupCauHinhTimKiem();
    }
    /// <summary>
    /// Searches straight away instead of waiting for the timer, then hides the keyboard.
    /// </summary>
    private void btnTimKiem_Clicked(object sender, EventArgs e)
    {
        TimKiem(txtTimKiem.Text);
        txtTimKiem.Unfocus();
    }

    /// <summary>
    /// For non-empty text, stopping and starting the timer makes its interval count from the latest
    /// keystroke. Empty text searches at once and hides the clear button.
    /// </summary>
    private void txtTimKiem_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (!String.IsNullOrEmpty(e.NewTextValue))
        {
            trmTimKiemCham.Stop();
            trmTimKiemCham.Start();
            btnXoaTimKiem.IsVisible = true;
        }
        else
        {
            TimKiem(e.NewTextValue);
            btnXoaTimKiem.IsVisible = false;
        }
    }

    /// <summary>
    /// Setting the text to empty raises TextChanged, which runs the search and hides this button.
    /// </summary>
    private void btnXoaTimKiem_Clicked(object sender, EventArgs e)
    {
        txtTimKiem.Text = "";
        txtTimKiem.Unfocus();
    }
    /// <summary>
    /// Shows the page's lstLog entries in a popup.
    /// </summary>
    private async void mnXemLog_Clicked(object sender, EventArgs e)
    {
        PopupXemLog popup = new PopupXemLog(lstLog);
        await this.ShowPopupAsync(popup);
    }

    /// <summary>
    /// Builds the sheet from the entries passed in, with TieuDe as the label and CaiNut as the key,
    /// and uses the given title. An empty list returns without showing anything. The key "Reset"
    /// resets the selected sessions after a confirmation. Any other key must be an integer string,
    /// because it is passed through int.Parse to TacVuBinhLuan together with the selected comment.
    /// </summary>
    public async Task DisplayPopupMenuContext(List<clsMenuQuanLy> lst, string TieuDe)
    {
        if (lst.Count == 0)
            return;
        else
        {
            List<(string Emoji, string Action)> menu = new List<(string Emoji, string Action)>();
            foreach (var quanLy in lst)
                menu.Add((quanLy.TieuDe, quanLy.CaiNut));
            string huy = mdlGlobals.DaNgonNgu["Huy"].ToString();
            var action = await DisplayActionSheetAsync(TieuDe, huy, null, menu.Select(m => m.Emoji).ToArray());
            if (string.IsNullOrEmpty(action) || action == huy)
                return;
            // Maps the tapped label back to its key in the same way as the main menu; the first
            // entry wins if two labels are the same.
            var selected = menu.FirstOrDefault(m => m.Emoji == action);
            if (selected.Action == null)
                return;
            switch (selected.Action)
            {
                case "Reset":
                    if (lstLanLivestreamDangChon is not null)
                    {
                        if (await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["ChinhCoChacMuonResetLivestream"].ToString()))
                        {
                            foreach (var lls in lstLanLivestreamDangChon)
                            {
                                // ResetLivestream subscribes live streams again and reports ended ones.
                                ResetLivestream(lls);
                            }
                        }
                    }
                    break;
                default:
                    // The per-comment menu (btnMenuItem_Clicked): the key is the entry's kind.
                    if (lwBinhLuan.SelectedItem is clsViewBinhLuan binhLuan)
                        await TacVuBinhLuan(int.Parse(selected.Action), binhLuan);
                    break;
            }
        }

    }
}
