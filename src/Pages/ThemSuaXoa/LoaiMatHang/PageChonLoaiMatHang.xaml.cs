/*
 * Reuses the category management page, passing true to its base constructor.
 */
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.LoaiMatHang
{
    public class PageChonLoaiMatHang : PageQuanLyLoaiMatHang
    {
        public PageChonLoaiMatHang() : base(true)
        {
            
        }
    }
}
