/*
 * Button handler that opens a new barcode-scanning order page on top of the current navigation
 * stack.
 */
using System;
using Microsoft.Maui.Controls;

namespace FacebookLivePrinter.Pages.NghiepVu.ThongKe
{
    public partial class PageTongHopDonHang : ContentPage
    {
        private void btnQuetMaVachDayDon_Clicked(object sender, EventArgs e)
        {
            var page = new FacebookLivePrinter.Pages.NghiepVu.BanHang.PageQuetMaVachDonHang();
            // The push is not awaited, so the handler returns before navigation completes.
            Navigation.PushAsync(page);
        }
    }
}
