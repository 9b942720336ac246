/*
 * Manages the local province, district and ward tables from a single page. It fills a province
 * picker, with an "ALL" entry first, reports record counts, and offers bulk unlink and delete
 * actions. It also pulls the server's standard locality list and merges it into the database. The
 * sync snapshots the three tables into the App lists, matches each server record against them, and
 * adds or updates rows through App.dt. Every action writes timestamped, colour-coded HTML lines
 * into txtThongTin and reloads the picker afterwards; the long-running actions set IsBusy while
 * they run.
 */
using CommunityToolkit.Maui.Extensions;
using FacebookLivePrinter.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TinhThanh;

public partial class PageDongBoDiaPhuong : ContentPage
{
	/// <summary>
	/// The picker is filled right after InitializeComponent because cmbTinhThanh only exists once
	/// the XAML is loaded.
	/// </summary>
	public PageDongBoDiaPhuong()
	{
		InitializeComponent();
		LoadTinhThanh();
	}

	/// <summary>
	/// Reloading on every appearance picks up locality changes made on other pages.
	/// </summary>
	protected override void OnAppearing()
	{
		base.OnAppearing();
		LoadTinhThanh();
	}

	/// <summary>
	/// Builds the picker source from a synthetic "ALL" entry with id 0 followed by the database
	/// provinces sorted by Ten. The sync handler reads id 0 as "sync every province". Runs as async
	/// void, so only the alert in the catch is awaited and callers never wait for it.
	/// </summary>
	private async void LoadTinhThanh()
	{
		try
		{
			var danhSachTinhThanh = App.dt.LayDanhSachTinhThanh();
			var tinhThanhAll = new clsTinhThanh { id = 0, Ten = "ALL" };

			var danhSachHienThi = new List<clsTinhThanh> { tinhThanhAll };
			danhSachHienThi.AddRange(danhSachTinhThanh.OrderBy(t => t.Ten));

			cmbTinhThanh.ItemsSource = danhSachHienThi;
			cmbTinhThanh.ItemDisplayBinding = new Binding("Ten");

			// Chọn mặc định là ALL
			if (cmbTinhThanh.Items.Count > 0)
			{
				// Index 0 is always the "ALL" entry, so every reload discards the user's previous
				// choice.
				cmbTinhThanh.SelectedIndex = 0;
			}
		}
		catch (Exception ex)
		{
			await DisplayAlertAsync("Lỗi", $"Không thể tải danh sách tỉnh thành: {ex.Message}", "OK");
		}
	}

	private async void OnThongTinDiaPhuongHienTaiClicked(object sender, EventArgs e)
	{
		try
		{
			// The n0 format adds group separators and no decimals, so 12345 prints as "12,345"
			// under an English culture.
			AppendLog($"Số tỉnh thành: {App.dt.LaySoTinhThanh():n0}", LogType.Info);
			AppendLog($"Số quận huyện: {App.dt.LaySoQuanHuyen():n0}", LogType.Info);
			AppendLog($"Số phường xã: {App.dt.LaySoPhuongXa():n0}", LogType.Info);
			AppendLog($"Số tỉnh thành không có mã GHN: {App.dt.LaySoTinhThanhKhongCoGHN():n0}", LogType.Info);
			AppendLog($"Số quận huyện không có mã GHN: {App.dt.LaySoQuanHuyenKhongCoGHN():n0}", LogType.Info);
			AppendLog($"Số phường xã không có mã GHN: {App.dt.LaySoPhuongXaKhongCoGHN():n0}", LogType.Info);
			AppendLog($"Số tỉnh thành không có tên J&T: {App.dt.LaySoTinhThanhKhongCoJT():n0}", LogType.Info);
			AppendLog($"Số quận huyện không có tên J&T: {App.dt.LaySoQuanHuyenKhongCoJT():n0}", LogType.Info);
			AppendLog($"Số phường xã không có tên J&T: {App.dt.LaySoPhuongXaKhongCoJT():n0}", LogType.Info);
			AppendLog($"Số địa chỉ khách hàng gắn với địa phương: {App.dt.LaySoKhachHangCoLienKetPhuongXa():n0}", LogType.Info);
		}
		catch (Exception ex)
		{
			await DisplayAlertAsync("Lỗi", $"Không thể lấy thông tin: {ex.Message}", "OK");
		}
	}

