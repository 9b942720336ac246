/*
 * Holds one menu entry: display text, font name, order and kind. TieuDe always returns TenMenu,
 * and CaiNut returns the kind as text.
 */
namespace FacebookLivePrinter.Models
{
    public class clsMenuQuanLy
    {
        public clsMenuQuanLy(string tenMenu, string tenFont, int thuTu, int theLoai)
        {
            TenMenu = tenMenu;
            TenFont = tenFont;
            ThuTu = thuTu;
            TheLoai = theLoai;
        }
        public string TenMenu { get; set; }
        public string TenFont { get; set; }
        public int ThuTu { get; set; }
        public int TheLoai { get; set; }
        public string TieuDe => TenMenu;
        /// <summary>The action key of the menu entry: its kind as text.</summary>
        public string CaiNut => TheLoai.ToString();
    }
}
