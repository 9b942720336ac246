using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.NghiepVu.ThongKe;

public partial class PageTongHopDonHang : ContentPage
{
    private List<clsViewDonHang> danhSachDonHang;
    private List<clsTrangThaiDonHang> danhSachTrangThai;
    private List<clsTrangThaiDonHang> trangThaiDaChon;
    private List<clsDonViGiaoHang> danhSachDonViGiaoHang;
    private List<clsTaiKhoanDayDon> danhSachTaiKhoanDayDon;
    private clsDonViGiaoHang donViGiaoHangDaChon;
    private clsTaiKhoanDayDon taiKhoanDayDonDaChon;
    private ObservableCollection<TrangThaiViewModel> trangThaiViewModels = new();
    private DateTime tuNgay;
    private DateTime denNgay;
    private ObservableCollection<StatusStatistics> thongKeTrangThai = new();
    public PageTongHopDonHang()
    {
        InitializeComponent();
        
        danhSachDonHang = new List<clsViewDonHang>();
        danhSachTrangThai = new List<clsTrangThaiDonHang>();
        
        // Load danh sách trạng thái
        if (App.lstTrangThaiDonHang != null)
        {
            danhSachTrangThai.AddRange(App.lstTrangThaiDonHang);
        }

        // Tạo view models cho danh sách trạng thái với số lượng đơn hàng
        trangThaiViewModels = new ObservableCollection<TrangThaiViewModel>(
            danhSachTrangThai.Select(tt => new TrangThaiViewModel(tt, 0))
        );

        // Khởi tạo danh sách trạng thái đã chọn (ban đầu chọn tất cả)
        trangThaiDaChon = new List<clsTrangThaiDonHang>(danhSachTrangThai);

        // Thiết lập giá trị mặc định cho thời gian
        tuNgay = DateTime.Today.AddDays(-3);
        dpTuNgay.Date = tuNgay.Date;
        tpTuNgay.Time = new TimeSpan(0, 0, 0);

        denNgay = DateTime.Today.AddDays(1).AddSeconds(-1);
        dpDenNgay.Date = denNgay.Date;
        tpDenNgay.Time = new TimeSpan(23, 59, 59);

        // Gắn view models và binding
        cvTrangThai.ItemsSource = trangThaiViewModels;
        cvThongKeTrangThai.ItemsSource = thongKeTrangThai;

        // Load dữ liệu ban đầu
        LoadDonViGiaoHang();
        LoadTaiKhoanDayDon();
        LoadData();
    }

    // Method to load all shipping units
    private void LoadDonViGiaoHang()
    {
        danhSachDonViGiaoHang = App.dt.LayDanhSachDonViGiaoHang();
        if (danhSachDonViGiaoHang == null)
        {
            danhSachDonViGiaoHang = new List<clsDonViGiaoHang>();
        }
        
        // Add a default "None" option at the beginning
        var defaultOption = new clsDonViGiaoHang { id = -1, TenRutGon = "Tất cả" };
        var displayList = new List<clsDonViGiaoHang> { defaultOption };
        displayList.AddRange(danhSachDonViGiaoHang);
        
        pickerDonViGiaoHang.ItemsSource = displayList;
        // Setting SelectedIndex can raise the picker's SelectedIndexChanged event if it is wired,
        // which resets the selected carrier to null and reloads the account list.
        pickerDonViGiaoHang.SelectedIndex = 0; // Default to "None"
    }
    
    // Method to load all delivery accounts
    private void LoadTaiKhoanDayDon()
    {
        danhSachTaiKhoanDayDon = App.dt.LayDanhSachTaiKhoanDayDon();
        if (danhSachTaiKhoanDayDon == null)
        {
            danhSachTaiKhoanDayDon = new List<clsTaiKhoanDayDon>();
        }
        
        // Add a default "None" option at the beginning
        var defaultOption = new clsTaiKhoanDayDon { id = -1, Ten = "Tất cả" };
        var displayList = new List<clsTaiKhoanDayDon> { defaultOption };
        displayList.AddRange(danhSachTaiKhoanDayDon);
        
        pickerTaiKhoanDayDon.ItemsSource = displayList;
        pickerTaiKhoanDayDon.SelectedIndex = 0; // Default to "None"
    }

