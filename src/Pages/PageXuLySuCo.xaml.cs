/*
 * A maintenance page whose button handlers back up, restore and share the app's database file at
 * ServiceDatabase.dbPath, share the app log, leave debug mode and open a query page. Backups go to
 * a user-chosen location through the file saver, or to the server through an HTTP POST, and
 * restores copy a picked file or the server's latest backup over the live database and then end
 * the app. The constructor loads App.Token from preferences, and the online backup and online
 * restore handlers both send it. User-facing text comes from the mdlGlobals.DaNgonNgu lookup or
 * goes through mdlGlobals.ThongBaoOK.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.NghiepVu.CaiDat;
using FacebookLivePrinter.Services;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using CommunityToolkit.Maui.Storage;

namespace FacebookLivePrinter.Pages;

public partial class PageXuLySuCo : ContentPage
{
	public PageXuLySuCo()
	{
		InitializeComponent();
        // Reads the saved "token" preference into App.Token, so App.Token is null when none is
        // stored.
        App.Token = Preferences.Get("token", null); 
    }

    private async void btnBackup_Clicked(object sender, EventArgs e)
    {
        await this.SaveFile(default);
    }

    private async Task SaveFile(CancellationToken cancellationToken)
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            OperatingSystem.IsAndroidVersionAtLeast(33);
        }

        try
        {
            // Streams the live database file directly. If the file is missing or cannot be opened,
            // the exception goes to the catch below and appears as a toast.
            using var stream = File.OpenRead(ServiceDatabase.dbPath);

            // The name holds day, month, two-digit year, hour, minute and second, separated by
            // underscores, so backups made in different seconds get different names.
            var fileName = "backup_" + DateTime.Now.ToString("dd_MM_yy_HH_mm_ss") + ".db";

            var fileSaverResult = await FileSaver.Default.SaveAsync(fileName, stream, CancellationToken.None);

            // An unsuccessful result carries an Exception, and its message is appended to the
            // error toast.
            if (fileSaverResult.IsSuccessful)
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["SaoLuuThanhCong"].ToString(), ToastDuration.Short, 14).Show();
            }
            else
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["GapLoiHaiCham"].ToString() + " " + fileSaverResult.Exception.Message, ToastDuration.Short, 14).Show();
            }
        }
        catch (Exception ex)
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["GapLoiHaiCham"].ToString() + " " + ex.Message, ToastDuration.Short, 14).Show();
        }
    }

    private async void btnShareLog_Clicked(object sender, EventArgs e)
    {
        // Looks for the log only as Log.txt in the app data directory, and reports that it is
        // missing rather than opening an empty share sheet.
        var pathLog = Path.Combine(FileSystem.AppDataDirectory, "Log.txt");

        if(File.Exists(pathLog))
        {
            try
            {
                await Share.Default.RequestAsync(new ShareFileRequest
                {
                    Title = "Share file Log",
                    File = new ShareFile(pathLog)
                });
            }
            catch(Exception ex)
            {
                await DisplayAlertAsync("Lỗi", "Không thể chia sẻ file: " + ex.Message, "OK");
            }
        }
        else
        {
            await DisplayAlertAsync("Thông báo", "File Log không tồn tại", "OK");
        }
    }

    private async void btnBackupOnline_Clicked(object sender, EventArgs e)
    {
        string inFile = ServiceDatabase.dbPath;

        if (File.Exists(inFile))
        {
            // DateTime.Now.Ticks makes each upload name unique, and the name contains only
            // letters, digits and a dot, so it can go into the query string unescaped.
            var fileName = "DBMain" + DateTime.Now.Ticks.ToString() + ".db";

            var path = Path.Combine(FileSystem.CacheDirectory, fileName);

            // Copies the database into the cache directory, and the upload body is read from that
            // copy rather than from the live file.
            byte[] bytes = System.IO.File.ReadAllBytes(inFile);
            System.IO.File.WriteAllBytes(path, bytes);

            var client = new HttpClient();

            string pathServer = mdlGlobals.DiaChiApi + "UploadFileBackup?FileName=" + fileName + "&MaPhanMem=com.nornetro.fbliveprinter&PhienBan=" + AppInfo.VersionString+ "&NgonNgu=" +App.NgonNgu;

            client.BaseAddress = new Uri(pathServer);
            // The token header is added only when a token exists. Without a token, the request is
            // sent with no header.
            if (!string.IsNullOrEmpty(App.Token))
            {
                client.DefaultRequestHeaders.Add("token", App.Token);
            }

            HttpResponseMessage response;

            try
            {
                using (var content = new ByteArrayContent(File.ReadAllBytes(path)))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/x-sqlite3");

                    response = await client.PostAsync(pathServer, content);
                }
            }
            catch (Exception ex)
            {
                // A transport failure returns here, so the response checks below only run after a
                // request completed.
                await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
                return;
            }

            if (response.IsSuccessStatusCode == true)
            {
                string responseString = await response.Content.ReadAsStringAsync();

                await Toast.Make(mdlGlobals.DaNgonNgu["SaoLuuThanhCong"].ToString(), ToastDuration.Short, 14).Show();
            }
            else
            {
                try
                {
                    // The server's error body is parsed as clsKetQuaLoi. Invalid JSON throws, and
                    // an empty body yields null, which makes reading message throw. Both cases
                    // land in the catch and show the exception text.
                    clsKetQuaLoi KetQua = JsonConvert.DeserializeObject<clsKetQuaLoi>(await response.Content.ReadAsStringAsync());

                    await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", KetQua.message);
                }
                catch(Exception ex)
                {
                    await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
                }
            }
        }
    }

    private async void btnShareFileBackup_Clicked(object sender, EventArgs e)
    {
        // Shares the live database file itself, with no copy and no check that the file exists.
        await Share.Default.RequestAsync(new ShareFileRequest
        {
            Title = mdlGlobals.DaNgonNgu["ChonNoiShareFile"].ToString(),
            File = new ShareFile(ServiceDatabase.dbPath)
        });
    }

    private async void btnQuayLaiCheDoThuong_Clicked(object sender, EventArgs e)
    {
        // The setting is written to preferences under the same key before the app closes, so it
        // outlasts the exit below.
        App.CheDoDebug = false;

        Preferences.Set("CheDoDebug", App.CheDoDebug);

        await Task.Delay(500);

        // On iOS the process is ended with Environment.Exit, and on other platforms it goes
        // through Application.Current.Quit. The restore handlers use the same split.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            Environment.Exit(0);
        }
        else
        {
            Application.Current.Quit();
        }
    }



    private async void btnRestoreOffline_Clicked(object sender, EventArgs e)
    {
        // Each platform filters by its own scheme: UTType identifiers on iOS, MIME types on
        // Android, extensions on Windows and macOS, and any type on Tizen.
        var customFileType = new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.iOS, new[] { "public.database", "public.sqlite-database" , "public.data"  }}, // or general UTType values
                    { DevicePlatform.Android, new[] { "application/x-sqlite3",  "application/octet-stream" } },
                    { DevicePlatform.WinUI, new[] { ".db", ".sqlite", ".sqlite3" } },
                    { DevicePlatform.Tizen, new[] { "*/*" } },
                    { DevicePlatform.macOS, new[] { "sqlite", "db" } },
                });

        var options = new PickOptions
        {
            PickerTitle = mdlGlobals.DaNgonNgu["ChonFileDatabaseDePhucHoi"].ToString(),
            FileTypes = customFileType,
        };

        try
        {
            // A cancelled pick returns null, and then nothing happens. The outer catch covers
            // picker failures, and the inner one covers copy failures.
            var result = await FilePicker.Default.PickAsync(options);

            if (result != null)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(result.FullPath);

                    // Overwrites the live database with the picked file, with no check of its
                    // contents. After the message, the app closes, and the restored file is used
                    // on the next start.
                    fileInfo.CopyTo(ServiceDatabase.dbPath, true);

                    await mdlGlobals.ThongBaoOK(this, "PhucHoiDuLieuThanhCongTatMoLai", "");

                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        Environment.Exit(0);
                    }
                    else
                    {
                        Application.Current.Quit();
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

    private async void btnRestoreOnline_Clicked(object sender, EventArgs e)
    {
        var path = "LayThongTinFileBackupCuoi?" + "&MaPhanMem=com.nornetro.fbliveprinter&PhienBan=" + AppInfo.VersionString + "&NgonNgu=" + App.NgonNgu;

        // A null result shows nothing. A successful result with an empty ThongBao means the server
        // has no backup. Otherwise, ThongBao holds the clsBackupOnline JSON with the download Link
        // and the BackupLuc time.
        var KetQua = await mdlGlobals.ThucHienRequest(App.Token, path);

        if (KetQua != null)
        {
            if (KetQua.ThanhCong)
            {
                if (string.IsNullOrEmpty(KetQua.ThongBao))
                {
                    await mdlGlobals.ThongBaoOK(this, "KhongTimThayBanSaoLuuGanNhat", "");
                }
                else
                {
                    clsBackupOnline BackUpOnline = JsonConvert.DeserializeObject<clsBackupOnline>(KetQua.ThongBao);

                    if (BackUpOnline != null)
                    {
                        // The confirmation text ends with the backup time in dd/MM/yy HH:mm:ss
                        // format, and the download starts only if the user agrees.
                        if (await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["HoiPhucHoiDuLieu"].ToString() + BackUpOnline.BackupLuc.ToString("dd/MM/yy HH:mm:ss")))
                        {
                            using var httpClient = new HttpClient();

                            var fileName = "DBMain" + DateTime.Now.Ticks.ToString() + ".db";

                            string desFile = Path.Combine(FileSystem.CacheDirectory, fileName);

                            try
                            {
                                // EnsureSuccessStatusCode throws on a non-success status, so an
                                // HTTP error takes the same catch path as a network failure.
                                using (var sourceStream = await (await httpClient.GetAsync(BackUpOnline.Link)).EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
                                using (var fileStream = File.Create(desFile))
                                {
                                    sourceStream.CopyTo(fileStream);
                                }
                            }
                            catch(Exception ex)
                            {
                                // Deletes any partly written file. The File.Exists check below
                                // then fails, so the user also sees the not-found message after
                                // the error.
                                File.Delete(desFile);
                                await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
                            }
                            

                            if (File.Exists(desFile))
                            {
                                try
                                {
                                    FileInfo fileInfo = new FileInfo(desFile);

                                    // Only a download that finished is copied over the live
                                    // database, and after that the app closes like the offline
                                    // restore.
                                    fileInfo.CopyTo(ServiceDatabase.dbPath, true);

                                    await mdlGlobals.ThongBaoOK(this, "PhucHoiDuLieuThanhCongTatMoLai", "");

                                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                                    {
                                        Environment.Exit(0);
                                    }
                                    else
                                    {
                                        Application.Current.Quit();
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
                            }
                        }
                    }
                    else
                    {
                        // This branch is reached when ThongBao deserializes to null.
                        await mdlGlobals.ThongBaoOK(this, "BanSaoLuuTrong", "");
                    }
                }
                    
                
            }
            else
            {
                await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", KetQua.ThongBao);
            }
        }
    }

    private async void btnThucThiScript_Clicked(object sender, EventArgs e)
    {
        var page = new PageThucThiTruyVan();

        // Pushes the query page onto this page's navigation stack, so going back returns here.
        await this.Navigation.PushAsync(page);
    }
}
