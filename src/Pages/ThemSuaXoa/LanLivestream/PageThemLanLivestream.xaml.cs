/*
 * Creates a new livestream session record from a form and adds it to the app-wide list. The
 * constructor fills the account picker from App.lstTaiKhoan, preselects the first account marked
 * SuDung, and proposes the next session number and a time-stamped name. The picker keeps
 * idTaiKhoan in step with the chosen account, and the paste button fills the link and its post ID
 * from the clipboard. On add, the record is saved through App.dt, put at the front of
 * App.lstLanLivestream, reported through ThemLanLivestream, and the page is popped.
 */
using System;
using System.Linq;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoan;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.LanLivestream
{
    public partial class PageThemLanLivestream : ContentPage
    {
        /// <summary>
        /// Raised with the new record only after it has been saved and listed, just before the page
        /// closes.
        /// </summary>
        public EventHandler<clsLanLivestream> ThemLanLivestream;

        private bool isHienNutChon = false;

        /// <summary>
        /// Zero means no account is chosen, and btnThem_Clicked refuses to save in that case.
        /// </summary>
        int idTaiKhoan = 0;

        public PageThemLanLivestream(bool isChon)
        {
            InitializeComponent();
            isHienNutChon = isChon;
            pickerTaiKhoan.ItemsSource = App.lstTaiKhoan;
            var selected = App.lstTaiKhoan.FirstOrDefault(x => x.SuDung);
            // If no account is marked SuDung, nothing is selected and idTaiKhoan stays 0.
            if (selected != null) pickerTaiKhoan.SelectedItem = selected;
            // The next number is the highest So plus one. For example, with existing values 3 and
            // 7 the label shows "#8", and with an empty list it shows "#1".
            lblSoLanLivestream.Text = "#" + ((App.lstLanLivestream.OrderByDescending(itm => itm.So).FirstOrDefault()?.So ?? 0) + 1);
            txtTen.Text = "Live " + DateTime.Now.ToString("HHmm_ddMM");
        }

        private void pickerTaiKhoan_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedTaiKhoan = pickerTaiKhoan.SelectedItem as clsTaiKhoan;
            idTaiKhoan = selectedTaiKhoan != null ? selectedTaiKhoan.id : 0;
        }

        private async void btnDan_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Clipboard.Default.HasText)
                {
                    string text = await Clipboard.Default.GetTextAsync();
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        txtLink.Text = text.Trim();
                        // The post ID shown here is only a preview, because btnThem_Clicked
                        // extracts it again from the link when saving.
                        lblPostID.Text = await clsFacebookHelper.TrichPostIDAsync(txtLink.Text);
                    }
                    else
                    {
                        await Toast.Make("Clipboard trống.", ToastDuration.Short, 14).Show();
                    }
                }
                else
                {
                    await Toast.Make("Clipboard không có nội dung văn bản.", ToastDuration.Short, 14).Show();
                }
            }
            catch (Exception ex)
            {
                await Toast.Make("Không đọc được clipboard: " + ex.Message, ToastDuration.Short, 14).Show();
            }
        }

        private async void btnThem_Clicked(object sender, EventArgs e)
        {
            if (idTaiKhoan == 0)
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonTaiKhoan"].ToString(), ToastDuration.Short, 14).Show();
                return;
            }
            if (string.IsNullOrWhiteSpace(txtLink.Text))
            {
                await Toast.Make("Vui lòng dán link bài live / bài viết Facebook.", ToastDuration.Short, 14).Show();
                return;
            }
            string link = txtLink.Text.Trim();
            var lan = new clsLanLivestream
            {
                IdTaiKhoan = idTaiKhoan,
                Link = link,
                PostID = await clsFacebookHelper.TrichPostIDAsync(link),
                Ten = string.IsNullOrWhiteSpace(txtTen.Text) ? "Live " + DateTime.Now.ToString("HHmm_ddMM") : txtTen.Text.Trim(),
                GhiChu = txtGhiChu.Text,
                So = int.Parse(lblSoLanLivestream.Text.Substring(1)),
                TaoLuc = DateTime.Now,
                HienNutChon = isHienNutChon
            };
            App.dt.ThemHoacSuaLanLivestream(lan);
            if (App.lstLanLivestream.Count > 0)
            {
                // Newer sessions go first in the shared list.
                App.lstLanLivestream.Insert(0, lan);
            }
            else
            {
                App.lstLanLivestream.Add(lan);
            }
            ThemLanLivestream?.Invoke(this, lan);
            await Navigation.PopAsync();
        }

        private async void btnThemTaiKhoan_Clicked(object sender, EventArgs e)
        {
            var pageThemTaiKhoan = new PageDangNhapFacebook(null);
            pageThemTaiKhoan.LuuThanhCong += (s, tk) =>
            {
                // The list is cleared before being set again so the picker re-reads it, which now
                // includes the newly saved account.
                pickerTaiKhoan.ItemsSource = null;
                pickerTaiKhoan.ItemsSource = App.lstTaiKhoan;
                pickerTaiKhoan.SelectedItem = tk;
            };
            await Navigation.PushAsync(pageThemTaiKhoan);
        }
    }
}
