/*
 * Holds one text string together with a MAUI Graphics color.
 */
using Microsoft.Maui.Graphics;

namespace FacebookLivePrinter.Pages.NghiepVu.CaiDat
{
    public class LogLine
    {
        public string Text { get; set; }
        public Color Color { get; set; }
    }
}
