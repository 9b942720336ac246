/*
 * A page that lists provinces fetched from App.dt into the shared App.lstTinhThanh, showing their
 * count and the selected name. Add, edit and sync pages are pushed on top, and each one's event
 * (ThemTinhThanh, SuaTinhThanh or Disappearing) calls capNhat to reload the list. Deleting asks
 * for confirmation first. The row menu items select their row and then reuse the edit and delete
 * button handlers.
 */
namespace FacebookLivePrinter.Pages
{
    public partial class PageQuanLyTinhThanh : ContentPage
    {
        public PageQuanLyTinhThanh()
        {
            InitializeComponent();

            capNhat();
        }

        private void capNhat()
        {
            // capNhat fetches the list itself, so ItemsSource and the count label always reflect
            // what App.dt returns at this moment.
            App.lstTinhThanh = App.dt.LayDanhSachTinhThanh();
            lwTinhThanh.ItemsSource = App.lstTinhThanh;

            // The "n0" format adds group separators from the current culture with no decimals,
            // e.g. 1234 becomes "1,234" under en-US.
            lblSoLuong.Text = App.lstTinhThanh.Count.ToString("n0");
            // If nothing is selected after rebinding, lblDangChon keeps its previous text.
            if (lwTinhThanh.SelectedItem != null)
            {
                lblDangChon.Text = ((Models.clsTinhThanh)lwTinhThanh.SelectedItem).Ten;
            }
        }

        private async void btnThem_Click(object sender, EventArgs e)
        {
            var page = new ThemSuaXoa.TinhThanh.PageThemTinhThanh();
            // Runs when the add page raises ThemTinhThanh, so the new province appears once that
            // page reports it.
            page.ThemTinhThanh += (object? sender, Models.clsTinhThanh e) =>
            {
                App.lstTinhThanh = App.dt.LayDanhSachTinhThanh();
                capNhat();
            };
            await Navigation.PushAsync(page);
        }

        private void lwTinhThanh_Selected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                lblDangChon.Text = ((Models.clsTinhThanh)e.SelectedItem).Ten;
            }
            else
            {
                lblDangChon.Text = "...";
            }
        }

        private async void btnSua_Click(object sender, EventArgs e)
        {
            if (lwTinhThanh.SelectedItem != null)
            {
                var page = new ThemSuaXoa.TinhThanh.PageSuaTinhThanh((Models.clsTinhThanh)lwTinhThanh.SelectedItem);
                page.SuaTinhThanh += (object? sender, Models.clsTinhThanh e) =>
                {
                    App.lstTinhThanh = App.dt.LayDanhSachTinhThanh();
                    capNhat();
                };
                await Navigation.PushAsync(page);
            }
            else
            {
                await Models.mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanSua");
            }
        }

        private async void btnXoa_Click(object sender, EventArgs e)
        {
            if (lwTinhThanh.SelectedItem != null)
            {
                var TinhThanh = (Models.clsTinhThanh)lwTinhThanh.SelectedItem;
                // The prompt joins two localized strings from DaNgonNgu with the province name
                // between them, and only a true answer goes on to delete.
                if (await Models.mdlGlobals.ThongBaoCauHoi(this, Models.mdlGlobals.DaNgonNgu["XoaDoiTuongHaiCham"].ToString() + TinhThanh.Ten + ". " + Models.mdlGlobals.DaNgonNgu["DuLieuLienQuanBiXoaTheo"].ToString()) == true)
                {
                    App.dt.XoaTinhThanh(TinhThanh.id);

                    // The label is reset because the deleted row can no longer stay selected.
                    lblDangChon.Text = "...";
                    App.lstTinhThanh = App.dt.LayDanhSachTinhThanh();
                    capNhat();
                }
            }
            else
            {
                await Models.mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanXoa");
            }
        }

        private void mnSua_Clicked(object sender, EventArgs e)
        {
            // The menu item's BindingContext is the row's province. Selecting it first makes
            // btnSua_Click act on that row, which is why null sender and args are passed.
            var TinhThanh = (Models.clsTinhThanh)((MenuItem)sender).BindingContext;
            lwTinhThanh.SelectedItem = TinhThanh;
            btnSua_Click(null, null);
        }

        private void mnXoa_Clicked(object sender, EventArgs e)
        {
            var TinhThanh = (Models.clsTinhThanh)((MenuItem)sender).BindingContext;
            lwTinhThanh.SelectedItem = TinhThanh;
            btnXoa_Click(null, null);
        }

        private void btnCapNhat_Click(object sender, EventArgs e)
        {
            App.lstTinhThanh = App.dt.LayDanhSachTinhThanh();
            capNhat();
        }

        private void btnDongBo_Click(object sender, EventArgs e)
        {
            var page = new Pages.ThemSuaXoa.TinhThanh.PageDongBoDiaPhuong();
            // Disappearing fires when the sync page leaves the screen, so the list reloads after
            // syncing.
            page.Disappearing += (s, args) =>
            {
                capNhat(); // Cập nhật lại danh sách sau khi đồng bộ
            };
            Navigation.PushAsync(page);

        }
    }
}
