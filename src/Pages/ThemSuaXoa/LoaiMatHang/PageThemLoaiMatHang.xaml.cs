/*
 * Adds a new item category from two text boxes. The click handler rejects empty fields and rejects
 * a code or name already present in the list from App.dt. It then saves the category through
 * App.dt, puts it at the front of the shared App.lstLoaiMatHang, raises ThemLoaiMatHang, shows a
 * toast and closes the page.
 */
using System.Linq;
using FacebookLivePrinter.Models;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.LoaiMatHang;

public partial class PageThemLoaiMatHang : ContentPage
{
	public PageThemLoaiMatHang()
	{
		InitializeComponent();
	}

	public event EventHandler<clsLoaiMatHang> ThemLoaiMatHang;

	private async void btnThem_Clicked(object sender, EventArgs e)
	{
		if (string.IsNullOrEmpty(txtMaLoai.Text))
		{
			await Toast.Make("Vui lòng nhập mã loại mặt hàng!", ToastDuration.Short, 14).Show();
			return;
		}

		if (string.IsNullOrEmpty(txtTenLoai.Text))
		{
			await Toast.Make("Vui lòng nhập tên loại mặt hàng!", ToastDuration.Short, 14).Show();
			return;
		}

		// Both sides are trimmed and compared ignoring case, so " ab " matches an existing "AB".
		if (App.dt.LayDanhSachLoaiMatHang().Any(x => x.MaLoai.Trim().Equals(txtMaLoai.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
		{
			await Toast.Make("Mã loại mặt hàng đã tồn tại!", ToastDuration.Short, 14).Show();
			return;
		}

		if (App.dt.LayDanhSachLoaiMatHang().Any(x => x.TenLoai.Trim().Equals(txtTenLoai.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
		{
			await Toast.Make("Tên loại mặt hàng đã tồn tại!", ToastDuration.Short, 14).Show();
			return;
		}

		// SoLuongMatHang starts at zero because a new category has no items yet.
		var loaiMatHang = new clsLoaiMatHang
		{
			MaLoai = txtMaLoai.Text.Trim(),
			TenLoai = txtTenLoai.Text.Trim(),
			SoLuongMatHang = 0
		};
		App.dt.ThemHoacSuaLoaiMatHang(loaiMatHang);

		// Inserting at index 0 puts the newest category first in the shared list.
		if (App.lstLoaiMatHang.Count > 0)
			App.lstLoaiMatHang.Insert(0, loaiMatHang);
		else
			App.lstLoaiMatHang.Add(loaiMatHang);

		// Subscribers are told only after the category is saved and listed.
		ThemLoaiMatHang?.Invoke(this, loaiMatHang);

		await Toast.Make("Đã thêm loại mặt hàng thành công!", ToastDuration.Short, 14).Show();
		await Navigation.PopAsync();
	}
}
