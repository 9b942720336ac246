/*
 * Builds the page's interface in code: a scrolling toolbar, a search row, a count-and-selection
 * bar, then a pull-to-refresh, multi-select order list.
 */
using CommunityToolkit.Maui.Behaviors;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
namespace FacebookLivePrinter.Pages;
///<inheritdoc/>
public partial class PageQuanLyDonHang : ContentPage
{
    public PageQuanLyDonHang()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Only the first and last toolbar buttons start enabled, and the first search-row button
    /// starts hidden.
    /// </summary>
    private void InitializeComponent()
    {
        object LayTaiNguon(string khoa) => Application.Current!.Resources[khoa];

        FontImageSource TaoBieuTuong(string glyph) => new FontImageSource
        {
            FontFamily = "IconFontTypes",
            Glyph = glyph
        };

        FontImageSource TaoBieuTuongTimKiem(string glyph) => new FontImageSource
        {
            FontFamily = "IconFontTypes",
            Glyph = glyph,
            Size = 20d,
            Color = (Color)LayTaiNguon("Gray500")
        };

        Button TaoNut(string goiY, string glyph, EventHandler khiBam, bool choPhep)
        {
            var nut = new Button { IsEnabled = choPhep, ImageSource = TaoBieuTuong(glyph) };
            nut.Clicked += khiBam;
            ToolTipProperties.SetText(nut, goiY);
            return nut;
        }

        ImageButton TaoNutAnh(string glyph, EventHandler khiBam)
        {
            var nut = new ImageButton { WidthRequest = 40d, Source = TaoBieuTuongTimKiem(glyph) };
            nut.Clicked += khiBam;
            return nut;
        }

        Title = NgonNgu.QuanLyDonHang;
        Behaviors.Add(new StatusBarBehavior { StatusBarColor = (Color)LayTaiNguon("Primary") });

        Resources.Add("StringToColor", new clsStringToColor());
        Resources.Add("StringNotNullOrEmptyConverter", new clsStringNotNullOrEmptyConverter());
        Resources.Add("NumberToColorConverter", new clsNumberToColorConverter());
        Resources.Add("NumberGreaterThanZeroConverter", new clsNumberGreaterThanZeroConverter());

        var gridChinh = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };

        // Thanh công cụ
        btnThem = TaoNut(NgonNgu.ThemVietThuong, "\uDB84\uDDEC", btnThem_Click, true);
        btnSua = TaoNut(NgonNgu.SuaVietThuong, "\uDB80\uDFEB", btnSua_Click, false);
        btnBanHang = TaoNut(NgonNgu.BanHang, "\uDB81\uDC12", btnBanHang_Click, false);
        btnXoa = TaoNut(NgonNgu.XoaVietThuong, "\uDB80\uDDB4", btnXoa_Click, false);
        btnXuatExcel = TaoNut(NgonNgu.XuatExcel, "\uDB80\uDE1B", btnXuatExcel_Click, true);

        var thanhCongCu = new HorizontalStackLayout
        {
            Margin = new Thickness(5d, 5d, 5d, 0d),
            Spacing = 2d
        };
        thanhCongCu.Children.Add(btnThem);
        thanhCongCu.Children.Add(btnSua);
        thanhCongCu.Children.Add(btnBanHang);
        thanhCongCu.Children.Add(btnXoa);
        thanhCongCu.Children.Add(new BoxView
        {
            HeightRequest = 0d,
            WidthRequest = 0d,
            HorizontalOptions = LayoutOptions.FillAndExpand
        });
        thanhCongCu.Children.Add(btnXuatExcel);

        var cuonCongCu = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            Content = thanhCongCu
        };
        Grid.SetRow(cuonCongCu, 0);
        gridChinh.Children.Add(cuonCongCu);

        // Tìm kiếm
        var gridTimKiem = new Grid
        {
            Margin = new Thickness(5d, 5d, 5d, 0d),
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        Grid.SetRow(gridTimKiem, 1);

        txtTimKiem = new Entry
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Placeholder = NgonNgu.TimKiemDonHang
        };
        Grid.SetColumn(txtTimKiem, 0);
        txtTimKiem.SetBinding(Entry.ReturnCommandProperty, new Binding("TimKiemCommand"));
        txtTimKiem.TextChanged += txtTimKiem_TextChanged;
        gridTimKiem.Children.Add(txtTimKiem);

        var nhomNutTimKiem = new HorizontalStackLayout { Spacing = 2d };
        Grid.SetColumn(nhomNutTimKiem, 1);

        btnXoaTimKiem = TaoNutAnh("\uDB80\uDD56", btnXoaTimKiem_Clicked);
        btnXoaTimKiem.IsVisible = false;
        btnTimKiem = TaoNutAnh("\uDB80\uDF49", btnTimKiem_Clicked);
        btnLocNangCao = TaoNutAnh("\uDB80\uDE32", btnLocNangCao_Clicked);
        btnMenuItem = TaoNutAnh("\uDB80\uDF5C", btnMenuItem_Clicked);

        nhomNutTimKiem.Children.Add(btnXoaTimKiem);
        nhomNutTimKiem.Children.Add(btnTimKiem);
        nhomNutTimKiem.Children.Add(btnLocNangCao);
        nhomNutTimKiem.Children.Add(btnMenuItem);
        gridTimKiem.Children.Add(nhomNutTimKiem);
        gridChinh.Children.Add(gridTimKiem);

        // Số lượng và đang chọn
        var thanhTrangThai = new HorizontalStackLayout
        {
            Margin = new Thickness(5d, 5d, 5d, 0d),
            Spacing = 2d
        };
        Grid.SetRow(thanhTrangThai, 2);

        lblSoLuong = new Label { Text = "0", VerticalOptions = LayoutOptions.Center };
        thanhTrangThai.Children.Add(lblSoLuong);
        thanhTrangThai.Children.Add(new Label { Text = "|", VerticalOptions = LayoutOptions.Center });
        lblDangChon = new Label
        {
            Text = "...",
            TextColor = (Color)LayTaiNguon("Primary"),
            VerticalOptions = LayoutOptions.Center
        };
        thanhTrangThai.Children.Add(lblDangChon);
        gridChinh.Children.Add(thanhTrangThai);

        // Danh sách đơn hàng
        refMain = new RefreshView { Margin = new Thickness(0d, 5d, 0d, 0d) };
        Grid.SetRow(refMain, 3);
        refMain.Refreshing += refMain_Refreshing;

        lwDonHang = new CollectionView { SelectionMode = SelectionMode.Multiple };
        lwDonHang.SelectionChanged += lwDonHang_SelectionChanged;
        lwDonHang.ItemTemplate = new DataTemplate(TaoGiaoDienDonHang);

        var khungTrong = new StackLayout
        {
            Padding = new Thickness(20d),
            VerticalOptions = LayoutOptions.Center
        };
        khungTrong.Children.Add(new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            Text = NgonNgu.KhongCoDonHang,
            TextColor = (Color)LayTaiNguon("Gray500")
        });
        lwDonHang.EmptyView = khungTrong;

        refMain.Content = lwDonHang;
        gridChinh.Children.Add(refMain);

        Content = gridChinh;
    }
}