	/// <summary>
	/// The action sheet returns the tapped label text, so each case string must match its options
	/// entry exactly. Cancel or dismiss matches no case and does nothing.
	/// </summary>
	private async void OnShowActionsMenuClicked(object sender, EventArgs e)
	{
		string[] options = new string[]
		{
			"Bỏ liên kết với địa chỉ khách hàng",
			"Xoá tất cả dữ liệu địa phương",
			"Xóa địa phương lần đồng bộ trước thời điểm..."
		};

		var result = await DisplayActionSheetAsync("Tác vụ", "Hủy", null, options);

		switch (result)
		{
			case "Bỏ liên kết với địa chỉ khách hàng":
				await BoLienKetDiaChiKhachHang();
				break;
			case "Xoá tất cả dữ liệu địa phương":
				await XoaTatCaDuLieuDiaPhuong();
				break;
			case "Xóa địa phương lần đồng bộ trước thời điểm...":
				await XoaTatDiaPhuongLanDongBoCuoi();
				break;
		}
	}

	/// <summary>
	/// The popup defaults to one month before now. A null result from GetSelectedDateTimeAsync
	/// means nothing was chosen, and the method then exits without deleting.
	/// </summary>
	private async Task XoaTatDiaPhuongLanDongBoCuoi()
	{
		try
		{
			DateTime ngayGioMacDinh = DateTime.Now.AddMonths(-1);

			// Tạo popup với thời gian mặc định
			var popup = new PopupChonThoiGian(ngayGioMacDinh);

			// The chosen time is read only after this call completes, so the popup must be shown
			// before its result is requested.
			await this.ShowPopupAsync(popup);

			// Hiển thị popup và đợi kết quả
			DateTime? ngayGioDaChon = await popup.GetSelectedDateTimeAsync();

			if (ngayGioDaChon.HasValue)
			{
				// Xác nhận trước khi xóa
				bool confirm = await DisplayAlertAsync(
					"Xác nhận",
					$"Xóa tất cả địa phương có lần đồng bộ cuối trước {ngayGioDaChon.Value:dd/MM/yyyy HH:mm}. Chỉ xóa những địa phương không gắn với khách hàng?",
					"Đồng ý",
					"Hủy"
				);

				if (confirm)
				{
					// IsBusy is reset in the finally block, so it clears on error as well.
					IsBusy = true;

					int soTinhThanh = 0;
					int soQuanHuyen = 0;
					int soPhuongXa = 0;

					// Lấy danh sách và xóa theo thứ tự từ nhỏ đến lớn (phường xã -> quận huyện -> tỉnh thành)
					// Xóa phường xã
					var danhSachPhuongXa = App.dt.LayDanhSachPhuongXaLanDongBoCuoi(ngayGioDaChon.Value);
					// Deletion runs wards first, then districts, then provinces, so children go
					// before their parents. Each level's list is fetched after the previous level
					// is deleted. ToList snapshots the list before the loop deletes rows.
					foreach (var px in danhSachPhuongXa.ToList())
					{
						// Only deletes that return true are counted, so the totals can be lower
						// than the list sizes.
						if (App.dt.XoaPhuongXa(px.id))
							soPhuongXa++;
					}

					// Xóa quận huyện
					var danhSachQuanHuyen = App.dt.LayDanhSachQuanHuyenLanDongBoCuoi(ngayGioDaChon.Value);
					foreach (var qh in danhSachQuanHuyen.ToList())
					{
						if (App.dt.XoaQuanHuyen(qh.id))
							soQuanHuyen++;
					}

					// Xóa tỉnh thành
					var danhSachTinhThanh = App.dt.LayDanhSachTinhThanhLanDongBoCuoi(ngayGioDaChon.Value);
					foreach (var tt in danhSachTinhThanh.ToList())
					{
						if (App.dt.XoaTinhThanh(tt.id))
							soTinhThanh++;
					}

					await DisplayAlertAsync(
						"Hoàn tất",
						$"Đã xóa {soPhuongXa} phường xã, {soQuanHuyen} quận huyện, và {soTinhThanh} tỉnh thành được đồng bộ trước {ngayGioDaChon.Value:dd/MM/yyyy HH:mm}.",
						"OK"
					);

					AppendLog($"Đã xóa {soPhuongXa} phường xã, {soQuanHuyen} quận huyện, và {soTinhThanh} tỉnh thành được đồng bộ trước {ngayGioDaChon.Value:dd/MM/yyyy HH:mm}", LogType.Info);

					// Kiểm tra xem có phường xã nào không xóa được (do gắn với khách hàng)
					var danhSachPhuongXaGanKH = App.dt.LayDanhSachPhuongXaGanVoiKhachHang();
					if (danhSachPhuongXaGanKH != null && danhSachPhuongXaGanKH.Count > 0)
					{
						int soPhuongXaGanKH = danhSachPhuongXaGanKH.Count;
						AppendLog($"Có {soPhuongXaGanKH} phường xã đã gắn với khách hàng. Không thể xóa.", LogType.Warning);

						int index = 0;
						foreach (var px in danhSachPhuongXaGanKH)
						{
							index++;
							// Each warning line reads like "1.<full ward name>.", with the index
							// formatted with group separators.
							AppendLog($"{index.ToString("n0")}.{px.TenDayDu}.", LogType.Warning);
						}
					}

					// Cập nhật danh sách tỉnh thành
					LoadTinhThanh();
				}
			}
		}
		catch (Exception ex)
		{
			await DisplayAlertAsync("Lỗi", $"Đã xảy ra lỗi: {ex.Message}", "OK");
			AppendLog($"Lỗi: {ex.Message}", LogType.Error);
		}
		finally
		{
			IsBusy = false;
		}
	}

