/*
 * Builds the list of management menu entries, whose captions are looked up by key in
 * mdlGlobals.DaNgonNgu, and binds it to lwQuanLy. Tapping an entry pushes the management page
 * chosen by that entry's TheLoai code.
 */
using CommunityToolkit.Maui.Behaviors;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages;

public partial class PageQuanLy : ContentPage
{
	List<clsMenuQuanLy> lstMenu;
	public PageQuanLy()
	{
		InitializeComponent();

		// Screen order follows this list, not the codes. The two numbers in each entry are equal,
		// and one must match a case in lwQuanLy_ItemTapped, or tapping that entry does nothing.
		lstMenu = [
			new clsMenuQuanLy(mdlGlobals.DaNgonNgu["TaiKhoanFacebookLayBinhLuan"].ToString(), "\uDB80\uDF84", 0, 0),
			new clsMenuQuanLy(mdlGlobals.DaNgonNgu["LanLivestream"].ToString(), "\uDB80\uDD00", 6, 6),
			new clsMenuQuanLy(mdlGlobals.DaNgonNgu["LoaiKhachHang"].ToString(), "\uDB82\uDC49", 1, 1),
			new clsMenuQuanLy(mdlGlobals.DaNgonNgu["NhanKhachHang"].ToString(), "\uDB84\uDF75", 2, 2),
			new clsMenuQuanLy(mdlGlobals.DaNgonNgu["KhachHang"].ToString(), "\uDB80\uDC04", 8, 8),
			new clsMenuQuanLy(mdlGlobals.DaNgonNgu["NickBinhLuan"].ToString(), "\uDB80\uDD7B", 9, 9),
			new clsMenuQuanLy(mdlGlobals.DaNgonNgu["DinhDangIn"].ToString(), "\uDB81\uDC2A", 7, 7),
			new clsMenuQuanLy(mdlGlobals.DaNgonNgu["DiaPhuong"].ToString(), "\uDB80\uDF4D", 3, 3),
			new clsMenuQuanLy(mdlGlobals.DaNgonNgu["QuanLyBanHang"].ToString(), "\uDB80\uDDC1", 10, 10),
					];
		lwQuanLy.ItemsSource = lstMenu;
	}

	/// <summary>
	/// The cast assumes every tapped item is a clsMenuQuanLy, which holds while ItemsSource is
	/// lstMenu.
	/// </summary>
	private void lwQuanLy_ItemTapped(object sender, ItemTappedEventArgs e)
	{
		// Codes 4 and 5 have no case, so any entry using them, or another unlisted code, falls to
		// default and opens nothing.
		switch (((clsMenuQuanLy)e.Item).TheLoai)
		{
			case 0:
				Navigation.PushAsync(new PageQuanLyTaiKhoan());
				break;
			case 1:
				Navigation.PushAsync(new PageQuanLyLoaiKhachHang());
				break;
			case 2:
				Navigation.PushAsync(new PageQuanLyNhanKhachHang());
				break;
			case 3:
				Navigation.PushAsync(new PageQuanLyTinhThanh());
				break;
			case 6:
				Navigation.PushAsync(new PageQuanLyLanLivestream(false));
				break;
			case 7:
				Navigation.PushAsync(new PageQuanLyDinhDangIn());
				break;
			case 8:
				Navigation.PushAsync(new PageQuanLyKhachHang(false));
				break;
			case 9:
				Navigation.PushAsync(new PageQuanLyNick());
				break;
			case 10:
				Navigation.PushAsync(new Pages.NghiepVu.PageQuanLyBanHang());
				break;
			default:
				break;
		}
	}
}
