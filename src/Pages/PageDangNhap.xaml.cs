/*
 * Login screen: the constructor shows the app name and version and selects the language radio
 * button that matches App.NgonNgu, and OnAppearing shows pending messages. The login button first
 * tries to get a Firebase Cloud Messaging token, then checks that both fields are filled, then
 * hands off to DangNhap. DangNhap sends a "DangNhapMobile" request. On success it stores the
 * returned token in App.Token and in Preferences and switches to the livestream page. A -7 result
 * code leads to the renewal flow. The register and forgot-password pages return a username through
 * their CapNhatTenDangNhap event. The language radios change the current culture, save it and
 * update App.NgonNgu.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.NghiepVu;
using Plugin.Firebase.CloudMessaging;
using Microsoft.Maui.Storage;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Services;
using FacebookLivePrinter.Pages.TaiKhoan;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using System.Globalization;
using System.Threading;
using Microsoft.Maui.ApplicationModel;
using Microsoft.AppCenter.Crashes;

namespace FacebookLivePrinter.Pages;

public partial class PageDangNhap : ContentPage
{
    public LocalizationResourceManager LocalizationResourceManager;

    public PageDangNhap()
    {
        InitializeComponent();

        // Binding the page to itself makes XAML bindings resolve against this page's own members.
        this.BindingContext = this;

        lblTieuDe.Text = $"{AppInfo.Current.Name} - {AppInfo.Current.VersionString}";

        // Any App.NgonNgu value other than "vi" selects English.
        CapNhatNgonNgu();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (!string.IsNullOrEmpty(mdlGlobals.ThongBaoPageDangNhap))
        {
            lblDangNhapDeTiepTuc.Text = mdlGlobals.ThongBaoPageDangNhap;
            // Clearing the global means the message is shown for one appearance only.
            mdlGlobals.ThongBaoPageDangNhap = null;
        }

        if (!string.IsNullOrEmpty(App.LoiKhiKhoiDong))
        {
            // The toast and navigation are posted to the main thread. The startup error is cleared
            // only after both have finished.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Toast.Make(App.LoiKhiKhoiDong, ToastDuration.Long, 14).Show();
                await Navigation.PushAsync(new PageXuLySuCo());
                App.LoiKhiKhoiDong = null;
            });
        }
    }

    private void CapNhatNgonNgu()
    {
        if (App.NgonNgu == "vi")
        {
            rdoTiengViet.IsChecked = true;
        }
        else
        {
            rdoTiengAnh.IsChecked = true;
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true stops the default back navigation, so back on this page closes the app
        // instead.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            System.Environment.Exit(0);
        }
        else
        {
            Application.Current.Quit();
        }

        return true;
    }

    async void btnDangNhap_Clicked(object sender, System.EventArgs e)
    {
        string token = "";

        // If getting the token fails, the error is logged and login goes on with an empty token.
        try
        {
            await CrossFirebaseCloudMessaging.Current.CheckIfValidAsync();
            token = await CrossFirebaseCloudMessaging.Current.GetTokenAsync();
        }
        catch (Exception ex)
        {
            App.GhiLog("Lấy FCM key gặp lỗi: " + ex.Message);
        }

        if (string.IsNullOrWhiteSpace(txtTenDangNhap.Text))
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapTenDangNhapHoacEmail");
            return;
        }
        if (string.IsNullOrWhiteSpace(txtMatKhau.Text))
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapMatKhau");
            return;
        }
        // DangNhap is async void and not awaited, so this handler returns before the login request
        // finishes.
        DangNhap(txtTenDangNhap.Text, txtMatKhau.Text, token);
    }

    async void DangNhap(string tenDangNhap, string matkhau, string FCMKey)
    {
        string jSon = Newtonsoft.Json.JsonConvert.SerializeObject(new clsDangNhapThanhVienMobile() { TenDangNhap = tenDangNhap, MatKhau = matkhau, MaPhanMem = "com.nornetro.fbliveprinter", PhienBanHienTai = AppInfo.Current.VersionString, NgonNgu = App.NgonNgu, FCMKey = FCMKey });
        // A null result means the server did not answer, which leads to the "ServerKhongPhanHoi"
        // message below.
        var KQ = await mdlGlobals.ThucHienRequest(null, "DangNhapMobile", jSon);

        if (KQ != null)
        {
            if (KQ.ThanhCong)
            {
                // On success the ThongBao field holds the JSON of a clsKetQuaDangNhap, not display
                // text.
                var kq = Newtonsoft.Json.JsonConvert.DeserializeObject<clsKetQuaDangNhap>(KQ.ThongBao);
                mdlGlobals.CapNhapLaiTrangThongTin = true;
                App.Token = kq.token;
                #region Lưu token tạm xuống local máy khách

                // The token is also saved under the "token" key, so it is still there after the
                // app restarts.
                Preferences.Default.Set("token", App.Token);

                #endregion


                // The "///" prefix is an absolute Shell route, so the livestream page replaces the
                // current stack.
                await Shell.Current.GoToAsync($"///{nameof(PageLivestream)}");

            }
            else
            {
                // For code -7, Data holds a clsThongBaoGiaHan. With no token the renewal popup is
                // shown; with a token it is stored and the renewal page is pushed. If Data
                // deserializes to null, nothing is shown.
                if (KQ.Code == -7)
                {
                    var GiaHan = Newtonsoft.Json.JsonConvert.DeserializeObject<clsThongBaoGiaHan>(KQ.Data);
                    if (GiaHan != null)
                    {
                        if (string.IsNullOrEmpty(GiaHan.Token))
                        {
                            await DisplayPopupGiaHan(GiaHan);
                        }
                        else
                        {
                            App.Token = GiaHan.Token;
                            await Navigation.PushAsync(new TaiKhoan.PageGiaHan());
                        }
                    }
                }
                else
                {
                    // Any other failure shows the server's message text.
                    await mdlGlobals.ThongBao(this, KQ.ThongBao);
                }
            }
        }
        else
        {
            await mdlGlobals.ThongBaoOK(this, "ServerKhongPhanHoi");
        }
    }

    public async Task DisplayPopupGiaHan(clsThongBaoGiaHan GiaHan)
    {
        NghiepVu.PopupThongBaoGiaHan popup = new NghiepVu.PopupThongBaoGiaHan(GiaHan);

        await this.ShowPopupAsync(popup);
    }

    async void lnkDangKy_Tapped(object sender, TappedEventArgs e)
    {
        var dkPage = new PageDangKy();
        // The registration page can raise this event to put the new username into this page's
        // username field.
        dkPage.CapNhatTenDangNhap += CapNhatTenDangNhapXong;
        await Navigation.PushAsync(dkPage);
    }

    void CapNhatTenDangNhapXong(object source, string TenDangNhap)
    {
        txtTenDangNhap.Text = TenDangNhap;
    }

    async void lnkQuenMatKhau_Tapped(object sender, TappedEventArgs e)
    {
        var qmkPage = new PageQuenMatKhau();
        qmkPage.CapNhatTenDangNhap += CapNhatTenDangNhapXong;

        await Navigation.PushAsync(qmkPage);
    }

    void btnXemPass_Clicked(object sender, System.EventArgs e)
    {
        txtMatKhau.IsPassword = !txtMatKhau.IsPassword;
    }


    async void lnkLienHe_Tapped(object sender, TappedEventArgs e)
    {
        // MoLink returns an error string, and an empty or null result means the link opened.
        var loi = mdlGlobals.MoLink("https://nornetro.com/lien-he.html");
        if (!string.IsNullOrEmpty(loi))
        {
            await mdlGlobals.ThongBao(this, loi);
        }
    }

    void ThayDoiNgonNgu(System.Object sender, CheckedChangedEventArgs e)
    {
        // Only rdoTiengAnh's state is checked: when it is not checked, Vietnamese is applied.
        if (rdoTiengAnh.IsChecked)
        {

            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            App.NgonNguQuocGia = "en-US";
        }
        else
        {
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("vi-VN");
            App.NgonNguQuocGia = "vi-VN";
        }
        // The culture name is saved, for example "en-US" or "vi-VN".
        Preferences.Set("NgonNguQuocGia", System.Globalization.CultureInfo.CurrentCulture.Name);
        FacebookLivePrinter.Models.mdlGlobals.DaNgonNgu.SetCulture(System.Globalization.CultureInfo.CurrentCulture);

        // This is the same culture set above, so "en-US" gives "en" and "vi-VN" gives "vi", which
        // matches the "vi" check in CapNhatNgonNgu.
        App.NgonNgu = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
    }

    void lblTiengViet_Clicked(System.Object sender, TappedEventArgs e)
    {
        // Tapping the label selects its radio button, so the label can be tapped in place of the
        // button.
        rdoTiengViet.IsChecked = true;
    }

    void lblTiengAnh_Clicked(System.Object sender, TappedEventArgs e)
    {
        rdoTiengAnh.IsChecked = true;
    }
}
