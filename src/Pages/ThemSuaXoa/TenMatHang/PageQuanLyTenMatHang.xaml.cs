/*
 * Lists item names from App.dt, filters them by an accent-stripped keyword with a 200 ms debounce,
 * and shows the result through the shared App.lstTenMatHang collection bound to the list view. In
 * selection mode the page hides edit, delete and export, caps keyword results at 10, and on a tap
 * raises TenMatHangDuocChon and pops itself. Otherwise the add and edit pages call back into
 * TimKiem to reload, delete removes the item from the database and the shared list, and export
 * writes the shown list to an xlsx file and opens the share sheet.
 */
using System.Data;
using ClosedXML.Excel;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TenMatHang;

public partial class PageQuanLyTenMatHang : ContentPage
{
    /// <summary>
    /// Debounce timer: each keystroke restarts it, so TimKiem runs only after 200 ms with no
    /// further typing.
    /// </summary>
    Microsoft.Maui.Dispatching.IDispatcherTimer? trmTimKiemCham;
    bool isSelectionMode = false;

    /// <summary>
    /// Raised only in selection mode, with the tapped item, just before the page pops itself.
    /// </summary>
    public event EventHandler<clsTenMatHang>? TenMatHangDuocChon;

    public PageQuanLyTenMatHang(bool selectionMode = false)
    {
        InitializeComponent();

        isSelectionMode = selectionMode;

        if (isSelectionMode)
        {
            Title = "Chọn mặt hàng si";
        }

        // TimKiem refills this same instance in place instead of assigning a new one, so
        // ItemsSource keeps pointing at the list being filled.
        if (App.lstTenMatHang == null)
            App.lstTenMatHang = [];

        lwTenMatHang.ItemsSource = App.lstTenMatHang;

        // Ẩn các nút sửa / xóa / xuất Excel khi đang ở chế độ chọn mặt hàng si
        if (isSelectionMode)
        {
            btnSua.IsVisible = false;
            btnXoa.IsVisible = false;
            btnXuatExcel.IsVisible = false;
        }

        trmTimKiemCham = Application.Current!.Dispatcher.CreateTimer();
        trmTimKiemCham.Interval = TimeSpan.FromMilliseconds(200);
        // The tick handler stops the timer first, so one pause in typing gives exactly one search.
        trmTimKiemCham.Tick += (s, e) => { trmTimKiemCham_Tick(); };

        // Load tất cả khi mở trang
        TimKiem("");
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (App.lstTenMatHang != null)
        {
            lblSoLuong.Text = App.lstTenMatHang.Count.ToString("n0");
        }
    }

    private void trmTimKiemCham_Tick()
    {
        trmTimKiemCham!.Stop();
        TimKiem(txtTimKiem.Text);
    }

    /// <summary>
    /// Results are sorted by SoLanBan descending, so the selection-mode cap keeps the best sellers:
    /// if 25 items match a keyword, only the 10 with the highest SoLanBan are shown; an empty
    /// keyword is never capped.
    /// </summary>
    private void TimKiem(string keyWord)
    {
        // Load ten mat hang tu database
        var lstResult = App.dt.LayDanhSachTenMatHang()
            .Where(itm => TenMatHangThoaDieuKienLoc(itm, keyWord))
            .OrderByDescending(itm => itm.SoLanBan)
            .ToList();

        // Giới hạn kết quả khi đang chọn mặt hàng si + có tìm kiếm
        if (isSelectionMode && !string.IsNullOrEmpty(keyWord))
        {
            lstResult = lstResult.Take(10).ToList();
        }

        // Cập nhật kết quả
        App.lstTenMatHang.Clear();
        App.lstTenMatHang.AddRange(lstResult);

        lblSoLuong.Text = App.lstTenMatHang.Count.ToString("n0");
    }

    private bool TenMatHangThoaDieuKienLoc(clsTenMatHang itm, string keyWord)
    {
        // A null or empty keyword matches every item.
        if (string.IsNullOrEmpty(keyWord))
            return true;

        // The item side is the stored TenMatHangKhongDau, so the keyword loses its accents too.
        return itm.TenMatHangKhongDau.Contains(mdlGlobals.BoDauTiengViet(keyWord));
    }

    private async void btnThem_Click(object sender, EventArgs e)
    {
        var page = new PageThemTenMatHang();
        page.ThemTenMatHang += (s, e) =>
        {
            TimKiem(txtTimKiem.Text);
        };
        await Navigation.PushAsync(page);
    }

