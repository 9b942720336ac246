/*
 * Builds the livestream page in code: toolbar, a scrollable button strip, a search bar and a
 * comment list.
 */
using CommunityToolkit.Maui.Behaviors;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace FacebookLivePrinter.Pages;

public partial class PageLivestream : ContentPage
{
    /// <summary>
    /// Needs the app resources Primary and Gray500 to be Colors; the scroll-down button overlays
    /// the comment list in row 2.
    /// </summary>
    private void InitializeComponent()
    {
        var primary = (Color)Application.Current!.Resources["Primary"];
        var gray500 = (Color)Application.Current.Resources["Gray500"];

        Title = "Livestream";

        Behaviors.Add(new StatusBarBehavior { StatusBarColor = primary });

        Resources.Add("SoChotToString", new clsSoChotToString());
        Resources.Add("StringToColor", new clsStringToColor());
        Resources.Add("StringNotNullOrEmptyConverter", new clsStringNotNullOrEmptyConverter());

        mnChonLive = new ToolbarItem { Text = NgonNgu.ThemLive };
        mnChonLive.Clicked += mnChonLive_Clicked;
        ToolbarItems.Add(mnChonLive);

        mnKieuChotDon = new ToolbarItem { Text = "Ko chốt" };
        mnKieuChotDon.Clicked += mnKieuChotDon_Clicked;
        ToolbarItems.Add(mnKieuChotDon);

        mnXemLog = new ToolbarItem { Text = "Log" };
        mnXemLog.Clicked += mnXemLog_Clicked;
        ToolbarItems.Add(mnXemLog);

        mnConext = new ToolbarItem
        {
            IconImageSource = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB80\uDF5D" }
        };
        mnConext.Clicked += mnConext_Clicked;
        ToolbarItems.Add(mnConext);

        gridMain = new Grid
        {
            Margin = new Thickness(2),
            Padding = new Thickness(2)
        };
        gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

        pnlButton = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
        var scrollButtons = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = pnlButton };
        Grid.SetRow(scrollButtons, 0);
        gridMain.Children.Add(scrollButtons);

        var pnlTimKiem = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
        Grid.SetRow(pnlTimKiem, 1);

        lblSoLuongDaChot = new Label { VerticalOptions = LayoutOptions.Center };
        pnlTimKiem.Children.Add(lblSoLuongDaChot);

        pnlTimKiem.Children.Add(new Label { Text = "/", VerticalOptions = LayoutOptions.Center });

        lblSoLuong = new Label { VerticalOptions = LayoutOptions.Center };
        pnlTimKiem.Children.Add(lblSoLuong);

        txtTimKiem = new Entry
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            Placeholder = NgonNgu.GoTuKhoaDeTimKiem
        };
        txtTimKiem.TextChanged += txtTimKiem_TextChanged;
        pnlTimKiem.Children.Add(txtTimKiem);

        btnXoaTimKiem = new ImageButton
        {
            Margin = new Thickness(0, 0, 20, 0),
            IsVisible = false,
            Source = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB80\uDD56", Color = gray500 }
        };
        btnXoaTimKiem.Clicked += btnXoaTimKiem_Clicked;
        pnlTimKiem.Children.Add(btnXoaTimKiem);

        btnTimKiem = new ImageButton
        {
            Margin = new Thickness(0, 0, 20, 0),
            Source = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB80\uDF49", Color = gray500 }
        };
        btnTimKiem.Clicked += btnTimKiem_Clicked;
        pnlTimKiem.Children.Add(btnTimKiem);

        btnQuetQRCode = new ImageButton
        {
            Margin = new Thickness(0, 0, 20, 0),
            IsVisible = false,
            Source = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB81\uDC32", Color = gray500 }
        };
        btnQuetQRCode.Clicked += btnQuetQRCode_Clicked;
        pnlTimKiem.Children.Add(btnQuetQRCode);

        btnLoc = new ImageButton
        {
            Margin = new Thickness(0, 0, 20, 0),
            Source = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB80\uDE32", Color = gray500 }
        };
        btnLoc.Clicked += btnLoc_Clicked;
        pnlTimKiem.Children.Add(btnLoc);

        btnMenuItem = new ImageButton
        {
            Source = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB80\uDF5C", Color = gray500 }
        };
        btnMenuItem.Clicked += btnMenuItem_Clicked;
        pnlTimKiem.Children.Add(btnMenuItem);

        gridMain.Children.Add(pnlTimKiem);

        lwBinhLuan = new CollectionView();
        Grid.SetRow(lwBinhLuan, 2);
        lwBinhLuan.SetBinding(ItemsView.ItemsSourceProperty, "clsBinhLuanHienThi");
        lwBinhLuan.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView;
        lwBinhLuan.Scrolled += lwBinhLuan_Scrolled;
        lwBinhLuan.SelectionMode = SelectionMode.Single;
        var binhLuanTemplate = new BinhLuanItemTemplate();
        binhLuanTemplate.root = this;
        lwBinhLuan.ItemTemplate = new DataTemplate(binhLuanTemplate.LoadDataTemplate);
        gridMain.Children.Add(lwBinhLuan);

        btnCuonXuong = new ImageButton
        {
            VerticalOptions = LayoutOptions.End,
            WidthRequest = 30,
            Source = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB81\uDF30", Size = 30, Color = primary }
        };
        Grid.SetRow(btnCuonXuong, 2);
        btnCuonXuong.Clicked += btnCuonXuong_Clicked;
        gridMain.Children.Add(btnCuonXuong);

        Content = gridMain;
    }
}
