/*
 * Shows a popup for editing a product-search settings object in place. The constructor copies the
 * object's category and label ids, search delay, two flags and three prefix texts into the
 * controls. The apply handler writes the controls back into the same object, which the caller
 * still holds, and closes with true. The prefix labels are only displayed and are never written
 * back.
 */
using System.CodeDom.Compiler;
using CommunityToolkit.Maui.Views;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.KhachHang;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.MatHang;

public partial class PopupCauHinhTimKiemMatHang : Popup<bool>
{
    public clsTimKiemMatHang CauHinh;
    public PopupCauHinhTimKiemMatHang(clsTimKiemMatHang cauHinh)
    {
        InitializeComponent();
        CauHinh = cauHinh;

        //Hiển thị nhóm sản phẩm
        pickerLoaiMatHang.ItemsSource = App.lstLoaiMatHang;
        // Looks up the category whose id matches the stored one; when none matches, the picker is
        // cleared.
        var selectLoaiMatHang = App.lstLoaiMatHang.Where(x => x.id == cauHinh.idLoaiMatHang).FirstOrDefault();
        if (selectLoaiMatHang != null)
        {
            pickerLoaiMatHang.SelectedItem = selectLoaiMatHang;
        }
        else
        {
            pickerLoaiMatHang.SelectedItem = null;
        }

        //Hiển thị nhãn sản phẩm
        pickerNhanMatHang.ItemsSource = App.lstNhanMatHang;
        // Unlike the category picker, a missing match leaves the current selection untouched.
        var selectNhanMatHang = App.lstNhanMatHang.Where(x => x.id == cauHinh.idNhanMatHang).FirstOrDefault();
        if (selectNhanMatHang != null)
        {
            pickerNhanMatHang.SelectedItem = selectNhanMatHang;
        }

        //Hiển thị delay tìm kiếm
        txtDelayTimKiem.Text = CauHinh.DelayTimKiem.ToString();

        chkBoDau.IsChecked = CauHinh.CoBoDau;
        chkHienSanPhamNgungKinhDoanh.IsChecked = CauHinh.HienSanPhamNgungKinhDoanh;

        lblTienToTimKiemMa.Text = CauHinh.TienToTimKiemMa;
        lblTienToTimKiemTen.Text = CauHinh.TienToTimKiemTen;
        lblTienToTimKiemMaVach.Text = CauHinh.TienToTimKiemMaVach;
    }

    private async void btnApDung_Click(object sender, EventArgs e)
    {
        //Nhóm sản phẩm
        if (pickerLoaiMatHang.SelectedItem != null)
        {
            // A cleared picker is saved as 0, which the constructor reads back as no selection
            // unless some list item has id 0.
            CauHinh.idLoaiMatHang = (pickerLoaiMatHang.SelectedItem as clsLoaiMatHang).id;
        }
        else
        {
            CauHinh.idLoaiMatHang = 0;
        }

        //Nhãn sản phẩm
        if (pickerNhanMatHang.SelectedItem != null)
        {
            CauHinh.idNhanMatHang = (pickerNhanMatHang.SelectedItem as clsNhanMatHang).id;
        }
        else
        {
            CauHinh.idNhanMatHang = 0;
        }

        //Delay
        try
        {
            // Text that is not a number, or a negative number, falls back to 300; for example
            // "abc" and "-5" both give 300, while "0" is kept as 0.
            CauHinh.DelayTimKiem = int.Parse(txtDelayTimKiem.Text);
            if (CauHinh.DelayTimKiem < 0)
            {
                CauHinh.DelayTimKiem = 300;
            }
        }
        catch
        {
            CauHinh.DelayTimKiem = 300;
        }

        CauHinh.CoBoDau = chkBoDau.IsChecked;
        CauHinh.HienSanPhamNgungKinhDoanh = chkHienSanPhamNgungKinhDoanh.IsChecked;
        // Returning true tells the caller that the settings were applied.
        await CloseAsync(true);
    }
    private void btnBoChonLoai_Clicked(object sender, EventArgs e)
    {
        pickerLoaiMatHang.SelectedItem = null;
    }

    private void btnBoChonNhan_Clicked(object sender, EventArgs e)
    {
        pickerNhanMatHang.SelectedItem = null;
    }

    private void lblBoDau_Clicked(object sender, TappedEventArgs e)
    {
        // Tapping the label text toggles the checkbox, so the label works as part of the control.
        chkBoDau.IsChecked = !chkBoDau.IsChecked;
    }

    private void lblHienSanPhamNgungKinhDoanh_Clicked(object sender, TappedEventArgs e)
    {
        chkHienSanPhamNgungKinhDoanh.IsChecked = !chkHienSanPhamNgungKinhDoanh.IsChecked;
    }
}
