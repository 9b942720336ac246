/*
 * iOS navigation delegate for the Facebook login screen. Each time a view controller appears, it
 * sets a title and adds a Done button; tapping it closes the PageDangNhapFacebook if that is the
 * first window's page. A static flag suppresses this work while a close is running.
 */
using UIKit;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoan.PageDangNhapFacebook
{
	public class MainNavDelegate : UINavigationControllerDelegate
	{
		/// <summary>
		/// Static, so all delegate instances share it. It is true only while a Done tap is running
		/// Close.
		/// </summary>
		private static bool _isPresentingModal = false;

		public override void DidShowViewController(UINavigationController navigationController, UIViewController viewController, bool animated)
		{
			if (!_isPresentingModal)
			{
				viewController.Title = "Đăng nhập facebook";
				viewController.NavigationItem.SetRightBarButtonItem(new UIBarButtonItem(UIBarButtonSystemItem.Done, (sender, e) =>
				{
					// Ignores a tap that arrives while an earlier tap's Close call is still in
					// progress.
					if (!_isPresentingModal)
					{
						_isPresentingModal = true;
						// Closes only when the first window's page is a PageDangNhapFacebook;
						// otherwise the tap does nothing.
						if (Microsoft.Maui.Controls.Application.Current?.Windows[0]?.Page is PageDangNhapFacebook pageDangNhapFacebook)
							pageDangNhapFacebook.Close();
						_isPresentingModal = false;
					}
				}), true);
			}
		}

	}

}
