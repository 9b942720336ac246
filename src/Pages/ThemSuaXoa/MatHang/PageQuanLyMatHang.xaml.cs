/*
 * Lists, filters and manages product items from the app's data store in one shared observable
 * collection, App.lstMatHang, which is also the list view's source. Typing in the search box
 * restarts a debounce timer, and each search reloads the whole product view list, filters it
 * through MatHangThoaDieuKienLoc and replaces the collection's contents. In selection mode the
 * page hides its edit, delete, export and menu buttons. Tapping an item there raises
 * MatHangDuocChon with the full record and closes the page. Otherwise the page offers add and edit
 * pages that re-run the search when they report back, plus delete, Excel export and a share menu.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Extensions;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.LoaiMatHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.NhanMatHang;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using System.Data;
using ClosedXML.Excel;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core.Extensions;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.MatHang;

public partial class PageQuanLyMatHang : ContentPage
{
    #region variables
    /// <summary>
    /// Debounce timer: each keystroke stops and restarts it, so the search runs once, one interval
    /// after the last keystroke.
    /// </summary>
    IDispatcherTimer trmTimKiemCham;
    /// <summary>
    /// Search settings shared with the filter popup: prefixes, diacritic mode, category, label,
    /// discontinued flag and delay.
    /// </summary>
    clsTimKiemMatHang CauHinhTimKiem = new clsTimKiemMatHang();
    /// <summary>
    /// Set once by the constructor; it decides the visible buttons, the 10-row cap on keyword
    /// results and what a tap does.
    /// </summary>
    bool isSelectionMode;

    #endregion

    #region event
    /// <summary>
    /// Sự kiện được kích hoạt khi chọn xong một mặt hàng (trong chế độ picker)
    /// </summary>
    public event EventHandler<clsMatHang> MatHangDuocChon;
    #endregion

    #region initialization
    /// <summary>
    /// Pass true to open the page as a picker; subscribe to MatHangDuocChon to receive the chosen
    /// item.
    /// </summary>
    public PageQuanLyMatHang(bool selectionMode = false)
    {
        InitializeComponent();
        isSelectionMode = selectionMode;

        #region Dịch ngôn ngữ
        if (isSelectionMode)
        {
            Title = mdlGlobals.DaNgonNgu["ChonMatHang"].ToString();
        }
        #endregion

        // The collection lives on App and outlives the page, so it is created only on first use
        // and reused afterwards.
        if (App.lstMatHang == null)
        {
            App.lstMatHang = new RangeObservableCollection<clsViewMatHang>();
        }

        // Hide buttons in selection mode
        if (isSelectionMode)
        {
            btnSua.IsVisible = false;
            btnXoa.IsVisible = false;
            btnXuatExcel.IsVisible = false;
            btnMenuItem.IsVisible = false;
        }

        // The source is bound before the first search so that the Clear/AddRange inside TimKiem
        // updates the view.
        lwMatHang.ItemsSource = App.lstMatHang;
        trmTimKiemCham = Application.Current.Dispatcher.CreateTimer();
        // Default delay of 200 ms; DisplayPopupCauHinhTimKiem replaces it with the configured
        // value.
        trmTimKiemCham.Interval = TimeSpan.FromMilliseconds(200);
        trmTimKiemCham.Tick += (s, e) => trmTimKiemCham_Tick();
        // An empty keyword matches every item, so the page opens with the full list, minus any
        // items the default settings filter out.
        TimKiem("");
    }
    #endregion

    #region page property

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The shared collection may have changed while another page was on top, so the count label
        // is refreshed each time the page shows.
        if (App.lstMatHang != null)
        {
            lblSoLuong.Text = App.lstMatHang.Count.ToString("n0");
        }
    }
    #endregion

    #region searching
    /// <summary>
    /// hiển thị popup điều kiện tìm kiếm
    /// </summary>
    /// <returns></returns>
    public async Task DisplayPopupCauHinhTimKiem()
    {
        // The popup gets the same settings object that later searches read, so whatever it changes
        // there takes effect on the next search.
        var Popup = new PopupCauHinhTimKiemMatHang(CauHinhTimKiem);
        var PopupResult = await this.ShowPopupAsync<bool>(Popup, PopupOptions.Empty);
        // Tapping outside keeps the current results; only an explicit true result applies the new
        // delay and searches again.
        if (PopupResult.WasDismissedByTappingOutsideOfPopup)
            return;
        if (PopupResult.Result)
        {
            trmTimKiemCham.Interval = TimeSpan.FromMilliseconds(CauHinhTimKiem.DelayTimKiem);
            TimKiem(txtTimKiem.Text);
        }
    }

    private void trmTimKiemCham_Tick()
    {
        // The timer is stopped first so that it fires only once per pause in typing.
        trmTimKiemCham.Stop();
        TimKiem(txtTimKiem.Text);
    }

    void TimKiem(string keyWord)
    {

        // The prefix checks run in order and the first match wins. A keyword of the code prefix
        // plus "A01" becomes "A01" with type 1. Text without any prefix stays as typed with type
        // 0.
        var KieuTimKiem = 0; // 0 tên, 1 mã, 2 cả tên và mã, 3 mã vạch
        if (keyWord != null)
        {
            if (keyWord.StartsWith(CauHinhTimKiem.TienToTimKiemMa))
            {
                // Exactly one character is removed, the length of a single-character prefix.
                keyWord = keyWord.Substring(1);
                KieuTimKiem = 1;
            }
            else if (keyWord.StartsWith(CauHinhTimKiem.TienToTimKiemTen))
            {
                keyWord = keyWord.Substring(1);
                KieuTimKiem = 2;
            }
            else if (keyWord.StartsWith(CauHinhTimKiem.TienToTimKiemMaVach))
            {
                keyWord = keyWord.Substring(1);
                KieuTimKiem = 3;
            }
        }
        // The data store is queried again on every search, so new or deleted items show up without
        // a separate reload.
        var x = App.dt.LayDanhSachViewMatHang().Where(itm => MatHangThoaDieuKienLoc(itm, keyWord, KieuTimKiem)).ToList();
        if (isSelectionMode && !string.IsNullOrEmpty(keyWord))
        {
            // A picker with a keyword shows only the first 10 matches; an empty keyword still
            // lists everything.
            x = x.Take(10).ToList();
        }
        // The results replace the collection's contents in place rather than binding a new
        // collection, because other code holds this same instance.
        App.lstMatHang.Clear();
        App.lstMatHang.AddRange(x);
        lblSoLuong.Text = App.lstMatHang.Count.ToString("n0");
    }

    private bool MatHangThoaDieuKienLoc(clsViewMatHang itm, string keyWord, int KieuTimKiem)
    {
        bool ret;
        // Types 0 and 2 both compare against the name after optional diacritic stripping. Type 1
        // checks the code and type 3 checks the barcode, with a null barcode treated as no match.
        // All comparisons are case-insensitive substring matches.
        if (string.IsNullOrEmpty(keyWord)) ret= true;
        else
            ret = (KieuTimKiem == 0 && (clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, itm.TenMatHang).Contains(clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, keyWord), StringComparison.OrdinalIgnoreCase)) ||
                   (KieuTimKiem == 1 && (itm.MaMatHang.Contains(keyWord, StringComparison.OrdinalIgnoreCase))) ||
                   (KieuTimKiem == 2 && (clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, itm.TenMatHang).Contains(clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, keyWord), StringComparison.OrdinalIgnoreCase))) ||
                   (KieuTimKiem == 3 && ((itm.MaVach ?? "").Contains(keyWord, StringComparison.OrdinalIgnoreCase)))
                   );
        if (!ret) return (false);
        // A category or label id of 0 means no filter on that field.
        if (CauHinhTimKiem.idLoaiMatHang != 0)
            if (itm.idLoaiMatHang != CauHinhTimKiem.idLoaiMatHang) return (false);
        // A missing label counts as 0, so any nonzero label filter excludes items that have no
        // label.
        if (CauHinhTimKiem.idNhanMatHang != 0)
            if (itm.idNhanMatHang.GetValueOrDefault() != CauHinhTimKiem.idNhanMatHang) return (false);
        // Discontinued items are hidden unless the settings ask to show them.
        if (!CauHinhTimKiem.HienSanPhamNgungKinhDoanh)
            if (itm.isNgungKinhDoanh) return (false);

        return true;
    }
    #endregion

    #region events
    private async void btnThem_Click(object? sender, EventArgs e)
    {
        var P = new PageThemMatHang();
        // The new item is not inserted directly; the search re-runs so that it appears only if it
        // matches the current filter.
        P.ThemMatHang += async (s, moikhach) =>
        {
            TimKiem(txtTimKiem.Text);
        };
        await Navigation.PushAsync(P);
    }

    private async void btnSua_Click(object? sender, EventArgs e)
    {
        if (lwMatHang.SelectedItem != null)
        {
            clsViewMatHang MatHang = (clsViewMatHang)lwMatHang.SelectedItem;
            // The edit page gets the underlying record from the view row, and its callback reloads
            // the list so edited fields and filter results stay current.
            var p = new PageSuaMatHang(MatHang.tMatHang);
            p.SuaMatHang += (s, moikhach) =>
            {
                TimKiem(txtTimKiem.Text);
            };
            await Navigation.PushAsync(p);
        }
        else
        {
            await mdlGlobals.ThongBao(this, mdlGlobals.DaNgonNgu["VuiLongChonDoiTuongCanSua"].ToString(), "OK");
        }
    }

    private async void btnXoa_Click(object? sender, EventArgs e)
    {
        if (lwMatHang.SelectedItem != null)
        {
            clsViewMatHang MatHang = (clsViewMatHang)lwMatHang.SelectedItem;
            if (await mdlGlobals.ThongBaoCauHoi(this, $"{mdlGlobals.DaNgonNgu["XoaDoiTuongHaiCham"]}{MatHang.TenMatHang}"))
            {
                // The row is deleted from the store first and then removed from the shared
                // collection without searching again. The selection label and count are reset by
                // hand.
                App.dt.XoaMatHang(MatHang.id);
                App.lstMatHang.Remove(MatHang);

                lblDangChon.Text = "...";
                lblSoLuong.Text = App.lstMatHang.Count.ToString("n0");
            }
        }
        else
        {
            await mdlGlobals.ThongBao(this, $"{mdlGlobals.DaNgonNgu["VuiLongChonDoiTuongCanXoa"]}", "OK");
        }
    }

    private void lwMatHang_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
        {
            clsViewMatHang itmSelected = (clsViewMatHang)e.CurrentSelection[0];
            lblDangChon.Text = $"{itmSelected.TenMatHang}";
            
            if (isSelectionMode)
            {
                // In selection mode - return selected item immediately
                var selectedMatHang = App.dt.LayMatHang(itmSelected.id);
                MatHangDuocChon?.Invoke(this, selectedMatHang);
                // The page closes right after the event, so handlers run while it is still on the
                // stack.
                Navigation.PopAsync();
            }
            else
            {
                btnSua.IsEnabled = true;
                btnXoa.IsEnabled = true;
            }
        }
        else
        {
            // An empty selection, such as after a deletion, disables editing and deleting outside
            // selection mode.
            lblDangChon.Text = $"...";
            if (!isSelectionMode)
            {
                btnSua.IsEnabled = false;
                btnXoa.IsEnabled = false;
            }
        }
    }
    private void refMain_Refreshing(object? sender, EventArgs e)
    {
        TimKiem(txtTimKiem.Text);
        lblSoLuong.Text = App.lstMatHang.Count.ToString("n0");
        // The search runs synchronously, so the pull-to-refresh spinner can be cleared straight
        // away.
        refMain.IsRefreshing = false;
    }

    private void txtTimKiem_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Clearing the box searches at once, with no delay, and hides the clear button; any other
        // text goes through the debounce timer.
        if (!string.IsNullOrEmpty(e.NewTextValue))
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

    private void btnXoaTimKiem_Clicked(object sender, EventArgs e)
    {
        // Setting empty text fires TextChanged, which reloads the full list.
        txtTimKiem.Text = "";
        txtTimKiem.Unfocus();
    }

    private async void btnLoc_Clicked(object sender, EventArgs e)
    {
        await DisplayPopupCauHinhTimKiem();
    }

    private void btnTimKiem_Clicked(object sender, EventArgs e)
    {
        TimKiem(txtTimKiem.Text);
        txtTimKiem.Unfocus();
    }

    private async void btnXuatExcel_Click(object sender, EventArgs e)
    {
        // Only the rows currently shown are exported, so the active search and filters decide what
        // goes in the sheet.
        DataTable dataTable = mdlGlobals.ToDataTable(((IEnumerable<clsViewMatHang>)lwMatHang.ItemsSource).ToList());
        using (XLWorkbook wb = new XLWorkbook())
        {
            // Add DataTable as worksheet
            wb.Worksheets.Add(dataTable, "MatHang");

            var stream = new MemoryStream();

            // Save to local file
            string fileName = "MatHang_" + DateTime.Now.Ticks + ".xlsx";
            var filePath = Path.Combine(FileSystem.CacheDirectory, fileName);
            // The workbook is saved to the app cache directory before sharing, since the share
            // sheet needs a real file path.
            wb.SaveAs(filePath);

            await Toast.Make($"{mdlGlobals.DaNgonNgu["ThongBaoXuatShareFile"]}").Show();
            await Share.Default.RequestAsync(new ShareFileRequest
            {
                Title = "Share file Excel",
                File = new ShareFile(filePath)
            });
        }
    }

    private async void btnMenuItem_Clicked(object sender, EventArgs e)
    {
        // Both menu actions work on the selected row, so the menu does not open without one.
        if (lwMatHang.SelectedItem == null)
        {
            await Toast.Make($"{mdlGlobals.DaNgonNgu["VuiLongChonMotDong"]}").Show();
            return ;
        }

        // The third argument, ThuTu, tells the actions apart after the user picks a label.
        var lst = new List<clsMenuQuanLy>()
        {
            new clsMenuQuanLy($"📤  {mdlGlobals.DaNgonNgu["ShareThongTin"]}",  "\uDB81\uDC96", 1, 1 ),
            new clsMenuQuanLy($"🏷️  {mdlGlobals.DaNgonNgu["InMaVach"]}",  "\uDB80\uDC71", 2, 2 ),
        };

        await DisplayPopupMenuContext(lst, $"{mdlGlobals.DaNgonNgu["ChonTacVu"]}");
    }
    public async Task DisplayPopupMenuContext(List<clsMenuQuanLy> lst, string TieuDe)
    {
        if (!(lwMatHang.SelectedItem is clsViewMatHang selectedMatHang))
        {
            return;
        }

        var huy = $"{mdlGlobals.DaNgonNgu["Huy"]}";
        var menuOptions = lst.Select(m => m.TenMenu).ToArray();

        // The action sheet returns only the chosen label text, so it is matched back to the entry
        // by TenMenu; with two identical labels the first one wins.
        var action = await DisplayActionSheetAsync(TieuDe, huy, null, menuOptions);

        // A null result comes from the sheet being dismissed; both it and the cancel label end the
        // method.
        if (string.IsNullOrEmpty(action) || action == huy)
            return;

        var selectedOption = lst.FirstOrDefault(m => m.TenMenu == action);
        if (selectedOption == null) return;

        if (selectedOption.ThuTu == 1) // Share thông tin
        {
            var matHang = (clsViewMatHang)lwMatHang.SelectedItem;
            await Share.Default.RequestAsync(new ShareTextRequest
            {
                Text = GetThongTinMatHang(matHang),
                Title = AppInfo.Current.Name
            });
        }
        else if (selectedOption.ThuTu == 2) // In mã vạch
        {
            var matHang = (clsViewMatHang)lwMatHang.SelectedItem;
            await mdlGlobals.ThongBaoOK(this, "TinhNangChoCapNhat", "");
        }
    }





    #endregion

    #region in ấn

    private string GetThongTinMatHang(clsViewMatHang matHang)
    {
        // Prices and stock use the N0 format, which groups thousands with no decimals, e.g. 150000
        // becomes 150,000 under an English culture. The notes line is added only when notes are
        // not null.
        return $"Mã: {matHang.MaMatHang}\n" +
               $"Tên: {matHang.TenMatHang}\n" +
               $"Loại: {matHang.TenLoaiMatHang}\n" +
               $"Đơn vị: {matHang.DonVi}\n" +
               $"Quy cách: {matHang.QuyCach}\n" +
               $"Giá bán lẻ: {matHang.GiaBanLe:N0} đ\n" +
               $"Giá bán sỉ: {matHang.GiaBanSi:N0} đ\n" +
               $"Tồn kho: {matHang.TonKho:N0}\n" +
               (matHang.GhiChu != null ? $"Ghi chú: {matHang.GhiChu}" : "");
    }
    #endregion

}
