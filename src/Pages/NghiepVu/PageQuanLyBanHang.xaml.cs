/*
 * Shows a sales-management menu page that builds eight labelled entries, binds them to a list view
 * and pushes the matching management page when an entry is tapped. The constructor fills the list
 * once, and the tap handler reads each entry's TheLoai number to choose which page to open, so the
 * numbers given in the constructor and the switch cases must stay in step.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.DonHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.DonViGiaoHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.LoaiMatHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.MatHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.NhanMatHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.TenMatHang;

namespace FacebookLivePrinter.Pages.NghiepVu;

public partial class PageQuanLyBanHang : ContentPage
{
	/// <summary>
	/// Built once in the constructor and then used as the list view's item source, so its order is
	/// the order shown on screen.
	/// </summary>
	List<clsMenuQuanLy> lstMenu;
    public PageQuanLyBanHang()
	{
		InitializeComponent();
		
		lstMenu = new List<clsMenuQuanLy>();
        
		// Labels come from the shared language dictionary by key, and each entry takes two equal
		// numbers.
		lstMenu.Add(new clsMenuQuanLy(mdlGlobals.DaNgonNgu["DonHang"].ToString(), "\uDB80\uDE1A", 1, 1));
		lstMenu.Add(new clsMenuQuanLy(mdlGlobals.DaNgonNgu["TrangThaiDonHang"].ToString(), "\uDB85\uDDAB", 2, 2));

        lstMenu.Add(new clsMenuQuanLy(mdlGlobals.DaNgonNgu["TangGiamDonHang"].ToString(), "\uDB82\uDD92", 3, 3));
        lstMenu.Add(new clsMenuQuanLy(mdlGlobals.DaNgonNgu["DonViGiaoHang"].ToString(), "\uDB81\uDD3E", 4, 4));
        // The numbers 7, 6, 5 are out of sequence on purpose: list position sets display order,
        // while the number decides which page opens.
        lstMenu.Add(new clsMenuQuanLy(mdlGlobals.DaNgonNgu["LoaiMatHang"].ToString(), "\uDB81\uDCF9", 7, 7));
        lstMenu.Add(new clsMenuQuanLy(mdlGlobals.DaNgonNgu["NhanMatHang"].ToString(), "\uDB81\uDCFB", 6, 6));
        lstMenu.Add(new clsMenuQuanLy(mdlGlobals.DaNgonNgu["MatHang"].ToString(), "\uDB80\uDFD3", 5, 5));
        lstMenu.Add(new clsMenuQuanLy(mdlGlobals.DaNgonNgu["MatHangSi"].ToString(), "\uDB80\uDF15", 8, 8));

        lwBanHang.ItemsSource = lstMenu;
        
	}

    void lwBanHang_ItemTapped(System.Object sender, Microsoft.Maui.Controls.ItemTappedEventArgs e)
    {
        // The tapped item is the menu entry object bound in the constructor.
        var mnThaoTac = (clsMenuQuanLy)e.Item;
        // A number with no matching case opens nothing.
        switch (mnThaoTac.TheLoai)
        {
            case 1: // Đơn hàng
                Navigation.PushAsync(new PageQuanLyDonHang());
                break;
            case 2: // Order Status Management
                Navigation.PushAsync(new PageQuanLyTrangThaiDonHang(false));
                break;
            case 3: // Increase/Decrease Order Management
                Navigation.PushAsync(new PageQuanLyTangGiamDonHang());
                break;
            case 4: // Shipping Unit
                Navigation.PushAsync(new PageQuanLyDonViGiaoHang());
                break;
            case 5: // Hàng hóa
                Navigation.PushAsync(new PageQuanLyMatHang(false));
                break;
            case 6: // Nhãn hàng hóa
                Navigation.PushAsync(new PageQuanLyNhanMatHang());
                break;
            case 7: // Loại hàng hóa
                Navigation.PushAsync(new PageQuanLyLoaiMatHang(false));
                break;
            case 8: // Tên hàng hóa theo Nhãn
                Navigation.PushAsync(new PageQuanLyTenMatHang(false));
                break;
        }

    }
}
