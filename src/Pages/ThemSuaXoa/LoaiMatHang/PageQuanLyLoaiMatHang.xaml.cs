/*
 * A .NET MAUI page that lists product types from App.dt and filters them with a delayed search
 * box. It works in one of two modes: managing the types (add, edit, delete, Excel export) or, in
 * selection mode, handing one chosen type back to the caller. Searches write their results into
 * the shared App.lstLoaiMatHang collection that the list view is bound to. Add and edit pages are
 * pushed with a callback that reruns the current search when they report a change. Delete removes
 * the item from the collection directly, and the count label is refreshed after each change.
 */
using ClosedXML.Excel;
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using System.Data;


namespace FacebookLivePrinter.Pages.ThemSuaXoa.LoaiMatHang
{
    public partial class PageQuanLyLoaiMatHang : ContentPage
    {

        /// <summary>
        /// Each keystroke restarts this timer, so the search runs only after 200 ms without typing.
        /// </summary>
        private IDispatcherTimer trmTimKiemCham;
        /// <summary>
        /// Set once in the constructor; when true, the edit, delete and export buttons are hidden
        /// and picking an item closes the page.
        /// </summary>
        private bool isSelectionMode = false;

        //Event triggered when a product type is selected in selection mode
        public event EventHandler<clsLoaiMatHang> LoaiMatHangDuocChon;

        public PageQuanLyLoaiMatHang(bool selectionMode = false)
        {
            InitializeComponent();

            isSelectionMode = selectionMode;

            if (isSelectionMode)
            {
                this.Title = "Chọn loại mặt hàng";
            }

            // The collection lives on App and is created only while still null, so every instance
            // of this page fills the same collection.
            if (App.lstLoaiMatHang == null)
            {
                App.lstLoaiMatHang = new RangeObservableCollection<clsLoaiMatHang>();
            }

            lwLoaiMatHang.ItemsSource = App.lstLoaiMatHang;

            //Hide Edit and Delete buttons in selection mode
            if (isSelectionMode)
            {
                btnSua.IsVisible = false;
                btnXoa.IsVisible = false;
                btnXuatExcel.IsVisible = false;
            }

            // Created from the application dispatcher, so Tick runs where UI elements may be
            // changed.
            trmTimKiemCham = Application.Current.Dispatcher.CreateTimer();
            trmTimKiemCham.Interval = TimeSpan.FromMilliseconds(200);
            trmTimKiemCham.Tick += (s, e) => trmTimKiemCham_Tick();

            // An empty keyword matches everything, so the page opens with the full list.
            TimKiem("");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (App.lstLoaiMatHang != null)
            {
                lblSoLuong.Text = App.lstLoaiMatHang.Count.ToString("n0");
            }
        }

        private void trmTimKiemCham_Tick()
        {
            // Stopping first makes the timer fire once per pause instead of every 200 ms.
            trmTimKiemCham.Stop();

            TimKiem(txtTimKiem.Text);
        }

        private void TimKiem(string keyWord)
        {
            // Each call reads the full list from App.dt, filters it, sorts it by TenLoai and then
            // refills the collection in place, so the list view keeps its ItemsSource. For
            // example, in selection mode the keyword "ao" with 25 matches shows only the first 10
            // by name, while an empty keyword shows all 25.
            var lstResult = App.dt.LayDanhSachLoaiMatHang()
                .Where(itm => LoaiMatHangThoaDieuKienLoc(itm, keyWord)).OrderBy(itm => itm.TenLoai).ToList();

            //Limit results to 10 items in selection mode when searching
            if (isSelectionMode && !string.IsNullOrEmpty(keyWord))
            {
                lstResult = lstResult.Take(10).ToList();
            }

            App.lstLoaiMatHang.Clear();
            App.lstLoaiMatHang.AddRange(lstResult);

            lblSoLuong.Text = App.lstLoaiMatHang.Count.ToString("n0");
        }

        private bool LoaiMatHangThoaDieuKienLoc(clsLoaiMatHang itm, string keyWord)
        {
            // Both sides pass through KhongBoDauHoacBoDau(true, ...) and are compared as
            // case-insensitive substrings, first against TenLoai and then against MaLoai when it
            // is not null.
            if (string.IsNullOrEmpty(keyWord))
                return true;
            else
                return clsDungChung.KhongBoDauHoacBoDau(true, itm.TenLoai).Contains(clsDungChung.KhongBoDauHoacBoDau(true, keyWord), StringComparison.OrdinalIgnoreCase) || (
                    itm.MaLoai != null &&
                    clsDungChung.KhongBoDauHoacBoDau(true, itm.MaLoai).Contains(clsDungChung.KhongBoDauHoacBoDau(true, keyWord), StringComparison.OrdinalIgnoreCase)
                    );
        }

