/*
 * Lets the user choose how orders are closed and saves that choice in Preferences. The mode is
 * stored under "KieuChotDon" as 0 to 3, and mode 2 also saves an item id, a sale price and an item
 * name. LoadCaiDat runs from the constructor and copies the stored values into the radio buttons
 * and fields. The radio handler keeps kieuChotDon in step with the UI. The price entry's
 * TextChanged handler puts the full price into lblDonGia.ClassId, and btnLuu_Clicked validates the
 * fields and then writes that value to Preferences.
 */
using System;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.NghiepVu.BanHang
{
    public partial class PageCaiDatChotDon : ContentPage
    {
        /// <summary>
        /// Holds the mode number 0 to 3. It is set by LoadCaiDat and by the radio handler, and read
        /// when saving.
        /// </summary>
        private int kieuChotDon;
        private clsMatHang? matHangDaChon = null;
        /// <summary>
        /// Holds the loaded price. It is scaled for display, and later overwritten by the parse
        /// check in btnLuu_Clicked.
        /// </summary>
        private float donGiaBan = 0;

        public PageCaiDatChotDon()
        {
            InitializeComponent();
            LoadCaiDat();
        }

        private void LoadCaiDat()
        {
            // Load kiểu chốt đơn hiện tại
            kieuChotDon = Preferences.Get("KieuChotDon", 0);

            // A stored value outside 0 to 3 leaves every radio button unchecked.
            switch (kieuChotDon)
            {
                case 0:
                    radKieuKhongChot.IsChecked = true;
                    break;
                case 1:
                    radKieuChonKhiChot.IsChecked = true;
                    break;
                case 2:
                    radKieuChonSan.IsChecked = true;
                    // The item section is shown here only for mode 2, so other modes keep its XAML
                    // visibility.
                    stackChonMatHang.IsVisible = true;

                    // Load mặt hàng đã chọn
                    int matHangId = Preferences.Get("MatHangChotDonId", 0);
                    if (matHangId > 0)
                    {
                        // If the lookup finds nothing, matHangDaChon stays null, so saving in mode
                        // 2 will be refused until an item is picked again.
                        matHangDaChon = App.dt.LayMatHang(matHangId);
                        if (matHangDaChon != null)
                        {
                            txtMatHangDaChon.Text = matHangDaChon.MaMatHang + " - " + matHangDaChon.TenMatHang;
                        }
                    }

                    // Load thông tin giá bán
                    donGiaBan = Preferences.Get("DonGiaBanChotDon", 0f);

                    txtTenMatHang.Text = Preferences.Get("TenMatHangChotDon", string.Empty);

                    if (donGiaBan > 0)
                    {
                        if (clsCaiDatBanHang.DonGiaChiGoPhanNgan)
                        {
                            // The stored price is the full amount. For example, a stored 150000 is
                            // shown as 150 when only the thousands are typed, and the TextChanged
                            // handler multiplies it back to 150000 in ClassId.
                            donGiaBan = donGiaBan / 1000;
                        }

                        txtDonGiaBan.Text = donGiaBan.ToString();
                    }
                    break;
                case 3:
                    radKieuChotMa.IsChecked = true;
                    break;
            }
        }

        private void KieuChotDon_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged also fires for the radio button being unchecked, so only the newly
            // checked one is handled.
            if (!e.Value) return;

            var radio = sender as RadioButton;
            stackChonMatHang.IsVisible = (radio == radKieuChonSan);

            if (radio == radKieuKhongChot)
                kieuChotDon = 0;
            else if (radio == radKieuChonKhiChot)
                kieuChotDon = 1;
            else if (radio == radKieuChonSan)
                kieuChotDon = 2;
            else if (radio == radKieuChotMa)
                kieuChotDon = 3;
        }

        private async void btnChonMatHang_Clicked(object sender, EventArgs e)
        {
            try
            {
                var pageChonMatHang = new ThemSuaXoa.MatHang.PageChonMatHang();
                // The handler is attached before the page is pushed. A picked item replaces any
                // earlier choice and overwrites the name the user typed.
                pageChonMatHang.MatHangDuocChon += (s, matHang) =>
                {
                    if (matHang != null)
                    {
                        matHangDaChon = matHang;
                        txtMatHangDaChon.Text = matHang.ToString();
                        txtTenMatHang.Text = matHang.TenMatHang;
                    }
                };
                await Navigation.PushAsync(pageChonMatHang);
            }
            catch (Exception ex)
            {
                await DisplayAlertAsync("Lỗi", "Không thể mở trang chọn mặt hàng: " + ex.Message, "OK");
            }
        }

        private async void btnLuu_Clicked(object sender, EventArgs e)
        {
            // Kiểm tra nếu chọn kiểu 2 thì phải chọn mặt hàng
            if (kieuChotDon == 2)
            {
                // The fields are checked only in mode 2. Other modes save just the mode number.
                if (matHangDaChon == null)
                {
                    var toast1 = Toast.Make("Vui lòng chọn mặt hàng", ToastDuration.Short, 14);
                    await toast1.Show();
                    return;
                }

                if (string.IsNullOrEmpty(txtTenMatHang.Text))
                {
                    var toast2 = Toast.Make("Vui lòng nhập tên mặt hàng", ToastDuration.Short, 14);
                    await toast2.Show();
                    return;
                }

                // This parse only checks that the text is a valid number. The value it writes into
                // donGiaBan is not the one saved.
                if (string.IsNullOrEmpty(txtDonGiaBan.Text) || !float.TryParse(txtDonGiaBan.Text,out donGiaBan))
                {
                    var toast3 = Toast.Make("Vui lòng nhập đơn giá bán hợp lệ", ToastDuration.Short, 14);
                    await toast3.Show();
                    return;
                }
            }
            
            // Lưu thông tin
            Preferences.Set("KieuChotDon", kieuChotDon);

            // In other modes the earlier item, price and name settings are left as they were.
            if (kieuChotDon == 2 && matHangDaChon != null)
            {
                Preferences.Set("MatHangChotDonId", matHangDaChon.id);
                // The saved price comes from ClassId, which TextChanged has already scaled. For
                // example, typing 150 with the thousands setting on gives "150000".
                Preferences.Set("DonGiaBanChotDon", float.Parse(lblDonGia.ClassId));
                Preferences.Set("TenMatHangChotDon", txtTenMatHang.Text);
            }

            var toast = Toast.Make("Đã lưu cài đặt chốt đơn", ToastDuration.Short, 14);
            await toast.Show();

            await Navigation.PopAsync();
        }

        private void txtDonGiaBan_TextChanged(object sender, TextChangedEventArgs e)
        {
            // For example, typing 12.5 with the thousands setting on gives 12500, shown with "N0"
            // formatting and no decimals.
            if (float.TryParse(txtDonGiaBan.Text, out float gia))
            {
                if (clsCaiDatBanHang.DonGiaChiGoPhanNgan)
                {
                    // Nếu chỉ gõ phần nghìn, nhân 1000 mới ra giá thực
                    lblDonGia.Text = (gia * 1000).ToString("N0") + " đ";
                    lblDonGia.ClassId = (gia * 1000).ToString(); // Lưu giá trị thực để truyền đi
                } else 
                { 
                    // Nếu gõ giá tròn, hiển thị bình thường
                    lblDonGia.Text = gia.ToString("N0") + " đ";
                    lblDonGia.ClassId = gia.ToString();
                }
            }
            else
            {
                // Text that does not parse clears the label and sets ClassId to "0", so ClassId
                // always holds a parseable number.
                lblDonGia.Text = "";
                lblDonGia.ClassId = "0";
            }
        }

        private void txtDonGia_Focused(object sender, FocusEventArgs e)
        {
            // Selecting all the text on focus means typing replaces the old price instead of
            // adding to it.
            if (sender is Entry entry)
            {
                // Đặt vị trí con trỏ ở đầu
                entry.CursorPosition = 0;
                // Bôi đen toàn bộ text
                entry.SelectionLength = entry.Text?.Length ?? 0;
            }
        }

        private void btnLuuCaiDatTop_Clicked(object sender, EventArgs e)
        {
            // The top button uses the same save path. btnLuu_Clicked never reads its sender or e,
            // so passing nulls is fine.
            btnLuu_Clicked(null, null);
        }

        private async void btnCaiDatBanHang_Clicked(object sender, EventArgs e)
        {
            // Opens the sales settings page on top of this page.
            var pageCaiDat = new PageCaiDatBanHang();
            await Navigation.PushAsync(pageCaiDat);
        }
    }
}
