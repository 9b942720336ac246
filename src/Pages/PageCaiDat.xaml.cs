/*
 * Code-behind for the settings page, where each button or radio handler reads its input controls
 * and acts on its own. Print and comment-loading settings are written both to Preferences and to
 * the static App fields that the rest of the app reads, so a new value takes effect without a
 * restart. The database file at ServiceDatabase.dbPath is shared by every backup path: local
 * export, sharing, upload to the API, and restore from a picked file or a downloaded backup. Each
 * restore copies over that file and then ends the process. The language handlers switch
 * CurrentCulture straight away, but keep the choice only when the apply button stores it.
 */
using System.Globalization;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.Messaging;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.NghiepVu.CaiDat;
using CommunityToolkit.Maui.Storage;
using FacebookLivePrinter.Services;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Threading;

namespace FacebookLivePrinter.Pages;

public partial class PageCaiDat : ContentPage
{
    /// <summary>
    /// Saves the print settings. Each numeric field has its own try block, so a value that fails to
    /// parse shows an error and the method moves on to the next field. A negative value instead
    /// returns at once, leaving every later field and the checkbox, font and mode settings unsaved.
    /// Fields above the failing one stay saved.
    /// </summary>
    private async void btnLuuCauHinhInAn_Clicked(object sender, EventArgs e)
	{
        //Kiểm tra ô nhập số dòng đếm ngược
        try
        {
            // int.Parse throws on empty or non-numeric text such as "abc" or "", and the catch
            // below turns that into a message. Zero is accepted because only values below 0 are
            // rejected.
            int SoDongChenCuoi = int.Parse(txtSoDongChenCuoi.Text);
            if (SoDongChenCuoi < 0)
            {
                await mdlGlobals.ThongBaoOK(this, "SoDongChenCuoiPhaiLonHon0", "");
                return;
            };
            Preferences.Set("intSoDongChenCuoi", SoDongChenCuoi);
            // The value is read back straight after being set, so the default of 4 is used only if
            // the set did not persist. The same set-then-get pattern repeats for each field below.
            App.SoDongChenCuoiKhiIn = Preferences.Get("intSoDongChenCuoi", 4);
        }
        catch (Exception ex)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
        }

