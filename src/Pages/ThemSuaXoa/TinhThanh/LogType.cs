namespace FacebookLivePrinter.Pages.ThemSuaXoa.TinhThanh
{
    // Log
    public enum LogType { Info, Warning, Error, Success }
}
