/*
 * Starts the app. Unless a saved debug flag is set, the constructor registers a global exception
 * handler, loads saved Preferences into static fields, applies the chosen culture, opens the local
 * database and compiles the matching regexes, in that order. The database step moves an older
 * database file to the current folder, copies an embedded starter database on first run, loads
 * lookup tables into public static collections, and adds default rows to any tables that are
 * empty. Errors go to App Center Crashes and to a timestamped Log.txt in the app data folder. When
 * the debug flag is set, all setup is skipped and CreateWindow opens PageXuLySuCo instead of
 * AppShell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Services;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
namespace FacebookLivePrinter;

public partial class App : Application
{

	public const string MaPhanMem = "com.nornetro.fbliveprinter";
	/// <summary>
	/// Set by LoadThongSo to the part of NgonNguQuocGia before the first "-", or to "vi" when there
	/// is no dash.
	/// </summary>
	public static string? NgonNgu;
	public static string? NgonNguQuocGia;
	
	public static ServiceDatabase? dt;
	public static string GHNApiToken = "YOUR_GHN_API_TOKEN";
	public static ObservableCollection<clsTaiKhoan>? lstTaiKhoan;
	public static ObservableCollection<clsLoaiKhachHang>? lstLoaiKhachHang;
	public static ObservableCollection<clsNhanKhachHang>? lstNhanKhachHang;
	public static List<clsTinhThanh>? lstTinhThanh;
	public static List<clsQuanHuyen>? lstQuanHuyen;
	public static List<clsPhuongXa>? lstPhuongXa;

	public static ObservableCollection<clsLanLivestream>? lstLanLivestream;
	public static ObservableCollection<clsDinhDangIn>? lstDinhDangIn;
	//
	public static RangeObservableCollection<clsViewKhachHang>? lstKhachHang;
	public static RangeObservableCollection<clsNick>? lstNick;
	public static ObservableCollection<clsDonViGiaoHang>? lstDonViGiaoHang;
	public static ObservableCollection<clsTangGiamDonHang>? lstTangGiamDonHang;

	public static RangeObservableCollection<clsViewDonHang>? lstDonHang { get; set; }
	public static RangeObservableCollection<clsTrangThaiDonHang>? lstTrangThaiDonHang { get; set; }

	public static RangeObservableCollection<clsLoaiMatHang>? lstLoaiMatHang;
	public static ObservableCollection<clsNhanMatHang>? lstNhanMatHang;
	public static RangeObservableCollection<clsViewMatHang>? lstMatHang;
	public static RangeObservableCollection<clsTenMatHang>? lstTenMatHang;
	/// <summary>
	/// Null when the stored pattern is empty. CapNhatRegex rebuilds both regexes from Preferences.
	/// </summary>
	public static Regex? RegexBatMaHang;
	public static Regex? RegexBatSoDienThoai;
	public static bool GanNhanKhachHangSauKhiChot { get; set; } = false;
	//luôn nội địa phương
	public static bool LuonNoiDiaPhuong = false;


	//Cac thuoc tinh cua may in
	public static bool InKhiChot;
	public static bool NhapGhiChuKhiChot = false;
	public static bool TuDongChot = false;
	public static int KieuTuDongChot; //1:chat nhap so va gui, 2:chat nhap so   
	public static int IdNhanKhachHang { get; set; } = 0;//nhan khách hàng mặc định sau khi chốt
	public static int ChieuRongMauInDonHang; //400px
	public static string IPMayIn;
	public static string? PortMayIn;
	public static int SoDongChenCuoiKhiIn;
	public static string GhiChuRiengMauIn;
	public static int CodePage = 0; //Mặc định tiếng việt không dấu
	public static bool ChuyenSangTCVN3 = false;
	public static bool BoDauKhiIn;
	public static bool InQRCodeFacebook = false;
	public static string? Token;
	//Các tham số tối ưu hóa
	public static int DelayTimKiemBinhLuan;
	public static int DelayTimKiemKhachHang;
	public static int DelayTimKiemNick;
	public static bool InTheoAnh = false;
	public static string FontInAnh;
	public static int MaxWidthImage;
	public static int GianCachHaiDong;
	public static int DelayInLienTuc;
	public static int ChieuCaoCatAnh;
	public static bool CoInKemMaMatHang = false;
	public static string? GhiChuBinhLuanTienTo;
	public static string? GhiChuBinhLuanPhanTach;
	public static string? GhiChuBinhLuanHauTo;
	public static string? GhiChuChuCuoi;
	public static string? GhiChuSoCuoi;

	// Danh sách lưu trữ ghi chú gần đây
	private static List<string> _danhSachGhiChuGanDay = new List<string>();

	/// <summary>
	/// These four are read from Preferences once, when the App type is first initialized. A later
	/// Preferences.Set does not change them unless code also assigns the field.
	/// </summary>
	public static int SoCommentMoiLanLay = Preferences.Get("SoCommentMoiLanLay", 50);
	public static int DelayLayComment = Preferences.Get("DelayLayComment", 3000);
	public static int SoCommentNapToanBo = Preferences.Get("SoCommentNapToanBo", 1000);
	public static int DelayNapToanBo = Preferences.Get("DelayNapToanBo", 500);

	/// <summary>
	/// Stays empty unless ConnectDatabase catches an exception, in which case it holds a fixed
	/// error text.
	/// </summary>
	public static string LoiKhiKhoiDong = "";

	public static bool CheDoDebug = false;
	public App()
	{
		InitializeComponent();

		// When the saved flag is true, every step below is skipped, so the static lists and dt
		// stay null. CreateWindow then shows PageXuLySuCo.
		CheDoDebug = Preferences.Get("CheDoDebug", false);
		if (!CheDoDebug)
		{
			DangKyXuLyExceptionToanCuc();
			// Must run before the culture lines because it fills NgonNguQuocGia. If that resolves
			// to an empty culture name, new CultureInfo("") yields the invariant culture.
			LoadThongSo();
			CultureInfo.CurrentCulture = new CultureInfo(NgonNguQuocGia);
			mdlGlobals.DaNgonNgu.SetCulture(CultureInfo.CurrentCulture);
			App.Current.UserAppTheme = AppTheme.Light;
			// This is an async void method and is not awaited. The constructor continues to
			// CapNhatRegex as soon as ConnectDatabase reaches its first await, for example the
			// province download, and the rest of the seeding finishes later.
			ConnectDatabase();
			CapNhatRegex();
		}
	}

    /// <summary>
    /// Picks the root page from CheDoDebug, which the constructor read before the window is
    /// created.
    /// </summary>
    protected override Window CreateWindow(IActivationState? activationState)
    {
		if (CheDoDebug)
		{
			return new Window(new NavigationPage(new Pages.PageXuLySuCo()));
		}
		else
		{
			return new Window(new AppShell());
		}
    }

    /// <summary>
    /// Subscribes to MauiExceptions.UnhandledException so that exceptions not caught elsewhere are
    /// sent to Crashes. If reporting itself throws, the handler falls back to writing the exception
    /// text to the log file.
    /// </summary>
    private void DangKyXuLyExceptionToanCuc()
	{
		try
		{
			MauiExceptions.UnhandledException += (sender, args) =>
			{

				try
				{
					// If ExceptionObject is not an Exception, the "as" cast passes null to
					// TrackError.
					Crashes.TrackError(args.ExceptionObject as Exception); // Ngoaị lệ không nằm trên Ui thread.
				}
				catch
				{
					GhiLog(args.ExceptionObject.ToString());
				}
			};
		}
		catch (Exception exc)
		{
			Crashes.TrackError(exc, new Dictionary<string, string>
						{
					  {"HamLoi", "DangKyXuLyExceptionToanCuc"},
					  {"ex",exc.ToString()}
						});
			GhiLog(exc.ToString());
			// Saves the debug flag so that the next launch skips setup and opens PageXuLySuCo.
			if (exc.Message.Contains("database disk image is malformed"))
			{
				CheDoDebug = true;
				Preferences.Set("CheDoDebug", CheDoDebug);
			}
		}

	}

	/// <summary>
	/// Appends one line to Log.txt in FileSystem.AppDataDirectory, creating the folder and the file
	/// if they are missing. The file is never trimmed, so it grows with each call.
	/// </summary>
	public static void GhiLog(string NoiDungLoi)
	{
		string fileName = "Log.txt";
		string folder = FileSystem.AppDataDirectory;
		var filepath = System.IO.Path.Combine(folder, fileName);
		Directory.CreateDirectory(folder);
		// Gives lines like "05/03/2024 14:07:09: message". The "/" and ":" in the format string
		// are replaced by the current culture's date and time separators.
		string strNoiDung = $"{DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")}: {NoiDungLoi}";
		if (!File.Exists(filepath))
		{
			using StreamWriter writer = File.CreateText(filepath);
			writer.WriteLine(strNoiDung);
		}
		else
		{
			using StreamWriter writer = File.AppendText(filepath);
			writer.WriteLine(strNoiDung);
		}
		return;
	}

	/// <summary>
	/// Copies the printer and order-closing settings from Preferences into the static fields. The
	/// second argument of each Get is the value used when the key was never saved.
	/// </summary>
	public static void LoadThongSoMayIn()
	{
		IPMayIn = Preferences.Get("strIPMayIn", "192.168.x.x");
		PortMayIn = Preferences.Get("strPortMayIn", "9100");
		InKhiChot = Preferences.Get("isInKhiChot", true);
		NhapGhiChuKhiChot = Preferences.Get("NhapGhiChuKhiChot", false);
		TuDongChot = Preferences.Get("isChotTuDong", false);
		KieuTuDongChot = Preferences.Get("intKieuChotTuDong", 1);
		CoInKemMaMatHang = Preferences.Get("CoInKemMaMatHang", false);
		SoDongChenCuoiKhiIn = Preferences.Get("intSoDongChenCuoi", 4);
		BoDauKhiIn = Preferences.Get("isBoDauKhiIn", true);
		InQRCodeFacebook = Preferences.Get("InQRCodeFacebook", false);
		CodePage = Preferences.Get("intCodePage", 0); //Mặc định tiếng việt không dấu
		InTheoAnh = Preferences.Get("InTheoAnh", true);
		FontInAnh = Preferences.Get("FontInAnh", "Arial");
		MaxWidthImage = Preferences.Get("MaxWidthImage", 550);
		// The default text is looked up in mdlGlobals.DaNgonNgu at the moment this runs, so it
		// follows whatever culture DaNgonNgu has at that point.
		GhiChuRiengMauIn = Preferences.Get("strGhiChuRiengMauIn", mdlGlobals.DaNgonNgu["XinCamOn"].ToString());
		GianCachHaiDong = Preferences.Get("GianCachHaiDong", 10);
		ChieuCaoCatAnh = Preferences.Get("ChieuCaoCatAnh", 1024);
		DelayInLienTuc = Preferences.Get("DelayInLienTuc", 100);
		ChieuRongMauInDonHang = Preferences.Get("ChieuRongMauInDonHang", 400);
		GanNhanKhachHangSauKhiChot = Preferences.Get("GanNhanKhachHangSauKhiChot", false);
		IdNhanKhachHang = Preferences.Get("idNhanKhachHang", 0);
	}

	// Phương thức để lấy danh sách ghi chú gần đây
	public static List<string> LayDanhSachGhiChuGanDay(int soLuong)
	{
		// The list is kept newest first, so this returns the most recent notes. A soLuong of zero
		// or less returns an empty list, and a value larger than the count returns all of them.
		return _danhSachGhiChuGanDay.Take(soLuong).ToList();
	}

	// Phương thức để lưu ghi chú vào danh sách gần đây
	public static void LuuGhiChuGanDay(string ghiChu)
	{
		// Loại bỏ ghi chú nếu đã tồn tại
		_danhSachGhiChuGanDay.Remove(ghiChu);

		// Thêm ghi chú mới vào đầu danh sách
		_danhSachGhiChuGanDay.Insert(0, ghiChu);

		// Giữ tối đa 20 ghi chú
		if (_danhSachGhiChuGanDay.Count > 20)
		{
			// Removing the existing copy first keeps entries unique. Inserting a 21st distinct
			// note drops the oldest one, the last in the list, so the count never goes above 20.
			_danhSachGhiChuGanDay.RemoveAt(_danhSachGhiChuGanDay.Count - 1);
		}

		// Lưu danh sách ghi chú vào Preferences
		LuuDanhSachGhiChuGanDay();
	}

	/// <summary>
	/// Stores the whole list as a JSON array of strings under "DanhSachGhiChuGanDay", which
	/// LoadCaiDatGhiChuBinhLuan reads back.
	/// </summary>
	private static void LuuDanhSachGhiChuGanDay()
	{
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(_danhSachGhiChuGanDay);
		Preferences.Set("DanhSachGhiChuGanDay", json);
	}

	// Phương thức để lưu cài đặt vào thiết bị
	public static void LuuCaiDatGhiChuBinhLuan()
	{
		Preferences.Set("GhiChuBinhLuanTienTo", GhiChuBinhLuanTienTo);
		Preferences.Set("GhiChuBinhLuanPhanTach", GhiChuBinhLuanPhanTach);
		Preferences.Set("GhiChuBinhLuanHauTo", GhiChuBinhLuanHauTo);
	}
	// Phương thức để tải cài đặt từ thiết bị
	public static void LoadCaiDatGhiChuBinhLuan()
	{
		// Defaults give a prefix "GC: ", a separator " | " and a suffix "k".
		GhiChuBinhLuanTienTo = Preferences.Get("GhiChuBinhLuanTienTo", "GC: ");
		GhiChuBinhLuanPhanTach = Preferences.Get("GhiChuBinhLuanPhanTach", " | ");
		GhiChuBinhLuanHauTo = Preferences.Get("GhiChuBinhLuanHauTo", "k");

		// Tải danh sách ghi chú gần đây
		string json = Preferences.Get("DanhSachGhiChuGanDay", "");
		// When nothing is stored, the in-memory list is left as it is rather than cleared.
		if (!string.IsNullOrEmpty(json))
		{
			try
			{
				_danhSachGhiChuGanDay = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(json);
			}
			catch
			{
				// Unreadable JSON resets the list to empty instead of failing the load.
				_danhSachGhiChuGanDay = new List<string>();
			}
		}
	}

	/// <summary>
	/// Loads the token, printer, location, search-delay and language settings. Any exception is
	/// reported and logged, and the fields assigned before the failure keep their new values.
	/// </summary>
	public static void LoadThongSo()
	{

		try
		{
			// When the key is missing, Token stays null.
			Token = Preferences.Get("token", null);

			//Các thuộc tính của máy in
			LoadThongSoMayIn();
			//Thông tin địa phương nơi bán
			LuonNoiDiaPhuong = Preferences.Get("LuonNoiDiaPhuong", false);

			//Các tham số tối ưu hóa hiệu năng
			DelayTimKiemBinhLuan = Preferences.Get("intDelayTimKiemBinhLuan", 500);
			DelayTimKiemKhachHang = Preferences.Get("intDelayTimKiemKhachHang", 1000);
			DelayTimKiemNick = Preferences.Get("intDelayTimKiemNick", 1000);
			//Ngôn ngữ
			NgonNguQuocGia = Preferences.Get("NgonNguQuocGia", "");
			if (string.IsNullOrEmpty(NgonNguQuocGia)) // Nếu mặc định
			{
				NgonNguQuocGia = CultureInfo.CurrentCulture.Name;
			}
			if (NgonNguQuocGia != null)
			{
				// For example, a stored or system culture "en-US" gives NgonNgu "en", while "fr"
				// has no dash and gives "vi".
				if (NgonNguQuocGia.Contains("-"))
				{
					NgonNgu = NgonNguQuocGia.Split("-")[0];
				}
				else
				{
					NgonNgu = "vi";
				}
			}
			// Creates the avatars folder that SaveImageFromCacheAsync copies images into.
			var roamingFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			var avatarFolder = Path.Combine(roamingFolder, "avatars");
			if (!Directory.Exists(avatarFolder))
			{
				Directory.CreateDirectory(avatarFolder);
			}
		}
		catch (Exception exc)
		{
			Crashes.TrackError(exc, new Dictionary<string, string>
						{
					  {"HamLoi", "LoadThongSo"},
					  {"ex",exc.ToString()}
						});
			GhiLog(exc.ToString());
		}

	}



	/// <summary>
	/// Copies a nick's image from the FFImageLoading disk cache into the avatars folder, points
	/// DuongDanAnh at the copy, saves the nick through dt and then removes the cache entry. It
	/// returns false when the image is not cached or when any step throws.
	/// </summary>
	public static async Task<bool> SaveImageFromCacheAsync(clsNick tNick)
	{
		try
		{
			//Lưu lại hình ảnh
			var localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			var avatarFolder = Path.Combine(localFolder, "avatars");
			// The name is the UID plus the current tick count, for example UID "123" gives
			// "123_<ticks>.jpg", so repeated saves never overwrite each other.
			string strFile = Path.Combine(avatarFolder, tNick.UID + "_" + DateTime.Now.Ticks.ToString() + ".jpg");
			// Get MD5 key along with other stuffs

			// Get File path from Disk Cache where our downloaded image is stored
			var cacheKey = FFImageLoading.ImageService.Instance.Md5Helper.MD5(tNick.DuongDanAnh);
			// The cache key is the MD5 of the current DuongDanAnh. It has to be computed before
			// DuongDanAnh is replaced below.
			string imageFile = await FFImageLoading.ImageService.Instance.DiskCache.GetFilePathAsync(cacheKey);
			if (imageFile != null)
			{
				File.Copy(imageFile, strFile, true);
				tNick.DuongDanAnh = strFile;
				dt.ThemHoacSuaNick(tNick);
				// The cache entry is removed only after the copy and the save have succeeded.
				await FFImageLoading.ImageService.Instance.InvalidateCacheEntryAsync(cacheKey, FFImageLoading.Cache.CacheType.All);
				return true;
			}
			else
			{
				return false;
			}
		}
		catch
		{
			return false;
		}


	}

	/// <summary>
	/// Rebuilds both regexes from Preferences and returns null on success or the exception message
	/// on failure. If the phone pattern is invalid, the item-code regex has already been replaced
	/// while RegexBatSoDienThoai keeps its previous value.
	/// </summary>
	public static string? CapNhatRegex()
	{
		try
		{
			string strTemp = Preferences.Get("strRegexBatMa", "");
			if (!string.IsNullOrEmpty(strTemp))
			{
				// Matching ignores case for both patterns.
				RegexBatMaHang = new Regex(strTemp, RegexOptions.IgnoreCase);
			}
			else
			{
				RegexBatMaHang = null;
			}
			//Update regexp bắt sdt nếu có
			strTemp = Preferences.Get("strRegexBatSDT", @"(o|0|@|)[981735]([0-9]|-|\.|o){8,10}");
			// A stored empty string disables phone matching. The built-in pattern applies only
			// when the key was never saved.
			if (!string.IsNullOrEmpty(strTemp))
				RegexBatSoDienThoai = new Regex(strTemp, RegexOptions.IgnoreCase);
			else
				RegexBatSoDienThoai = null;
			return null;
		}
		catch (Exception exc)
		{
			GhiLog(exc.Message);
			// The message is returned so that callers can show why the saved pattern was rejected.
			return exc.Message;
		}
	}

	/// <summary>
	/// Fills IDAnh for the nicks returned by LayDanhSachNickChuaCoIDAnh and saves each one back.
	/// Failures go to Crashes only and are not written to the log file.
	/// </summary>
	private void TaoIDAnh()
	{
		try
		{
			List<clsNick> TheNicks = dt.LayDanhSachNickChuaCoIDAnh();
			//
			if (TheNicks != null && TheNicks.Count > 0)
			{
				// Captures the word characters between a "/" and "~tplv". For example,
				// ".../ab12cd~tplv-x.jpeg" gives "ab12cd", and a path without that part gives
				// "Unknown".
				Regex rCatID = new Regex(@"\/([\w0-9]*)~tplv");
				foreach (var item in TheNicks)
				{
					if (rCatID.IsMatch(item.DuongDanAnh))
					{
						item.IDAnh = rCatID.Match(item.DuongDanAnh).Groups[1].Value;
					}
					else
					{
						item.IDAnh = "Unknown";
					}
					dt.ThemHoacSuaNick(item);
				}
			}
		}
		catch (Exception exc)
		{
			Crashes.TrackError(exc, new Dictionary<string, string>
					  {
						  {"HamLoi", "ConnectDatabase"},
						  {"ex",exc.ToString()}
					  });
		}
	}

	/// <summary>
	/// Moves the database file from LocalApplicationData to ServiceDatabase.dbPath. This happens
	/// only when the old file exists and the new one does not, so an existing file at the new place
	/// is never overwritten.
	/// </summary>
	static void MigrateDatabaseLocation()
	{
		// Nếu DB cũ tồn tại và chưa có ở vị trí mới, chuyển sang
		string oldPath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			ServiceDatabase.dbName);

		if (File.Exists(oldPath) && !File.Exists(ServiceDatabase.dbPath))
		{
			Directory.CreateDirectory(ServiceDatabase.dbFolder);
			// Di chuyển main db + WAL/SHM/Journal files
			foreach (var suffix in new[] { "", "-wal", "-shm", "-journal" })
			{
				// Each companion file with the same base name is moved along with the main file,
				// and any that are missing are skipped.
				var src = oldPath + suffix;
				var dst = ServiceDatabase.dbPath + suffix;
				if (File.Exists(src))
					File.Move(src, dst);
			}
		}
	}

	/// <summary>
	/// Prepares the database file, loads lookup tables into the static collections and adds default
	/// rows to tables that are empty. Any exception stops the remaining steps, is logged and
	/// reported, and sets LoiKhiKhoiDong.
	/// </summary>
	private async void ConnectDatabase()
	{
		// Tạo thư mục chứa DB
		Directory.CreateDirectory(ServiceDatabase.dbFolder);

		// Migrate dữ liệu từ vị trí cũ sang vị trí mới
		MigrateDatabaseLocation();

		// Lần đầu chay app no tạo lên cái file database
		if (!File.Exists(ServiceDatabase.dbPath))
		{
			var assembly = typeof(App).GetTypeInfo().Assembly;
			// On first run, the embedded resource named after dbName is written out as the
			// database file. This happens before dt is created, so the file exists when
			// ServiceDatabase opens it.
			using (Stream stream = assembly.GetManifestResourceStream("FacebookLivePrinter.Database." + ServiceDatabase.dbName))
			using (MemoryStream memoryStream = new MemoryStream())
			{
				stream.CopyTo(memoryStream);
				File.WriteAllBytes(ServiceDatabase.dbPath, memoryStream.ToArray());
			}
		}
		try
		{

			dt = new ServiceDatabase();
			// dt has to be assigned first because TaoIDAnh and every list load below go through
			// it.
			dt.XoaIndexBinhLuan();
			TaoIDAnh();

			//Lấy danh sách những bảng cần thiết
			lstTaiKhoan = new ObservableCollection<clsTaiKhoan>(dt.LayDanhSachTaiKhoan());
			lstLoaiKhachHang = new ObservableCollection<clsLoaiKhachHang>(dt.LayDanhSachLoaiKhachHang());
			lstNhanKhachHang = new ObservableCollection<clsNhanKhachHang>(dt.LayDanhSachNhanKhachHang());
			lstDonViGiaoHang = new ObservableCollection<clsDonViGiaoHang>(dt.LayDanhSachDonViGiaoHang());
			// Refilled after the first download below.
			lstTinhThanh = dt.LayDanhSachTinhThanh();
			lstTrangThaiDonHang = new RangeObservableCollection<clsTrangThaiDonHang>();
			lstTrangThaiDonHang.AddRange(dt.LayDanhSachTrangThaiDonHang());
			lstTangGiamDonHang = new ObservableCollection<clsTangGiamDonHang>(dt.LayDanhSachTangGiamDonHang());
			lstLanLivestream = new ObservableCollection<clsLanLivestream>(dt.LayDanhSachLanLivestream());
			lstNhanMatHang = new ObservableCollection<clsNhanMatHang>(dt.LayDanhSachNhanMatHang());
			lstLoaiMatHang = new RangeObservableCollection<clsLoaiMatHang>();
			lstLoaiMatHang.AddRange(dt.LayDanhSachLoaiMatHang());


			//Tạo ra loại khách hàng Mặc định và các trạng thái mặc định, trạng thái sẽ gồm có các phí ship, tiền cọc nếu có
			if (lstLoaiKhachHang.Count == 0)
			{
				// When there are no customer types, one light-gray type named "NEW" is created,
				// marked as the default, saved and added to the list.
				clsLoaiKhachHang item = new clsLoaiKhachHang();
				item.TenLoai = "NEW";
				item.Mau = Colors.LightGray.ToArgbHex();
				item.MacDinh = true;
				dt.ThemHoacSuaLoaiKhachHang(item);
				lstLoaiKhachHang.Add(item);
			}
			//
			if (lstTinhThanh.Count == 0)
			{
				// The province, district and ward tree is requested only when the table is empty.
				// If the request fails, the tables stay empty and the download is tried again on
				// the next start.
				clsKetQua kq = await mdlGlobals.ThucHienRequest(null, "LayDiaPhuong");
				if (kq != null && kq.ThanhCong)
				{
					List<clsDiaPhuongTinhThanh> lsttemp = JsonConvert.DeserializeObject<List<clsDiaPhuongTinhThanh>>(kq.ThongBao);
					//bóc dữ liệu ra thôi
					foreach (var item in lsttemp)
					{
						clsTinhThanh tinh = new clsTinhThanh();
						tinh.id = item.id;
						// The level name and the name are joined with a space, so "Quận" and "1"
						// give "Quận 1". TenNganGon keeps only "1", and TenKhongDau is the
						// lowercase form of the unaccented names.
						tinh.Ten = item.TenCap + " " + item.Ten;
						tinh.TenKhongDau = (item.TenCapKhongDau + " " + item.TenKhongDau).ToLower();
						tinh.Ma = item.Ma;
						tinh.TenNganGon = item.Ten;
						dt.ThemTinhThanh(tinh);
						foreach (var quan in item.lstQuanHuyen)
						{
							clsQuanHuyen quanhuyen = new clsQuanHuyen();
							quanhuyen.id = quan.id;
							quanhuyen.Ten = quan.TenCap + " " + quan.Ten;
							quanhuyen.TenKhongDau = (quan.TenCapKhongDau + " " + quan.TenKhongDau).ToLower();
							quanhuyen.Ma = quan.Ma;
							quanhuyen.TenNganGon = quan.Ten;
							quanhuyen.IdTinhThanh = tinh.id;
							dt.ThemQuanHuyen(quanhuyen);
							foreach (var phuong in quan.lstPhuongXa)
							{
								clsPhuongXa tphuong = new clsPhuongXa();
								tphuong.id = phuong.id;
								tphuong.Ten = phuong.TenCap + " " + phuong.Ten;
								tphuong.TenKhongDau = (phuong.TenCapKhongDau + " " + phuong.TenKhongDau).ToLower();
								tphuong.Ma = phuong.Ma;
								tphuong.TenNganGon = phuong.Ten;
								tphuong.IdQuanHuyen = quanhuyen.id;
								dt.ThemPhuongXa(tphuong);
							}
						}
					}
					// Reloads the list from the database so that it reflects the rows just saved.
					lstTinhThanh = dt.LayDanhSachTinhThanh();
				}

			}

			mdlGlobals.BoSungDinhDangIn();
			//Cập nhật lại phần mô tả cho đúng theo tên mẫu in
			clsDinhDangIn dd = lstDinhDangIn.Where(x => x.MaNoiDungIn == 7).FirstOrDefault();
			// The format with MaNoiDungIn 7 is given the description "Nick Facebook", and it is
			// saved only when its current description differs.
			if (dd.MoTa != "Nick Facebook")
			{
				dd.MoTa = "Nick Facebook";
				dt.ThemHoacSuaDinhDangIn(dd);
			}
			//QUản lý mặt hàng
			if (lstLoaiMatHang.Count == 0)
			{
				clsLoaiMatHang itemlm = new clsLoaiMatHang();
				itemlm.TenLoai = "MẶC ĐỊNH";
				itemlm.MaLoai = "MD";
				if (dt.ThemHoacSuaLoaiMatHang(itemlm))
				{
					// The category list is empty at this point, so adding the reloaded rows does
					// not create duplicates.
					lstLoaiMatHang.AddRange(dt.LayDanhSachLoaiMatHang());
				}
			}

			// A default item needs a category, so it takes the id of the first category in the
			// list. It is created only when the item table has no rows.
			if (lstLoaiMatHang.Count > 0 && dt.LayMatHangDauTien() is null)
			{
				clsMatHang item = new clsMatHang();
				item.MaMatHang = "MHMD";
				item.TenMatHang = "Mặt hàng mặc định";
				item.DonVi = "cái";
				item.GiaBanLe = 0;
				item.GhiChu = "Tạo tự động";
				item.IsNgungKinhDoanh = false;
				item.NgayTao = DateTime.Now;
				item.IdLoaiMatHang = lstLoaiMatHang[0].id;
				item.TenMatHangKhongDau = clsDungChung.KhongBoDauHoacBoDau(true, item.TenMatHang);
				item.MaMatHangKhongDau = clsDungChung.KhongBoDauHoacBoDau(true, item.MaMatHang);
				dt.ThemHoacSuaMatHang(item);
			}

			// The four item names are added only when the name table has no rows, each with a sale
			// count of 0.
			if (dt.LayTenMatHangDauTien() is null)
			{
				string strTemp = "Mù";
				clsTenMatHang item = new clsTenMatHang(){TenMatHang= strTemp, TenMatHangKhongDau=mdlGlobals.BoDauTiengViet(strTemp),NgayTao=DateTime.Now,SoLanBan=0 };
				dt.ThemHoacSuaTenMatHang(item);

                strTemp = "Xả";
                item = new clsTenMatHang() { TenMatHang = strTemp, TenMatHangKhongDau = mdlGlobals.BoDauTiengViet(strTemp), NgayTao = DateTime.Now, SoLanBan = 0 };
                dt.ThemHoacSuaTenMatHang(item);

                strTemp = "Bom";
                item = new clsTenMatHang() { TenMatHang = strTemp, TenMatHangKhongDau = mdlGlobals.BoDauTiengViet(strTemp), NgayTao = DateTime.Now, SoLanBan = 0 };
                dt.ThemHoacSuaTenMatHang(item);

                strTemp = "Áo";
                item = new clsTenMatHang() { TenMatHang = strTemp, TenMatHangKhongDau = mdlGlobals.BoDauTiengViet(strTemp), NgayTao = DateTime.Now, SoLanBan = 0 };
                dt.ThemHoacSuaTenMatHang(item);
            }

            //QUản lý đơn hàng
            clsTrangThaiDonHang tanthai = dt.LayTrangThaiDonHangMacDinh();
			// Ensures that one status exists which new orders start in. The new status is added to
			// the list only if the save succeeds.
			if (tanthai is null)
			{
				tanthai = new clsTrangThaiDonHang();
				tanthai.TenTrangThaiDonHang = "MẶC ĐỊNH";
				tanthai.IsMacDinhLucMoiTao = true;
				tanthai.MauDaiDien = Colors.LightYellow.ToArgbHex();
				if (dt.ThemHoacSuaTrangThaiDonHang(tanthai))
				{
					lstTrangThaiDonHang.Add(tanthai);
				}
			}

			// Loai 1 is an amount added to the order total with ThuTu 0. Loai 2 below is
			// subtracted (IsCongTien false) with ThuTu 1. Each is created only when no row of that
			// Loai exists.
			clsTangGiamDonHang tangGiamDonHang = lstTangGiamDonHang.Where(x => x.Loai == 1).FirstOrDefault();
			if (tangGiamDonHang is null)
			{
				tangGiamDonHang = new clsTangGiamDonHang();
				tangGiamDonHang.TenKhoangTangGiam = "PHÍ SHIP";
				tangGiamDonHang.MoTa = "Mặc định tạo tự động";
				tangGiamDonHang.Loai = 1;
				tangGiamDonHang.IsCongTien = true;
				tangGiamDonHang.ThuTu = 0;
				tangGiamDonHang.IsTinhVaoDoanhSo = true;
				tangGiamDonHang.SoTienMacDinh = 0;
				if (dt.ThemHoacSuaTangGiamDonHang(tangGiamDonHang))
				{
					lstTangGiamDonHang.Add(tangGiamDonHang);
				}

			}
			tangGiamDonHang = lstTangGiamDonHang.Where(x => x.Loai == 2).FirstOrDefault();
			if (tangGiamDonHang is null)
			{
				tangGiamDonHang = new clsTangGiamDonHang();
				tangGiamDonHang.TenKhoangTangGiam = "TIỀN CỌC";
				tangGiamDonHang.MoTa = "Mặc định tạo tự động";
				tangGiamDonHang.Loai = 2;
				tangGiamDonHang.IsCongTien = false;
				tangGiamDonHang.ThuTu = 1;
				tangGiamDonHang.IsTinhVaoDoanhSo = true;
				tangGiamDonHang.SoTienMacDinh = 0;
				if (dt.ThemHoacSuaTangGiamDonHang(tangGiamDonHang))
				{
					lstTangGiamDonHang.Add(tangGiamDonHang);
				}

			}

			//Thêm các đơn vị giao hàng theo yêu cầu
			clsDonViGiaoHang donvi = lstDonViGiaoHang.Where(x => string.Equals(x.TenRutGon, "GHN")).FirstOrDefault();
			// The first auto-created carrier becomes the default only when no existing carrier is
			// marked default. The other two are always created as non-default. Each is matched by
			// TenRutGon and added only when missing, and KhongSuaXoa is set on all three.
			if (donvi is null)
			{
				donvi = new clsDonViGiaoHang()
				{
					TenRutGon = "GHN",
					TenDayDu = "Giao Hàng Nhanh",
					GhiChu = "Tạo tự động",
					KhongSuaXoa = true,
				};
				if (!lstDonViGiaoHang.Where(x => x.MacDinh).Any())
				{
					donvi.MacDinh = true;
				}
				if (dt.ThemHoacSuaDonViGiaoHang(donvi))
				{
					lstDonViGiaoHang.Add(donvi);
				}
			}
			donvi = lstDonViGiaoHang.Where(x => string.Equals(x.TenRutGon, "BEST")).FirstOrDefault();
			if (donvi is null)
			{
				donvi = new clsDonViGiaoHang()
				{
					TenRutGon = "BEST",
					TenDayDu = "Best Express",
					GhiChu = "Tạo tự động",
					KhongSuaXoa = true,
					MacDinh = false
				};
				if (dt.ThemHoacSuaDonViGiaoHang(donvi))
				{
					lstDonViGiaoHang.Add(donvi);
				}
			}
			donvi = lstDonViGiaoHang.Where(x => string.Equals(x.TenRutGon, "JT")).FirstOrDefault();
			if (donvi is null)
			{
				donvi = new clsDonViGiaoHang()
				{
					TenRutGon = "JT",
					TenDayDu = "J&T Express",
					GhiChu = "Tạo tự động",
					KhongSuaXoa = true,
					MacDinh = false
				};
				if (dt.ThemHoacSuaDonViGiaoHang(donvi))
				{
					lstDonViGiaoHang.Add(donvi);
				}
			}


		}
		catch (Exception exc)
		{
			// The exception text goes both to the log file and to Crashes.
			GhiLog(exc.ToString());
			Crashes.TrackError(exc, new Dictionary<string, string>
					  {
						  {"HamLoi", "ConnectDatabase"},
						  {"ex",exc.ToString()}
					  });
			LoiKhiKhoiDong = "Đã xảy ra lỗi khi kết nối cơ sở dữ liệu hoặc truy cập dữ liệu. Xem thêm ở Log";
		}

	}


	protected override void OnSleep()
	{
		base.OnSleep();
		// Started with Task.Run and not awaited, so OnSleep returns without waiting for
		// StartIfNeeded.
		Task.Run(async () =>
		{
			await BackgroundAudioManager.StartIfNeeded();
		});
	}

	protected override void OnResume()
	{
		base.OnResume();
		// Undoes what OnSleep starts once the app returns to the foreground.
		BackgroundAudioManager.StopIfRunning();
	}
}
