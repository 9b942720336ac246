/*
 * Shows the line items of one order, with the order number, the customer name and running totals,
 * and lets the user add, edit or delete items. The constructor stores the order, builds the edit
 * and delete commands, binds the page to itself and does a first load. Every load replaces the
 * item list and then recomputes the totals from it. The list is reloaded when the page reappears,
 * on pull-to-refresh and after a successful delete.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.ChiTietDonHang;

public partial class PageQuanLyChiTietDonHang : ContentPage
{
    private clsDonHang donHang;
    /// <summary>
    /// Replaced on each load and read by CapNhatThongTinTong, so the totals always match the list
    /// last bound to the view.
    /// </summary>
    private List<clsChiTietDonHang> lstChiTietDonHang;

    public System.Windows.Input.ICommand SuaCommand { get; private set; }
    public System.Windows.Input.ICommand XoaCommand { get; private set; }

    public PageQuanLyChiTietDonHang(clsDonHang donHang)
    {
        InitializeComponent();
        
        this.donHang = donHang;
        
        // The commands are assigned before BindingContext is set because these properties raise no
        // change notification, so bindings would otherwise read null.
        SuaCommand = new Command<clsChiTietDonHang>(SuaChiTietDonHang);
        XoaCommand = new Command<clsChiTietDonHang>(XoaChiTietDonHang);
        
        BindingContext = this;
        
        HienThiThongTinDonHang();
        LoadDanhSachChiTietDonHang();
    }

    private void HienThiThongTinDonHang()
    {
        var khachHang = App.dt.LayKhachHang(donHang.IdKhachHang);
        lblSoDonHang.Text = $"Đơn hàng #{donHang.SoDonHang}";
        // If no customer is found, a fallback name is shown instead of failing.
        lblKhachHang.Text = "Khách hàng: " + (khachHang?.TenKhachHang ?? "Không xác định");
    }

    private void LoadDanhSachChiTietDonHang()
    {
        lstChiTietDonHang = App.dt.LayDanhSachChiTietDonHang(donHang.id);
        lwChiTietDonHang.ItemsSource = lstChiTietDonHang;
        
        CapNhatThongTinTong();
    }

    /// <summary>
    /// Cập nhật thông tin tổng của đơn hàng
    /// </summary>
    private void CapNhatThongTinTong()
    {
        var soLuongMatHang = lstChiTietDonHang.Count;
        var tongSoLuong = 0;
        var tongThanhTien = 0.0f;
        
        foreach (var ct in lstChiTietDonHang)
        {
            // Each quantity is truncated to an integer before summing, so quantities 1.5 and 2.5
            // give 1 + 2 = 3.
            tongSoLuong += (int)ct.SoLuong;
            tongThanhTien += ct.ThanhTien;
        }
        
        lblSoLuongMatHang.Text = $"{soLuongMatHang} mặt hàng";
        lblTongSoLuong.Text = $"Tổng số lượng: {tongSoLuong}";
        // N0 rounds the float total to no decimals, and both total labels show the same sum.
        lblTongThanhTien.Text = $"Tổng thành tiền: {tongThanhTien:N0} đ";
        lblTongTien.Text = $"Giá trị đơn hàng: {tongThanhTien:N0} đ";
    }

    private async void btnThem_Click(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new PageThemChiTietDonHang(donHang));
    }

    private void lwChiTietDonHang_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing SelectedItem below raises this event again with an empty selection, which this
        // guard skips.
        if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
        {
            clsChiTietDonHang chiTietDuocChon = (clsChiTietDonHang)e.CurrentSelection[0];
            
            // Bỏ chọn sau lựa chọn
            lwChiTietDonHang.SelectedItem = null;
        }
    }

    private async void SuaChiTietDonHang(clsChiTietDonHang chiTietDonHang)
    {
        await Navigation.PushAsync(new PageSuaChiTietDonHang(chiTietDonHang));
    }

    private async void XoaChiTietDonHang(clsChiTietDonHang chiTietDonHang)
    {
        bool xacNhan = await DisplayAlert("Xác nhận", 
            $"Bạn có chắc muốn xóa mặt hàng '{chiTietDonHang.TenMatHang}' khỏi đơn hàng?", 
            "Xóa", "Hủy");
            
        if (xacNhan)
        {
            // Only runs after the user confirms, and the list and totals are reloaded only if the
            // delete succeeds.
            var ketQua = App.dt.XoaChiTietDonHang(chiTietDonHang.id);
            if (ketQua)
            {
                await CommunityToolkit.Maui.Alerts.Toast.Make("Đã xóa mặt hàng khỏi đơn hàng", 
                    duration: CommunityToolkit.Maui.Core.ToastDuration.Short, textSize: 14).Show();
                    
                // Làm mới danh sách
                LoadDanhSachChiTietDonHang();
            }
            else
            {
                await CommunityToolkit.Maui.Alerts.Toast.Make("Không thể xóa mặt hàng", 
                    duration: CommunityToolkit.Maui.Core.ToastDuration.Short, textSize: 14).Show();
            }
        }
    }

    private void refMain_Refreshing(object sender, EventArgs e)
    {
        LoadDanhSachChiTietDonHang();
        // The reload finishes synchronously, so the spinner can be stopped right away.
        refMain.IsRefreshing = false;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // This also picks up changes made on the add and edit pages; on first display it runs
        // after the constructor's load.
        LoadDanhSachChiTietDonHang();
    }
}
