/*
 * Builds the row template for the product list and looks up shared style resources for it. Each
 * row stacks the item's code, name, retail price and stock in a left column, with a fixed-size add
 * button on the right. Texts are bound to the row's item by property name, while colors are
 * fetched through layTaiNguyen. Every row's button is wired to the same click handler and carries
 * the item's id.
 */
using Camera.MAUI.ZXing;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Newtonsoft.Json;
using FacebookLivePrinter.Services;
using CommunityToolkit.Maui.Extensions;

namespace FacebookLivePrinter.Pages.NghiepVu.BanHang;

public partial class PageBanHang : ContentPage
{
    // Row template of the product list: code - name, retail price | stock, and an add button.
    private DataTemplate TaoMauMatHang()
    {
        // The factory runs once for each row the list creates, so each row gets its own controls,
        // and its bindings resolve against that row's item.
        return new DataTemplate(() =>
        {
            var lblMaMatHang = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Maroon };
            lblMaMatHang.SetBinding(Label.TextProperty, new Binding("MaMatHang"));

            var lblGach = new Label { Text = "-" };

            var lblTenMatHang = new Label { FontAttributes = FontAttributes.Bold };
            lblTenMatHang.SetBinding(Label.TextProperty, new Binding("TenMatHang"));

            var dongTen = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };
            dongTen.Children.Add(lblMaMatHang);
            dongTen.Children.Add(lblGach);
            dongTen.Children.Add(lblTenMatHang);

            var lblNhanGiaLe = new Label { Text = NgonNgu.GiaLeHaiCham };
            // The gray comes from resources by key, so the page or app theme can change it without
            // touching this template.
            lblNhanGiaLe.SetValue(Label.TextColorProperty, layTaiNguyen("Gray500"));

            var lblGiaBanLe = new Label { TextColor = Colors.Blue };
            // N0 rounds to no decimals and adds culture group separators, so 125000 shows as
            // "125,000 đ" under an English culture.
            lblGiaBanLe.SetBinding(Label.TextProperty, new Binding("GiaBanLe", stringFormat: "{0:N0} đ"));

            var lblPhanCach = new Label { Text = "|" };

            var lblNhanTonKho = new Label { Text = NgonNgu.TonKhoHaiCham };
            lblNhanTonKho.SetValue(Label.TextColorProperty, layTaiNguyen("Gray500"));

            var lblTonKho = new Label { TextColor = Colors.Red };
            lblTonKho.SetBinding(Label.TextProperty, new Binding("TonKho", stringFormat: "{0:N0}"));

            var dongGia = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };
            dongGia.Children.Add(lblNhanGiaLe);
            dongGia.Children.Add(lblGiaBanLe);
            dongGia.Children.Add(lblPhanCach);
            dongGia.Children.Add(lblNhanTonKho);
            dongGia.Children.Add(lblTonKho);

            var cotThongTin = new StackLayout { Spacing = 2 };
            Grid.SetColumn(cotThongTin, 0);
            cotThongTin.Children.Add(dongTen);
            cotThongTin.Children.Add(dongGia);

            var btnThem = new Button
            {
                Padding = new Thickness(0),
                FontSize = 18,
                HeightRequest = 40,
                Text = "+",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40
            };
            Grid.SetColumn(btnThem, 1);
            btnThem.SetValue(VisualElement.BackgroundColorProperty, layTaiNguyen("Primary"));
            // All rows share this handler, so the bound id below is what lets it tell which item's
            // button was tapped, through the sender's CommandParameter.
            btnThem.Clicked += btnThemVaoDonHang_Clicked;
            btnThem.SetBinding(Button.CommandParameterProperty, new Binding("id"));

            // The star column takes the width left over after the auto column fits the 40-wide
            // button.
            var grid = new Grid
            {
                Padding = new Thickness(5),
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            grid.Children.Add(cotThongTin);
            grid.Children.Add(btnThem);

            return grid;
        });
    }

    /// <summary>
    /// Looks in the page's own resources first, so a page-level key overrides the same key at
    /// application level.
    /// </summary>
    private object layTaiNguyen(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        // Returns null when neither dictionary has the key, and callers pass that result straight
        // into SetValue.
        return null;
    }
}
