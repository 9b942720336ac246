/*
 * Event handlers for a page that lists the comments of one nick and lets the user export, print,
 * share and search them. XuLy puts the page back to an empty state, ShowTable binds a list and
 * fills the counters, and pull-to-refresh runs XuLy and then LoadLsBinhLuanAndUser. The Excel,
 * print and share handlers each return early when the list view has nothing bound, disable their
 * own button while they work, and in finally restore the title with the nick and the count of
 * _lsBinhLuan. Every handler catches its exceptions and reports them through MessageHelper.Error.
 */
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
  /// <summary>
  /// Set once in the constructor and never null; used in titles and in export file names.
  /// </summary>
  string _nick;
  /// <summary>
  /// The list that the Excel, print, share and search handlers read; XuLy resets it to empty.
  /// </summary>
  List<DanhSachBinhLuanModel> _lsBinhLuan = [];

  public PageDanhSachBinhLuan(string nick)
  {
    InitializeComponent();
    // Throws before XuLy runs, so later titles and file names never contain a null nick.
    _nick = nick ?? throw new ArgumentNullException(nameof(nick));

    XuLy();
  }

  /// <summary>
  /// Hides pnlMain while it resets the page, and the finally block shows it again even if a step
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

      // The chained assignment gives every one of these labels the same empty string.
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
      // Nothing bound means nothing to export, but the finally block still resets the title and
      // re-enables the button.
      if (lwBinhLuan.ItemsSource == null) return;

      btnXuatExcel.IsEnabled = false;

      Title = $"Đang tạo file excel...";

      // The name is built from the nick, then the date as day, month and year digits, then the
      // time as hour, minute and second digits, with the .xlsx extension.
      var fileName = $"{_nick}_Binh_Luan_{DateTime.Now:ddMMyyyy}_{DateTime.Now:HHmmss}.xlsx";
      var dt = CreateDataTable(_lsBinhLuan);
      // Task.Run keeps workbook creation off the UI thread; the result's Item1 is the success flag
      // and Item2 is the file path.
      var task = Task.Run(() => CreateExcelServices.CreateExcelFilePath(dt, fileName, "Bảng binh luan"));
      var result = await task;

      var resultFile = result.Item1;
      var resultFilePath = result.Item2;

      // When creation fails, the handler navigates to the //main route instead of sharing.
      if (resultFile == false)
      {
        await Shell.Current.GoToAsync("//main");
      }
      else
      {
        // The share sheet runs first and the file is deleted only after the share request has
        // completed.
        await Share.Default.RequestAsync(new ShareFileRequest(fileName, resultFilePath));
        await CreateExcelServices.DeleteFile(resultFilePath);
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

      // Printing hands the whole list, along with the heading, contact, time and app name, to
      // MessageHelper.ShowMessageResult.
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

      // TrackTime wraps the PDF build, and the tuple the lambda returns comes back as Item1 of its
      // result.
      var results = await Helpers.AppCenterHelper.TrackTime(async () =>
      {
        var fileName = $"{_nick}_Binh_Luan_{DateTime.Now:ddMMyyyy}_{DateTime.Now:HHmmss}.pdf";
        var document = await ReportManager.CreateDocumentBinhLuanSelf(DienThoaiHoacTablet.DienThoai, $"Bảng Bình Luận {_nick}", "lienhe@shop.example", DateTime.Now, "Facebook Live Printer", _lsBinhLuan);
        // The save location comes from the platform's ILocalFilePath service, resolved through
        // DependencyService.
        var filePath = DependencyService.Get<ILocalFilePath>().GetLocalFilePath(fileName);
        document.Save(filePath);
        return (fileName, filePath);
      });

      var fileName = results.Item1.fileName;
      var filePath = results.Item1.filePath;

      // The PDF is deleted only after the share request has completed.
      await Helpers.ShareFileHelper.RequestAsyncGoBack($"Bảng Bình Luận {_nick}", fileName, filePath);
      File.Delete(filePath);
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
      // The button's CommandParameter must be an FBKhachHangModel; any other value throws and is
      // reported by the catch.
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
      // Empty text rebinds the full list and hides the clear button; any other text goes to
      // SearchCollection.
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
      // Setting the text to empty raises TextChanged, and that handler restores the full list and
      // hides this button.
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
      // An empty box does nothing here, because TextChanged has already shown the full list.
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
  /// Shows the refresh spinner while binding; an empty list returns early and leaves the list view
  /// and counters unchanged.
  /// </summary>
  internal void ShowTable(List<DanhSachBinhLuanModel> _lsBinhLuan)
  {
    try
    {
      refMain.IsRefreshing = true;
      refMain.IsEnabled = false;
      if (_lsBinhLuan.Any() == false)
      {
        refMain.IsRefreshing = false;
        refMain.IsEnabled = true;

        pnlMain.IsEnabled = true;
        return;
      }

      lwBinhLuan.ItemsSource = _lsBinhLuan;

      lblSoLuong.Text = $"{_lsBinhLuan.Count()}";
      // Counts distinct IDVideo values, so five comments from videos A, A, B, C, C give 3.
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
  private void refMain_Refreshing(object sender, EventArgs e)
  {
    try
    {
      // Clears the page first so the reload starts from the same empty state as the constructor.
      XuLy();
      LoadLsBinhLuanAndUser();
    }
    catch (Exception ex)
    {
      Helpers.MessageHelper.Error("Báo cáo nguyên nhân cho admin để đc hỗ trợ", "Lỗi", ex);
    }
  }
  #endregion
}