        private async void btnThem_Click(object sender, EventArgs e)
        {
            PageThemLoaiMatHang win = new PageThemLoaiMatHang();
            win.ThemLoaiMatHang += (s, e) =>
            {
                TimKiem(txtTimKiem.Text);
            };
            await Navigation.PushAsync(win);
        }

        private async void btnSua_Click(object sender, EventArgs e)
        {
            if (lwLoaiMatHang.SelectedItem != null)
            {
                PageSuaLoaiMatHang win = new PageSuaLoaiMatHang((clsLoaiMatHang)lwLoaiMatHang.SelectedItem);
                win.SuaLoaiMatHang += (s, e) =>
                {
                    TimKiem(txtTimKiem.Text);
                };
                await Navigation.PushAsync(win);
            }
            else
            {
                await DisplayAlert("Thông báo", "Vui lòng chọn đối tượng cần sửa", "OK");
                return;
            }
        }

        private async void btnXoa_Click(object sender, EventArgs e)
        {
            if (lwLoaiMatHang.SelectedItem != null)
            {
                clsLoaiMatHang itm = (clsLoaiMatHang)lwLoaiMatHang.SelectedItem;

                // A type with, say, 3 items gets a message and returns before any confirmation is
                // asked.
                bool coMatHang = itm.SoLuongMatHang > 0;
                if (coMatHang)
                {
                    await DisplayAlert("Thông báo", $"Không thể xóa loại mặt hàng: {itm.TenLoai} vì đang có {itm.SoLuongMatHang} mặt hàng thuộc loại này!", "OK");
                    return;
                }

                if (await DisplayAlert("Thông báo", "Xóa loại mặt hàng: " + itm.TenLoai + "?", "Có", "Không"))
                {
                    // The item leaves the collection only after the awaited delete completes
                    // without throwing.
                    await App.dt.XoaLoaiMatHang(itm.id);
                    App.lstLoaiMatHang.Remove(itm);

                    // Removing the item does not reset the label, so it is cleared here.
                    lblDangChon.Text = "...";

                    lblSoLuong.Text = App.lstLoaiMatHang.Count.ToString("n0");
                }
            }
            else
            {
                await DisplayAlert("Thông báo", "Vui lòng chọn đối tượng cần xóa", "OK");
                return;
            }
        }

        private void lwLoaiMatHang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
            {
                // Only the first selected item is used.
                clsLoaiMatHang itm = (clsLoaiMatHang)e.CurrentSelection[0];
                lblDangChon.Text = itm.TenLoai;

                // If in selection mode, trigger event and close page
                if (isSelectionMode)
                {
                    // The caller's handler gets the item before the page pops; the return skips
                    // enabling buttons that are hidden in this mode.
                    LoaiMatHangDuocChon?.Invoke(this, itm);
                    Navigation.PopAsync();
                    return;
                }

                btnSua.IsEnabled = true;
                btnXoa.IsEnabled = true;
            }
            else
            {
                lblDangChon.Text = "...";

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

            lblSoLuong.Text = App.lstLoaiMatHang.Count.ToString("n0");

            // TimKiem runs synchronously, so the refresh spinner stops only after the list has
            // reloaded.
            refMain.IsRefreshing = false;
        }

        private void txtTimKiem_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that is not empty restarts the delay. Cleared text searches at once, so the
            // full list returns without waiting.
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
            // Emptying the text raises TextChanged, which reloads the full list and hides this
            // button.
            txtTimKiem.Text = "";
            txtTimKiem.Unfocus();
        }

        private void btnTimKiem_Clicked(object sender, EventArgs e)
        {
            TimKiem(txtTimKiem.Text);
            txtTimKiem.Unfocus();
        }

        private async void btnXuatExcel_Click(object sender, EventArgs e)
        {
            // Exports what the list currently shows, including any filter, not the whole table in
            // App.dt.
            DataTable data = lwLoaiMatHang.ItemsSource.Cast<clsLoaiMatHang>().ToList().ToDataTable();
            using (XLWorkbook wb = new XLWorkbook())
            {
                wb.Worksheets.Add(data, "LoaiMatHang");

                // The tick count gives each export its own file name in the cache directory.
                var fileName = $"LoaiMatHang_{DateTime.Now.Ticks}.xlsx";
                var file = Path.Combine(FileSystem.CacheDirectory, fileName);

                wb.SaveAs(file);

                await Toast.Make("Đã xuất file Excel thành công!", duration: CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();

                // Share the file
                await Share.Default.RequestAsync(new ShareFileRequest
                {
                    Title = "Chia sẻ file Excel",
                    File = new ShareFile(file)
                });
            }
        }
    }
}
