/*
 * A form page that validates user input for a new clsTangGiamDonHang, saves it through App.dt,
 * puts it in the shared App.lstTangGiamDonHang list, raises ThemTangGiamDonHang with it and then
 * pops itself off the navigation stack. Validation stops at the first failing check and shows a
 * toast. The toggle and amount handlers only refresh labels as the user edits.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TangGiamDonHang
{
    public partial class PageThemTangGiamDonHang : ContentPage
    {
        /// <summary>
        /// Subscribers get the item after it is saved and listed and just before the page closes.
        /// The null-conditional invoke means no subscriber is required.
        /// </summary>
        public EventHandler<clsTangGiamDonHang> ThemTangGiamDonHang;
        public PageThemTangGiamDonHang()
        {
            InitializeComponent();
            pickerLoai.SelectedIndex = 0;
            // Suggests one above the highest existing ThuTu, so 1, 4 and 2 give 5. An empty list
            // gives 1.
            txtThuTu.Text = (App.lstTangGiamDonHang.Count > 0 ? App.lstTangGiamDonHang.Max(x => x.ThuTu) + 1 : 1).ToString();
        }

        private async void btnThem_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtTenKhoangTangGiam.Text))
            {
                var toast = Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenKhoangTangGiam"].ToString(), ToastDuration.Short, 14);
                await toast.Show();
                return;
            }

            // The duplicate check trims both names and ignores case, so " Ship " matches "ship".
            if (App.lstTangGiamDonHang.Any(x => x.TenKhoangTangGiam.Trim().Equals(txtTenKhoangTangGiam.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                var toast = Toast.Make(mdlGlobals.DaNgonNgu["TenKhoangTangGiamDaCo"].ToString(), ToastDuration.Short, 14);
                await toast.Show();
                return;
            }

            if (!float.TryParse(txtSoTienMacDinh.Text, out float soTienMacDinh))
            {
                var toast = Toast.Make(mdlGlobals.DaNgonNgu["SoTienMacDinhKhongHopLe"].ToString(), ToastDuration.Short, 14);
                await toast.Show();
                return;
            }

            if (!int.TryParse(txtThuTu.Text, out int thuTu))
            {
                var toast = Toast.Make(mdlGlobals.DaNgonNgu["ThuTuKhongHopLe"].ToString(), ToastDuration.Short, 14);
                await toast.Show();
                return;
            }

            // Loai is the picker index plus one, so the first option is stored as 1.
            clsTangGiamDonHang item = new clsTangGiamDonHang
            {
                TenKhoangTangGiam = txtTenKhoangTangGiam.Text.Trim(),
                MoTa = txtMoTa.Text?.Trim(),
                IsCongTien = chkCongTien.IsToggled,
                IsTinhVaoDoanhSo = chkTinhVaoDoanhSo.IsChecked,
                SoTienMacDinh = soTienMacDinh,
                ThuTu = thuTu,
                Loai = pickerLoai.SelectedIndex + 1
            };
            App.dt.ThemHoacSuaTangGiamDonHang(item);

            // When the shared list already has entries, the new item goes to the front.
            if(App.lstTangGiamDonHang.Count > 0)
            {
                App.lstTangGiamDonHang.Insert(0, item);
            }
            else
            {
                App.lstTangGiamDonHang.Add(item);
            }

            ThemTangGiamDonHang?.Invoke(this, item);
            await Navigation.PopAsync();
        }

        private void chkCongTien_IsToggled(object sender, ToggledEventArgs e)
        {
            if (chkCongTien.IsToggled)
            {
                lblCongTien.Text = mdlGlobals.DaNgonNgu["LaCongTien"].ToString();
            }    
            else
            {
                lblCongTien.Text = mdlGlobals.DaNgonNgu["LaTruTien"].ToString();
            }    
        }

        private void txtSoTienMacDinh_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (float.TryParse(txtSoTienMacDinh.Text, out float soTien))
            {
                // "N0" adds group separators and rounds away decimals in the current culture, so
                // 15000.6 shows as "15,001 đ" in en-US.
                lblSoTien.Text = soTien.ToString("N0") + " đ";
            }
            else
            {
                lblSoTien.Text = string.Empty;
            }
        }
    }
}
