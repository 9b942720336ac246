using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using FFImageLoading.Maui;
using FacebookLivePrinter.Pages.ThemSuaXoa;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.MatHang
{
    /// <summary>
    /// Goods management screen reused in selection mode; all list, search and editing behaviour
    /// comes from the base page, which switches on the flag passed below.
    /// </summary>
    public class PageChonMatHang : PageQuanLyMatHang
    {
        /// <summary>
        /// Passing selectionMode as true is the only difference from the base screen.
        /// </summary>
        public PageChonMatHang()
            : base(selectionMode: true)
        {
        }
    }
}
