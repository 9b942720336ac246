/*
 * Edit page for one order adjustment entry. The constructor keeps the passed object and fills the
 * controls from it. The save button checks the input, writes the values back into that same
 * object, saves it through App.dt, updates App.lstTangGiamDonHang and closes the page. Two
 * handlers keep labels in step with the toggle and the amount field.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TangGiamDonHang;

public partial class PageSuaTangGiamDonHang : ContentPage
{
    private clsTangGiamDonHang TangGiamDonHang { get; set; }

    public PageSuaTangGiamDonHang(clsTangGiamDonHang tangGiamDonHang)
    {
        TangGiamDonHang = tangGiamDonHang;
        // CapNhat writes into controls that InitializeComponent creates, so it must come after it.
        InitializeComponent();
        CapNhat();
    }

    private void CapNhat()
    {
        txtTenKhoangTangGiam.Text = TangGiamDonHang.TenKhoangTangGiam;
        txtMoTa.Text = TangGiamDonHang.MoTa;
        chkCongTien.IsToggled = TangGiamDonHang.IsCongTien;
        chkTinhVaoDoanhSo.IsChecked = TangGiamDonHang.IsTinhVaoDoanhSo;
        txtSoTienMacDinh.Text = TangGiamDonHang.SoTienMacDinh.ToString();
        txtThuTu.Text = TangGiamDonHang.ThuTu.ToString();

        int selectedIndex = TangGiamDonHang.Loai - 1; // Loai 1 = 0, Loai 2 = 1, Loai 3 = 2
        // A Loai outside the picker's range, such as 0, falls back to the first item, and saving
        // then stores Loai 1.
        if (selectedIndex >= 0 && selectedIndex < pickerLoai.Items.Count)
        {
            pickerLoai.SelectedIndex = selectedIndex;
        }
        else
        {
            pickerLoai.SelectedIndex = 0;
        }
    }

    private async void btnSua_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(txtTenKhoangTangGiam.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenKhoangTangGiam"].ToString()).Show();
            return;
        }

        // Names are compared ignoring case and surrounding spaces. This entry is excluded by id,
        // so keeping its own name is allowed.
        if (App.lstTangGiamDonHang.Any(x => x.TenKhoangTangGiam.Trim().Equals(txtTenKhoangTangGiam.Text.Trim(), StringComparison.OrdinalIgnoreCase) && x.id != TangGiamDonHang.id))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["TenKhoangTangGiamDaCo"].ToString()).Show();
            return;
        }

        // The amount and order fields are parsed with the current culture's number format.
        if (!float.TryParse(txtSoTienMacDinh.Text, out float soTienMacDinh))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["SoTienMacDinhKhongHopLe"].ToString()).Show();
            return;
        }

        if (!int.TryParse(txtThuTu.Text, out int thuTu))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["ThuTuKhongHopLe"].ToString()).Show();
            return;
        }

        // The object passed in is changed in place, so the changes apply even if saving is never
        // reached.
        TangGiamDonHang.TenKhoangTangGiam = txtTenKhoangTangGiam.Text.Trim();
        TangGiamDonHang.MoTa = txtMoTa.Text?.Trim();
        TangGiamDonHang.IsCongTien = chkCongTien.IsToggled;
        TangGiamDonHang.IsTinhVaoDoanhSo = chkTinhVaoDoanhSo.IsChecked;
        TangGiamDonHang.SoTienMacDinh = soTienMacDinh;
        TangGiamDonHang.ThuTu = thuTu;
        TangGiamDonHang.Loai = pickerLoai.SelectedIndex + 1; // Index 0 = Loai 1, Index 1 = Loai 2, Index 2 = Loai 3

        App.dt.ThemHoacSuaTangGiamDonHang(TangGiamDonHang);

        int index = App.lstTangGiamDonHang.IndexOf(TangGiamDonHang);
        // If IndexOf gives -1, the list is left unchanged.
        if (index >= 0)
        {
            App.lstTangGiamDonHang[index] = TangGiamDonHang;
        }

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
            // N0 rounds to a whole number with group separators, so 15000.6 shows as 15,001 đ in
            // an en-US culture.
            lblSoTien.Text = soTien.ToString("N0") + " đ";
        }
        else
        {
            lblSoTien.Text = string.Empty;
        }
    }
}
