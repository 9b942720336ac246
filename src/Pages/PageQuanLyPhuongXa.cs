/*
 * Lists the PhuongXa records belonging to one QuanHuyen and lets the user add, edit or delete
 * them. capNhat reloads the list from App.dt into the shared App.lstPhuongXa and rebinds the view
 * and count label. The add and edit pages are pushed onto the navigation stack with a handler that
 * calls capNhat when they raise their event. Deletion asks for confirmation first. The row
 * context-menu items select their row and then reuse the button handlers.
 */
using CommunityToolkit.Maui.Behaviors;
using FacebookLivePrinter.Resources.Languages;
using System;
using Microsoft.Maui.Controls;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages
{
    public partial class PageQuanLyPhuongXa : ContentPage
    {
        /// <summary>
        /// Its id filters which PhuongXa rows are loaded, and it is passed to the add page as the
        /// parent.
        /// </summary>
        private clsQuanHuyen QuanHuyen;

        public PageQuanLyPhuongXa(clsQuanHuyen _QuanHuyen)
        {
            InitializeComponent();
            QuanHuyen = _QuanHuyen;

            capNhat();
        }

        /// <summary>
        /// Replaces App.lstPhuongXa on every call, so other code reading that shared list sees the
        /// latest query; "n0" formats a count such as 1234 with group separators and no decimals.
        /// </summary>
        private void capNhat()
        {
            App.lstPhuongXa = App.dt.LayDanhSachPhuongXaTheoQuanHuyen(QuanHuyen.id);
            lwPhuongXa.ItemsSource = App.lstPhuongXa;
            lblSoLuong.Text = App.lstPhuongXa.Count.ToString("n0");
        }

        private async void btnThem_Click(object sender, EventArgs e)
        {
            ThemSuaXoa.PhuongXa.PageThemPhuongXa FormThem = new ThemSuaXoa.PhuongXa.PageThemPhuongXa(QuanHuyen);
            // Subscribing before the push lets the list refresh once the add page raises
            // ThemPhuongXa.
            FormThem.ThemPhuongXa += new EventHandler<clsPhuongXa>((object? subSender, clsPhuongXa eventArgs) =>
            {
                capNhat();
            });

            await this.Navigation.PushAsync(FormThem);
        }

        private void lwPhuongXa_Selected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                lblDangChon.Text = ((clsPhuongXa)e.SelectedItem).Ten;
            }
            else
            {
                lblDangChon.Text = "...";
            }
        }

        private async void btnSua_Click(object sender, EventArgs e)
        {
            if (lwPhuongXa.SelectedItem != null)
            {
                ThemSuaXoa.PhuongXa.PageSuaPhuongXa FormSua = new ThemSuaXoa.PhuongXa.PageSuaPhuongXa((clsPhuongXa)lwPhuongXa.SelectedItem);
                FormSua.SuaPhuongXa += new EventHandler<clsPhuongXa>((object? subSender, clsPhuongXa eventArgs) =>
                {
                    capNhat();
                });

                await this.Navigation.PushAsync(FormSua);
            }
            else
            {
                await mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanSua");
            }
        }

        private async void btnXoa_Click(object sender, EventArgs e)
        {
            if (lwPhuongXa.SelectedItem != null)
            {
                var SelectedItem = (clsPhuongXa)lwPhuongXa.SelectedItem;
                // Only a true answer deletes; false or dismissal leaves the data untouched.
                var kq = await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["XoaDoiTuongHaiCham"].ToString() + SelectedItem.Ten + ". " + mdlGlobals.DaNgonNgu["DuLieuLienQuanBiXoaTheo"].ToString());
                if (kq == true)
                {
                    App.dt.XoaPhuongXa(SelectedItem.id);

                    // The deleted row no longer exists after the reload, so the selection label is
                    // reset.
                    lblDangChon.Text = "...";
                    capNhat();
                }
            }
            else
            {
                await mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanXoa");
            }
        }

        private void mnSua_Clicked(object sender, EventArgs e)
        {
            // The menu item's BindingContext is its row's clsPhuongXa; selecting it first lets
            // btnSua_Click's null check pass.
            clsPhuongXa SelectedItem = (clsPhuongXa)((MenuItem)sender).BindingContext;
            lwPhuongXa.SelectedItem = SelectedItem;
            btnSua_Click(null, null);
        }

        private void mnXoa_Clicked(object sender, EventArgs e)
        {
            clsPhuongXa SelectedItem = (clsPhuongXa)((MenuItem)sender).BindingContext;
            lwPhuongXa.SelectedItem = SelectedItem;
            btnXoa_Click(null, null);
        }
    }

}