    private void LoadData()
    {
        // Kết hợp ngày và giờ
        DateTime ngayGioBatDau = (dpTuNgay.Date ?? DateTime.Today).Add(tpTuNgay.Time ?? TimeSpan.Zero);
        // The end time is added as given, so the default end of 23:59:59 makes the range cover the
        // whole final day. The pickers, not tuNgay/denNgay, drive the query here, so a date
        // changed without pressing the filter button still applies on the next reload.
        DateTime ngayGioKetThuc = (dpDenNgay.Date ?? DateTime.Today).Add(tpDenNgay.Time ?? TimeSpan.Zero);
        tuNgay = ngayGioBatDau;
        denNgay = ngayGioKetThuc;

        // Chuyển đổi các trạng thái đã chọn thành danh sách ID
        List<int> trangThaiIds = trangThaiDaChon.Select(t => t.id).ToList();
        
        // Lấy danh sách ID đơn vị giao hàng và tài khoản đẩy đơn đã chọn
        int? donViGiaoHangId = donViGiaoHangDaChon?.id;
        int? taiKhoanDayDonId = taiKhoanDayDonDaChon?.id;
        
        // Lấy dữ liệu đơn hàng
        danhSachDonHang = GetFilteredOrders(ngayGioBatDau, ngayGioKetThuc, trangThaiIds, donViGiaoHangId, taiKhoanDayDonId);
        
        // Cập nhật số lượng cho mỗi trạng thái
        UpdateSummaryStats();
        UpdateStatusStatistics();
    }

    private List<clsViewDonHang> GetFilteredOrders(DateTime from, DateTime to, List<int> statusIds, int? idDonViGiaoHang = null, int? idTaiKhoanDayDon = null)
    {
        try
        {
            // Lấy dữ liệu từ database
            var orders = App.dt.TimKiemDonHang(
                "",
                null,
                from,
                to,
                null,
                null,
                null,
                null
            );

            if (orders == null)
            {
                return new List<clsViewDonHang>();
            }

            // Lọc theo danh sách trạng thái được chọn
            if (statusIds == null || statusIds.Count == 0)
            {
                return new List<clsViewDonHang>();
            }

            // An empty status selection returns no orders rather than all orders. Deselecting
            // every status in the list therefore shows zero totals.
            var filteredOrders = orders.Where(order => statusIds.Contains(order.IdTrangThaiDonHang)).ToList();
            
            // Lọc theo đơn vị giao hàng nếu được chọn
            if (idDonViGiaoHang.HasValue && idDonViGiaoHang.Value > 0)
            {
                filteredOrders = filteredOrders.Where(order => 
                    order.IdDonViGiaoHang.HasValue && 
                    order.IdDonViGiaoHang.Value == idDonViGiaoHang.Value).ToList();
            }
            
            // Lọc theo tài khoản đẩy đơn nếu được chọn
            if (idTaiKhoanDayDon.HasValue && idTaiKhoanDayDon.Value > 0)
            {
                filteredOrders = filteredOrders.Where(order => 
                    order.IdTaiKhoanDayDon.HasValue && 
                    order.IdTaiKhoanDayDon.Value == idTaiKhoanDayDon.Value).ToList();
            }
            
            return filteredOrders;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Lỗi khi lọc đơn hàng: {ex.Message}");
            return new List<clsViewDonHang>();
        }
    }

    private void UpdateSummaryStats()
    {
        // Kiểm tra nếu không có dữ liệu
        if (danhSachDonHang == null || danhSachDonHang.Count == 0)
        {
            lblTongDonHang.Text = "0";
            lblTongDoanhThu.Text = "0 đ";
            lblSoKhachHang.Text = "0";
            lblTBDonNgay.Text = "0";
            lblTBDoanhThuDon.Text = "0 đ";
            lblDaGiaoHang.Text = "0%";
            
            // Update status counts
            UpdateStatusCountLabels();
            return;
        }
        
        // Tính toán các thống kê từ dữ liệu
        int tongDonHang = danhSachDonHang.Count;
        lblTongDonHang.Text = tongDonHang.ToString("N0");
        
        float tongDoanhThu = danhSachDonHang.Sum(o => o.TongTien);
        lblTongDoanhThu.Text = $"{tongDoanhThu:N0} đ";
        
        // Số khách hàng (unique customers)
        int soKhachHang = danhSachDonHang.Select(o => o.IdKhachHang).Distinct().Count();
        lblSoKhachHang.Text = soKhachHang.ToString("N0");
        
        // Trung bình đơn hàng mỗi ngày
        var khoangThoiGian = denNgay - tuNgay;
        double soNgay = khoangThoiGian.TotalDays;
        // denNgay and tuNgay hold the span LoadData queried. With the defaults the span
        // is three days and one second short of four days (about 3.99 days). The Max keeps spans
        // under one day, including zero, from inflating the average.
        double tbDonNgay = tongDonHang / Math.Max(1, soNgay);
        lblTBDonNgay.Text = tbDonNgay.ToString("N1");
        
        // Trung bình doanh thu mỗi đơn
        float tbDoanhThuDon = tongDonHang > 0 ? tongDoanhThu / tongDonHang : 0;
        lblTBDoanhThuDon.Text = $"{tbDoanhThuDon:N0} đ";
        
        // Phần trăm đã giao hàng
        int soDonDaGiao = danhSachDonHang.Count(o => o.DaDay);
        // The cast to float comes before the division. Without it, integer division would give 0
        // for any share under 100%. Example: 3 of 8 orders dispatched gives 37.5%.
        float phanTramDaGiao = tongDonHang > 0 ? (float)soDonDaGiao / tongDonHang * 100 : 0;
        lblDaGiaoHang.Text = $"{phanTramDaGiao:N1}%";
        
        // Update status counts
        UpdateStatusCountLabels();
    }
    