    private async void btnSua_Click(object sender, EventArgs e)
    {
        if (lwTenMatHang.SelectedItem != null)
        {
            var page = new PageSuaTenMatHang((clsTenMatHang)lwTenMatHang.SelectedItem);
            page.SuaTenMatHang += (s, e) =>
            {
                TimKiem(txtTimKiem.Text);
            };
            await Navigation.PushAsync(page);
        }
        else
        {
            await DisplayAlertAsync("Thông báo", "Vui lòng chọn đối tượng cần sửa", "OK");
        }
    }

    private async void btnXoa_Click(object sender, EventArgs e)
    {
        if (lwTenMatHang.SelectedItem != null)
        {
            var tenMatHang = (clsTenMatHang)lwTenMatHang.SelectedItem;

            bool isDelete = await DisplayAlertAsync("Thông báo", "Xóa mặt hàng si: " + tenMatHang.TenMatHang + "?", "Có", "Không");
            if (isDelete)
            {
                // Removes the same instance from the shared list instead of reloading, then resets
                // the selection label and the count.
                App.dt.XoaTenMatHang(tenMatHang.id);
                App.lstTenMatHang.Remove(tenMatHang);
                lblDangChon.Text = "...";
                lblSoLuong.Text = App.lstTenMatHang.Count.ToString("n0");
            }
        }
        else
        {
            await DisplayAlertAsync("Thông báo", "Vui lòng chọn đối tượng cần xóa", "OK");
        }
    }

    private void lwTenMatHang_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
        {
            // Only the first selected item is used.
            var selectedTenMatHang = (clsTenMatHang)e.CurrentSelection[0];
            lblDangChon.Text = selectedTenMatHang.TenMatHang;

            // Chế độ chọn mặt hàng si: gọi sự kiện và quay về
            if (isSelectionMode)
            {
                TenMatHangDuocChon?.Invoke(this, selectedTenMatHang);
                // The return skips enabling edit and delete, which are hidden in this mode anyway.
                Navigation.PopAsync();
                return;
            }

            btnSua.IsEnabled = true;
            btnXoa.IsEnabled = true;
        }
        else
        {
            lblDangChon.Text = "...";

            // In selection mode the buttons are hidden, so their enabled state is left alone.
            if (!isSelectionMode)
            {
                btnSua.IsEnabled = false;
                btnXoa.IsEnabled = false;
            }
        }
    }

    private void refMain_Refreshing(object sender, EventArgs e)
    {
        TimKiem(txtTimKiem.Text);
        lblSoLuong.Text = App.lstTenMatHang.Count.ToString("n0");
        // TimKiem runs synchronously, so the pull-to-refresh spinner can be cleared right after
        // it.
        refMain.IsRefreshing = false;
    }

    private void txtTimKiem_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Non-empty text goes through the debounce; emptied text reloads the full list at once and
        // hides the clear button.
        if (!string.IsNullOrEmpty(e.NewTextValue))
        {
            trmTimKiemCham!.Stop();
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
        // Setting the text to empty raises TextChanged, which performs the reload.
        txtTimKiem.Text = "";
        txtTimKiem.Unfocus();
    }

    private void btnTimKiem_Clicked(object sender, EventArgs e)
    {
        // The search button bypasses the debounce and searches immediately.
        TimKiem(txtTimKiem.Text);
        txtTimKiem.Unfocus();
    }

    private async void btnXuatExcel_Click(object sender, EventArgs e)
    {
        // Convert List<T> to DataTable
        DataTable dt = (lwTenMatHang.ItemsSource.Cast<clsTenMatHang>()).ToList().ToDataTable<clsTenMatHang>();

        using XLWorkbook wb = new XLWorkbook();

        // The sheet is built from the list view's current items, so the export holds only the
        // filtered, possibly capped, results.
        wb.Worksheets.Add(dt, "TenMatHang");

        // Export to Excel
        string nameFile = $"TenMatHang_{DateTime.Now.Ticks}.xlsx";
        // Ticks in the name keep each export distinct; the file is saved in the cache directory
        // and then handed to the share request below.
        string file = Path.Combine(FileSystem.CacheDirectory, nameFile);
        wb.SaveAs(file);

        var toast = CommunityToolkit.Maui.Alerts.Toast.Make("Đã xuất file Excel thành công!", CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
        await toast.Show();

        await Microsoft.Maui.ApplicationModel.DataTransfer.Share.Default.RequestAsync(new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFileRequest
        {
            Title = "Chia sẻ file Excel",
            File = new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFile(file),
        });
    }
}
