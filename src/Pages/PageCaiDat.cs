/*
 * Settings page for a network receipt printer, automatic order closing and comment fetching, which
 * loads values from the static App settings and Preferences into its controls and writes them back
 * when a save button is pressed. The constructor fills every control through capNhat, and
 * OnAppearing refreshes the language radio each time the page is shown. Each save handler checks
 * its inputs first, then writes both Preferences and the matching App static so other code sees
 * the change at once. The test-print button saves the printer address, then sends a short ESC/POS
 * job over TCP to it.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.Messaging;
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages;

public partial class PageCaiDat : ContentPage
{
    readonly IMessenger _messenger;
    public PageCaiDat(IMessenger messenger)
    {
        InitializeComponent();
        // Called with null arguments so the three auto-close radios get their enabled state before
        // any saved values are loaded.
        swTuDongChot_Toggled(null, null);
        capNhat();
        _messenger = messenger;
    }

    protected override void OnAppearing()
    {
        // Any language code other than "vi" selects the English radio.
        if (App.NgonNgu == "vi")
        {
            rdoTiengViet.IsChecked = true;
        }
        else
        {
            rdoTiengAnh.IsChecked = true;
        }

        base.OnAppearing();
    }

    /// <summary>
    /// Reloads printer parameters through App.LoadThongSoMayIn and copies every stored setting into
    /// its control; it also refreshes the device IP label and the customer-label panel.
    /// </summary>
    private void capNhat()
    {
        App.LoadThongSoMayIn();
        txtIPMayIn.Text = App.IPMayIn;
        txtPortMayIn.Text = App.PortMayIn;

        swInKhiBamChot.IsToggled = App.InKhiChot;
        swNhapGhiChuKhiBamChot.IsToggled = App.NhapGhiChuKhiChot;
        swTuDongChot.IsToggled = App.TuDongChot;
        var kieuChotTuDong = App.KieuTuDongChot;
        chkBoDauKhiIn.IsChecked = App.BoDauKhiIn;
        chkInQRCodeFacebook.IsChecked = App.InQRCodeFacebook;
        txtCodePage.Text = App.CodePage.ToString();
        txtGhiChuRieng.Text = App.GhiChuRiengMauIn;
        rdoInChu.IsChecked = !App.InTheoAnh;
        rdoInAnh.IsChecked = App.InTheoAnh;
        pickerFont.SelectedItem = App.FontInAnh;
        txtMaxWidthInAnh.Text = App.MaxWidthImage.ToString();
        txtDelayInLienTuc.Text = App.DelayInLienTuc.ToString();
        txtGianCachHaiDong.Text = App.GianCachHaiDong.ToString();
        txtChieuCaoCatAnh.Text = App.ChieuCaoCatAnh.ToString();

        txtSoCommentMoiLanLay.Text = App.SoCommentMoiLanLay.ToString();
        txtDelayLayComment.Text = App.DelayLayComment.ToString();
        txtSoCommentNapToanBo.Text = App.SoCommentNapToanBo.ToString();
        // Modes 1, 2 and 3 each check one radio; any other stored value, such as 0, leaves the
        // radios as they were.
        switch (kieuChotTuDong)
        {
            case 1:
                rdoChotKhiBatMat.IsChecked = true;
                break;
            case 2:
                rdoChotKhiBatSDT.IsChecked = true;
                break;
            case 3:
                rdoChotKhiBatMaVaSDT.IsChecked = true;
                break;
        }
        // The product-code pattern defaults to empty, while the phone pattern has a built-in
        // default that is shown until the user saves another.
        txtRegexBatMa.Text = Preferences.Get("strRegexBatMa", "");

        txtRegexBatSDT.Text = Preferences.Get("strRegexBatSDT", @"(o|0|@)[981735]([0-9]|\s|-|\.|o){8,10}");
        GetIPAddressClicked();

        txtSoDongChenCuoi.Text = App.SoDongChenCuoiKhiIn.ToString();

        swGanNhanKhachHang.IsToggled = App.GanNhanKhachHangSauKhiChot;

        pickerNhanKhachHang.ItemsSource = App.lstNhanKhachHang;
        if (App.lstNhanKhachHang != null)
        {
            // A picker item is selected only when the stored id is positive and some item in
            // App.lstNhanKhachHang has that id; otherwise the picker keeps no selection.
            if (App.IdNhanKhachHang > 0)
            {
                var nhanKhachHang = App.lstNhanKhachHang.FirstOrDefault(x => x.id == App.IdNhanKhachHang);
                if (nhanKhachHang != null)
                {
                    pickerNhanKhachHang.SelectedItem = nhanKhachHang;
                }
            }
        }

        // Called directly so the label panel's visibility matches the switch after loading.
        swGanNhanKhachHang_Toggled(null,null);
    }

    private void swGanNhanKhachHang_Toggled(object sender, ToggledEventArgs e)
    {
        pnlNhanKhachHang.IsVisible = swGanNhanKhachHang.IsToggled;
    }

    /// <summary>
    /// Collects the first IPv4 address of each network interface that is up and is not loopback, so
    /// the user can see which local network the printer must share.
    /// </summary>
    private void GetIPAddressClicked()
    {
        List<IPAddress> addresses = new();
        try
        {
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces()
                .Where((n) => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up))
            {
                var unicastAddress = networkInterface.GetIPProperties().UnicastAddresses.FirstOrDefault((u) => u.Address.AddressFamily == AddressFamily.InterNetwork);
                if (unicastAddress != null)
                {
                    addresses.Add(unicastAddress.Address);
                }
            }

            return;
        }
        catch (Exception)
        {
            lblDiaChiIPThietBi.Text = mdlGlobals.DaNgonNgu["KhongLayDuocDiaChiIPThietBi"].ToString();
        }
        finally
        {

            string stringOfIPs = string.Join(" | ", addresses.Select((x) => x.ToString()).ToArray());
            lblDiaChiIPThietBi.Text = stringOfIPs;
        }
    }

    private async void btnInThuClick_Clicked(object sender, EventArgs ex)
    {
        if (string.IsNullOrEmpty(txtIPMayIn.Text))
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapIPMayIn");
            return;
        }
        // The literal "192.168.x.x" is treated like an empty address.
        if (txtIPMayIn.Text == "192.168.x.x")
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapIPMayIn");
            return;
        }
        if (string.IsNullOrEmpty(txtPortMayIn.Text))
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapPortMayIn");
            return;
        }

        // The address and port are saved before the print attempt, so they persist even if the
        // printer cannot be reached.
        LuuIPVaPortMayIn();


        var networkPrinterIP = txtIPMayIn.Text;
        int networkPrinterPort = 9100;
        try
        {
            // If the port text is not an integer, the port stays 9100 and the box is reset to show
            // it.
            networkPrinterPort = int.Parse(txtPortMayIn.Text);
        }
        catch
        {
            txtPortMayIn.Text = "9100";
        }

        var networkPrinter = new ImmediateNetworkPrinter(new ImmediateNetworkPrinterSettings()
        {
            ConnectionString = $"{networkPrinterIP}:{networkPrinterPort}",
            PrinterName = "TestPrinter",
        });

        string strInMauInThu = mdlGlobals.DaNgonNgu["XinChaoMauInThu"].ToString() + AppInfo.Current.Name + "."; 
        // With accent removal on, diacritics are stripped; otherwise the text is converted with
        // ConvertUnicodeToTCVN3 only for code pages 30, 31 and 52, and sent unchanged for any
        // other.
        if (App.BoDauKhiIn)
        {
            strInMauInThu = clsDungChung.RemoveVietnameseSigns(strInMauInThu);
        }
        else
        {
            if (App.CodePage == 30 || App.CodePage == 31 || App.CodePage == 52)
            {
                strInMauInThu = clsDungChung.ConvertUnicodeToTCVN3(strInMauInThu);
            }
        }

        var e = new EPSON();
        // A printer that cannot be reached is reported, and nothing more is done.
        try
        {
        // The job centers the text, selects the stored code page by casting App.CodePage to the
        // library's CodePage enum, prints in double height and width, feeds four blank lines, then
        // cuts.
        await networkPrinter.WriteAsync(ByteSplicer.Combine(
            e.CenterAlign(),
            e.CodePage((CodePage)Enum.ToObject(typeof(CodePage), App.CodePage)),
            e.SetStyles(PrintStyle.DoubleHeight | PrintStyle.DoubleWidth),
            e.PrintLine(strInMauInThu),
            e.PrintLine(""),
            e.PrintLine(""),
            e.PrintLine(""),
            e.PrintLine(""),
            e.FullCut()
            )
        );
        }
        catch (Exception loi)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", loi.Message);
            return;
        }
        // Reached only after WriteAsync completes without an exception.
        await Toast.Make(mdlGlobals.DaNgonNgu["DaInMauInThuToiMayIn"].ToString() + txtIPMayIn.Text).Show();
    }


    private async void btnLuuCauHinhIn_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(txtIPMayIn.Text))
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapIPMayIn");
            return;
        }

        if (string.IsNullOrEmpty(txtPortMayIn.Text))
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapPortMayIn");
            return;
        }

        LuuIPVaPortMayIn();
        await Toast.Make(mdlGlobals.DaNgonNgu["DaLuuCauHinhMayIn"].ToString()).Show();

    }

    /// <summary>
    /// Writes Preferences and the App statics together so the saved values survive a restart and
    /// are visible to the rest of the app without reloading.
    /// </summary>
    private void LuuIPVaPortMayIn()
    {
        Preferences.Set("strIPMayIn", txtIPMayIn.Text);
        Preferences.Set("strPortMayIn", txtPortMayIn.Text);
        App.IPMayIn = txtIPMayIn.Text;
        App.PortMayIn = txtPortMayIn.Text;
    }

    private async void btnHuongDanIn_Clicked(object sender, EventArgs e)
    {
        try
        {
            Uri uri = new Uri("https://video.example/huong-dan-in");
            await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
        catch (Exception ex)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
        }
    }

    private void swTuDongChot_Toggled(object sender, ToggledEventArgs e)
    {
        // On iOS the radios are never disabled here; elsewhere they follow the auto-close switch.
        if (DeviceInfo.Current.Platform != DevicePlatform.iOS)
        {
            rdoChotKhiBatMat.IsEnabled = swTuDongChot.IsToggled;
            rdoChotKhiBatSDT.IsEnabled = swTuDongChot.IsToggled;
            rdoChotKhiBatMaVaSDT.IsEnabled = swTuDongChot.IsToggled;
        }
    }

    private async void btnLuuCauHinhChot_Clicked(object sender, EventArgs e)
    {
        // The patterns are checked only when auto-close is on: modes 2 and 3 need the phone
        // pattern, modes 1 and 3 need the product-code pattern.
        if (swTuDongChot.IsToggled)
        {
            if (rdoChotKhiBatSDT.IsChecked || rdoChotKhiBatMaVaSDT.IsChecked)
            {
                if (string.IsNullOrEmpty(txtRegexBatSDT.Text))
                {
                    await mdlGlobals.ThongBaoOK(this, "VuiLongNhapRegexBatSDT");
                    return;
                }
            }
            if (rdoChotKhiBatMat.IsChecked || rdoChotKhiBatMaVaSDT.IsChecked)
            {
                if (string.IsNullOrEmpty(txtRegexBatMa.Text))
                {
                    await mdlGlobals.ThongBaoOK(this, "VuiLongNhapRegexBatMaHang");
                    return;
                }
            }
        }
        Preferences.Set("isInKhiChot", swInKhiBamChot.IsToggled);
        App.InKhiChot = swInKhiBamChot.IsToggled;

        Preferences.Set("NhapGhiChuKhiChot", swNhapGhiChuKhiBamChot.IsToggled);
        App.NhapGhiChuKhiChot = swNhapGhiChuKhiBamChot.IsToggled;

        Preferences.Set("isChotTuDong", swTuDongChot.IsToggled);
        App.TuDongChot = swTuDongChot.IsToggled;
        // With no radio checked the mode is saved as 0.
        if (rdoChotKhiBatMat.IsChecked)
        {
            Preferences.Set("intKieuChotTuDong", 1);
        }
        else if (rdoChotKhiBatSDT.IsChecked)
        {
            Preferences.Set("intKieuChotTuDong", 2);
        }
        else if (rdoChotKhiBatMaVaSDT.IsChecked)
        {
            Preferences.Set("intKieuChotTuDong", 3);
        }
        else
        {
            Preferences.Set("intKieuChotTuDong", 0);
        }
        // Read straight back from Preferences just after it was set, so the default of 1 takes
        // effect only if the value above was not stored.
        App.KieuTuDongChot = Preferences.Get("intKieuChotTuDong", 1);

        Preferences.Set("strRegexBatMa", txtRegexBatMa.Text);
        Preferences.Set("strRegexBatSDT", txtRegexBatSDT.Text);

        // A non-empty string from CapNhatRegex is shown as an error, but saving continues past it.
        var strChuoi = App.CapNhatRegex();
        if(!string.IsNullOrEmpty(strChuoi))
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", strChuoi);
        }

        Preferences.Set("GanNhanKhachHangSauKhiChot", swGanNhanKhachHang.IsToggled);
        App.GanNhanKhachHangSauKhiChot = swGanNhanKhachHang.IsToggled;
        if (swGanNhanKhachHang.IsToggled)
        {
            clsNhanKhachHang nhanKhachHang = pickerNhanKhachHang.SelectedItem as clsNhanKhachHang;
            // Returning here skips storing the label id and the success toast, though every
            // setting above has already been saved.
            if (nhanKhachHang == null)
            {
                await mdlGlobals.ThongBaoOK(this, "VuiLongChonNhanKhachHang");
                return;
            }
            App.IdNhanKhachHang = nhanKhachHang.id;
        }
        else
        {
            // Zero marks no label; capNhat then selects nothing in the picker.
            App.IdNhanKhachHang = 0;
        }
        Preferences.Set("idNhanKhachHang", App.IdNhanKhachHang);

        await Toast.Make(mdlGlobals.DaNgonNgu["DaLuuCauHinhChotDon"].ToString()).Show();

    }

    private void btnQuanLyDinhDangIn_Clicked(object sender, EventArgs e)
    {
        // The push is not awaited, so the handler returns before the new page has been shown.
        Navigation.PushAsync(new PageQuanLyDinhDangIn());
    }
}
