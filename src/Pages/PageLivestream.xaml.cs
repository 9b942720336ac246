/*
 * Drives a page that shows comments from the livestreams marked as selected, with one background
 * polling task per open stream and a filtered comment list on screen. On each appearance, capNhat
 * compares the selected stream ids with the previous set, adds or removes one button per stream,
 * ends open streams older than 24 hours, and starts DangKyNhanComment for those still open. That
 * task pages through all older comments via NapToanBo when no last comment id is stored, then
 * polls for new ones every App.DelayLayComment, saving them on the main thread. TimKiem rebuilds
 * the visible list from App.dt for the ids in lstIdLanLivestreamCu.
 */
using Camera.MAUI;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.Messaging;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Services;
using Microsoft.AppCenter.Crashes;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;


namespace FacebookLivePrinter.Pages;

public partial class PageLivestream : ContentPage
{
	ObservableCollection<clsLog> lstLog = new ObservableCollection<clsLog>();
	RangeObservableCollection<clsViewBinhLuan> lstBinhLuan = new RangeObservableCollection<clsViewBinhLuan>();
	Regex regexRoomId = new Regex("room_id=([0-9]*)");
	clsTimKiemBinhLuan CauHinhTimKiem = new clsTimKiemBinhLuan();
	/// <summary>
	/// Its interval comes from CauHinhTimKiem.DelayTimKiem, read once here. Each tick stops the
	/// timer before searching, so one start gives exactly one search.
	/// </summary>
	IDispatcherTimer trmTimKiemCham;
	readonly IMessenger _messenger;
	List<clsLanLivestream> lstLanLivestreamDangChon;
	bool _dangXuLyChonLive;
	bool DangOCuoi;
	List<clsMenuQuanLy> lstMenuContext;
	public PageLivestream(CommunityToolkit.Mvvm.Messaging.IMessenger messenger)
	{
		InitializeComponent();
		lwBinhLuan.ItemsSource = lstBinhLuan;
		btnQuetQRCode.IsVisible = App.InQRCodeFacebook;

		trmTimKiemCham = Application.Current.Dispatcher.CreateTimer();
		trmTimKiemCham.Interval = TimeSpan.FromMilliseconds(CauHinhTimKiem.DelayTimKiem);
		trmTimKiemCham.Tick += (s, e) => trmTimKiemCham_Tick();
		_messenger = messenger;
	}

	private void trmTimKiemCham_Tick()
	{
		trmTimKiemCham.Stop();
		TimKiem(txtTimKiem.Text);
	}

