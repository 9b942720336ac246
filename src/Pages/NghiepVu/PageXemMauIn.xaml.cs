/*
 * Preview page that adds each item returned by clsDungChung.TaoMauIn for the given clsViewBinhLuan
 * to pnlMain, in returned order.
 */
using FacebookLivePrinter.Resources.Languages;
using Microsoft.Maui.Controls;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.NghiepVu;

public partial class PageXemMauIn : ContentPage
{
    public PageXemMauIn(clsViewBinhLuan BinhLuan)
    {
        InitializeComponent();

        foreach (var lbl in clsDungChung.TaoMauIn(BinhLuan))
        {
            pnlMain.Add(lbl);
        }
    }
}
