/*
 * Checks the typed item name, rejecting blank text and names that already exist regardless of
 * case. It then saves a new item, puts it at the front of App.lstTenMatHang, passes it to
 * ThemTenMatHang subscribers, shows a toast and closes the page.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TenMatHang;

public partial class PageThemTenMatHang : ContentPage
{
    /// <summary>
    /// Raised only after the item is saved and added to the shared list, so subscribers see
    /// consistent data.
    /// </summary>
    public EventHandler<clsTenMatHang>?ThemTenMatHang;

    #region Hàm khởi tạo
    public PageThemTenMatHang()
    {
        InitializeComponent();
    }
    #endregion
    #region Các hàm xử lý sự kiện
    private async void btnThem_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtTenMatHang.Text))
        {
            await Toast.Make("Vui lòng nhập tên mặt hàng", textSize: 14).Show();
            return;
        }

        string tenMatHang = txtTenMatHang.Text.Trim();
        // Compares the trimmed text without case, so input " Ao " matches an existing "ao" and is
        // refused.
        if (App.dt.LayDanhSachTenMatHang().Any(x => x.TenMatHang.Equals(tenMatHang, StringComparison.OrdinalIgnoreCase)))
        {
            await Toast.Make("Tên mặt hàng đã tồn tại", textSize: 14).Show();
            return;
        }

        var tenMatHangMoi = new clsTenMatHang
        {
            TenMatHang = tenMatHang,
            TenMatHangKhongDau = mdlGlobals.BoDauTiengViet(tenMatHang),
            NgayTao = DateTime.Now,
            SoLanBan = 0
        };
        App.dt.ThemHoacSuaTenMatHang(tenMatHangMoi);

        // Thêm vào danh sách chung để VýTrợ dùng ngay (mới lên đầu)
        if (App.lstTenMatHang.Count > 0)
            App.lstTenMatHang.Insert(0, tenMatHangMoi);
        else
            App.lstTenMatHang.Add(tenMatHangMoi);
        ThemTenMatHang?.Invoke(this,tenMatHangMoi);
        await Toast.Make("Đã thêm mặt hàng si: " + tenMatHang, textSize: 14).Show();
        await Navigation.PopAsync();
    }

    #endregion
}
