/*
 * Edits a customer-search configuration in a popup. The constructor fills two pickers from
 * app-wide lists and copies the configuration's values into the controls. The apply handler writes
 * the picker ids, the delay and the checkbox back into the same object, then closes the popup with
 * true. The prefix labels are only displayed and are never written back.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.NghiepVu;

public partial class PopupCauHinhTimKiemKhachHang : CommunityToolkit.Maui.Views.Popup<bool>
{
    /// <summary>
    /// Holds the configuration passed to the constructor; the apply handler writes its results into
    /// this field.
    /// </summary>
    public clsTimKiemKhachHang CauHinh;

    public PopupCauHinhTimKiemKhachHang(clsTimKiemKhachHang cauHinh)
    {
        InitializeComponent();
        CauHinh = cauHinh;

        pickerLoaiKhachHang.ItemsSource = App.lstLoaiKhachHang;
        // If no item has a matching id, for example id 0, the picker is left with no selection.
        var loai = App.lstLoaiKhachHang.Where(x => x.id == cauHinh.idLoaiKhachHang).FirstOrDefault();
        if (loai != null)
        {
            pickerLoaiKhachHang.SelectedItem = loai;
        }
        else
        {
            pickerLoaiKhachHang.SelectedItem = null;
        }

        pickerNhanKhachHang.ItemsSource = App.lstNhanKhachHang;
        var nhan = App.lstNhanKhachHang.Where(x => x.id == cauHinh.idNhanKhachHang).FirstOrDefault();
        // Unlike the type picker, a missing match leaves the picker's selection as it already was.
        if (nhan != null)
        {
            pickerNhanKhachHang.SelectedItem = nhan;
        }

        txtDelayTimKiem.Text = CauHinh.DelayTimKiem.ToString();
        chkBoDau.IsChecked = CauHinh.CoBoDau;
        lblTienToTimKiemNick.Text = CauHinh.TienToTimKiemNick;
        lblTienToTimKiemSDT.Text = CauHinh.TienToTimKiemSDT;
        lblTienToTimKiemSo.Text = CauHinh.TienToTimKiemSo;
        lblTienToTimKiemUID.Text = CauHinh.TienToTimKiemUID;
    }

    async void btnApDung_Click(object sender, EventArgs e)
    {
        if (pickerLoaiKhachHang.SelectedItem != null)
        {
            CauHinh.idLoaiKhachHang = (pickerLoaiKhachHang.SelectedItem as clsLoaiKhachHang).id;
        }
        else
        {
            // An empty selection is stored as id 0.
            CauHinh.idLoaiKhachHang = 0;
        }

        if (pickerNhanKhachHang.SelectedItem != null)
        {
            CauHinh.idNhanKhachHang = (pickerNhanKhachHang.SelectedItem as clsNhanKhachHang).id;
        }
        else
        {
            CauHinh.idNhanKhachHang = 0;
        }

        try
        {
            // Invalid or negative input falls back to 1000. For example, "abc" and "-5" both
            // become 1000, while "0" is kept.
            CauHinh.DelayTimKiem = int.Parse(txtDelayTimKiem.Text);
            if (CauHinh.DelayTimKiem < 0)
            {
                CauHinh.DelayTimKiem = 1000;
            }
        }
        catch
        {
            CauHinh.DelayTimKiem = 1000;
        }

        CauHinh.CoBoDau = chkBoDau.IsChecked;

        await CloseAsync(true);
    }

    private void btnBoChonLoai_Clicked(object sender, EventArgs e)
    {
        // Clearing the selection makes apply store 0 for the type.
        pickerLoaiKhachHang.SelectedItem = null;
    }

    private void btnBoChonNhan_Clicked(object sender, EventArgs e)
    {
        pickerNhanKhachHang.SelectedItem = null;
    }

    void lblBoDau_Clicked(object sender, TappedEventArgs e)
    {
        // Lets a tap on the label toggle the checkbox as well.
        chkBoDau.IsChecked = !chkBoDau.IsChecked;
    }
}
