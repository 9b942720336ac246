/*
 * Four log severity levels, with underlying values Info 0, Success 1, Warning 2, Error 3.
 */
namespace FacebookLivePrinter.Pages.NghiepVu.BanHang { // Log

	public enum LogLevel { Info, Success, Warning, Error }
}