	/// <summary>
	/// Holds the stream ids last applied by capNhat. TimKiem reads it to choose which comments to
	/// load, and capNhat diffs against it to find buttons to add or remove.
	/// </summary>
	List<int> lstIdLanLivestreamCu = new List<int>();
	void TimKiem(string keyWord)
	{
		// The type is set by the first prefix matched, checked in the order name, nick, code,
		// phone, UID. Substring(1) strips only one character, so a keyword of prefix plus text
		// becomes the text alone. A null keyword or one with no prefix stays type 0.
		int KieuTimKiem = 0; //0 Nội dung. 1 Tên. 2 Nick. 3 Mã. 4 SDT. 5 UID
		if (keyWord != null)
		{
			if (keyWord.StartsWith(CauHinhTimKiem.TienToTimKiemTen))
			{//1 Tên
				keyWord = keyWord.Substring(1);
				KieuTimKiem = 1;
			}
			else if (keyWord.StartsWith(CauHinhTimKiem.TienToTimKiemNick))
			{//2 Nick
				keyWord = keyWord.Substring(1);
				KieuTimKiem = 2;
			}
			else if (keyWord.StartsWith(CauHinhTimKiem.TienToTimKiemMa))
			{//3 Mã
				keyWord = keyWord.Substring(1);
				KieuTimKiem = 3;
			}
			else if (keyWord.StartsWith(CauHinhTimKiem.TienToTimKiemSDT))
			{//4 SDT
				keyWord = keyWord.Substring(1);
				KieuTimKiem = 4;
			}
			else if (keyWord.StartsWith(CauHinhTimKiem.TienToTimKiemUID))
			{//5 UID
				keyWord = keyWord.Substring(1);
				KieuTimKiem = 5;
			}
		}
		// Loads every comment for the current ids and then filters in memory, so each search does
		// a full reload.
		var lstKetQua = App.dt.LayDanhSachBinhLuanTheoIdLanLivestream(lstIdLanLivestreamCu.ToArray()).Where(itm => BinhLuanThoaDieuKienLoc(itm, keyWord, KieuTimKiem)).ToList();
		//RangeObservableCollection------------- Dùng trong Hàm TimKiem
		lstBinhLuan.Clear();
		lwBinhLuan.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepItemsInView;

		lstBinhLuan.AddRange(lstKetQua);
		lblSoLuong.Text = lstBinhLuan.Count.ToString("n0");
		// Counts only the comments in the displayed list that have SoChot set.
		lblSoLuongDaChot.Text = lstBinhLuan.Where(x => x.SoChot != null).Count().ToString("n0");
	}
	/// <summary>
	/// An empty or null keyword matches any comment. Otherwise the type picks one field, and both
	/// sides pass through KhongBoDauHoacBoDau with CoBoDau before a case-insensitive substring
	/// test. UID instead needs exact equality. Each enabled toggle must also hold, while a disabled
	/// toggle passes. For example, with LocBinhLuanCoSDT on, a comment whose text matches but whose
	/// SoDienThoaiBatDuoc is empty returns false.
	/// </summary>
	private bool BinhLuanThoaDieuKienLoc(clsViewBinhLuan itm, string keyWord, int KieuTimKiem)
	{
		if (string.IsNullOrEmpty(keyWord) ||
			(KieuTimKiem == 0 && clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, itm.NoiDungBinhLuan).Contains(clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, keyWord), StringComparison.OrdinalIgnoreCase))
			|| (KieuTimKiem == 1 && clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, itm.TenNguoiBinhLuan).Contains(clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, keyWord), StringComparison.OrdinalIgnoreCase))
			|| (KieuTimKiem == 2 && clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, itm.NickNguoiBinhLuan).Contains(clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, keyWord), StringComparison.OrdinalIgnoreCase))
			|| (KieuTimKiem == 3 && clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, itm.MaHangBatDuoc).Contains(clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, keyWord), StringComparison.OrdinalIgnoreCase))
			|| (KieuTimKiem == 4 && clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, itm.SoDienThoaiBatDuoc).Contains(clsDungChung.KhongBoDauHoacBoDau(CauHinhTimKiem.CoBoDau, keyWord), StringComparison.OrdinalIgnoreCase))
			|| (KieuTimKiem == 5 && itm.UIDNguoiBinhLuan == keyWord))
		{
			if (((CauHinhTimKiem.LocBinhLuanChot && itm.SoChot != null) || !CauHinhTimKiem.LocBinhLuanChot))
			{
				if (((CauHinhTimKiem.LocBinhLuanCoMa && !string.IsNullOrEmpty(itm.MaHangBatDuoc)) || !CauHinhTimKiem.LocBinhLuanCoMa))
				{
					if (((CauHinhTimKiem.LocBinhLuanCoSDT && !string.IsNullOrEmpty(itm.SoDienThoaiBatDuoc)) || !CauHinhTimKiem.LocBinhLuanCoSDT))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		if (!DeviceDisplay.Current.KeepScreenOn)
			DeviceDisplay.Current.KeepScreenOn = true;
		if (!string.IsNullOrEmpty(App.LoiKhiKhoiDong))
		{
			// Shows the startup error as a toast and then an alert. It is cleared afterwards, so
			// later appearances do not repeat it.
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				var toast = Toast.Make(App.LoiKhiKhoiDong, duration: CommunityToolkit.Maui.Core.ToastDuration.Long, 14);
				await toast.Show();
				await DisplayAlertAsync("Lỗi", App.LoiKhiKhoiDong, "OK");
				App.LoiKhiKhoiDong = null;
			});
		}
		// capNhat is not awaited, so CapNhatKieuChotDon runs while capNhat may still be waiting on
		// a subscription.
		capNhat();
		CapNhatKieuChotDon();
	}

	int kieuChotDon = 0;
	int idMatHangChonSan = 0;
	float DonGiaMatHangChonSan = 0;
	string TenMatHangChonSan;
	void CapNhatKieuChotDon()
	{
		// Reread on every appearance. A stored value outside 0–3 leaves the menu text as it was.
		kieuChotDon = Preferences.Get("KieuChotDon", 0);
		idMatHangChonSan = Preferences.Get("MatHangChotDonId", 0);
		DonGiaMatHangChonSan = Preferences.Get("DonGiaBanChotDon", 0.0f);
		TenMatHangChonSan = Preferences.Get("TenMatHangChotDon", "Mặt hàng chọn sẵn");
		// và hiển thị ra màn hình
		switch (kieuChotDon)
		{
			case 0:
				mnKieuChotDon.Text = "Ko chốt";
				break;
			case 1:
				mnKieuChotDon.Text = "Kiểu 1";
				break;
			case 2:
				mnKieuChotDon.Text = "Kiểu 2";
				break;
			case 3:
				mnKieuChotDon.Text = "Kiểu 3";
				break;
		}
	}

	async Task capNhat()
	{
		lstLanLivestreamDangChon = App.lstLanLivestream.Where(x => x.DangChon).ToList();
		List<int> lstIdLanLivestreamMoi = lstLanLivestreamDangChon.Select(itm => itm.id).ToList();
		// Builds labels for selected streams that have no end time. For example, open streams
		// numbered 3 and 5 send "2" plus the localized text plus " (#3, #5)" with flag true. With
		// none open, an empty message with false is sent.
		string[] lstDangChay = App.lstLanLivestream.Where(x => x.DangChon && x.KetThucLuc == null).Select(x => "#" + x.So.ToString()).ToArray();
		if (lstDangChay.Count() > 0)
			_messenger.Send(new MessageData(lstDangChay.Count().ToString() + mdlGlobals.DaNgonNgu["LivestreamDangChay"].ToString() + " (" + string.Join(", ", lstDangChay) + ")", true));
		else
			_messenger.Send(new MessageData("", false));

		if (lstLanLivestreamDangChon.Count > 0)
			lblSoLuong.IsVisible = true;
		else
			lblSoLuong.IsVisible = false;

		// For example, an old set {1,2} and a new set {2,3} remove 1 and add 3, while 2 is left
		// untouched.
		List<int> idsToRemove = lstIdLanLivestreamCu.Except(lstIdLanLivestreamMoi).ToList();
		List<int> idsToAdd = lstIdLanLivestreamMoi.Except(lstIdLanLivestreamCu).ToList();

		foreach (int id in idsToRemove)
		{
			// The button is found by its ClassId, the id as a string. BoTheoDoi runs only when a
			// matching button exists.
			Button buttonToRemove = pnlButton.Children.OfType<Button>().FirstOrDefault(b => b.ClassId == id.ToString());
			if (buttonToRemove != null)
			{
				await BoTheoDoi(id);
				pnlButton.Children.Remove(buttonToRemove);
			}
		}

		foreach (int id in idsToAdd)
		{
			clsLanLivestream lanLivestream = lstLanLivestreamDangChon.FirstOrDefault(l => l.id == id);
			if (lanLivestream != null)
			{
				Button btn = new Button
				{
					ClassId = lanLivestream.id.ToString(),
					BackgroundColor = Colors.Transparent,
					BorderColor = Colors.Black,
					BorderWidth = 1,
					TextColor = Colors.Black,
				};
				btn.Clicked += btnLanLivestream_Clicked;
				btn.HeightRequest = 40;
				pnlButton.Children.Add(btn);

				// An open stream created more than 24 hours ago gets KetThucLuc set to now and is
				// saved before its label is set. It then takes the ended branch below.
				if (lanLivestream.KetThucLuc == null && lanLivestream.TaoLuc.AddHours(24) < DateTime.Now)
				{// Quá 24 giờ thì tự kết thúc
					lanLivestream.KetThucLuc = DateTime.Now;
					App.dt.ThemHoacSuaLanLivestream(lanLivestream);
				}
				btn.Text = lanLivestream.TrangThaiVaTen;

				if (lanLivestream.KetThucLuc == null)
				{
					await DangKyNhanComment(lanLivestream);
				}
				else
				{
					string strLoi = lanLivestream.Ten + mdlGlobals.DaNgonNgu["DaKetThuc"].ToString() + lanLivestream.KetThucLuc.Value.ToString("dd/MM HH:mm:ss") + ".";
					// A failing toast is ignored, so the log entry is still added.
					try
					{
						await Toast.Make(strLoi, CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
					}
					catch
					{
					}
					AddLog(strLoi, Colors.Red, FontAttributes.None, 1);
				}
			}
		}

		// Stored as a copy. The search only reruns when at least one stream was added or removed.
		lstIdLanLivestreamCu = new List<int>(lstIdLanLivestreamMoi);
		if (idsToAdd.Count + idsToRemove.Count > 0)
			TimKiem(txtTimKiem.Text);
	}

	void AddLog(string strThongBao, Color color, FontAttributes fontAttri, int ThutVao, bool isToast = true)
	{
		try
		{
			// A failure here is reported through Crashes.TrackError with the method name and
			// message, and is not rethrown.
			lstLog.Add(new clsLog(strThongBao, color, fontAttri, ThutVao));
		}
		catch (Exception ex)
		{
			Dictionary<string, string> data = new Dictionary<string, string>
				{
					{ "HamLoi", "AddLog"},
					{ "strThongBao", strThongBao }
				};
			Crashes.TrackError(ex, data);
		}
	}

	/// <summary>
	/// Đăng ký nhận bình luận của LanLivestream (chạy 1 lần là lặp lại mỗi App.DelayLayComment).
	/// </summary>
	async Task DangKyNhanComment(clsLanLivestream? LanLivestream)
	{
		if (LanLivestream == null || string.IsNullOrEmpty(LanLivestream.Link))
		{
			AddLog(mdlGlobals.DaNgonNgu["DuLieuSai"].ToString(), Colors.Red, FontAttributes.None, 2);
			return;
		}

		if (LanLivestream.KetThucLuc != null)
			return;

		// The post id is extracted from Link once and then persisted, so later calls reuse it.
		string postId = LanLivestream.PostID;
		if (string.IsNullOrEmpty(postId))
		{
			postId = await clsFacebookHelper.TrichPostIDAsync(LanLivestream.Link);
			LanLivestream.PostID = postId;
			App.dt.ThemHoacSuaLanLivestream(LanLivestream);
		}

		if (string.IsNullOrEmpty(postId))
		{
			AddLog("Không tách được Post/Video ID từ link: " + LanLivestream.Link,
				Colors.Red, FontAttributes.None, 3);
			return;
		}

		// Hủy luồng theo dõi cũ của chính livestream này (nếu có) trước khi khởi chạy mới
		LanLivestream.ctsTheoDoi?.Cancel();
		// The new source is stored on the stream itself, so a later call can cancel this loop.
		CancellationTokenSource cts = new CancellationTokenSource();
		LanLivestream.ctsTheoDoi = cts;
		CancellationToken ct = cts.Token;

		AddLog(LanLivestream.Ten + " → bắt đầu lấy bình luận (Post " + postId + ")", Colors.Green, FontAttributes.None, 1);

		// Runs off the UI thread; saving and the stream record updates are marshalled to the main
		// thread.
		_ = Task.Run(async () =>
		{
			// Lần đầu: nạp toàn bộ bình luận cũ
			if (string.IsNullOrEmpty(LanLivestream.IdCommentCuoi))
			{
				AddLogMain(LanLivestream.Ten + " → nạp toàn bộ bình luận cũ...", Colors.Blue, 1);
				await NapToanBo(LanLivestream, postId, ct);
				AddLogMain(LanLivestream.Ten + " → xong bình luận cũ, chuyển sang theo dõi mới.", Colors.Blue, 1);
			}

			// Vòng lặp poll theo App.DelayLayComment
			while (!ct.IsCancellationRequested
				&& LanLivestream.DangChon)
			{
				// The loop ends on cancellation, deselection or an end time, each checked once per
				// round.
				if (LanLivestream.KetThucLuc != null)
					break;

				try
				{
					// The list is treated as newest first. For [c3,c2,c1], the loop saves c1, c2,
					// c3 in that order and stores c3 as IdCommentCuoi.
					var moi = await LayCommentMoi(LanLivestream, postId, ct);
					if (moi.Count > 0)
					{
						await MainThread.InvokeOnMainThreadAsync(async () =>
						{
							// Lưu từ CŨ đến MỚI
							for (int i = moi.Count - 1; i >= 0; i--)
								await LuuBinhLuanFacebook(moi[i], LanLivestream.id);
							LanLivestream.IdCommentCuoi = moi[0].LegacyFbid;
							App.dt.ThemHoacSuaLanLivestream(LanLivestream);
						});
					}
				}
				catch (OperationCanceledException)
				{
					break;
				}
				catch (Exception ex)
				{
					// Errors other than cancellation are logged, and polling continues after the
					// usual delay.
					AddLogMain("Lỗi lấy bình luận: " + ex.Message, Colors.Red, 4);
				}

				try
				{
					await Task.Delay(App.DelayLayComment, ct);
				}
				catch (OperationCanceledException)
				{
					break;
				}
			}
		}, ct);
	}

	/// <summary>Nạp TOÀN BỘ bình luận cũ theo after cursor, phân trang.</summary>
	async Task NapToanBo(clsLanLivestream lls, string postId, CancellationToken ct)
	{
		// Pages forward with the after cursor, fetching App.SoCommentNapToanBo comments per
		// request, and starts with no cursor.
		int soMoiRequest = App.SoCommentNapToanBo;
		string? after = null;
		string? commentMoiNhat = null;// legacyFbid bình luận MỚI NHẤT
		int tongDaLuu = 0;

		// Uses the pool account for the stream's IdTaiKhoan; with none available, nothing is
		// loaded.
		var tk = clsTaiKhoanPool.LayTaiKhoan(lls.IdTaiKhoan);
		if (tk == null)
		{
			AddLogMain("Không có tài khoản khả dụng trong pool.", Colors.Red, 3);
			return;
		}

		while (!ct.IsCancellationRequested && lls.KetThucLuc == null)
		{
			var r = await clsFacebookCommentService.LayComment(
				postId, tk.Token, tk.Cookie, soMoiRequest, after, ct);

			if (!r.ThanhCong)
			{
				// On a token error, the account is swapped and the same cursor is retried at once,
				// since continue skips the delay. The load stops only when no other account is
				// left.
				if (r.TokenLoi)
				{
					// Token lỗi → đổi tài khoản và thử lại
					var thayThe = clsTaiKhoanPool.LayTaiKhoanKhac(tk.id);
					if (thayThe == null)
					{
						AddLogMain("Hết tài khoản thay thế.", Colors.Red, 3);
						break;
					}
					AddLogMain("Token '" + tk.TenFacebook + "' lỗi. Đổi tài khoản...", Colors.Red, 3);
					tk = thayThe;
					continue;
				}
				AddLogMain("Nạp toàn bộ lỗi: " + r.Loi, Colors.Red, 4);
				break;
			}

			if (r.Comments.Count == 0)
				break;

			// The first comment of the first page is the newest. It is recorded once and used as
			// the polling start point.
			if (commentMoiNhat == null)
				commentMoiNhat = r.Comments[0].LegacyFbid;

			var trang = new List<FbComment>(r.Comments);
			// Reversed as a copy, so comments are saved from oldest to newest.
			trang.Reverse();//CŨ → MỚI

			// Chia nhỏ từng batch ~50 bình luận về main thread cho nhẹ UI
			int batch = 0;
			while (batch < trang.Count)
			{
				if (ct.IsCancellationRequested || lls.KetThucLuc != null)
					break;

				// Batches of up to 50 are saved per main-thread call, with a 30 ms pause between
				// them. For example, 120 comments give 0–50, 50–100 and 100–120. The lambda is
				// awaited before batch advances, so it sees the current bounds.
				int den = Math.Min(batch + 50, trang.Count);

				await MainThread.InvokeOnMainThreadAsync(async () =>
				{
					for (int i = batch; i < den; i++)
						await LuuBinhLuanFacebook(trang[i], lls.id);
				});

				tongDaLuu += den - batch;
				await Task.Delay(30, ct);
				batch = den;
			}

			AddLogMain(lls.Ten + ": đã nạp " + tongDaLuu + " bình luận...", Colors.Gray, 2);

			// Stops when the service reports no next page or returns no cursor.
			if (!r.HasNextPage || string.IsNullOrEmpty(r.EndCursor))
				break;

			after = r.EndCursor;

			try
			{
				await Task.Delay(App.DelayNapToanBo, ct);
			}
			catch (OperationCanceledException)
			{
				break;
			}
		}

		// Đặt IdCommentCuoi về bình luận MỚI NHẤT đã nạp
		if (!string.IsNullOrEmpty(commentMoiNhat))
		{
			// Runs even when loading stopped early, so polling then continues after the newest
			// comment instead of reloading everything.
			await MainThread.InvokeOnMainThreadAsync(() =>
			{
				lls.IdCommentCuoi = commentMoiNhat;
				App.dt.ThemHoacSuaLanLivestream(lls);
			});
		}
	}
}
