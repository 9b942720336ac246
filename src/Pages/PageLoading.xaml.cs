/*
 * Routes the user away from this page once it is navigated to, using whether App.Token is set and
 * the result of a member-info GET request. Without a token, or when the request returns null or an
 * unsuccessful result, the page goes to PageDangNhap, after an alert in the two request cases; a
 * successful result or a thrown exception goes to PageLivestream.
 */
using FacebookLivePrinter.Models;
namespace FacebookLivePrinter.Pages;

public partial class PageLoading : ContentPage
{
    public PageLoading()
    {
        InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        if (!String.IsNullOrEmpty(App.Token))
        {
            try
            {
                await Task.Delay(50);
                clsKetQua kq = await mdlGlobals.ThucHienRequest(App.Token, "ThongTinThanhVienMobile?MaPhanMem=com.nornetro.fbliveprinter&NgonNgu=" + App.NgonNgu, null, "GET", false);
                if (kq != null)
                {
                    if (kq.ThanhCong)
                    {
                        // The "///" prefix makes this an absolute Shell route, which replaces the
                        // navigation stack instead of pushing onto it.
                        await Shell.Current.GoToAsync("///PageLivestream");
                    }
                    else
                    {
                        await DisplayAlertAsync("Thông báo", kq.ThongBao, "ĐÓNG");
                        await Shell.Current.GoToAsync("PageDangNhap");
                    }
                }
                else
                {
                    await DisplayAlertAsync("Thông báo", "Server không phản hồi", "ĐÓNG");
                    await Shell.Current.GoToAsync("PageDangNhap");
                }
            }
            catch
            {
                await Shell.Current.GoToAsync("///PageLivestream");
            }
        }
        else
        {
            await Shell.Current.GoToAsync("PageDangNhap");
        }

        // This base call runs only after the awaited navigation above has finished.
        base.OnNavigatedTo(args);
    }
}