	/// <summary>
	/// When no address is linked, the method returns silently with no dialog. soDong is the count
	/// returned by BoLienKetDiaChiKhachHang, which can differ from the count shown in the
	/// confirmation.
	/// </summary>
	private async Task BoLienKetDiaChiKhachHang()
	{
		try
		{
			var soLienKet = App.dt.LaySoKhachHangCoLienKetPhuongXa();
			if (soLienKet > 0)
			{
				bool confirm = await DisplayAlertAsync("Xác nhận", $"Bỏ {soLienKet:n0} địa chỉ khách hàng đã liên kết với địa phương?", "Đồng ý", "Hủy");
				if (confirm)
				{
					var soDong = App.dt.BoLienKetDiaChiKhachHang();

					await DisplayAlertAsync("Thông báo", $"Đã bỏ {soDong:n0}", "OK");
					AppendLog($"Đã bỏ liên kết {soDong:n0} địa chỉ khách hàng", LogType.Info);
				}
			}
		}
		catch (Exception ex)
		{
			await DisplayAlertAsync("Lỗi", $"Gặp lỗi: {ex.Message}", "OK");
			AppendLog($"Lỗi khi bỏ liên kết địa chỉ khách hàng: {ex.Message}", LogType.Error);
		}
	}

	/// <summary>
	/// Unlike the cutoff delete, no customer-link check is made here before
	/// App.dt.XoaTatCaDuLieuDiaPhuong runs.
	/// </summary>
	private async Task XoaTatCaDuLieuDiaPhuong()
	{
		try
		{
			bool confirm = await DisplayAlertAsync("Xác nhận", "Xoá tất cả dữ liệu địa phương?", "Đồng ý", "Hủy");
			if (confirm)
			{
				App.dt.XoaTatCaDuLieuDiaPhuong();

				await DisplayAlertAsync("Thông báo", "Đã xoá tất cả địa phương", "OK");
				AppendLog("Đã xoá tất cả địa phương", LogType.Info);

				// Cập nhật danh sách tỉnh thành
				LoadTinhThanh();
			}
		}
		catch (Exception ex)
		{
			await DisplayAlertAsync("Lỗi", $"Gặp lỗi: {ex.Message}", "OK");
			AppendLog($"Lỗi khi xoá tất cả dữ liệu địa phương: {ex.Message}", LogType.Error);
		}
	}

