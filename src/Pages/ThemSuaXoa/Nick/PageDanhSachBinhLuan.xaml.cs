/*
 * Shows one nick's comments together with its linked customer, and lets the user search, export,
 * print or share them. The constructor fills the header, looks up the customer and loads every
 * comment. Each later load re-reads the nick's comments from App.dt, filters them by keyword and
 * rebuilds the bound collection. _danhSachViewBinhLuan holds the raw rows from the last load and
 * _danhSachBinhLuan holds the display rows; export, print and share all work from these two lists.
 * Typing in the search box reloads through a 500 ms timer, so the list is rebuilt once the user
 * pauses.
 */
using FacebookLivePrinter.Models;
using CommunityToolkit.Maui.Alerts;
using ClosedXML.Excel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using System.Data;
using FacebookLivePrinter.Pages.ThemSuaXoa.KhachHang;
using CommunityToolkit.Maui.Extensions;
using System;
using System.Collections.ObjectModel;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.Nick;

public partial class PageDanhSachBinhLuan : ContentPage
{
    /// <summary>
    /// The nick the page was opened for; every load and action reads it.
    /// </summary>
    private clsNick _nickHienTai;
    /// <summary>
    /// Customer linked to the nick, or null; it is re-read after editing so the header stays
    /// current.
    /// </summary>
    private clsKhachHang _khachHang;
    /// <summary>
    /// Raw rows from the last load, after keyword filtering; printing uses this list rather than
    /// the display rows.
    /// </summary>
    private List<clsViewBinhLuan> _danhSachViewBinhLuan;
    /// <summary>
    /// Bound to lwBinhLuan, so it is cleared and refilled in place rather than replaced, which
    /// keeps the binding live.
    /// </summary>
    private ObservableCollection<clsBinhLuanDisplay> _danhSachBinhLuan;
    /// <summary>
    /// Search delay timer, restarted on each keystroke and stopped on its first tick, so it fires
    /// once per pause in typing.
    /// </summary>
    private IDispatcherTimer _trmTimKiemCham;

    public PageDanhSachBinhLuan(clsNick nick)
    {
        InitializeComponent();
        _nickHienTai = nick;
        _danhSachBinhLuan = new ObservableCollection<clsBinhLuanDisplay>();
        lwBinhLuan.ItemsSource = _danhSachBinhLuan;
        // The timer comes from the app dispatcher, so Tick runs on the UI thread and can touch
        // controls directly.
        _trmTimKiemCham = Application.Current.Dispatcher.CreateTimer();
        _trmTimKiemCham.Interval = TimeSpan.FromMilliseconds(500);
        _trmTimKiemCham.Tick += (s, e) =>
        {
            TimerTimKiem_Tick();
        };

        // Order is header, then customer, then the full unfiltered comment list.
        HienThiThongTinNick();
        LayThongTinKhachHang();
        LoadDanhSachBinhLuan("");
    }

    private void HienThiThongTinNick()
    {
        if (_nickHienTai != null)
        {
            lblTenFacebook.Text = _nickHienTai.Ten;
            lblNick.Text = _nickHienTai.Nick;
            lblUID.Text = _nickHienTai.UID;
            imgAnhDaiDien.Source = _nickHienTai.DuongDanAnh;
        }
    }

    private void LayThongTinKhachHang()
    {
        if (_nickHienTai != null)
        {
            // Null means no customer is linked; the else branch blanks the fields and hides the
            // edit button.
            _khachHang = App.dt.LayKhachHangTheoIdNick(_nickHienTai.id);
            if (_khachHang != null)
            {
                lblTenKhachHang.Text = _khachHang.TenKhachHang;
                lblSoDienThoai.Text = _khachHang.SoDienThoai;
                // "n0" adds group separators, e.g. 12345 shows as 12,345 in an English culture.
                lblSoKhachHang.Text = _khachHang.So.ToString("n0");
                lblDiaChi.Text = _khachHang.DiaChi;                
                btnSuaKhachHang.IsVisible = true;
            }
            else
            {
                lblTenKhachHang.Text = "Chưa có thông tin";
                lblSoDienThoai.Text = "";
                lblSoKhachHang.Text = "";
                lblDiaChi.Text = "";
                btnSuaKhachHang.IsVisible = false;
            }
        }
    }

