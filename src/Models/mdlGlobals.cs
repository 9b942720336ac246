/*
 * Static helpers shared across pages. A single HTTP path to the account service turns each outcome
 * into a clsKetQua, and a reflection-based converter turns lists into DataTables. Alert dialogs
 * take their text from the DaNgonNgu resource manager, and there is a browser launcher.
 * BoSungDinhDangIn fills in missing print-format rows in App.dt before loading them all into
 * App.lstDinhDangIn. The dialog helpers and BoSungDinhDangIn both read localized strings through
 * DaNgonNgu, the shared LocalizationResourceManager instance.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Reflection;
using System.Text;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Net.Http.Headers;
using FacebookLivePrinter.Services;

namespace FacebookLivePrinter.Models
{
    public static class mdlGlobals
    {
        /// <summary>
        /// Static, so every page reads and writes the same flag; it starts as true.
        /// </summary>
        public static bool CapNhapLaiTrangThongTin = true;
        /// <summary>The account service's address (setting "strApiUrl"), ending with "/".</summary>
        public static string DiaChiApi => Preferences.Get("strApiUrl", "https://api.liveprinter.example/api/");
        public static string ThongBaoPageDangNhap;
        /// <summary>
        /// Sends one request and reports failures of the call itself as results rather than
        /// exceptions. Success gives ThanhCong true with the raw body in ThongBao. An error status
        /// gives the parsed error reply's message, data and code, or the status code name when the
        /// body can't be read that way. A thrown exception gives its message. Any Method other than
        /// exactly "POST" issues a GET, so "post" in lower case is sent as a GET.
        /// </summary>
        public static async Task<clsKetQua> ThucHienRequest(string token, string strRequets, string strData = null, string Method = "POST", bool isTest = false)
        {

            string strUrl;
            // isTest switches to a local development address instead of the configured one.
            if (isTest == true)
                strUrl = "https://localhost:44359/api/";
            else
                strUrl = DiaChiApi;

            HttpClient client = new HttpClient();
            // strRequets is appended straight onto the base, so the base must end with "/". For
            // example, base ".../api/" plus "DangNhap" gives ".../api/DangNhap", while a leading
            // "/" on strRequets would double the slash.
            client.BaseAddress = new Uri(strUrl + strRequets);
            if (!string.IsNullOrEmpty(token))
                client.DefaultRequestHeaders.Add("token", token);

            HttpResponseMessage response;
            try
            {
                if (Method == "POST")
                {
                    // A null strData is posted as an empty body with a JSON content type.
                    StringContent contentPost = new StringContent(strData ?? "", Encoding.UTF8, "application/json");
                    response = await client.PostAsync(strUrl + strRequets, contentPost);
                }
                else
                {
                    response = await client.GetAsync(strUrl + strRequets);
                }

                if (response.IsSuccessStatusCode)
                {
                    string kq = await response.Content.ReadAsStringAsync();
                    return new clsKetQua(true, kq);
                }
                else
                {
                    try
                    {
                        // Error bodies are read as clsKetQuaLoi. A body that isn't such JSON, or
                        // is the literal null (which deserializes to null, so .message throws),
                        // falls to the catch below.
                        clsKetQuaLoi kqDangNhap = Newtonsoft.Json.JsonConvert.DeserializeObject<clsKetQuaLoi>(await response.Content.ReadAsStringAsync());
                        return new clsKetQua(false, kqDangNhap.message, kqDangNhap.data, kqDangNhap.code);
                    }

                    catch
                    {
                        // Fallback text is the status enum name, e.g. NotFound or
                        // InternalServerError.
                        return new clsKetQua(false, response.StatusCode.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                return new clsKetQua(false, ex.Message);
            }

        }

        /// <summary>
        /// Builds one column per public instance property not marked IgnoreDataTable, in reflection
        /// order, including computed getters such as clsViewKhachHang.TenPhuongXaDayDu. Nullable
        /// types are unwrapped, so an int? property becomes an Int32 column that still accepts
        /// DBNull. An empty list yields the columns with no rows.
        /// </summary>
        public static DataTable ToDataTable<T>(this List<T> items)
        {
            var dataTable = new DataTable(typeof(T).Name);
            var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var columnProps = new List<PropertyInfo>();

            foreach (var prop in props)
            {
                if (!Attribute.IsDefined(prop, typeof(IgnoreDataTableAttribute)))
                {
                    columnProps.Add(prop);
                    dataTable.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }
            }

            foreach (var item in items)
            {
                var values = new object[columnProps.Count];
                for (int i = 0; i < columnProps.Count; i++)
                {
                    // Null property values are stored as DBNull.Value, the DataTable marker for a
                    // missing value.
                    values[i] = columnProps[i].GetValue(item, null) ?? DBNull.Value;
                }

                dataTable.Rows.Add(values);
            }

            return dataTable;
        }


        /// <summary>
        /// Returns the result of clsDungChung.RemoveVietnameseSigns, lowercased with the current
        /// culture.
        /// </summary>
        public static string BoDauTiengViet(string accented) => clsDungChung.RemoveVietnameseSigns(accented).ToLower();

        /// <summary>
        /// Returns null once the link has been handed to the system browser, otherwise an error
        /// text. A malformed or relative Link fails in the Uri constructor and lands in the catch.
        /// OpenAsync is not awaited, so the method returns without waiting for the browser to open.
        /// </summary>
        public static string MoLink(string Link)
        {
            try
            {
                Uri uri = new Uri(Link);
                Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
                return null;
            }
            catch (Exception ex)
            {
                return "Mở website gặp lỗi: " + ex.Message;
            }
        }

        /// <summary>
        /// TenResource is a resource key, not text: the body shown is DaNgonNgu[TenResource].
        /// strNoiDuoi is appended to the localized title.
        /// </summary>
        public static async Task ThongBaoOK(this Page page, string TenResource, string strNoiDuoi = "")
        {
            await page.DisplayAlert(DaNgonNgu["ThongBao"].ToString() + strNoiDuoi, DaNgonNgu[TenResource].ToString(), "OK");

        }
        /// <summary>
        /// Needs no page argument. It uses the first window's page and runs the alert on the main
        /// thread, so background code can call it. When there is no window or page, it shows
        /// nothing and simply completes.
        /// </summary>
        public static async Task ThongBaoOKToanCuc(string tieuDe, string noiDung, string nhanOK = "OK")
        {
            var page = Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page != null)
            {
                await MainThread.InvokeOnMainThreadAsync(() => page.DisplayAlert(tieuDe, noiDung, nhanOK));
            }
        }

        /// <summary>
        /// Unlike ThongBaoOK, the ThongBao text is shown exactly as given rather than looked up as
        /// a key.
        /// </summary>
        public static async Task ThongBao(this Page page, string ThongBao, string NutBam = "OK")
        {
            await page.DisplayAlert(DaNgonNgu["ThongBao"].ToString(), ThongBao, NutBam);

        }


        /// <summary>
        /// Adds a trailing "?" when it is missing, e.g. "Xoa" becomes "Xoa?". Returns true when the
        /// user taps the localized "Co" button and false for "Khong".
        /// </summary>
        public static async Task<bool> ThongBaoCauHoi(this Page page, string ThongBao)
        {
            if (!ThongBao.EndsWith("?")) ThongBao += "?";
            return await page.DisplayAlert(DaNgonNgu["ThongBao"].ToString(), ThongBao, DaNgonNgu["Co"].ToString(), DaNgonNgu["Khong"].ToString());
        }

        #region Common_Text
        public static LocalizationResourceManager DaNgonNgu = LocalizationResourceManager.Instance;
        #endregion

        #region Định Dạng In
        /// <summary>
        /// Makes sure print-format rows exist for positions 1 to 17, then reloads App.lstDinhDangIn
        /// from the database. Missing positions get default rows, while existing rows are only
        /// repaired and never reset. Repeated calls therefore keep user changes and add no
        /// duplicates.
        /// </summary>
        internal static void BoSungDinhDangIn()
        {
            // i < 18 covers positions 1 through 17 inclusive. A new position needs both a higher
            // bound here and a new case below.
            for (int i = 1; i < 18; i++)
            {
                clsDinhDangIn tDinhDangIn = App.dt.LayDinhDangInTheoSoThuTu(i);
                if (tDinhDangIn == null)
                {

                    tDinhDangIn = new clsDinhDangIn();
                    // Each case sets the description, whether the item prints by default, the text
                    // size and the image font size. Positions 3, 14, 15 and 16 start switched off.
                    switch (i)
                    {
                        case 1:
                            tDinhDangIn.MoTa = DaNgonNgu["ThongTinLanLivestream"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.Small;
                            tDinhDangIn.SizeChuInAnh = 20;
                            break;
                        case 2:
                            tDinhDangIn.MoTa = DaNgonNgu["SoKhachHangDaLuu"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.BigOne;
                            tDinhDangIn.SizeChuInAnh = 30;
                            break;
                        case 3:
                            tDinhDangIn.MoTa = DaNgonNgu["TenKhachHangDaLuu"].ToString();
                            tDinhDangIn.CoIn = false;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.Small;
                            tDinhDangIn.SizeChuInAnh = 20;
                            break;
                        case 4:
                            tDinhDangIn.MoTa = DaNgonNgu["SDTKhachHangDaLuu"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.Small;
                            tDinhDangIn.SizeChuInAnh = 30;
                            break;
                        case 5:
                            tDinhDangIn.MoTa = DaNgonNgu["DiaChiKhachHangDaLuu"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.BinhThuong;
                            tDinhDangIn.SizeChuInAnh = 20;
                            break;
                        case 6:
                            tDinhDangIn.MoTa = DaNgonNgu["TenFacebook"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.Small;
                            tDinhDangIn.SizeChuInAnh = 30;
                            break;
                        case 7:
                            tDinhDangIn.MoTa = DaNgonNgu["NickFacebook"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.Small;
                            tDinhDangIn.SizeChuInAnh = 20;
                            break;
                        case 8:
                            tDinhDangIn.MoTa = DaNgonNgu["NoiDungBinhLuan"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.BigOne;
                            tDinhDangIn.SizeChuInAnh = 40;
                            break;
                        case 9:
                            tDinhDangIn.MoTa = DaNgonNgu["MaHangBatDuoc"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.Small;
                            tDinhDangIn.SizeChuInAnh = 30;
                            break;
                        case 10:
                            tDinhDangIn.MoTa = DaNgonNgu["SDTBatDuoc"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.Small;
                            tDinhDangIn.SizeChuInAnh = 30;
                            break;
                        case 11:
                            tDinhDangIn.MoTa = DaNgonNgu["ThoiGianBinhLuan"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.BinhThuong;
                            tDinhDangIn.SizeChuInAnh = 20;
                            break;
                        case 12:
                            tDinhDangIn.MoTa = DaNgonNgu["ThoiGianIn"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.BinhThuong;
                            tDinhDangIn.SizeChuInAnh = 20;
                            break;
                        case 13:
                            tDinhDangIn.MoTa = DaNgonNgu["BanQuyen"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.BinhThuong;
                            tDinhDangIn.SizeChuInAnh = 16;
                            break;
                        case 14:
                            tDinhDangIn.MoTa = DaNgonNgu["NhaMang"].ToString();
                            tDinhDangIn.CoIn = false;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.BinhThuong;
                            tDinhDangIn.SizeChuInAnh = 20;
                            break;
                        case 15:
                            tDinhDangIn.MoTa = DaNgonNgu["DemSoLanChot"].ToString();
                            tDinhDangIn.CoIn = false;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.BinhThuong;
                            tDinhDangIn.SizeChuInAnh = 30;
                            break;
                        case 16:
                            tDinhDangIn.MoTa = DaNgonNgu["GhiChuRieng"].ToString();
                            tDinhDangIn.CoIn = false;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.BinhThuong;
                            tDinhDangIn.SizeChuInAnh = 20;
                            break;

                        case 17:
                            tDinhDangIn.MoTa = DaNgonNgu["GhiChu"].ToString();
                            tDinhDangIn.CoIn = true;
                            tDinhDangIn.SizeChu = (int)CSizeInChu.BinhThuong;
                            tDinhDangIn.SizeChuInAnh = 30;
                            break;
                    }


                    // New rows use the position as both SoThuTu and MaNoiDungIn, and start
                    // left-aligned.
                    tDinhDangIn.SoThuTu = i;
                    tDinhDangIn.MaNoiDungIn = i;
                    tDinhDangIn.CanhChu = (int)CCanhLe.Left;
                    App.dt.ThemHoacSuaDinhDangIn(tDinhDangIn);
                }
                else
                {
                    // Rows saved with MaNoiDungIn 0 are backfilled from their position, e.g. a row
                    // at SoThuTu 9 gets content code 9.
                    if (tDinhDangIn.MaNoiDungIn == 0)
                    {
                        tDinhDangIn.MaNoiDungIn = tDinhDangIn.SoThuTu;
                        App.dt.ThemHoacSuaDinhDangIn(tDinhDangIn);
                    }

                    // Runs after the backfill, so a row at position 17 that had MaNoiDungIn 0 gets
                    // both repairs and is saved twice.
                    if (tDinhDangIn.MaNoiDungIn == 17 && string.IsNullOrEmpty(tDinhDangIn.MoTa))
                    {
                        tDinhDangIn.MoTa = DaNgonNgu["GhiChu"].ToString();
                        App.dt.ThemHoacSuaDinhDangIn(tDinhDangIn);
                    }
                }


            }

            // Replaces the shared collection with a new instance. Anything still holding the old
            // collection keeps the old contents.
            App.lstDinhDangIn = new ObservableCollection<clsDinhDangIn>(App.dt.LayDanhSachDinhDangIn());

        }



        #endregion

    }
}
