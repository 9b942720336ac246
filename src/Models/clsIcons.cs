/*
 * Holds compile-time constant SVG file names that code can use to pick icons.
 */
namespace FacebookLivePrinter.Models
{
	public static class clsIcons
	{
		public const string CaiDat = "cai_dat.svg";
		public const string Camera = "camera.svg";
		public const string TaiKhoan = "tai_khoan.svg";
	}
}
