/*
 * Code-behind for a MAUI settings page that shows the signed-in member's details and the app's own
 * details, and handles links, contact actions, logout and update checks. The constructor fills the
 * member labels from a GET request authorised by App.Token and fills the app labels from AppInfo.
 * The renewal link is kept in lblGiaHanBanQuyen.ClassId for the tap handler to check later. Any
 * missing token or failed member request sends the user to PageDangNhap. Handlers that open a link
 * through mdlGlobals.MoLink show its non-empty return value as a message.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Extensions;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.NghiepVu;
using FacebookLivePrinter.Pages.TaiKhoan;
using FacebookLivePrinter.Resources.Languages;
using Newtonsoft.Json;

namespace FacebookLivePrinter.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PageThongTin : ContentPage
{
    public PageThongTin()
    {
        InitializeComponent();

        // CapNhatThongTinThanhVien is async void and is not awaited, so the constructor returns
        // before the request ends. The member labels fill in later, and the caller cannot catch
        // its exceptions.
        CapNhatThongTinThanhVien();

        CapNhatThongTinUngDung();
    }

    private void CapNhatThongTinUngDung()
    {
        lblTenUngDung.Text = AppInfo.Current.Name;
        lblPhienBanUngDung.Text = AppInfo.Current.VersionString;
        lblBanQuyenUngDung.Text = "© 2023 Copyright PrintShop";
        lblWebsiteUngDung.Text = "https://printshop.example";
    }

    /// <summary>
    /// A missing token, a null reply and a reply with ThanhCong false all end in navigation to
    /// PageDangNhap. Only the last two show a message first.
    /// </summary>
    private async void CapNhatThongTinThanhVien()
    {
        if (!string.IsNullOrEmpty(App.Token))
        {
            clsKetQua quThanhVien = await mdlGlobals.ThucHienRequest(App.Token, "ThongTinThanhVienMobile?NgonNgu=" + App.NgonNgu + "&MaPhanMem=com.nornetro.fbliveprinter", null, "GET", false);
            if (quThanhVien != null)
            {
                if (quThanhVien.ThanhCong)
                {
                    // On success the ThongBao string carries the member object as JSON rather than
                    // a message.
                    clsThanhVienMobile clsThanhVienMobile = JsonConvert.DeserializeObject<clsThanhVienMobile>(quThanhVien.ThongBao);
                    lblTen.Text = clsThanhVienMobile.TenThat;
                    lblEmail.Text = clsThanhVienMobile.Email;
                    lblSoDienThoai.Text = clsThanhVienMobile.SoDienThoai;
                    lblTenDangNhap.Text = clsThanhVienMobile.TenDangNhap;
                    lblBanQuyen.Text = clsThanhVienMobile.ThongTinBanQuyen;
                    // ClassId is reused to hold the renewal link. lblGiaHanBanQuyen_Tapped treats
                    // a non-null value as permission to open PageGiaHan.
                    lblGiaHanBanQuyen.ClassId = clsThanhVienMobile.LinkGiaHanTheoPhanMem;
                }
                else
                {
                    await mdlGlobals.ThongBao(this, quThanhVien.ThongBao, "OK");
                    await Shell.Current.GoToAsync("PageDangNhap");
                }
            }
            else
            {
                await mdlGlobals.ThongBaoOK(this, "ServerKhongPhanHoi", "");
                await Shell.Current.GoToAsync("PageDangNhap");
            }
        }
        else
        {
            await Shell.Current.GoToAsync("PageDangNhap");
        }
    }

    private async void btnDoiMatKhau_Clicked(object sender, EventArgs e)
    {
        string ThongBao = mdlGlobals.MoLink("https://printshop.example/doi-mat-khau");
        if (!string.IsNullOrEmpty(ThongBao))
        {
            await mdlGlobals.ThongBao(this, ThongBao, "OK");
        }
    }

    private async void btnDangXuat_Clicked(object sender, EventArgs e)
    {
        if (await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["HoiDangXuat"].ToString()))
        {
            // The in-memory token and the stored "token" preference are both cleared before
            // navigating. This keeps a restart from reading the old token back. The absolute "///"
            // route resets the Shell stack instead of pushing onto it.
            App.Token = null;
            Preferences.Set("token", "");
            await Shell.Current.GoToAsync("///DangNhap");
        }
    }

    private async void lblWebsiteUngDung_Tapped(object sender, TappedEventArgs e)
    {
        string ThongBao = mdlGlobals.MoLink(lblWebsiteUngDung.Text);
        if (!string.IsNullOrEmpty(ThongBao))
        {
            await mdlGlobals.ThongBao(this, ThongBao, "OK");
        }
    }

    private async void llblKiemTraPhienBanMoi_Tapped(object sender, TappedEventArgs e)
    {
        // The dots are stripped from the version before it goes into the query, so a VersionString
        // of "1.2.3" is sent as ProductVersion=123. No token is passed, so this request does not
        // need a signed-in user.
        string TaiKhoan = "CheckUpdate?ProductCode=com.nornetro.fbliveprinter&ProductVersion=" + AppInfo.Current.VersionString.Replace(".", "") + "&NgonNgu=" + App.NgonNgu;

        clsKetQua quThanhVien = await mdlGlobals.ThucHienRequest(null, TaiKhoan, null, "GET", false);
        if (quThanhVien != null)
        {
            // A ThanhCong false reply is reported as "already up to date" rather than as an error.
            if (quThanhVien.ThanhCong)
            {
                try
                {
                    clsUpdater NoiDungCapNhat = JsonConvert.DeserializeObject<clsUpdater>(quThanhVien.ThongBao);
                    if (NoiDungCapNhat != null)
                    {
                        await DisplayPopupThem(NoiDungCapNhat);
                    }
                }
                catch (Exception ex)
                {
                    await mdlGlobals.ThongBaoOK(this, "KiemTraCapNhatGapLoi", ex.Message);
                }
            }
            else
            {
                await mdlGlobals.ThongBaoOK(this, "UngDungDaCapNhatMoiNhat", "");
            }
        }
        else
        {
            await mdlGlobals.ThongBaoOK(this, "MayChuKhongPhanHoi", "");
            await Shell.Current.GoToAsync("PageDangNhap");
        }
    }

    private async void lblGiaHanBanQuyen_Tapped(object sender, TappedEventArgs e)
    {
        // ClassId is null until a successful member load sets it, so taps before then do nothing.
        if (lblGiaHanBanQuyen.ClassId != null)
        {
            await Navigation.PushAsync(new PageGiaHan());
        }
    }

    private async void lblKhoUngDung_Tapped(object sender, TappedEventArgs e)
    {
        string link;
        // Every platform other than Android falls through to the fixed iOS link.
        if (DeviceInfo.Current.Platform == DevicePlatform.Android)
        {
            link = "https://play.google.com/store/apps/details?id=" + AppInfo.Current.PackageName;
        }
        else
        {
            link = "https://testflight.apple.com/join/TESTFLIGHT_CODE";
        }

        string ThongBao = mdlGlobals.MoLink(link);
        if (!string.IsNullOrEmpty(ThongBao))
        {
            await mdlGlobals.ThongBao(this, ThongBao, "OK");
        }
    }

    private async void btnWebsiteLienHe_Clicked(object sender, EventArgs e)
    {
        string ThongBao = mdlGlobals.MoLink("https://printshop.example");
        if (!string.IsNullOrEmpty(ThongBao))
        {
            await mdlGlobals.ThongBao(this, ThongBao, "OK");
        }
    }

    private async void btnEmail_Clicked(object sender, EventArgs e)
    {
        // When the device cannot compose email, the tap does nothing and shows no message.
        if (Email.Default.IsComposeSupported)
        {
            // The subject and body are localized placeholder prompts taken from DaNgonNgu.
            string subject = "[FB Live Printer] " + mdlGlobals.DaNgonNgu["NhapTieuDe"].ToString();
            string body = mdlGlobals.DaNgonNgu["NhapNoiDung"].ToString();
            string[] recipients = { "quanly@printshop.example", "owner@printshop.example" };

            var message = new EmailMessage
            {
                Subject = subject,
                Body = body,
                BodyFormat = EmailBodyFormat.PlainText,
                To = new List<string>(recipients),
            };

            await Email.Default.ComposeAsync(message);
        }
    }

    private void btnPhone_Clicked(object sender, EventArgs e)
    {
        // Devices without a dialer ignore the tap silently.
        if (PhoneDialer.Default.IsSupported)
        {
            PhoneDialer.Default.Open("+84900000000");
        }
    }

    /// <summary>
    /// This is also called from the update check. It awaits the popup, so the calling handler
    /// resumes only after the popup closes.
    /// </summary>
    public async Task DisplayPopupThem(clsUpdater NoiDungCapNhat)
    {
        PopupThongBaoCapNhat popupBase = new PopupThongBaoCapNhat(NoiDungCapNhat);

        await this.ShowPopupAsync(popupBase);
    }

    private void btnCapNhat_Clicked(object sender, EventArgs e)
    {
        // The member refresh runs in the background, while the app labels are refilled at once.
        CapNhatThongTinThanhVien();

        CapNhatThongTinUngDung();
    }

    private void lblThongTinUngDung_Tapped(object sender, TappedEventArgs e)
    {
        AppInfo.Current.ShowSettingsUI();
    }

    private void btnZalo_Clicked(object sender, EventArgs e)
    {
        // Unlike the other link handlers, this one and the next discard MoLink's returned message,
        // so any failure text is not shown.
        mdlGlobals.MoLink("https://zalo.me/0900000000");
    }

    private void lnkHuongDanSuDung_Tapped(object sender, TappedEventArgs e)
    {
        mdlGlobals.MoLink("https://youtube.com/playlist?list=PLAYLIST_ID");
    }
}
