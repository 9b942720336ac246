/*
 * Builds the comment-list page in code: export, print and share buttons, a grid of the nick's and
 * customer's details, a search row, two totals and a pull-to-refresh comment list, with each
 * control wired to the class's event handlers.
 */
using FacebookLivePrinter.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Behaviors;
using FFImageLoading.Maui;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.Nick;

// The page built in code: the controls and InitializeComponent, moved from PageDanhSachBinhLuan.SuKien.cs,
// whose other members are written against helpers that exist nowhere.
public partial class PageDanhSachBinhLuan : ContentPage
{
  StackLayout pnlMain;
  Button btnXuatExcel;
  Button btnIn;
  Button btnChiaSe;
  CachedImage imgAnhDaiDien;
  Label lblTenFacebook;
  Label lblNick;
  Label lblUID;
  Button btnSuaKhachHang;
  Label lblTenKhachHang;
  Label lblSoDienThoai;
  Label lblSoKhachHang;
  Label lblDiaChi;
  Entry txtTimKiem;
  ImageButton btnXoaTimKiem;
  ImageButton btnTimKiem;
  Label lblSoLuong;
  Label lblSoLanLivestream;
  RefreshView refMain;
  CollectionView lwBinhLuan;

  /// <summary>
  /// The control fields stay null until this runs.
  /// </summary>
  private void InitializeComponent()
  {
    Color Res(string key) => (Color)Application.Current!.Resources[key];

    Title = "Danh Sách Bình Luận";
    Behaviors.Add(new StatusBarBehavior { StatusBarColor = Res("Primary") });

    btnXuatExcel = new Button
    {
      ImageSource = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB80\uDE1B" }
    };
    ToolTipProperties.SetText(btnXuatExcel, "Xuất Excel");
    btnXuatExcel.Clicked += btnXuatExcel_Clicked;

    btnIn = new Button
    {
      ImageSource = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB81\uDC2A" }
    };
    ToolTipProperties.SetText(btnIn, "In");
    btnIn.Clicked += btnIn_Clicked;

    btnChiaSe = new Button
    {
      ImageSource = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB81\uDC96" }
    };
    ToolTipProperties.SetText(btnChiaSe, "Chia sẻ");
    btnChiaSe.Clicked += btnChiaSe_Clicked;

    var pnlThaoTac = new StackLayout
    {
      Orientation = StackOrientation.Horizontal,
      Spacing = 5,
      Children = { btnXuatExcel, btnIn, btnChiaSe }
    };

    imgAnhDaiDien = new CachedImage
    {
      Aspect = Aspect.AspectFit,
      ErrorPlaceholder = Microsoft.Maui.Controls.ImageSource.FromFile("image_error.png"),
      LoadingPlaceholder = Microsoft.Maui.Controls.ImageSource.FromFile("image_loading.png"),
      HeightRequest = 80,
      WidthRequest = 80
    };

    lblTenFacebook = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Blue };
    lblNick = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Green };
    lblUID = new Label();

    btnSuaKhachHang = new Button
    {
      Padding = new Thickness(8, 4),
      FontSize = 12,
      Text = "Sửa",
      VerticalOptions = LayoutOptions.Center
    };
    btnSuaKhachHang.Clicked += btnSuaKhachHang_Clicked;

    lblTenKhachHang = new Label { FontAttributes = FontAttributes.Bold };
    lblSoDienThoai = new Label();
    lblSoKhachHang = new Label();
    lblDiaChi = new Label { LineBreakMode = LineBreakMode.WordWrap };

    var grdThongTin = new Grid
    {
      RowSpacing = 8,
      ColumnDefinitions =
      {
        new ColumnDefinition(new GridLength(100)),
        new ColumnDefinition(GridLength.Star)
      },
      RowDefinitions =
      {
        new RowDefinition(GridLength.Auto),
        new RowDefinition(GridLength.Auto),
        new RowDefinition(GridLength.Auto),
        new RowDefinition(GridLength.Auto),
        new RowDefinition(GridLength.Auto),
        new RowDefinition(GridLength.Auto),
        new RowDefinition(GridLength.Auto),
        new RowDefinition(GridLength.Auto),
        new RowDefinition(GridLength.Auto)
      }
    };

    grdThongTin.Add(imgAnhDaiDien, 0, 0);
    Grid.SetRowSpan(imgAnhDaiDien, 3);

    grdThongTin.Add(new HorizontalStackLayout
    {
      Spacing = 5,
      Children =
      {
        new Label { FontAttributes = FontAttributes.Bold, Text = "Tên Facebook:", TextColor = Res("Gray500") },
        lblTenFacebook
      }
    }, 1, 0);

    grdThongTin.Add(new HorizontalStackLayout
    {
      Spacing = 5,
      Children =
      {
        new Label { FontAttributes = FontAttributes.Bold, Text = "Nick:", TextColor = Res("Gray500") },
        lblNick
      }
    }, 1, 1);

    grdThongTin.Add(new HorizontalStackLayout
    {
      Spacing = 5,
      Children =
      {
        new Label { FontAttributes = FontAttributes.Bold, Text = "UID:", TextColor = Res("Gray500") },
        lblUID
      }
    }, 1, 2);

    var boxNgan = new BoxView { Margin = new Thickness(0, 5), HeightRequest = 1, Color = Res("Gray200") };
    grdThongTin.Add(boxNgan, 0, 3);
    Grid.SetColumnSpan(boxNgan, 2);

    var pnlKhachHang = new HorizontalStackLayout
    {
      Spacing = 10,
      Children =
      {
        new Label
        {
          FontAttributes = FontAttributes.Bold,
          Text = "Thông tin khách hàng:",
          TextColor = Res("Primary"),
          VerticalOptions = LayoutOptions.Center
        },
        btnSuaKhachHang
      }
    };
    grdThongTin.Add(pnlKhachHang, 0, 4);
    Grid.SetColumnSpan(pnlKhachHang, 2);

    var pnlTen = new HorizontalStackLayout
    {
      Spacing = 5,
      Children =
      {
        new Label { Text = "Tên:", TextColor = Res("Gray500") },
        lblTenKhachHang
      }
    };
    grdThongTin.Add(pnlTen, 0, 5);
    Grid.SetColumnSpan(pnlTen, 2);

    var pnlSoDienThoai = new HorizontalStackLayout
    {
      Spacing = 5,
      Children =
      {
        new Label { Text = "SĐT:", TextColor = Res("Gray500") },
        lblSoDienThoai,
        new Label { Margin = new Thickness(10, 0, 0, 0), Text = "- Số KH:", TextColor = Res("Gray500") },
        lblSoKhachHang
      }
    };
    grdThongTin.Add(pnlSoDienThoai, 0, 6);
    Grid.SetColumnSpan(pnlSoDienThoai, 2);

    var pnlDiaChi = new HorizontalStackLayout
    {
      Spacing = 5,
      Children =
      {
        new Label { Text = "Địa chỉ:", TextColor = Res("Gray500") },
        lblDiaChi
      }
    };
    grdThongTin.Add(pnlDiaChi, 0, 7);
    Grid.SetColumnSpan(pnlDiaChi, 2);

    var bdrThongTin = new Border { Padding = new Thickness(10), Content = grdThongTin };

    txtTimKiem = new Entry
    {
      HorizontalOptions = LayoutOptions.FillAndExpand,
      Placeholder = "Tìm kiếm theo nội dung bình luận..."
    };
    txtTimKiem.TextChanged += txtTimKiem_TextChanged;

    btnXoaTimKiem = new ImageButton
    {
      IsVisible = false,
      WidthRequest = 24,
      Source = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB80\uDD56", Size = 30, Color = Res("Gray500") }
    };
    btnXoaTimKiem.Clicked += btnXoaTimKiem_Clicked;

    btnTimKiem = new ImageButton
    {
      WidthRequest = 24,
      Source = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB80\uDF49", Size = 30, Color = Res("Gray500") }
    };
    btnTimKiem.Clicked += btnTimKiem_Clicked;

    var pnlTimKiem = new StackLayout
    {
      Orientation = StackOrientation.Horizontal,
      Spacing = 5,
      Children = { txtTimKiem, btnXoaTimKiem, btnTimKiem }
    };

    lblSoLuong = new Label { FontAttributes = FontAttributes.Bold, Text = "0", TextColor = Res("Primary") };
    lblSoLanLivestream = new Label { FontAttributes = FontAttributes.Bold, Text = "0", TextColor = Colors.Green };

    var pnlTongHop = new StackLayout
    {
      Orientation = StackOrientation.Horizontal,
      Spacing = 15,
      Children =
      {
        new HorizontalStackLayout
        {
          Spacing = 5,
          Children =
          {
            new Label { Text = "Tổng số bình luận:", TextColor = Res("Gray500") },
            lblSoLuong
          }
        },
        new HorizontalStackLayout
        {
          Spacing = 5,
          Children =
          {
            new Label { Text = "Số lần livestream:", TextColor = Res("Gray500") },
            lblSoLanLivestream
          }
        }
      }
    };

    lwBinhLuan = new CollectionView
    {
      EmptyView = "Không có bình luận nào",
      SelectionMode = SelectionMode.None
    };
    lwBinhLuan.ItemTemplate = new DataTemplate(new MauBinhLuan().LoadDataTemplate);

    refMain = new RefreshView { Content = lwBinhLuan };
    refMain.Refreshing += refMain_Refreshing;

    pnlMain = new StackLayout
    {
      Margin = new Thickness(10),
      Spacing = 10,
      Children =
      {
        pnlThaoTac,
        bdrThongTin,
        pnlTimKiem,
        pnlTongHop,
        new BoxView { HeightRequest = 1, Color = Res("Gray100") },
        refMain
      }
    };

    Content = pnlMain;
  }
}
