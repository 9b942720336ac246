using System;
using System.Linq;
using FacebookLivePrinter.Models;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using ClosedXML.Excel;
using System.Dynamic;
using System.Data;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.DonViGiaoHang
{
    public partial class PageQuanLyDonViGiaoHang : ContentPage
    {
        /// <summary>
        /// Shares App.lstDonViGiaoHang rather than owning a list, so every page bound to that
        /// collection sees the same items; it is created only if no earlier page made it.
        /// </summary>
        public PageQuanLyDonViGiaoHang()
        {
            InitializeComponent();

            if (App.lstDonViGiaoHang == null)
            {
                App.lstDonViGiaoHang = new ObservableCollection<clsDonViGiaoHang>();
            }

            // Set in code after InitializeComponent, so it replaces the XAML binding to
            // lstDonViGiaoHang, which this page gives no context for.
            lwDonViGiaoHang.ItemsSource = App.lstDonViGiaoHang;

            LoadDanhSachDonViGiaoHang();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (App.lstDonViGiaoHang != null)
            {
                lblSoLuong.Text = App.lstDonViGiaoHang.Count.ToString("n0");
            }
        }

        /// <summary>
        /// Refills the shared collection in place instead of assigning a new one, because the
        /// CollectionView holds this exact instance; a new object would leave the list showing
        /// stale rows.
        /// </summary>
        private void LoadDanhSachDonViGiaoHang()
        {
            var lst = App.dt.LayDanhSachDonViGiaoHang();

            // Clearing first means an empty result from the data layer leaves an empty list and a
            // count of "0".
            App.lstDonViGiaoHang.Clear();

            foreach (var item in lst)
            {
                App.lstDonViGiaoHang.Add(item);
            }

            lblSoLuong.Text = App.lstDonViGiaoHang.Count.ToString("n0");
        }


        private async void btnThem_Click(object sender, EventArgs e)
        {
            PageThemDonViGiaoHang vPageThemDonViGiaoHang = new PageThemDonViGiaoHang();

            // The add page raises ThemDonViGiaoHang after a save; a full reload picks up the new
            // row along with its server-assigned fields.
            vPageThemDonViGiaoHang.ThemDonViGiaoHang += (s, a) =>
            {
                LoadDanhSachDonViGiaoHang();
            };


            await Navigation.PushAsync(vPageThemDonViGiaoHang);
        }

        private async void btnSua_Click(object sender, EventArgs e)
        {
            if (lwDonViGiaoHang.SelectedItem != null)
            {
                PageSuaDonViGiaoHang vPageSuaDonViGiaoHang = new PageSuaDonViGiaoHang((clsDonViGiaoHang)lwDonViGiaoHang.SelectedItem);

                vPageSuaDonViGiaoHang.SuaDonViGiaoHang += (s, a) =>
                {

                    LoadDanhSachDonViGiaoHang();

                };

                await Navigation.PushAsync(vPageSuaDonViGiaoHang);
            }
            else
            {
                // Reached only if the button is tapped while nothing is selected, since
                // SelectionChanged keeps btnSua disabled otherwise.
                await DisplayAlert(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), mdlGlobals.DaNgonNgu["VuiLongChonDoiTuongCanSua"].ToString(), "OK");
            }
        }

        private async void btnXoa_Click(object sender, EventArgs e)
        {
            if (lwDonViGiaoHang.SelectedItem != null)
            {
                var vSelectedItem = (clsDonViGiaoHang)lwDonViGiaoHang.SelectedItem;

                // Locked carriers are refused here before the confirmation prompt, so no delete
                // request is ever sent for them.
                if (vSelectedItem.KhongSuaXoa == true)
                {
                    await DisplayAlert(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), mdlGlobals.DaNgonNgu["KhongDuocXoaDoiTuong"].ToString(), "OK");
                    return;
                }



                bool bln = await DisplayAlert(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), mdlGlobals.DaNgonNgu["XoaDoiTuongHaiCham"].ToString() + vSelectedItem.TenDayDu + "?", mdlGlobals.DaNgonNgu["Co"].ToString(), mdlGlobals.DaNgonNgu["Khong"].ToString());
                if (bln == true)
                {
                    // The database delete is awaited before the row leaves the list; if it throws,
                    // the item stays visible and the count is unchanged.
                    await App.dt.XoaDonViGiaoHang(vSelectedItem.id);


                    App.lstDonViGiaoHang.Remove(vSelectedItem);

                    // Removing the selected item does not reset the placeholder text, so it is put
                    // back by hand.
                    lblDangChon.Text = "...";
                    lblSoLuong.Text = App.lstDonViGiaoHang.Count.ToString("n0");
                }

            }
            else
            {
                await DisplayAlert(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), mdlGlobals.DaNgonNgu["VuiLongChonDoiTuongCanXoa"].ToString(), "OK");
            }
        }
        /// <summary>
        /// Sua and Xoa are enabled only while one item is selected, matching SelectionMode="Single"
        /// and their IsEnabled="False" defaults in XAML.
        /// </summary>
        private void lwDonViGiaoHang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
            {
                lblDangChon.Text = ((clsDonViGiaoHang)e.CurrentSelection[0]).TenDayDu;
                btnSua.IsEnabled = true;
                btnXoa.IsEnabled = true;
            }
            else
            {
                lblDangChon.Text = "...";
                btnSua.IsEnabled = false;
                btnXoa.IsEnabled = false;
            }
        }

        /// <summary>
        /// The load is synchronous, so the spinner is cleared right after it finishes.
        /// </summary>
        private void refMain_Refreshing(object sender, EventArgs e)
        {
            LoadDanhSachDonViGiaoHang();
            refMain.IsRefreshing = false;
        }


        private async void btnXuatExcel_Click(object sender, EventArgs e)
        {
            // Exports whatever the CollectionView currently shows, which is the shared collection,
            // not a fresh query.
            var vList = ((CollectionView)lwDonViGiaoHang).ItemsSource.Cast<clsDonViGiaoHang>().ToList();
            DataTable dt = vList.ToDataTable();

            using (var wb = new XLWorkbook())
            {
                wb.Worksheets.Add(dt, "DonViGiaoHang");

                // Ticks keeps each export's name unique, e.g. DonViGiaoHang_638...xlsx, so earlier
                // files in the cache are never overwritten.
                string fileName = "DonViGiaoHang_" + DateTime.Now.Ticks.ToString() + ".xlsx";
                string filePath = Path.Combine(FileSystem.CacheDirectory, fileName);

                // The file must be fully written before the share sheet opens, as the receiving
                // app reads it from this path.
                wb.SaveAs(filePath);

                await Toast.Make(mdlGlobals.DaNgonNgu["ThongBaoXuatShareFile"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();

                await Share.Default.RequestAsync(new ShareFileRequest
                {
                    Title = "Share file Excel",
                    File = new ShareFile(filePath)
                });

            }
        }

        private async void btnQuanLyTaiKhoanDayDon_Click(object sender, EventArgs e)
        {
            if (lwDonViGiaoHang.SelectedItem != null)
            {
                FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoanDayDon.PageQuanLyTaiKhoanDayDon vPage = new FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoanDayDon.PageQuanLyTaiKhoanDayDon((clsDonViGiaoHang)lwDonViGiaoHang.SelectedItem);

                await Navigation.PushAsync(vPage);

            }
            else
            {
                await DisplayAlert(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), mdlGlobals.DaNgonNgu["VuiLongChonDoiTuong"].ToString(), "OK");
            }

        }
    }

}