    /// <summary>
    /// Rebuilds the list from the store on every call, so changes made elsewhere show on refresh;
    /// an empty or whitespace keyword keeps every row.
    /// </summary>
    private void LoadDanhSachBinhLuan(string tuKhoa)
    {
        if (_nickHienTai == null) return;

        _danhSachViewBinhLuan = App.dt.LayDanhSachBinhLuanTheoIdNick(_nickHienTai.id);

        // Lọc theo từ khóa nếu có
        if (!string.IsNullOrWhiteSpace(tuKhoa))
        {
            // Case-insensitive substring match on content; rows with null or empty content are
            // dropped whenever a keyword is given. The livestream count below is taken after this
            // filter, e.g. matching rows in livestreams 4, 4 and 7 give 2.
            _danhSachViewBinhLuan = _danhSachViewBinhLuan
                .Where(x => !string.IsNullOrEmpty(x.NoiDungBinhLuan) && x.NoiDungBinhLuan.Contains(tuKhoa, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        //cập nhật ra giao diện
        _danhSachBinhLuan.Clear();

        //Tính số lần livestream
        int soLanLivestream = _danhSachViewBinhLuan.Select(x=>x.IdLanLivestream).Distinct().Count();

        //cập nhật danh sách bình luận
        foreach (var item in _danhSachViewBinhLuan.OrderByDescending(x => x.BinhLuanLuc))
        {
            // One display row per raw row, newest BinhLuanLuc first, with SoLivestream fetched
            // from App.dt once per row. A null or zero SoChot gives SoChot 0 and CoSoChot false;
            // an IdDonHang of 0 still builds a "#" code but CoMaDonHang is false, so the shared
            // text leaves it out.
            clsBinhLuanDisplay itemm = new clsBinhLuanDisplay
            {
                NoiDung = item.NoiDungBinhLuan,

                // Số livestream
                SoLivestream = App.dt.LaySoLivestreamTheoId(item.IdLanLivestream),

                NgayBinhLuan = item.BinhLuanLuc,

                // Số chốt
                SoChot = item.SoChot ?? 0,
                CoSoChot = item.SoChot != null && item.SoChot > 0,
                TongSoChot = item.TongSoChot,
                CoTongSoChot = item.TongSoChot > 0,

                // Mã đơn hàng                
                MaDonHang = item.IdDonHang != null ? "#" + item.SoDonHangString : "",
                CoMaDonHang = item.IdDonHang != null && item.IdDonHang > 0,

                // Thông tin bắt được
                SoDienThoaiBatDuoc = item.SoDienThoaiBatDuoc ?? "",
                CoSoDienThoai = !string.IsNullOrWhiteSpace(item.SoDienThoaiBatDuoc),
                MaHangBatDuoc = item.MaHangBatDuoc ?? "",
                CoMaHang = !string.IsNullOrWhiteSpace(item.MaHangBatDuoc),

                // Ghi chú
                GhiChu = item.GhiChu ?? "",
                CoGhiChu = !string.IsNullOrWhiteSpace(item.GhiChu),

                // Lưu ID để xử lý khi click
                IdLanLivestream = item.IdLanLivestream
            };

            // Set flag tổng hợp
            itemm.CoThongTinBatDuoc = itemm.CoSoDienThoai || itemm.CoMaHang;

            // CoThongTinBatDuoc is set after the initializer because it reads two flags on the new
            // object.
            _danhSachBinhLuan.Add(itemm);
        }

        // Update labels
        lblSoLuong.Text = _danhSachBinhLuan.Count.ToString("n0");

        //Cập nhật số lần live
        lblSoLanLivestream.Text = soLanLivestream.ToString("n0");
    }


    /// <summary>
    /// Stops first so the timer does not repeat, then searches with the box text as it stands now.
    /// </summary>
    private void TimerTimKiem_Tick()
    {
        // Gọi hàm tìm kiếm thực tế
        _trmTimKiemCham.Stop();
        LoadDanhSachBinhLuan(txtTimKiem.Text);
    }

    private void txtTimKiem_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Non-empty text restarts the delay; typing "abc" quickly stops and restarts the timer
        // three times, so only one load runs, 500 ms after "c".
        if (!String.IsNullOrEmpty(e.NewTextValue))
        {
            _trmTimKiemCham.Stop(); // Reset nếu đang gõ
            _trmTimKiemCham.Start();
            btnXoaTimKiem.IsVisible = true;
        }
        else
        {
            // Cleared text reloads the full list at once, without waiting on the timer.
            LoadDanhSachBinhLuan("");
            btnXoaTimKiem.IsVisible = false;
        }
    }

    private void btnXoaTimKiem_Clicked(object sender, EventArgs e)
    {
        // Setting the text to empty raises TextChanged, whose empty branch reloads the full list
        // and hides this button.
        txtTimKiem.Text = "";
        txtTimKiem.Unfocus();
    }

    private void btnTimKiem_Clicked(object sender, EventArgs e)
    {
        // Searches at once, bypassing the delay timer.
        LoadDanhSachBinhLuan(txtTimKiem.Text);
        txtTimKiem.Unfocus();
    }

    private void refMain_Refreshing(object sender, EventArgs e)
    {
        LoadDanhSachBinhLuan(txtTimKiem.Text);
        // The load is synchronous, so the spinner can be cleared right after it returns.
        refMain.IsRefreshing = false;
    }

    private async void btnSuaKhachHang_Clicked(object sender, EventArgs e)
    {
        if (_khachHang != null)
        {
            try
            {
                // When the edit page raises SuaKhachHang, the handler re-reads the customer from
                // the store rather than using the object passed back.
                PageSuaKhachHang ss = new PageSuaKhachHang(_khachHang);
                ss.SuaKhachHang += (c, khachHang) => {
                    //Update khách hàng mới
                    LayThongTinKhachHang();
                };
                await Navigation.PushAsync(ss);
            }
            catch (Exception ex)
            {
                // Failures while opening the edit page are shown as a short toast.
                await Toast.Make("Lỗi: " + ex.Message, CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            }
        }
        else
        {
            await Toast.Make("Chưa có thông tin khách hàng", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
        }
    }

    /// <summary>
    /// Exports the display rows as they stand, current filter included, into one sheet built from
    /// mdlGlobals.ToDataTable. It saves the workbook to the cache folder and then offers the file
    /// through the share sheet.
    /// </summary>
    private async void btnXuatExcel_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Tạo DataTable
            var dt = mdlGlobals.ToDataTable(_danhSachBinhLuan.ToList());
            // Export to Excel using ClosedXML
            using (var wb = new XLWorkbook())
            {
                // Adding a DataTable writes its column names as row 1, which is why row 1 is
                // styled as the header.
                var ws = wb.Worksheets.Add(dt, "BinhLuan");

                // Format header
                var headerRow = ws.Row(1);
                headerRow.Style.Font.Bold = true;
                headerRow.Style.Fill.BackgroundColor = XLColor.LightBlue;

                // Auto-fit columns
                ws.Columns().AdjustToContents();

                // The tick count makes each file name unique, so repeated exports do not overwrite
                // each other.
                string filename = $"BinhLuan_{_nickHienTai.Nick}_{DateTime.Now.Ticks}.xlsx";
                string file = Path.Combine(FileSystem.CacheDirectory, filename);
                wb.SaveAs(file);

                 // The toast shows before the share sheet opens; sharing happens inside the using
                 // block, after the file is already saved.
                 await Toast.Make("Đã xuất file Excel thành công", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();

                // Chia sẻ file
                await Share.Default.RequestAsync(new ShareFileRequest
                {
                    Title = "Chia sẻ danh sách bình luận",
                    File = new ShareFile(file)
                });               
            }
        }
        catch (Exception ex)
        {
            await Toast.Make("Lỗi xuất Excel: " + ex.Message, CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
        }
    }

    /// <summary>
    /// Does nothing when the list is empty. The popup returns 1 for printing with images and 2 for
    /// printing without; a tap outside or any other value cancels before the panel is disabled.
    /// </summary>
    private async void btnIn_Clicked(object sender, EventArgs e)
    {
        if (_danhSachBinhLuan.Count > 0)
        {
            bool InAnh = false;

            //gọi popup để chọn kiểu in
            var popup = new NghiepVu.PopupChonKieuIn("In " + _danhSachBinhLuan.Count().ToString("n0") + " comments?");
            var result = await this.ShowPopupAsync<int>(popup);
            // Tap bên ngoài → cancel
            if (result.WasDismissedByTappingOutsideOfPopup)
            {
                return;
            }

            // CommunityToolkit result.Result trả về int
            int kieu = result.Result;
            if (kieu == 1)
            {
                InAnh = true;
            }
            else if (kieu == 2)
            {
                InAnh = false;
            }
            else
            {
                return;
            }
            // Disables the page while printing is set up and run.
            pnlMain.IsEnabled = false;

            //Lấy danh sách id lần livestream
            List<int> lstIdLanLivestream = _danhSachBinhLuan.Select(x => x.IdLanLivestream).Distinct().ToList();

            //cập nhật thông báo tắt đi bật lại in sẽ nhanh hơn
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChoQuaTrinhIn"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            pnlMain.IsEnabled = false;

            //bắt đầu in
            clsDungChung.InBinhLuanTheoNhomMotNguoi(_nickHienTai, _danhSachViewBinhLuan, lstIdLanLivestream.ToList(), 1, 1, InAnh);

            // Re-enabled only when the print call returns normally.
            pnlMain.IsEnabled = true;
        }
    }

    private async void btnChiaSe_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Builds plain text from the display rows in their shown order, writing each optional
            // field only when its Co flag is set. The livestream count is read from
            // lblSoLanLivestream, so it matches the last load.
            string content = $"Danh sách bình luận của {_nickHienTai.Ten} (@{_nickHienTai.Nick})\n\n";

            if (_khachHang != null)
            {
                content += $"Thông tin khách hàng:\n";
                content += $"- Tên: {_khachHang.TenKhachHang}\n";
                content += $"- SĐT: {_khachHang.SoDienThoai}\n";
                content += $"- Địa chỉ: {_khachHang.DiaChi}\n\n";
            }

            content += $"Tổng số bình luận: {_danhSachBinhLuan.Count}\n";
            content += $"Số lần livestream: {lblSoLanLivestream.Text}\n\n";

            foreach (var item in _danhSachBinhLuan)
            {
                content += $"[Live #{item.SoLivestream}] {item.NgayBinhLuan}\n";
                content += $"{item.NoiDung}\n";
                if (item.CoSoDienThoai)
                    content += $"SĐT: {item.SoDienThoaiBatDuoc}\n";
                if (item.CoMaHang)
                    content += $"Mã hàng: {item.MaHangBatDuoc}\n";
                if (item.CoSoChot)
                    content += $"Chốt: {item.SoChot}\n";
                if (item.CoTongSoChot)
                    content += $"Tổng chốt: {item.TongSoChot}\n";
                if (item.CoMaDonHang)
                    content += $"Đơn hàng: {item.MaDonHang}\n";
                if (item.CoGhiChu)
                    content += $"Ghi chú: {item.GhiChu}\n";
                content += "\n";
            }

            // Any error, including one raised while building the text, is reported by the toast
            // below.
            await Share.Default.RequestAsync(new ShareTextRequest
            {
                Text = content,
                Title = "Chia sẻ danh sách bình luận"
            });
        }
        catch (Exception ex)
        {
            await Toast.Make("Lỗi chia sẻ: " + ex.Message, CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
        }
    }
}