        //Kiểm tra ô nhập font Code Page
        try
        {
            int iCodePage = int.Parse(txtCodePage.Text);
            if (iCodePage < 0)
            {
                await mdlGlobals.ThongBaoOK(this, "CodePagePhaiLonHon0", "");
                return;
            };
            Preferences.Set("intCodePage", iCodePage);
            // Zero passes the check here, so a code page of 0 is stored as given.
            App.CodePage = Preferences.Get("intCodePage", 0);
        }
        catch (Exception ex)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
        }

        //Kiểm tra ô nhập độ rộng ảnh
        try
        {
            int MaxWidthImage = int.Parse(txtMaxWidthInAnh.Text);
            if (MaxWidthImage < 0)
            {
                await mdlGlobals.ThongBaoOK(this, "ChieuRongAnhInAnhPhaiLonHon0", "");
                return;
            };
            Preferences.Set("MaxWidthImage", MaxWidthImage);
            App.MaxWidthImage = Preferences.Get("MaxWidthImage", 550);
        }
        catch (Exception ex)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
        }

        //Kiểm tra ô nhập Giãn cách in
        try
        {
            int DelayInLienTuc = int.Parse(txtDelayInLienTuc.Text);
            if (DelayInLienTuc < 0)
            {
                await mdlGlobals.ThongBaoOK(this, "GiaTriPhaiLonHon0", "");
                return;
            };
            Preferences.Set("DelayInLienTuc", DelayInLienTuc);
            App.DelayInLienTuc = Preferences.Get("DelayInLienTuc", 100);
        }
        catch (Exception ex)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
        }

        //Kiểm tra ô nhập giãn cách 2 dòng
        try
        {
            int GianCachHaiDong = int.Parse(txtGianCachHaiDong.Text);
            if (GianCachHaiDong < 0)
            {
                await mdlGlobals.ThongBaoOK(this, "GiaTriPhaiLonHon0", "");
                return;
            };
            Preferences.Set("GianCachHaiDong", GianCachHaiDong);
            App.GianCachHaiDong = Preferences.Get("GianCachHaiDong", 10);
        }
        catch (Exception ex)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
        }

        //Kiểm tra ô nhập Chiều cao cắt 1 ảnh
        try
        {
            int ChieuCaoCatAnh = int.Parse(txtChieuCaoCatAnh.Text);
            if (ChieuCaoCatAnh < 0)
            {
                await mdlGlobals.ThongBaoOK(this, "GiaTriPhaiLonHon0", "");
                return;
            };
            Preferences.Set("ChieuCaoCatAnh", ChieuCaoCatAnh);
            App.ChieuCaoCatAnh = Preferences.Get("ChieuCaoCatAnh", 1024);
        }
        catch (Exception ex)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
        }

        // These checkbox, note, font and mode settings are written after all numeric checks, so an
        // early return on a negative number skips them too.
        Preferences.Set("isBoDauKhiIn", chkBoDauKhiIn.IsChecked);
        Preferences.Set("InQRCodeFacebook", chkInQRCodeFacebook.IsChecked);

        App.BoDauKhiIn = chkBoDauKhiIn.IsChecked;
        App.InQRCodeFacebook = chkInQRCodeFacebook.IsChecked;
        Preferences.Set("strGhiChuRiengMauIn", txtGhiChuRieng.Text);
        App.GhiChuRiengMauIn = txtGhiChuRieng.Text;
        // SelectedItem is cast to string. When no font is selected the cast gives null, and null
        // is what gets stored.
        App.FontInAnh = (string)pickerFont.SelectedItem;
        Preferences.Set("FontInAnh", App.FontInAnh);
        // Only the image radio is stored. Text mode is taken as its negation, which matches how
        // rdoInChu_CheckedChanged toggles the panels.
        App.InTheoAnh = rdoInAnh.IsChecked;        
        Preferences.Set("InTheoAnh", App.InTheoAnh);

        await Toast.Make(mdlGlobals.DaNgonNgu["DaLuuCauHinhInPhieu"].ToString()).Show();
    }

    /// <summary>
    /// Hands the live database file straight to the system share sheet, with no copy made first.
    /// </summary>
    private async void btnXuatDatabaseVaShare_Clicked(object sender, EventArgs e)
    {
        var request = new ShareFileRequest
        {
            Title = mdlGlobals.DaNgonNgu["ChonNoiShareFile"].ToString(),
            File = new ShareFile(ServiceDatabase.dbPath)
        };

        await Share.Default.RequestAsync(request);
    }

    private async void btnXuatDatabase_Clicked(object sender, EventArgs e)
    {
        // A fresh default token is passed, and it can never be cancelled.
        await SaveFile(new System.Threading.CancellationToken());
    }

    /// <summary>
    /// Opens the database read-only and streams it to a location the user picks through FileSaver.
    /// The suggested name is "backup_" plus day_month_two-digit-year_hour_minute_second and ".db".
    /// Both a failed save result and a thrown exception end in a toast instead of a dialog.
    /// </summary>
    async Task SaveFile(CancellationToken cancellationToken)
    {
        try
        {
            // The using declaration keeps the read stream open until the method ends, which covers
            // the whole await of the save dialog.
            using var stream = File.OpenRead(ServiceDatabase.dbPath);
            var fileName = "backup_" + DateTime.Now.ToString("dd_MM_yy_HH_mm_ss") + ".db";
            var fileSaverResult = await FileSaver.Default.SaveAsync(fileName, stream, System.Threading.CancellationToken.None);
            if (fileSaverResult.IsSuccessful)
            {                
                await Toast.Make(mdlGlobals.DaNgonNgu["SaoLuuThanhCong"].ToString()).Show();
            }
            else
            {
                // On an unsuccessful save, the message comes from the exception carried in the
                // result.
                await Toast.Make(mdlGlobals.DaNgonNgu["GapLoiHaiCham"].ToString() + " " + fileSaverResult.Exception.Message).Show();
            }

        }
        catch (Exception ex)
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["GapLoiHaiCham"].ToString() + " " + ex.Message).Show();
        }
    }

    /// <summary>
    /// Restores the database from a file the user picks. Accepted types are listed per platform:
    /// uniform type identifiers on iOS, MIME types on Android, extensions on WinUI and macOS, and a
    /// wildcard on Tizen.
    /// </summary>
    private async void btnPhucHoiDatabase_Clicked(object sender, EventArgs e)
    {
        var dictionaryFiles = new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                {DevicePlatform.iOS, new []  {"public.database" ,"public.sqlite-database","public.data"} },
                {DevicePlatform.Android, new []  {"application/x-sqlite3", "application/octet-stream"} },
                {DevicePlatform.WinUI, new []  {".db", ".sqlite", ".sqlite3"} },
                {DevicePlatform.Tizen, new []  {"*/*"} },
                {DevicePlatform.macOS, new []  {"sqlite", "db"} },
        };

        var fileType = new FilePickerFileType(dictionaryFiles);

        PickOptions options = new()
        {
            PickerTitle = mdlGlobals.DaNgonNgu["ChonFileDatabaseDePhucHoi"].ToString(),
            FileTypes = fileType
        };

        try
        {
            var result = await FilePicker.Default.PickAsync(options);
            // A null result means the picker was dismissed, and then nothing happens.
            if (result != null)
            {
                try
                {
                    FileInfo fi = new FileInfo(result.FullPath);
                    // Overwrites the live database file. The process is then ended so that nothing
                    // keeps using the replaced file.
                    fi.CopyTo(ServiceDatabase.dbPath, true);

                    await mdlGlobals.ThongBaoOK(this, "PhucHoiDuLieuThanhCongTatMoLai", "");

                    // iOS ends the process with Environment.Exit. Other platforms go through
                    // Application.Quit.
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        System.Environment.Exit(0);
                    }
                    else
                    {
                        Microsoft.Maui.Controls.Application.Current.Quit();
                    }
                }
                catch (Exception ex)
                {
                    await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
                }

            }
        }
        catch (Exception ex)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
        }
    }

    /// <summary>
    /// Uploads a copy of the database to the backup API. When the database file does not exist, the
    /// method does nothing and shows no message.
    /// </summary>
    private async void btnSaoLuu_Clicked(object sender, EventArgs e)
    {

        var FileName = ServiceDatabase.dbPath;
        if (File.Exists(FileName))
        {
            // Sends a message through _messenger announcing that a backup is running, with the
            // flag set to true, before any work starts.
            _messenger.Send(new MessageData(mdlGlobals.DaNgonNgu["QuaTrinhSaoLuuDangChay"].ToString(), true));

            // The copy name uses DateTime.Now.Ticks, so each run gets its own file in the cache
            // directory, for example "DBMain" followed by an 18-digit tick count and ".db". The
            // same name goes into the query string.
            string FileNameNew = "DBMain" + DateTime.Now.Ticks + ".db";
            string FullPatch = Path.Combine(FileSystem.CacheDirectory, FileNameNew);

            try
            {
                // The database is copied byte for byte to the cache file, and that copy is what
                // gets read and uploaded.
                byte[] ArrFile = System.IO.File.ReadAllBytes(FileName);
                System.IO.File.WriteAllBytes(FullPatch, ArrFile);

                HttpClient client = new HttpClient();
                // The query string carries the file name, software code, app version and language
                // code.
                var Url = mdlGlobals.DiaChiApi + "UploadFileBackup?FileName=" + FileNameNew + "&MaPhanMem=" + App.MaPhanMem + "&PhienBan=" + AppInfo.VersionString + "&NgonNgu=" + App.NgonNgu;
                client.BaseAddress = new Uri(Url);
                // The token header is added only when a token is set, so the upload can go out
                // without it.
                if (!string.IsNullOrEmpty(App.Token))
                    client.DefaultRequestHeaders.Add("token", App.Token);

                HttpResponseMessage res;
                // The body is the whole file as raw bytes, labelled application/x-sqlite3.
                using (var noiDung = new ByteArrayContent(System.IO.File.ReadAllBytes(FullPatch)) { Headers = { ContentType = new MediaTypeHeaderValue("application/x-sqlite3") } })
                {
                    // The upload is awaited so the UI thread stays free; failures are reported by the
                    // catch below.
                    res = await client.PostAsync(Url, noiDung);
                }

                if (res.IsSuccessStatusCode)
                {
                    // The success body is read but not used. Only the toast follows.
                    string sRes = res.Content.ReadAsStringAsync().Result;

                    await Toast.Make(mdlGlobals.DaNgonNgu["SaoLuuThanhCong"].ToString()).Show();
                }
                else
                {
                    try
                    {
                        // A failed response is expected to hold JSON that maps to clsKetQuaLoi. If
                        // that JSON does not deserialize, or gives null, the inner catch shows the
                        // exception text instead.
                        var content = res.Content.ReadAsStringAsync().Result;
                        clsKetQuaLoi result = JsonConvert.DeserializeObject<clsKetQuaLoi>(content);
                        await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", result.message);
                    }
                    catch (Exception ex)
                    {
                        await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
            }
        }
    }

    private async void btnShareLog_Clicked(object sender, EventArgs e)
    {
        var FileName = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "Log.txt");

        if (File.Exists(FileName))
        {
            try
            {
                var request = new ShareFileRequest
                {
                    Title = "Share file Log",
                    File = new ShareFile(FileName)
                };

                await Share.Default.RequestAsync(request);

            }
            catch (Exception ex)
            {
                await DisplayAlertAsync("Lỗi", "Không thể chia sẻ file: " + ex.Message, "OK");
            }
        }
        else
        {            
            await DisplayAlertAsync("Thông báo", "File Log không tồn tại", "OK");
        }
    }

    /// <summary>
    /// Restores the most recent online backup. The API describes it, the user confirms its
    /// timestamp, the file is downloaded into the cache directory, copied over the live database,
    /// and the app closes.
    /// </summary>
    private async void btnPhucHoi_Clicked(object sender, EventArgs e)
    {
        // The action string starts its query with "?&", so the first parameter is empty.
        var Action = "LayThongTinFileBackupCuoi?" +
                    "&MaPhanMem=" + App.MaPhanMem +
                    "&PhienBan=" + AppInfo.VersionString +
                    "&NgonNgu=" + App.NgonNgu;

        // A null result shows nothing. A result that is not successful shows its ThongBao as the
        // error text.
        var result = await mdlGlobals.ThucHienRequest(App.Token, Action, null);
        if (result != null && result.ThanhCong)
        {
            // On success, ThongBao holds the backup description as JSON. An empty value means the
            // server has no backup.
            if (string.IsNullOrEmpty(result.ThongBao))
            {
                await mdlGlobals.ThongBaoOK(this, "KhongTimThayBanSaoLuuGanNhat", "");
                return;
            }

            var BackUpOnline = JsonConvert.DeserializeObject<clsBackupOnline>(result.ThongBao);

            if (BackUpOnline != null)
            {
                // The question shows the backup time as dd/MM/yy HH:mm:ss. The restore goes on
                // only when the dialog returns true.
                var cancel = await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["HoiPhucHoiDuLieu"].ToString() + BackUpOnline.BackupLuc.ToString("dd/MM/yy HH:mm:ss"));
                if (cancel)
                {
                    var LinkTaiDatabase = BackUpOnline.Link;
                    string FileNameNew = "DBMain" + DateTime.Now.Ticks + ".db";
                    string desFile = Path.Combine(FileSystem.CacheDirectory, FileNameNew);

                    try
                    {
                        HttpClient _client = new HttpClient();
                        var resDownload = await _client.GetAsync(LinkTaiDatabase);
                        // A non-success download status writes no file. Execution then reaches the
                        // File.Exists check below and reports that no downloaded backup was found.
                        if (resDownload.IsSuccessStatusCode)
                        {
                            using (Stream streamToReadFrom = await resDownload.Content.ReadAsStreamAsync())
                            {
                                using (FileStream streamToWriteTo = File.Create(desFile))
                                {
                                    // The synchronous CopyTo writes the whole response stream to
                                    // the cache file before both streams are disposed.
                                    streamToReadFrom.CopyTo(streamToWriteTo);
                                }
                            };
                        }
                    }
                    catch (Exception ex)
                    {
                        await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
                        return;
                    }

                    if (File.Exists(desFile))
                    {
                        try
                        {
                            FileInfo fi = new FileInfo(desFile);
                            // The downloaded file replaces the live database in the same way as
                            // the file-picker restore, and the process then ends.
                            fi.CopyTo(ServiceDatabase.dbPath, true);
                            await mdlGlobals.ThongBaoOK(this, "PhucHoiDuLieuThanhCongTatMoLai", "");

                            if (DeviceInfo.Platform == DevicePlatform.iOS)
                            {
                                System.Environment.Exit(0);
                            }
                            else
                            {
                                Microsoft.Maui.Controls.Application.Current.Quit();
                            }
                        }
                        catch (Exception ex)
                        {
                            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
                        }
                    }
                    else
                    {
                        await mdlGlobals.ThongBaoOK(this, "KhongTimThayBanSaoLuuDaTaiXuong", "");
                        return;
                    }
                }
            }
            else
            {
                // Reached when the JSON in ThongBao deserializes to null.
                await mdlGlobals.ThongBaoOK(this, "BanSaoLuuTrong", "");
                return;
            }

        }
        else if (result != null)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", result.ThongBao);
            return;
        }
    }

    /// <summary>
    /// Stores the current culture name, for example "en-US" or "vi-VN" as set by ThayDoiNgonNgu,
    /// then ends the process after the notice is dismissed.
    /// </summary>
    private async void btnApDungNgonNgu_Clicked(object sender, EventArgs e)
    {
        Preferences.Set("NgonNguQuocGia", CultureInfo.CurrentCulture.Name);
        await DisplayAlertAsync(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), mdlGlobals.DaNgonNgu["ThongBaoApDungNgonNguMoi"].ToString(), "OK");

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            System.Environment.Exit(0);
        }
        else
        {
			Microsoft.Maui.Controls.Application.Current.Quit();
        }
    }

    /// <summary>
    /// Runs on a radio change. The English radio selects en-US, and any other state selects vi-VN.
    /// The localized string source is switched to the same culture, so later DaNgonNgu lookups on
    /// this run use it. App.NgonNgu gets the two-letter code, "en" or "vi", which the backup
    /// requests send as NgonNgu. None of this is persisted until btnApDungNgonNgu_Clicked runs.
    /// </summary>
    private void ThayDoiNgonNgu(object sender, CheckedChangedEventArgs e)
    {
        if (rdoTiengAnh.IsChecked)
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
        }
        else
        {
            CultureInfo.CurrentCulture = new CultureInfo("vi-VN");
        }

        mdlGlobals.DaNgonNgu.SetCulture(CultureInfo.CurrentCulture);
        App.NgonNgu = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
    }

    private void lblLayIP_Tapped(object sender, TappedEventArgs e)
    {
        GetIPAddressClicked();
    }

    private void rdoInChu_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // The two panels are always in opposite enabled states, driven by the text radio alone.
        pnlInChu.IsEnabled = rdoInChu.IsChecked;  
        pnlInAnh.IsEnabled = !rdoInChu.IsChecked;        
    }

    /// <summary>
    /// Validates all three comment-loading fields before writing anything, so a single bad field
    /// saves none of them. TryParse rejects empty or non-numeric text without throwing. Both counts
    /// must be at least 1, while the delay may be 0: "0" is refused for a count but accepted as a
    /// delay.
    /// </summary>
    private async void btnLuuCauHinhLayBinhLuan_Clicked(object sender, EventArgs e)
    {
        //Kiểm tra ô nhập Số comment nạp toàn bộ
        if (!int.TryParse(txtSoCommentNapToanBo.Text, out int iSoCommentNap) || iSoCommentNap <= 0)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", mdlGlobals.DaNgonNgu["SoBinhLuanNapToanBoPhaiLonHon0"].ToString());
            return;
        }

        //Kiểm tra ô nhập Số comment mỗi lần lấy
        if (!int.TryParse(txtSoCommentMoiLanLay.Text, out int iSoCommentMoi) || iSoCommentMoi <= 0)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", mdlGlobals.DaNgonNgu["SoBinhLuanPhaiLonHon0"].ToString());
            return;
        }

        //Kiểm tra ô nhập Delay lấy comment
        if (!int.TryParse(txtDelayLayComment.Text, out int iDelay) || iDelay < 0)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", mdlGlobals.DaNgonNgu["KhoangNghiPhaiKhongAm"].ToString());
            return;
        }

        //// Cập nhật giá trị
        App.SoCommentNapToanBo = iSoCommentNap;
        Preferences.Set("SoCommentNapToanBo", iSoCommentNap);
        App.SoCommentMoiLanLay = iSoCommentMoi;
        Preferences.Set("SoCommentMoiLanLay", iSoCommentMoi);
        App.DelayLayComment = iDelay;        
        Preferences.Set("DelayLayComment", iDelay);


        //Hiển thị thông báo
        await Toast.Make(mdlGlobals.DaNgonNgu["DaLuuCauHinhLayBinhLuan"].ToString()).Show();
    }

    private void lblLayIPMayIn_Tapped(object sender, TappedEventArgs e)
    {
        mdlGlobals.MoLink("https://youtu.be/-8rptThYgyE");
    }

    /// <summary>
    /// After the user confirms, the debug flag is stored in Preferences and the process is ended.
    /// The short delay and the toast run before Quit or Exit.
    /// </summary>
    private async void btnMoCheDoDebug_Clicked(object sender, EventArgs e)
    {
        var cancel = await mdlGlobals.ThongBaoCauHoi(this, "Chạy phần mềm với chế độ debug");
        if (cancel)
        {
            App.CheDoDebug = true;
            Preferences.Set("CheDoDebug", App.CheDoDebug);
            await Task.Delay(500);
            await Toast.Make("Phần mềm sẽ khởi động lại trong chế độ debug").Show();
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                System.Environment.Exit(0);
            }
            else
            {
                Microsoft.Maui.Controls.Application.Current.Quit();
            }
        }
    }

    /// <summary>
    /// Opens the query page only after the user agrees to the warning.
    /// </summary>
    private async void btnThucThiTruyVan_Clicked(object sender, EventArgs e)
    {
        var ThucThi = await mdlGlobals.ThongBaoCauHoi(this,"Chỉ dùng chức năng này khi có yêu cầu của hỗ trợ viên. Bạn có muốn tiếp tục?");
        if (ThucThi)
        {
            PageThucThiTruyVan myPage = new PageThucThiTruyVan();
            await Navigation.PushAsync(myPage);
        }
    }

    /// <summary>
    /// Reports the database file size. The byte count is divided by 1024 twice, so 5,242,880 bytes
    /// shows as "5.00 MB". The raw count is formatted with N0 group separators from the current
    /// culture.
    /// </summary>
    private async void btnKiemTraDungLuongDuLieu_Clicked(object sender, EventArgs e)
    {
        try
        {
            string fullPath = ServiceDatabase.dbPath;

            if (!System.IO.File.Exists(fullPath))
            {
                await DisplayAlertAsync("Lỗi", "File database không tồn tại!", "OK");
                return;
            }

            System.IO.FileInfo fi = new System.IO.FileInfo(fullPath);
            long bytes = fi.Length;
            double mb = bytes / 1024.0 / 1024.0;

            await DisplayAlertAsync(
                "Database size",
                $"File: {fi.Name}\n" +
                $"Size: {mb:F2} MB\n" +
                $"({bytes:N0} bytes).",
                "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Lỗi", "Không thể đọc file: " + ex.Message, "OK");
        }
    }

    private async void btnSuaLoiDuLieu_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new PageSuaLoiDuLieu());
    }

    private async void btnThuGonDatabase_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Calls ThuGonDungLuong on App.dt synchronously on the UI thread. Any exception it
            // throws is shown through the shared error dialog.
            App.dt.ThuGonDungLuong();
            await mdlGlobals.ThongBaoOK(this, "DaThuGonDuLieu", "");
        }
        catch (Exception ex)
        {
            await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
        }
    }
}