    private void UpdateStatusCountLabels()
    {
        // Group by status and count
        var statusCounts = danhSachDonHang
            .GroupBy(o => o.IdTrangThaiDonHang)
            .ToDictionary(g => g.Key, g => g.Count());
            
        // Update the ViewModel counts
        foreach (var tt in trangThaiViewModels)
        {
            // Statuses with no orders in the current result are set to 0 rather than keeping the
            // last count.
            tt.SoLuong = statusCounts.ContainsKey(tt.Id) ? statusCounts[tt.Id] : 0;
        }
    }
    
    private void UpdateStatusStatistics()
    {
        // Clear existing data
        thongKeTrangThai.Clear();
        
        // If no data, just return (empty collection)
        if (danhSachDonHang == null || danhSachDonHang.Count == 0)
        {
            return;
        }
        
        // Group by status and count
        var groupedByStatus = danhSachDonHang
            .GroupBy(o => o.IdTrangThaiDonHang)
            .Select(g => new
            {
                StatusId = g.Key,
                StatusCount = danhSachTrangThai.FirstOrDefault(t => t.id == g.Key),
                Count = g.Count(),
                Percentage = (float)g.Count() / danhSachDonHang.Count * 100
            })
            .OrderByDescending(s => s.Count)
            .ToList();
            
        // Add to observable collection
        foreach (var status in groupedByStatus)
        {
            // Parse the color (with error handling)
            Color color;
            try
            {
                // A missing status definition or colour falls back to a grey hex value. An
                // unparsable colour string falls back to Colors.Gray, which keeps one bad value
                // from breaking the whole list.
                color = Color.FromArgb(status.StatusCount?.MauDaiDien ?? "#CCCCCC");
            }
            catch
            {
                color = Colors.Gray;
            }
            
            thongKeTrangThai.Add(new StatusStatistics
            {
                StatusName = status.StatusCount?.TenTrangThaiDonHang ?? "Unknown",
                ColorHex = status.StatusCount?.MauDaiDien ?? "#CCCCCC",
                Color = color,
                Count = status.Count,
                Percentage = status.Percentage
            });
        }
    }

    private void pickerDonViGiaoHang_SelectedIndexChanged(object sender, EventArgs e)
    {
        var selectedDonViGiaoHang = pickerDonViGiaoHang.SelectedItem as clsDonViGiaoHang;
        if (selectedDonViGiaoHang != null)
        {
            // If "None" is selected (id = -1), set to null
            donViGiaoHangDaChon = selectedDonViGiaoHang.id > 0 ? selectedDonViGiaoHang : null;
            
            // Refresh delivery accounts based on selected delivery unit
            if (donViGiaoHangDaChon != null)
            {
                LoadTaiKhoanDayDonTheoGiaoHang(donViGiaoHangDaChon.id);
            }
            else
            {
                LoadTaiKhoanDayDon(); // Reset to all delivery accounts
            }
        }
    }
    
    private void LoadTaiKhoanDayDonTheoGiaoHang(int idDonViGiaoHang)
    {
        try
        {
            // Get delivery accounts for the selected delivery unit
            var taiKhoanDayDon = App.dt.LayDanhSachTaiKhoanDayDonTheoIDDonViGiaoHang(idDonViGiaoHang);
            if (taiKhoanDayDon == null)
            {
                taiKhoanDayDon = new List<clsTaiKhoanDayDon>();
            }

            // Add a default "None" option at the beginning
            var defaultOption = new clsTaiKhoanDayDon { id = -1, Ten = "Tất cả" };
            var displayList = new List<clsTaiKhoanDayDon> { defaultOption };
            displayList.AddRange(taiKhoanDayDon);

            pickerTaiKhoanDayDon.ItemsSource = displayList;
            pickerTaiKhoanDayDon.SelectedIndex = 0; // Default to "None"
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Lỗi khi tải tài khoản đẩy đơn: {ex.Message}");
            // If error, show just the default option
            var defaultOption = new clsTaiKhoanDayDon { id = -1, Ten = "Tất cả" };
            pickerTaiKhoanDayDon.ItemsSource = new List<clsTaiKhoanDayDon> { defaultOption };
            pickerTaiKhoanDayDon.SelectedIndex = 0;
        }
    }
    
