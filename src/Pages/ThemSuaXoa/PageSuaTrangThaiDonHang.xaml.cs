/*
 * Edits one order status: the constructor copies the given status into the form, the user changes
 * text, flags and a colour picked with RGB sliders, and either save button runs one shared save
 * routine. Saving checks in order for a non-empty name, a name no other status uses and a
 * whole-number sort order, stopping with a toast at the first failure. On success it writes the
 * form back onto the status, stores it through App.dt, raises SuaTrangThaiDonHang and closes the
 * page.
 */
using System.Linq;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Font = Microsoft.Maui.Graphics.Font;


using FFImageLoading.Maui;
using FacebookLivePrinter.Models;


namespace FacebookLivePrinter.Pages.ThemSuaXoa;


public partial class PageSuaTrangThaiDonHang : ContentPage
{
	
	clsTrangThaiDonHang trangThaiDonHang;

	/// <summary>
	/// Raised only after a successful save, with the updated status, just before the page is
	/// popped.
	/// </summary>
	public EventHandler<clsTrangThaiDonHang> SuaTrangThaiDonHang;
	
	public PageSuaTrangThaiDonHang(clsTrangThaiDonHang trangThaiDonHang)
	{
		InitializeComponent();
		this.trangThaiDonHang = trangThaiDonHang;
		CapNhatHienThi();
	}

	// hàm này dùng để cập nhật lại giao diện dựa vào trangThaiDonHang được truyền vào
	private void CapNhatHienThi()
	{
		
		txtTenTrangThaiDonHang.Text = trangThaiDonHang.TenTrangThaiDonHang;
		txtMoTra.Text = trangThaiDonHang.MoTraTrangThaiDonHang;
		txtThuTu.Text = trangThaiDonHang.ThuTu.ToString();
		chkMacDinh.IsChecked = trangThaiDonHang.IsMacDinhLucMoiTao;
		chkTinhDoanhSo.IsChecked = trangThaiDonHang.IsTinhVaoDoanhSo;		
		chkKhongHienTrongTimKiem.IsChecked = trangThaiDonHang.KhongHienTrongTimKiem;
		lblMaMau.Text = trangThaiDonHang.MauDaiDien;
		// The stored colour is a hex string parsed by Color.FromArgb, and the preview and sliders
		// start from it.
		CapNhatMau(Color.FromArgb(trangThaiDonHang.MauDaiDien));


	}

	private async void btnSua_Clicked(object sender, EventArgs e)
	{
		await CapNhatTrangThai();
	}

	private async void btnSuaTop_Clicked(object sender, EventArgs e)
	{
		await CapNhatTrangThai();
	}

	private async Task CapNhatTrangThai()
	{
		if(string.IsNullOrEmpty(txtTenTrangThaiDonHang.Text))
		{
			await Toast.Make("Vui lòng nhập tên trạng thái đơn hàng", ToastDuration.Short, 14).Show();
			return;
		}
		// kiếm tra xem đã tồn tại trong dữ liệu chưa
		if(App.lstTrangThaiDonHang.Any(x=>x.id != trangThaiDonHang.id && x.TenTrangThaiDonHang.Equals(txtTenTrangThaiDonHang.Text.Trim(),StringComparison.InvariantCultureIgnoreCase)))
		{
			await Toast.Make("Tên trạng thái đơn hàng đã tồn tại", ToastDuration.Short, 14).Show();
			return;
		}


		// Only whole numbers pass: "3" is accepted, but "3.5" or an empty box is rejected.
		if(!int.TryParse(txtThuTu.Text,out int _thuTu))
		{
			await Toast.Make("Thứ tự hiển thị phải là số", ToastDuration.Short, 14).Show();
			return;
		}

		trangThaiDonHang.TenTrangThaiDonHang = txtTenTrangThaiDonHang.Text.Trim();
		trangThaiDonHang.MoTraTrangThaiDonHang = txtMoTra.Text?.Trim();
		trangThaiDonHang.ThuTu = _thuTu;
		trangThaiDonHang.MauDaiDien = lblMaMau.Text;
		trangThaiDonHang.IsTinhVaoDoanhSo = chkTinhDoanhSo.IsChecked;
		trangThaiDonHang.KhongHienTrongTimKiem = chkKhongHienTrongTimKiem.IsChecked;


		var oldMacDinh = trangThaiDonHang.IsMacDinhLucMoiTao;
		var newMacDinh = chkMacDinh.IsChecked;
		trangThaiDonHang.IsMacDinhLucMoiTao = newMacDinh;

		// nếu trạng thái vừa được chọn làm mặc định thì cập nhật lại trạng thái mặc định
		if(newMacDinh && !oldMacDinh)
		{
			await App.dt.CapNhatTrangThaiMacDinh(trangThaiDonHang.id);
			foreach (var tt in App.lstTrangThaiDonHang) tt.IsMacDinhLucMoiTao = tt == trangThaiDonHang;
		}

		App.dt.ThemHoacSuaTrangThaiDonHang(trangThaiDonHang);
		SuaTrangThaiDonHang?.Invoke(this, trangThaiDonHang);
		await Navigation.PopAsync();
	}

	private void CapNhatMau(Color color)
	{
		BoxViewMau.Color = color;
		// Sliders hold 0–255 values, so the 0–1 colour channels are scaled and truncated, e.g. 0.5
		// becomes 127.
		sldRed.Value= (int)(color.Red * 255);
		sldGreen.Value = (int)(color.Green * 255);
		sldBlue.Value = (int)(color.Blue * 255);
	}

	private void ThayDoiMau(object sender, ValueChangedEventArgs e)
	{
		// Each slider value is divided back to the 0–1 range Color.FromRgb takes, and the label
		// keeps the hex code that saving stores.
		var color = Color.FromRgb(sldRed.Value / 255, sldGreen.Value / 255, sldBlue.Value / 255);
		BoxViewMau.Color = color;

		lblMaMau.Text = color.ToArgbHex();
	}

	/// <summary>
	/// Tapping the label text flips the checkbox, just as tapping the box does.
	/// </summary>
	private void OnLabelMacDinhTapped(object sender, EventArgs e)
	{
		chkMacDinh.IsChecked = !chkMacDinh.IsChecked;
	}

	private void OnLabelTinhDoanhSoTapped(object sender, EventArgs e)
	{
		chkTinhDoanhSo.IsChecked = !chkTinhDoanhSo.IsChecked;
	}

	private void OnLabelKhongHienTrongTimKiemTapped(object sender, EventArgs e)
	{
		chkKhongHienTrongTimKiem.IsChecked = !chkKhongHienTrongTimKiem.IsChecked;
	}
}
