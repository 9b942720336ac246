using FacebookLivePrinter.Pages.ThemSuaXoa.NhanKhachHang;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text.Json;
using FacebookLivePrinter.Services;
using Microsoft.AppCenter.Crashes;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.Firebase.CloudMessaging;
using Application = Microsoft.Maui.Controls.Application;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.ApplicationModel;


#if ANDROID
#endif


namespace FacebookLivePrinter.Models
{
    public enum E_MA_KETQUA_SIGNALR
    {
        KETNOI_THANHCONG = 1,
        LIVESTREAM_KETTHUC = 2,
        GAP_LOI_KHI_NHAN_DULIEU = 3,
        CHAT = 4,
        PROCCESS_ID = 5,
        GAP_LOI_RATELIMIT = 6,
        GAP_LOI_USEROFFLINE = 7,
        GAP_LOI_KHAC = 8,

    }

}
