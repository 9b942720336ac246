/*
 * Shows an account in editable fields, saves only its note and enabled flag through App.dt, and
 * can open a Facebook login page that refreshes the fields when it reports a successful save.
 */
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoan;

public partial class PageSuaTaiKhoan : ContentPage
{
	private clsTaiKhoan TaiKhoan { get; set; }

	public PageSuaTaiKhoan(clsTaiKhoan taiKhoan)
	{
		TaiKhoan = taiKhoan;
		InitializeComponent();
		// Must run after InitializeComponent, which creates the controls it fills.
		capNhat();
	}

	private void capNhat()
	{
		txtTenFacebook.Text = TaiKhoan.TenFacebook;
		txtUserID.Text = TaiKhoan.UserID;
		txtGhiChu.Text = TaiKhoan.GhiChu;
		chkSuDung.IsChecked = TaiKhoan.SuDung;
	}

	private async void btnSua_Clicked(object sender, EventArgs e)
	{
		TaiKhoan.GhiChu = txtGhiChu.Text;
		TaiKhoan.SuDung = chkSuDung.IsChecked;
		App.dt.ThemHoacSuaTaiKhoan(TaiKhoan);

		var toast = CommunityToolkit.Maui.Alerts.Toast.Make("Đã lưu tài khoản.",
			CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
		await toast.Show();

		await Navigation.PopAsync();
	}

	private async void btnDangNhapLai_Clicked(object sender, EventArgs e)
	{
		var page = new PageDangNhapFacebook(TaiKhoan);
		// Marshals the refresh onto the main thread, where the controls are updated.
		page.LuuThanhCong += (s, tk) => MainThread.BeginInvokeOnMainThread(capNhat);
		await Navigation.PushAsync(page);
	}
}
