/*
 * Collects input for a new order status and adds it to the shared status list. The constructor
 * starts the colour at red and proposes the next display order. The sliders rebuild the colour,
 * and its hex text in lblMaMau becomes the saved colour. btnThem_Clicked checks the input, builds
 * a clsTrangThaiDonHang, saves it through App.dt and puts it at the front of
 * App.lstTrangThaiDonHang. It then raises ThemTrangThaiDonHang and closes the page.
 */
using System;
using System.Linq;
using FacebookLivePrinter.Models;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.DonHang
{
    public partial class PageThemTrangThaiDonHang : ContentPage
    {
        public EventHandler<clsTrangThaiDonHang> ThemTrangThaiDonHang;

        public PageThemTrangThaiDonHang()
        {
            InitializeComponent();
            CapNhatMau(Colors.Red);
            // Suggests the display order as count plus one: with 4 statuses this shows "5", and
            // with a null list it shows "1".
            txtThuTu.Text = (App.lstTrangThaiDonHang?.Count + 1 ?? 1).ToString();
        }

        private async void btnThem_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtTenTrangThaiDonHang.Text))
            {
                await Toast.Make("Vui lòng nhập tên trạng thái đơn hàng", ToastDuration.Short).Show();
                return;
            }

            // Checks the trimmed name without regard to case, so " giao HÀNG " matches an existing
            // "Giao hàng".
            if (App.lstTrangThaiDonHang.Any(x => x.TenTrangThaiDonHang.Equals(txtTenTrangThaiDonHang.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                await Toast.Make("Tên trạng thái đơn hàng đã tồn tại", ToastDuration.Short).Show();
                return;
            }

            if (!int.TryParse(txtThuTu.Text, out int thuTu))
            {
                await Toast.Make("Thứ tự hiển thị phải là số", ToastDuration.Short).Show();
                return;
            }

            var newTrangThai = new clsTrangThaiDonHang
            {
                TenTrangThaiDonHang = txtTenTrangThaiDonHang.Text.Trim(),
                MoTraTrangThaiDonHang = txtMoTra.Text?.Trim(),
                IsMacDinhLucMoiTao = chkMacDinh.IsChecked,
                IsTinhVaoDoanhSo = chkTinhDoanhSo.IsChecked,
                MauDaiDien = lblMaMau.Text,
                ThuTu = thuTu,
                KhongHienTrongTimKiem = chkKhongHienTrongTimKiem.IsChecked
            };

            // Only one status may be the default for new orders, so every cached status loses the
            // flag before the new one is added.
            if (newTrangThai.IsMacDinhLucMoiTao)
            {
                await App.dt.CapNhatTrangThaiMacDinh(newTrangThai.id);
                foreach (var tt in App.lstTrangThaiDonHang) tt.IsMacDinhLucMoiTao = false;
            }

            App.dt.ThemHoacSuaTrangThaiDonHang(newTrangThai);
            
            // Both branches leave the new status first in the shared list.
            if (App.lstTrangThaiDonHang.Count > 0)
            {
                App.lstTrangThaiDonHang.Insert(0, newTrangThai);
            }
            else
            {
                App.lstTrangThaiDonHang.Add(newTrangThai);
            }
            
            // Subscribers get the status before the page is popped.
            ThemTrangThaiDonHang?.Invoke(this, newTrangThai);
            await Navigation.PopAsync();
        }

        private void CapNhatMau(Color color)
        {
            BoxViewMau.Color = color;
            // Colour parts run from 0 to 1 and are scaled to the 0–255 slider range, so red gives
            // 255, 0, 0.
            sldRed.Value = (int)(color.Red * 255);
            sldGreen.Value = (int)(color.Green * 255);
            sldBlue.Value = (int)(color.Blue * 255);
            lblMaMau.Text = color.ToArgbHex();
        }

        private void OnLabelMacDinhTapped(object sender, EventArgs e)
        {
            chkMacDinh.IsChecked = !chkMacDinh.IsChecked;
        }

        private void OnLabelTinhDoanhSoTapped(object sender, EventArgs e)
        {
            chkTinhDoanhSo.IsChecked = !chkTinhDoanhSo.IsChecked;
        }

        private void OnLabelKhongHienTrongTimKiemTapped(object sender, EventArgs e)
        {
            chkKhongHienTrongTimKiem.IsChecked = !chkKhongHienTrongTimKiem.IsChecked;
        }

        private void ThayDoiMau(object sender, ValueChangedEventArgs e)
    {
      // Scales the slider values back to 0–1 and refreshes the preview and the hex text that
      // btnThem_Clicked saves.
      Color color = Color.FromRgb(sldRed.Value / 255.0, sldGreen.Value / 255.0, sldBlue.Value / 255.0);
      this.BoxViewMau.Color = color;
      this.lblMaMau.Text = color.ToArgbHex();
    }

        private void btnThemTop_Clicked(object sender, EventArgs e)
        {
            // Runs the same add path as the main button; the handler does not read its null
            // arguments.
            btnThem_Clicked(null, null);
        }
    }
}
