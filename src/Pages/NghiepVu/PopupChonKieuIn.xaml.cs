using CommunityToolkit.Maui.Views;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.NghiepVu;

public partial class PopupChonKieuIn : Popup<int>
{
    /// <summary>
    /// Hàm khởi tạo
    /// </summary>
    public PopupChonKieuIn(string ThongBao)
    {
        InitializeComponent();
        // Preselects the saved mode, and exactly one button starts checked, so confirming normally
        // returns 1 or 2.
        rdoInAnh.IsChecked = App.InTheoAnh;
        rdoInChu.IsChecked = !App.InTheoAnh;
        lblThongBao.Text = ThongBao;
    }

    /// <summary>
    /// Xử lý sự kiện khi nhấn nút Xác Nhận
    /// </summary>
    private async void btnXacNhan_Clicked(object sender, EventArgs e)
    {
        // Image maps to 1 and text to 2. 0 is returned only when neither is checked, which is the
        // same value Cancel returns.
        if (rdoInAnh.IsChecked)
            await CloseAsync(1);
        else if (rdoInChu.IsChecked)
            await CloseAsync(2);
        else
            await CloseAsync(0);
    }

    /// <summary>
    /// Xử lý sự kiện khi nhấn nút Hủy
    /// </summary>
    private async void btnHuy_Clicked(object sender, EventArgs e)
    {
        await CloseAsync(0);
    }
}