	/// <summary>
	/// Fetches the full standard list with a GET to "LayDiaPhuongChuan" and merges it level by
	/// level: province, then its districts, then their wards. On success ThongBao carries the JSON
	/// payload; on failure it carries the error text that is shown.
	/// </summary>
	private async void OnDongBoTuServerClicked(object sender, EventArgs e)
	{
		try
		{
			var tinhThanhDangChon = cmbTinhThanh.SelectedItem as clsTinhThanh;

			if (tinhThanhDangChon == null)
			{
				await DisplayAlertAsync("Thông báo", "Vui lòng chọn tỉnh thành cần đồng bộ.", "OK");
				return;
			}

			bool confirm = await DisplayAlertAsync(
				"Xác nhận",
				"Đồng bộ địa phương từ máy chủ cho tỉnh thành: " + tinhThanhDangChon.Ten,
				"Đồng ý",
				"Hủy"
			);

			if (!confirm) return;

			IsBusy = true;
			AppendLog("Bắt đầu đồng bộ dữ liệu địa phương. Quá trình có thể mất nhiều thời gian. Vui lòng chờ đợi...", LogType.Info);

			clsKetQua ketQua = await mdlGlobals.ThucHienRequest(App.Token, "LayDiaPhuongChuan", null, "GET", false);

			if (ketQua.ThanhCong)
			{
				var danhSachTinhThanhChuan = JsonConvert.DeserializeObject<List<clsTinhThanhChuan>>(ketQua.ThongBao);

				// ====== THỐNG KÊ THÊM ====== 
				int soTinhCapNhat = 0, soTinhThemMoi = 0;
				int soHuyenCapNhat = 0, soHuyenThemMoi = 0;
				int soXaCapNhat = 0, soXaThemMoi = 0;

				// Tên tỉnh thành cần đồng bộ
				string tenTinhThanhCanDongBo = "";
				// A non-empty filter limits the sync to one province. The local short name has "-"
				// removed, one pass of double-space collapsing, and "tp " stripped; for example
				// "tp da nang" becomes "da nang". The server name below gets the same treatment
				// except the "tp " step. Id 0 ("ALL") leaves the filter empty, so every province
				// passes.
				if (tinhThanhDangChon.id != 0)
				{
					tenTinhThanhCanDongBo = tinhThanhDangChon.TenNganGonKhongDau
					.Replace("-", "").Replace("  ", " ")
					.Replace("tp ", "");
				}

				// Cập nhật xuống database
				// Xử lý từng tỉnh thành
				App.lstTinhThanh = App.dt.LayDanhSachTinhThanh();
				App.lstQuanHuyen = App.dt.LayDanhSachQuanHuyen();
				App.lstPhuongXa = App.dt.LayDanhSachPhuongXa();

				foreach (var tt in danhSachTinhThanhChuan
					.Where(s => tenTinhThanhCanDongBo == "" || s.TenTinhThanhKhongDau.Replace("-", "").Replace("  ", " ") == tenTinhThanhCanDongBo))
				{
					// Tìm tỉnh thành local theo MaHanhChinh hoặc theo tên rút gọn
					// Nếu không tìm thấy → thêm mới tỉnh thành trên local
					var tTinhThanh = App.lstTinhThanh.FirstOrDefault(s => s.Ma == tt.MaHanhChinh);
					if (tTinhThanh == null)
					{
						tTinhThanh = App.lstTinhThanh.FirstOrDefault(s => s.TenNganGonKhongDau.Replace("-", "").Replace("  ", " ").Replace("tp ", "") == tt.TenTinhThanhKhongDau.Replace("-", "").Replace("  ", " "));
					}
					// A matched province has every synced field overwritten, including Ma and
					// MaGHN. LanCuoiDongBo records the sync time, which the cutoff delete later
					// compares against.
					if (tTinhThanh != null)
					{
						// Cập nhật tỉnh thành
						tTinhThanh.Ten = tt.TenTinhThanhDayDu;
						tTinhThanh.TenJT = tt.TenTinhThanhJT;
						tTinhThanh.TenNganGon = tt.TenTinhThanh;
						tTinhThanh.TenKhongDau = mdlGlobals.BoDauTiengViet(tTinhThanh.Ten);
						tTinhThanh.Ma = tt.MaHanhChinh;
						tTinhThanh.MaGHN = tt.MaGiaoHangNhanh;
						tTinhThanh.LanCuoiDongBo = DateTime.Now;
						soTinhCapNhat++;
						App.dt.SuaTinhThanh(tTinhThanh);
					}
					else
					{
						// Thêm mới tỉnh thành
						tTinhThanh = new clsTinhThanh
						{
							Ten = tt.TenTinhThanhDayDu,
							TenJT = tt.TenTinhThanhJT,
							TenNganGon = tt.TenTinhThanh,
							TenKhongDau = mdlGlobals.BoDauTiengViet(tt.TenTinhThanhDayDu),
							MaGHN = tt.MaGiaoHangNhanh,
							Ma = tt.MaHanhChinh,
							LanCuoiDongBo = DateTime.Now
						};

						// The district step below reads tTinhThanh.id for IdTinhThanh, so the new
						// province needs the id assigned when it is stored.
						App.dt.ThemTinhThanh(tTinhThanh);
						soTinhThemMoi++;
					}

					// Xử lý từng quận huyện
					foreach (var qh in tt.ListQuanHuyen)
					{
						// District matching is by code first. The name fallback is limited to the
						// same province and skips rows that already carry this code. The first
						// filter compares with spaces removed, so "ba dinh" becomes "badinh". When
						// several rows match, the second lookup compares the name with its spaces
						// kept.
						clsQuanHuyen tQuanHuyen = App.lstQuanHuyen.FirstOrDefault(s => s.Ma == qh.MaHanhChinh);
						if (tQuanHuyen == null)
						{
							// Tìm quận huyện chỉ gắn với đúng tỉnh thành
							// Điều kiện: id_tinh_thanh == tTinhThanh.id và tên rút gọn khớp nhau
							var arrQuanHuyen = App.lstQuanHuyen.Where(s =>
								s.IdTinhThanh == tTinhThanh.id &&
								s.TenNganGonKhongDau == qh.TenQuanHuyenRutGonKhongDau.Replace(" ", "") &&
								s.Ma != qh.MaHanhChinh).ToList(); // Tìm list theo tên

							if (arrQuanHuyen.Count == 1)
							{
								// Chỉ có 1 quận huyện cùng tên thì lấy luôn
								tQuanHuyen = arrQuanHuyen[0];
							}
							else if (arrQuanHuyen.Count > 1)
							{
								// Nhiều quận huyện cùng tên → lấy quận huyện đầu tiên khớp tên đầy đủ
								tQuanHuyen = App.lstQuanHuyen.FirstOrDefault(s => s.IdTinhThanh == tTinhThanh.id
								&& s.TenNganGonKhongDau == qh.TenQuanHuyenRutGonKhongDau
								&& s.Ma != qh.MaHanhChinh);
							}
						}

						// With no match, a fresh object is built; its id fails the id > 0 test
						// below, so it is inserted rather than updated.
						if (tQuanHuyen == null)
						{
							// Thêm mới quận huyện
							tQuanHuyen = new clsQuanHuyen();
						}

						tQuanHuyen.Ten = qh.TenQuanHuyen;
						tQuanHuyen.TenJT = qh.TenQuanHuyenJT;
						tQuanHuyen.TenNganGon = qh.TenQuanHuyenRutGon;
						tQuanHuyen.TenKhongDau = mdlGlobals.BoDauTiengViet(tQuanHuyen.Ten);
						tQuanHuyen.Ma = qh.MaHanhChinh;
						tQuanHuyen.MaGHN = qh.MaGiaoHangNhanh;
						tQuanHuyen.IdTinhThanh = tTinhThanh.id;
						tQuanHuyen.LanCuoiDongBo = DateTime.Now;
						// The id decides between update and insert. The ward loop then uses
						// tQuanHuyen.id as IdQuanHuyen, so an inserted district needs its stored
						// id here.
						if (tQuanHuyen.id > 0)
						{
							soHuyenCapNhat++;
							App.dt.SuaQuanHuyen(tQuanHuyen); // Update
						}
						else
						{
							App.dt.ThemQuanHuyen(tQuanHuyen); // Add new
							soHuyenThemMoi++;
						}

						// Xử lý từng phường xã
						foreach (var px in qh.ListPhuongXa)
						{
							// Ward matching mirrors the district matching: code first, then a name
							// match limited to the current district.
							clsPhuongXa phuongXa = App.lstPhuongXa.FirstOrDefault(s => s.Ma == px.MaHanhChinh);
							if (phuongXa == null)
							{
								// Tìm phường xã chỉ gắn với đúng quận huyện
								var arrPhuongXa = App.lstPhuongXa.Where(s =>
									s.IdQuanHuyen == tQuanHuyen.id &&
									s.TenNganGonKhongDau == px.TenPhuongXaRutGonKhongDau.Replace(" ", "") &&
									s.Ma != px.MaHanhChinh).ToList();

								if (arrPhuongXa.Count == 1)
								{
									phuongXa = arrPhuongXa[0];
								}
								else if (arrPhuongXa.Count > 1)
								{
									phuongXa = App.lstPhuongXa.FirstOrDefault(s => s.IdQuanHuyen == tQuanHuyen.id
									&& s.TenNganGonKhongDau == px.TenPhuongXaRutGonKhongDau
									&& s.Ma != px.MaHanhChinh);
								}
							}

							if (phuongXa == null)
							{
								phuongXa = new clsPhuongXa();
							}

							phuongXa.Ten = px.TenPhuongXa;
							phuongXa.TenKhongDau = mdlGlobals.BoDauTiengViet(phuongXa.Ten);
							phuongXa.TenNganGon = px.TenPhuongXaRutGon;
							phuongXa.MaGHN = px.MaGiaoHangNhanh;
							phuongXa.Ma = px.MaHanhChinh;
							phuongXa.IdQuanHuyen = tQuanHuyen.id;
							phuongXa.TenJT = px.TenPhuongXaJT;
							phuongXa.LanCuoiDongBo = DateTime.Now;
							// Only rows that already exist (id > 0) are counted as updates; the
							// rest go to the new-record count.
							if (phuongXa.id > 0)
							{
								soXaCapNhat++;
								App.dt.SuaPhuongXa(phuongXa);
							}
							else
							{
								App.dt.ThemPhuongXa(phuongXa);
								soXaThemMoi++;
							}
						}
					}
				}

				// Hiển thị số liệu thống kê
				AppendLog($"Số tỉnh thành cập nhật: {soTinhCapNhat:n0}", LogType.Info);
				// Each level reports updated, added and their sum; for example, 3 updated plus 2
				// added gives a total of 5.
				AppendLog($"Số tỉnh thành thêm mới: {soTinhThemMoi:n0}", LogType.Info);
				AppendLog($"Tổng số tỉnh thay đổi: {soTinhCapNhat + soTinhThemMoi:n0}", LogType.Info);

				AppendLog($"Số quận huyện cập nhật: {soHuyenCapNhat:n0}", LogType.Info);
				AppendLog($"Số quận huyện thêm mới: {soHuyenThemMoi:n0}", LogType.Info);
				AppendLog($"Tổng số quận huyện thay đổi: {soHuyenCapNhat + soHuyenThemMoi:n0}", LogType.Info);

				AppendLog($"Số phường xã cập nhật: {soXaCapNhat:n0}", LogType.Info);
				AppendLog($"Số phường xã thêm mới: {soXaThemMoi:n0}", LogType.Info);
				AppendLog($"Tổng số phường xã thay đổi: {soXaCapNhat + soXaThemMoi:n0}", LogType.Info);
				// ====== KẾT THÚC THỐNG KÊ ====== 

				AppendLog("Đồng bộ dữ liệu thành công!", LogType.Success);
				// Reloading resets the picker to "ALL" after the sync.
				LoadTinhThanh();
			}
			else
			{
				await DisplayAlertAsync("Lỗi", $"{ketQua.ThongBao}", "OK");
				AppendLog($"Lỗi: {ketQua.ThongBao}", LogType.Error);
			}
		}
		catch (Exception ex)
		{
			await DisplayAlertAsync("Lỗi", $"Đã xảy ra lỗi: {ex.Message}", "OK");
			AppendLog($"Lỗi: {ex.Message}", LogType.Error);
		}
		finally
		{
			IsBusy = false;
		}
	}

	private void OnTinhThanhSelected(object sender, EventArgs e)
	{
	}

	/// <summary>
	/// A manual refresh that re-reads provinces from the database and resets the selection.
	/// </summary>
	private void OnCapNhatTinhThanhClicked(object sender, EventArgs e)
	{
		LoadTinhThanh();
	}

	/// <summary>
	/// Prefixes the message with the time as [HH:mm:ss] and wraps it in a paragraph coloured by
	/// type: Error is red, Warning orange, Success green, and anything else, such as Info, black.
	/// </summary>
	private void AppendLog(string message, LogType logType)
	{
		var currentTime = DateTime.Now.ToString("HH:mm:ss");

		var color = logType switch
		{
			LogType.Error => "red",
			LogType.Warning => "orange",
			LogType.Success => "green",
			_ => "black"
		};

		var newLogEntry = $"<p style='margin:0;color:{color}'>[{currentTime}] {message}</p>";
		// Entries are only appended, so the log grows for as long as the page lives.
		txtThongTin.Text += newLogEntry;
	}
}
