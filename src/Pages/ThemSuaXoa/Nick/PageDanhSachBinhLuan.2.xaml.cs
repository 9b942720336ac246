using FacebookLivePrinter.API_Services;
using FacebookLivePrinter.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Behaviors;
using FFImageLoading.Maui;
using ClosedXML.Excel;
using System.Runtime.CompilerServices;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.Nick;

public partial class PageDanhSachBinhLuan : ContentPage
{
  string _nick;
  List<DanhSachBinhLuanModel> _lsBinhLuan = [];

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

  public PageDanhSachBinhLuan(string nick)
  {
    InitializeComponent();
    // A null nick is rejected here because every title and file name is built from it.
    _nick = nick ?? throw new ArgumentNullException(nameof(nick));

    XuLy();
  }

  /// <summary>
  /// Resets the page to its empty state: clears labels, search text, image and list, and sets both
  /// counters to "0". The finally block always makes pnlMain visible again, even if a reset step
  /// throws.
  /// </summary>
  public void XuLy()
  {
    try
    {
      pnlMain.IsVisible = false;
      Title = $"Danh Sách Bình Luận";

      refMain.IsEnabled = true;
      refMain.IsRefreshing = false;

      btnXuatExcel.IsEnabled = true;
      btnIn.IsEnabled = true;
      btnChiaSe.IsEnabled = true;

      lblTenFacebook.Text =
      lblNick.Text =
      lblUID.Text =
      lblTenKhachHang.Text =
      lblSoDienThoai.Text =
      lblSoKhachHang.Text =
      lblDiaChi.Text =
      "";

      txtTimKiem.Text = "";
      btnXoaTimKiem.IsVisible = false;

      lblSoLuong.Text =
      lblSoLanLivestream.Text =
      "0";

      imgAnhDaiDien.Source = null;

      lwBinhLuan.ItemsSource = null;
      _lsBinhLuan = [];
    }
    catch (Exception ex)
    {
      Helpers.MessageHelper.Error("Báo cáo nguyên nhân cho admin để đc hỗ trợ", "Lỗi", ex);
    }
    finally { pnlMain.IsVisible = true; }
  }

  async private void btnXuatExcel_Clicked(object sender, EventArgs e)
  {
    try
    {
      // ItemsSource is only set by ShowTable with a non-empty list or by the search handlers, so
      // this skips export when no comments have loaded yet.
      if (lwBinhLuan.ItemsSource == null) return;

      btnXuatExcel.IsEnabled = false;

      Title = $"Đang tạo file excel...";

      var fileName = $"{_nick}_Binh_Luan_{DateTime.Now:ddMMyyyy}_{DateTime.Now:HHmmss}.xlsx";
      // The sheet is built from the full _lsBinhLuan, not from the filtered ItemsSource.
      var dt = CreateDataTable(_lsBinhLuan);
      var task = Task.Run(() => CreateExcelServices.CreateExcelFilePath(dt, fileName, "Bảng binh luan"));
      var result = await task;

      var resultFile = result.Item1;
      var resultFilePath = result.Item2;

      // When the file could not be created, the app returns to the main route instead of sharing.
      if (resultFile == false)
      {
        await Shell.Current.GoToAsync("//main");
      }
      else
      {
        // The share sheet and the delete run side by side, not one after the other, so the file
        // may be deleted before the share target has read it.
        await Task.WhenAll(Share.Default.RequestAsync(new ShareFileRequest(fileName, resultFilePath)), CreateExcelServices.DeleteFile(resultFilePath));
      }
    }
    catch (Exception ex)
    {
      Helpers.MessageHelper.Error("Báo cáo nguyên nhân cho admin để đc hỗ trợ", "Lỗi", ex);
    }
    finally { Title = $"Danh Sách Bình Luận - {_nick} - {_lsBinhLuan.Count()} bình luận"; btnXuatExcel.IsEnabled = true; }
  }

  async private void btnIn_Clicked(object sender, EventArgs e)
  {
    try
    {
      if (lwBinhLuan.ItemsSource == null) return;

      btnIn.IsEnabled = false;

      Title = $"Đang tạo bản in...";

      // Printing and sharing both pass _lsBinhLuan, so they always cover every comment, never only
      // the rows the search filter is showing.
      await Helpers.MessageHelper.ShowMessageResult(DienThoaiHoacTablet.TabletHoacDienThoai, $"Bảng Bình Luận {_nick}", "lienhe@shop.example", DateTime.Now, "Facebook Live Printer", _lsBinhLuan);
    }
    catch (Exception ex)
    {
      Helpers.MessageHelper.Error("Báo cáo nguyên nhân cho admin để đc hỗ trợ", "Lỗi", ex);
    }
    finally { Title = $"Danh Sách Bình Luận - {_nick} - {_lsBinhLuan.Count()} bình luận"; btnIn.IsEnabled = true; }
  }

