/*
 * Shows one order's header (number, customer, total) and its list of increase/decrease entries
 * with a summary of count, sum of increases, sum of decreases and balance. The constructor wires
 * the edit and delete commands, binds the page to itself, fills the header and loads the list. The
 * list is reloaded from App.dt on appearing, on pull-to-refresh and after a successful delete, and
 * each reload recomputes the summary labels. Adding and editing happen on pushed pages, and their
 * changes show up through OnAppearing when this page returns.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using System.Windows.Input;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.ChiTietTangGiamDonHang;

public partial class PageQuanLyChiTietTangGiamDonHang : ContentPage
{
    private clsDonHang donHang;
    /// <summary>
    /// Replaced on every load; CapNhatThongTinTong reads it, so it must be loaded before the
    /// summary is computed.
    /// </summary>
    private List<clsChiTietTangGiamDonHang> lstChiTietTangGiam;

    public ICommand SuaCommand { get; private set; }
    public ICommand XoaCommand { get; private set; }

    public PageQuanLyChiTietTangGiamDonHang(clsDonHang donHang)
    {
        InitializeComponent();

        this.donHang = donHang;

        SuaCommand = new Command<clsChiTietTangGiamDonHang>(SuaChiTietTangGiam);
        XoaCommand = new Command<clsChiTietTangGiamDonHang>(XoaChiTietTangGiam);

        // Binding to the page itself lets the XAML reach SuaCommand and XoaCommand.
        BindingContext = this;

        HienThiThongTinDonHang();
        LoadDanhSachChiTietTangGiam();
    }

    private void HienThiThongTinDonHang()
    {
        var khachHang = App.dt.LayKhachHang(donHang.IdKhachHang);
        lblSoDonHang.Text = $"Đơn hàng #{donHang.SoDonHang}";
        lblKhachHang.Text = $"Khách hàng: {khachHang?.TenKhachHang ?? "Không xác định"}";

        // Filled only in the constructor, so this header total is not refreshed when the page
        // reappears.
        float tongGiaTriSanPham = App.dt.TinhTongTienDonHang(donHang.id);
        lblTongTien.Text = $"Tổng tiền đơn hàng: {tongGiaTriSanPham:N0} đ";
    }

    private void LoadDanhSachChiTietTangGiam()
    {
        lstChiTietTangGiam = App.dt.LayDanhSachChiTietTangGiamDonHang(donHang.id);
        lwChiTietTangGiam.ItemsSource = lstChiTietTangGiam;
        CapNhatThongTinTong();
    }

    private void CapNhatThongTinTong()
    {
        // Each SoTien is added as given and isCongTien picks the side; for example, +50,000 and
        // -20,000 give tongTang 50,000, tongGiam 20,000 and canDoi 30,000, shown green.
        int soLuong = lstChiTietTangGiam.Count;
        float tongTang = 0;
        float tongGiam = 0;

        foreach (var item in lstChiTietTangGiam)
        {
            if (item.isCongTien)
            {
                tongTang += item.SoTien;
            }
            else
            {
                tongGiam += item.SoTien;
            }
        }

        float canDoi = tongTang - tongGiam;

        lblSoLuongTangGiam.Text = $"{soLuong} khoản";
        lblTongTang.Text = $"{tongTang:N0} đ";
        lblTongGiam.Text = $"{tongGiam:N0} đ";
        lblCanDoi.Text = $"{canDoi:N0} đ";

        if (canDoi > 0)
            lblCanDoi.TextColor = Colors.Green;
        else if (canDoi < 0)
            lblCanDoi.TextColor = Colors.Red;
        else
            lblCanDoi.TextColor = Colors.Gray;
    }

    private async void btnThem_Click(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new PageThemChiTietTangGiam(donHang));
    }

    private void lwChiTietTangGiam_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
        {
            var chiTietTangGiam = (clsChiTietTangGiamDonHang)e.CurrentSelection[0];
            // Clearing the selection raises SelectionChanged again with an empty selection, which
            // the check above skips.
            lwChiTietTangGiam.SelectedItem = null;
        }
    }

    private async void SuaChiTietTangGiam(clsChiTietTangGiamDonHang chiTietTangGiam)
    {
        await Navigation.PushAsync(new PageSuaChiTietTangGiam(chiTietTangGiam));
    }

    private async void XoaChiTietTangGiam(clsChiTietTangGiamDonHang chiTietTangGiam)
    {
        bool confirm = await DisplayAlertAsync("Xác nhận",
            $"Bạn có chắc muốn xóa khoản '{chiTietTangGiam.TenKhoangTangGiam}' khỏi đơn hàng?", "Xóa", "Hủy");

        if (confirm)
        {
            // The list is reloaded only when the delete succeeds; on failure it stays as it was.
            if (App.dt.XoaChiTietTangGiamDonHang(chiTietTangGiam.id))
            {
                await Toast.Make("Đã xóa khoản tăng giảm khỏi đơn hàng").Show();
                LoadDanhSachChiTietTangGiam();
            }
            else
            {
                await Toast.Make("Không thể xóa khoản tăng giảm").Show();
            }
        }
    }

    private void refMain_Refreshing(object sender, EventArgs e)
    {
        LoadDanhSachChiTietTangGiam();
        // The reload is synchronous, so the refresh indicator can be turned off right after it.
        refMain.IsRefreshing = false;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Also runs on first display, right after the constructor's load, and picks up changes
        // made on the add or edit pages.
        LoadDanhSachChiTietTangGiam();
    }
}
