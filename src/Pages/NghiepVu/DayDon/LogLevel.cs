/*
 * A separate four-value log level enum, numbered Info 0 through Error 3 by declaration order.
 */
namespace FacebookLivePrinter.Pages.NghiepVu.DayDon {
	public enum LogLevel
	{
		Info,
		Success,
		Warning,
		Error
	}
}