    private void pickerTaiKhoanDayDon_SelectedIndexChanged(object sender, EventArgs e)
    {
        var selectedTaiKhoan = pickerTaiKhoanDayDon.SelectedItem as clsTaiKhoanDayDon;
        if (selectedTaiKhoan != null)
        {
            // If "None" is selected (id = -1), set to null
            taiKhoanDayDonDaChon = selectedTaiKhoan.id > 0 ? selectedTaiKhoan : null;
        }
    }

    private void btnLocDuLieu_Clicked(object sender, EventArgs e)
    {
        // Kết hợp ngày và giờ
        tuNgay = (dpTuNgay.Date ?? DateTime.Today).Add(tpTuNgay.Time ?? TimeSpan.Zero);
        denNgay = (dpDenNgay.Date ?? DateTime.Today).Add(tpDenNgay.Time ?? TimeSpan.Zero);
        
        // Kiểm tra khoảng thời gian hợp lệ
        if (denNgay < tuNgay)
        {
            DisplayAlertAsync("Thông báo", "Ngày kết thúc phải lớn hơn ngày bắt đầu", "OK");
            return;
        }
        
        LoadData();
    }
    
    private void cvTrangThai_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            // Cập nhật danh sách trạng thái đã chọn
            var selectedViewModels = cvTrangThai.SelectedItems.Cast<TrangThaiViewModel>().ToList();
            // SelectedItems holds the view models, so the selection has to be mapped back to the
            // status objects whose ids drive the filter.
            trangThaiDaChon = selectedViewModels.Select(vm => vm.GetTrangThai()).ToList();
            
            // Tải lại dữ liệu ngay khi chọn thay đổi
            LoadData();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Lỗi khi thay đổi lựa chọn trạng thái: {ex.Message}");
        }
    }

    private void datePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        // Không tự động tải lại dữ liệu, chỉ khi người dùng nhấn "Lọc dữ liệu"
    }

    private void timePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Không tự động tải lại dữ liệu, chỉ khi người dùng nhấn "Lọc dữ liệu"
    }

    private void RefreshTrangThaiList()
    {
        // Reload the list from App
        danhSachTrangThai = new List<clsTrangThaiDonHang>();
        if (App.lstTrangThaiDonHang != null)
        {
            danhSachTrangThai.AddRange(App.lstTrangThaiDonHang);
        }

        // Preserve selected status IDs
        var selectedIds = trangThaiDaChon?.Select(t => t.id).ToList() ?? new List<int>();
        // Status selection is kept by id across reloads, because App.lstTrangThaiDonHang may
        // return new objects. If none of the old ids survive, the selection falls back to all
        // statuses.
        trangThaiDaChon = danhSachTrangThai.Where(t => selectedIds.Contains(t.id)).ToList();
        if (trangThaiDaChon.Count == 0)
        {
            trangThaiDaChon = new List<clsTrangThaiDonHang>(danhSachTrangThai);
        }

        // Update view models
        trangThaiViewModels.Clear();
        foreach (var tt in danhSachTrangThai)
        {
            trangThaiViewModels.Add(new TrangThaiViewModel(tt, 0));
        }

        // Restore selection (ensure the collection view reflects selected items)
        var selectedViewModels = trangThaiViewModels.Where(vm => selectedIds.Contains(vm.Id)).ToList();
        cvTrangThai.ItemsSource = trangThaiViewModels;
        foreach (var vm in selectedViewModels)
        {
            // Adding items one at a time can raise SelectionChanged for each addition, and each
            // one rebuilds trangThaiDaChon and reloads the data.
            cvTrangThai.SelectedItems.Add(vm);
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The status list is refreshed before the pickers and data load, so LoadData filters with
        // the refreshed selection. Every return to this page also resets the carrier and account
        // pickers to "Tất cả".
        RefreshTrangThaiList();
        LoadDonViGiaoHang();
        LoadTaiKhoanDayDon();
        LoadData();
    }

    // Event handler for the quick access to order management
    private void btnQuanLyDonHang_Clicked(object sender, EventArgs e)
    {
        // Navigate to Quản lý đơn hàng
        var quanLyDonHangPage = new PageQuanLyDonHang();
        Navigation.PushAsync(quanLyDonHangPage);
    }
}
