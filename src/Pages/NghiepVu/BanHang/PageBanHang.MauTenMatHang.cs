/*
 * Builds the row template for searching by product name. Each row is a padded grid showing the
 * bold TenMatHang value above a caption paired with the SoLanBan count. Each template instance
 * binds to the item that the hosting list gives it.
 */
using CommunityToolkit.Maui.Views;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using FacebookLivePrinter.Services;
using System.Text.Json;

namespace FacebookLivePrinter.Pages.NghiepVu.BanHang;

public partial class PageBanHang : ContentPage
{
    private string tinhtrangBanHang = "Còn hàng";
    bool isBegin = true;

    public PageBanHang()
    {
        InitializeComponent();
        // Page members become binding sources for the XAML markup; template rows bind to their own
        // item instead.
        BindingContext = this;
    }

    /*Template khi tìm kiếm theo tên mặt hàng*/
    #region Template search

    private DataTemplate TaoMauTenMatHang() => new DataTemplate(() =>
    {
        Grid grid = new Grid
        {
            Padding = 5,
        };

        Label lblTenMatHang = new Label
        {
            FontAttributes = FontAttributes.Bold,
        };
        lblTenMatHang.SetBinding(Label.TextProperty, "TenMatHang");

        Label lblSoLanBan = new Label
        {
            TextColor = Colors.Blue,
        };
        // N0 adds group separators and drops decimals, so 1234 shows as 1,234 under an en-US
        // culture.
        lblSoLanBan.SetBinding(Label.TextProperty, new Binding("SoLanBan", stringFormat: "{0:N0}"));

        StackLayout stackLayout = new StackLayout
        {
            Spacing = 2,
            Children =
            {
                lblTenMatHang,
                new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5,
                    Children =
                    {
                        new Label
                        {
                            // The color lookup below needs a Gray500 entry in the application
                            // resources.
                            Text = "Số lần bán:",
                            TextColor = (Color)Application.Current.Resources["Gray500"],
                        },
                        lblSoLanBan,
                    }
                }
            }
        };

        grid.Children.Add(stackLayout);

        return grid;
    });

    #endregion
}