  async private void btnChiaSe_Clicked(object sender, EventArgs e)
  {
    try
    {
      if (lwBinhLuan.ItemsSource == null) return;

      btnChiaSe.IsEnabled = false;

      Title = $"Đang tạo bản chia sẻ...";

      var results = await Helpers.AppCenterHelper.TrackTime(async () =>
      {
        var fileName = $"{_nick}_Binh_Luan_{DateTime.Now:ddMMyyyy}_{DateTime.Now:HHmmss}.pdf";
        var document = await ReportManager.CreateDocumentBinhLuanSelf(DienThoaiHoacTablet.DienThoai, $"Bảng Bình Luận {_nick}", "lienhe@shop.example", DateTime.Now, "Facebook Live Printer", _lsBinhLuan);
        var filePath = DependencyService.Get<ILocalFilePath>().GetLocalFilePath(fileName);
        document.Save(filePath);
        return (fileName, filePath);
      });

      var fileName = results.Item1.fileName;
      var filePath = results.Item1.filePath;

      // The PDF is deleted on a pool thread after a fixed two-second sleep, whether or not the
      // share sheet has finished with it.
      await Task.WhenAll(Helpers.ShareFileHelper.RequestAsyncGoBack($"Bảng Bình Luận {_nick}", fileName, filePath), Task.Factory.StartNew(() => { Thread.Sleep(2000); File.Delete(filePath); }));
    }
    catch (Exception ex)
    {
      Helpers.MessageHelper.Error("Báo cáo nguyên nhân cho admin để đc hỗ trợ", "Lỗi", ex);
    }
    finally { Title = $"Danh Sách Bình Luận - {_nick} - {_lsBinhLuan.Count()} bình luận"; btnChiaSe.IsEnabled = true; }
  }
  #region Elements
  async private void btnSuaKhachHang_Clicked(object sender, EventArgs e)
  {
    try
    {
      // The button only carries a customer once CommandParameter holds an FBKhachHangModel;
      // anything else, including null, goes to the error dialog.
      if (btnSuaKhachHang.CommandParameter is FBKhachHangModel kh)
      {
        await Navigation.PushAsync(new PageSuaKhachHang(kh));
      }
      else throw new InvalidOperationException("Button sửa customer: Data is not a KhachHangModel");
    }
    catch (Exception ex)
    {
      Helpers.MessageHelper.Error("Báo cáo nguyên nhân cho admin để đc hỗ trợ", "Lỗi", ex);
    }
  }

  private void txtTimKiem_TextChanged(object sender, TextChangedEventArgs e)
  {
    try
    {
      // An empty box restores the full list and hides the clear button; any other text filters
      // through SearchCollection.
      if (string.IsNullOrEmpty(txtTimKiem.Text))
      {
        lwBinhLuan.ItemsSource = _lsBinhLuan;
        btnXoaTimKiem.IsVisible = false;
      }
      else this.SearchCollection(_lsBinhLuan);
    }
    catch (Exception ex)
    {
      Helpers.MessageHelper.Error("Báo cáo nguyên nhân cho admin để đc hỗ trợ", "Lỗi", ex);
    }
  }

  private void btnXoaTimKiem_Clicked(object sender, EventArgs e)
  {
    try
    {
      // Setting Text to empty raises TextChanged, which restores the full list and hides this
      // button.
      txtTimKiem.Text = "";
      txtTimKiem.Focus();
    }
    catch (Exception ex)
    {
      Helpers.MessageHelper.Error("Báo cáo nguyên nhân cho admin để đc hỗ trợ", "Lỗi", ex);
    }
  }

  private void btnTimKiem_Clicked(object sender, EventArgs e)
  {
    try
    {
      // An empty search box is ignored here, since TextChanged has already shown the full list.
      if (!string.IsNullOrEmpty(txtTimKiem.Text)) this.SearchCollection(_lsBinhLuan);
    }
    catch (Exception ex)
    {
      Helpers.MessageHelper.Error("Báo cáo nguyên nhân cho admin để đc hỗ trợ", "Lỗi", ex);
    }
  }
  #endregion

  #region ShowTable
  /// <summary>
  /// The parameter shadows the _lsBinhLuan field, so the field that search, export, print and share
  /// read is never set here.
  /// </summary>
  internal void ShowTable(List<DanhSachBinhLuanModel> _lsBinhLuan)
  {
    try
    {
      refMain.IsRefreshing = true;
      refMain.IsEnabled = false;
      // An empty list leaves the previous ItemsSource and counts in place and only re-enables the
      // refresh control.
      if (_lsBinhLuan.Any() == false)
      {
        refMain.IsRefreshing = false;
        refMain.IsEnabled = true;

        pnlMain.IsEnabled = true;
        return;
      }

      lwBinhLuan.ItemsSource = _lsBinhLuan;

      lblSoLuong.Text = $"{_lsBinhLuan.Count()}";
      // Counts distinct IDVideo values: 5 comments spread over videos A, A, B, C, C give 3
      // livestreams.
      lblSoLanLivestream.Text = $"{_lsBinhLuan.GroupBy(t => new { t.IDVideo }).Count()}";

      refMain.IsRefreshing = false;
      refMain.IsEnabled = true;

      pnlMain.IsVisible = true;
    }
    catch (Exception ex)
    {
      Helpers.MessageHelper.Error("Báo cáo nguyên nhân cho admin để đc hỗ trợ", "Lỗi", ex);
    }
  }

  #endregion

  #region Refresh
  /// <summary>
  /// Clears the page before reloading, so old customer details are not shown next to new comments.
  /// </summary>
  private void refMain_Refreshing(object sender, EventArgs e)
  {
    try
    {
      XuLy();
      LoadLsBinhLuanAndUser();
    }
    catch (Exception ex)
    {
      Helpers.MessageHelper.Error("Báo cáo nguyên nhân cho admin để đc hỗ trợ", "Lỗi", ex);
    }
  }
  #endregion

  #region Layout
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
  #endregion
}
