/*
 * Shows the districts of one province with their count and the selected name, and lets the user
 * add, edit or delete them. The district list lives in the shared App.lstQuanHuyen: the
 * constructor and the edit and delete paths reload it from App.dt for the province id, and capNhat
 * binds the list view to it. The context-menu handlers select their own row first, then run the
 * matching button handler, which reads the list's SelectedItem.
 */
using CommunityToolkit.Maui.Behaviors;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.QuanHuyen;

namespace FacebookLivePrinter.Pages
{
    public partial class PageQuanLyQuanHuyen : ContentPage
    {
        clsTinhThanh TinhThanh { get; set; }
        public PageQuanLyQuanHuyen(int idTinhThanh)
        {
            InitializeComponent();

            // If no province matches the id, the title and list binding are skipped, though the
            // district list is still loaded.
            TinhThanh = App.lstTinhThanh.Where(x => x.id == idTinhThanh).FirstOrDefault();
            App.lstQuanHuyen = App.dt.LayDanhSachQuanHuyenTheoTinhThanh(idTinhThanh);
            if (TinhThanh != null)
            {
                Title = mdlGlobals.DaNgonNgu["QuanHuyenThuoc"].ToString()+TinhThanh.TenNganGon;

                capNhat();
            }
        }
        void capNhat()
        {
            lwQuanHuyen.ItemsSource = App.lstQuanHuyen;
            // A null source counts as 0, and "n0" formats the count with no decimals and with the
            // current culture's group separators.
            lblSoLuong.Text = (lwQuanHuyen.ItemsSource?.Cast<clsQuanHuyen>().Count() ?? 0).ToString("n0");
            if(lwQuanHuyen.SelectedItem != null)
            {
                lblDangChon.Text = ((clsQuanHuyen)lwQuanHuyen.SelectedItem).Ten;
            }
        }

        private async void btnThem_Click(object sender, EventArgs e)
        {
            var p = new PageThemQuanHuyen(TinhThanh.id);

            p.ThemQuanHuyen += (s, QuanHuyen) =>
            {
                // Only rebinds App.lstQuanHuyen; unlike the edit and delete paths, no reload
                // happens here.
                capNhat();
            };

            await Navigation.PushAsync(p);
        }

        private void lwQuanHuyen_Selected(object sender, SelectedItemChangedEventArgs e)
        {
            if(e.SelectedItem != null)
            {
                lblDangChon.Text = ((clsQuanHuyen)e.SelectedItem).Ten;
            }
            else 
            {
                // A cleared selection shows the "..." placeholder.
                lblDangChon.Text = "...";
            }
        }

        private async void btnSua_Click(object sender, EventArgs e)
        {
            if (lwQuanHuyen.SelectedItem != null)
            {
                var p = new PageSuaQuanHuyen((clsQuanHuyen)lwQuanHuyen.SelectedItem);
                p.SuaQuanHuyen += (s, SuaQuanHuyen) =>
                {
                    // Reloading before capNhat lets the edited values show in the list.
                    App.lstQuanHuyen = App.dt.LayDanhSachQuanHuyenTheoTinhThanh(TinhThanh.id);
                    capNhat();
                };
                await Navigation.PushAsync(p);
            }
            else
            {
                await mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanSua","");
            }
        }

        private async void btnXoa_Click(object sender, EventArgs e)
        {
            if (lwQuanHuyen.SelectedItem != null)
            {
                var QuanHuyen = (clsQuanHuyen)lwQuanHuyen.SelectedItem;
                // The prompt joins two localized texts around the district name, warning that
                // related data is deleted with it.
                if (await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["XoaDoiTuongHaiCham"].ToString() + QuanHuyen.Ten + ". "+ mdlGlobals.DaNgonNgu["DuLieuLienQuanBiXoaTheo"].ToString())) 
                {
                    App.dt.XoaQuanHuyen(QuanHuyen.id);
                    App.lstQuanHuyen = App.dt.LayDanhSachQuanHuyenTheoTinhThanh(TinhThanh.id);
                    lblDangChon.Text = "...";
                    capNhat();
                }
            }
            else
            {
                await mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanXoa","");
            }
        }

        private void mnSua_Clicked(object sender, EventArgs e)
        {
            var menuItem = (MenuItem)sender;
            var selectedItem = (clsQuanHuyen)menuItem.BindingContext;
            // Selecting the row first is what lets btnSua_Click find it; the handler ignores the
            // null sender and args.
            lwQuanHuyen.SelectedItem = selectedItem;
            btnSua_Click(null, null);
        }

        private void mnXoa_Clicked(object sender, EventArgs e)
        {
            var menuItem = (MenuItem)sender;
            var selectedItem = (clsQuanHuyen)menuItem.BindingContext;
            lwQuanHuyen.SelectedItem = selectedItem;
            btnXoa_Click(null, null);
        }
    }
}
