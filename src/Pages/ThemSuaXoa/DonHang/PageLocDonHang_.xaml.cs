/*
 * A filter page for orders: it shows pickers and fields for order status, delivery unit, push
 * account, push state, date range and customer, all seeded from the options it was opened with.
 * Every handler writes into tempOptions, a clone of those options, rather than into the object
 * passed in. The push-account list depends on the delivery unit and is reloaded or emptied
 * whenever the unit changes. Apply checks the date range, turns default dates into "no date
 * filter", hands the clone to FilterOptionsChanged subscribers and pops the page; Cancel pops it
 * without raising anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FacebookLivePrinter.Models;
using Microsoft.Maui.Controls;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.DonHang
{
    public partial class PageLocDonHang: ContentPage
    {
        private FilterOptions filterOptions;
        /// <summary>
        /// Working copy that all pickers and buttons edit; it leaves the page only through
        /// FilterOptionsChanged when Apply passes its date check.
        /// </summary>
        private FilterOptions tempOptions;
        private clsKhachHang? khachHangDaChon = null;
        /// <summary>
        /// Accounts of the currently selected delivery unit; replaced by an empty list whenever no
        /// unit is selected, so the account picker never offers accounts of another unit.
        /// </summary>
        private List<clsTaiKhoanDayDon>? danhSachTaiKhoanDayDon;
        /// <summary>
        /// The three fixed push-state choices; index 0 is the "all" entry carrying null, and the
        /// reset handlers rely on that position.
        /// </summary>
        private List<TrangThaiDayDonItem>? danhSachTrangThaiDayDon;

        /// <summary>
        /// Subscribers receive tempOptions itself, not a further copy.
        /// </summary>
        public event EventHandler<FilterOptions> FilterOptionsChanged;

        public PageLocDonHang(FilterOptions currentFilterOptions)
        {
            InitializeComponent();

            filterOptions = currentFilterOptions;
            // The page edits this copy; the object passed in is only read here.
            tempOptions = currentFilterOptions.Clone();

            // Load trạng thái đơn hàng
            pickerTrangThai.ItemsSource = App.lstTrangThaiDonHang;

            //Load đơn vị giao hàng
            pickerDonViGiaoHang.ItemsSource = App.lstDonViGiaoHang;

            // Chọn giá trị đã lưu cho trạng thái
            if (tempOptions.IdTrangThai.HasValue)
            {
                // If the saved id is no longer in the app list, the picker stays empty but
                // IdTrangThai keeps the saved value.
                var trangThai = App.lstTrangThaiDonHang.FirstOrDefault(t => t.id == tempOptions.IdTrangThai.Value);
                if (trangThai != null)
                {
                    pickerTrangThai.SelectedItem = trangThai;
                }
            }

            // Chọn giá trị đã lưu cho đơn vị giao hàng
            if (tempOptions.IdDonViGiaoHang.HasValue)
            {
                var donViGiaoHang = App.lstDonViGiaoHang.FirstOrDefault(d => d.id == tempOptions.IdDonViGiaoHang.Value);
                if (donViGiaoHang != null)
                {
                    pickerDonViGiaoHang.SelectedItem = donViGiaoHang;
                    
                    // Load tài khoản đẩy đơn cho đơn vị giao hàng này
                    danhSachTaiKhoanDayDon = App.dt.LayDanhSachTaiKhoanDayDonTheoIDDonViGiaoHang(donViGiaoHang.id);
                    pickerTaiKhoanDayDon.ItemsSource = danhSachTaiKhoanDayDon;

                    // Chọn tài khoản đã lưu
                    if (tempOptions.IdTaiKhoanDayDon.HasValue)
                    {
                        var taiKhoan = danhSachTaiKhoanDayDon.FirstOrDefault(t => t.id == tempOptions.IdTaiKhoanDayDon.Value);
                        if (taiKhoan != null)
                        {
                            pickerTaiKhoanDayDon.SelectedItem = taiKhoan;
                        }
                    }
                }
            }
            else
            {
                // Nếu không có đơn vị giao hàng được chọn, hiển thị danh sách rỗng
                danhSachTaiKhoanDayDon = new List<clsTaiKhoanDayDon>();
                // With no delivery unit, the account picker is empty; any saved IdTaiKhoanDayDon
                // is left in tempOptions as it was.
                pickerTaiKhoanDayDon.ItemsSource = danhSachTaiKhoanDayDon;
            }

            // Chọn giá trị đã lưu cho trạng thái đẩy đơn
            InitializeTrangThaiDayDon();

            // Hiển thị giá trị ngày giờ đã lưu
            if (tempOptions.TuNgay.HasValue)
            {
                var tuNgay = tempOptions.TuNgay.Value;
                dpTuNgay.Date = tuNgay.Date;
                // Seconds are dropped, so a saved 08:30:45 shows as 08:30.
                tpTuNgay.Time = new TimeSpan(tuNgay.Hour, tuNgay.Minute, 0);
            }
            else
            {
                // Mặc định là ngày hôm nay
                dpTuNgay.Date = DateTime.Today;
                // Together with 23:59 on the end picker, these are the defaults that Apply reads
                // as "no date filter".
                tpTuNgay.Time = new TimeSpan(0, 0, 0); // 00:00
            }

            if (tempOptions.DenNgay.HasValue)
            {
                var denNgay = tempOptions.DenNgay.Value;
                dpDenNgay.Date = denNgay.Date;
                tpDenNgay.Time = new TimeSpan(denNgay.Hour, denNgay.Minute, 0);
            }
            else
            {
                // Mặc định hiển thị ngày hiện tại để dễ thấy được hiệu quả
                var now = DateTime.Now;
                dpDenNgay.Date = now.Date;
                tpDenNgay.Time = new TimeSpan(23, 59, 0); // Mặc định cuối ngày
            }

            // Hiển thị khách hàng đã lưu
            if (tempOptions.IdKhachHang.HasValue)
            {
                // If the customer cannot be found, the text box stays empty while IdKhachHang
                // keeps the saved id.
                khachHangDaChon = App.dt.LayKhachHang(tempOptions.IdKhachHang.Value);
                if (khachHangDaChon != null)
                {
                    txtKhachHang.Text = khachHangDaChon.TenKhachHang;
                }
            }
        }

        /// <summary>
        /// Builds the three push-state choices and selects the one matching the saved DaDay; a null
        /// DaDay selects the "all" entry.
        /// </summary>
        private void InitializeTrangThaiDayDon()
        {
            danhSachTrangThaiDayDon = new List<TrangThaiDayDonItem>
            {
                new TrangThaiDayDonItem(mdlGlobals.DaNgonNgu["TatCa"].ToString(), null),
                new TrangThaiDayDonItem(mdlGlobals.DaNgonNgu["DaDay"].ToString(), true),
                new TrangThaiDayDonItem(mdlGlobals.DaNgonNgu["ChuaDay"].ToString(), false)
            };

            pickerTrangThaiDayDon.ItemsSource = danhSachTrangThaiDayDon;

            // Chọn giá trị đã lưu
            if (tempOptions.DaDay.HasValue)
            {
                // Compares nullable bools, so a saved true matches the second entry and false the
                // third.
                var trangThai = danhSachTrangThaiDayDon.FirstOrDefault(t => t.DaDay == tempOptions.DaDay);
                if (trangThai != null)
                {
                    pickerTrangThaiDayDon.SelectedItem = trangThai;
                }
            }
            else
            {
                pickerTrangThaiDayDon.SelectedItem = danhSachTrangThaiDayDon[0]; // "Tất cả"
            }
        }

        /// <summary>
        /// Reloads the accounts for a newly chosen delivery unit and keeps the saved account only
        /// if it belongs to that unit. For example, if account 5 was chosen under unit 1 and the
        /// user switches to unit 2, whose list lacks account 5, both the picker and
        /// IdTaiKhoanDayDon are cleared.
        /// </summary>
        private void LoadTaiKhoanDayDon(int idDonViGiaoHang)
        {
            danhSachTaiKhoanDayDon = App.dt.LayDanhSachTaiKhoanDayDonTheoIDDonViGiaoHang(idDonViGiaoHang);
            pickerTaiKhoanDayDon.ItemsSource = danhSachTaiKhoanDayDon;
            
            // Chọn tài khoản đã lưu nếu có
            if (tempOptions.IdTaiKhoanDayDon.HasValue)
            {
                var taiKhoan = danhSachTaiKhoanDayDon.FirstOrDefault(t => t.id == tempOptions.IdTaiKhoanDayDon.Value);
                if (taiKhoan != null)
                {
                    pickerTaiKhoanDayDon.SelectedItem = taiKhoan;
                    // Returning here skips the clearing below, which is only for an account that
                    // is missing from the new list.
                    return;
                }
            }

            pickerTaiKhoanDayDon.SelectedItem = null;
            tempOptions.IdTaiKhoanDayDon = null;
        }

        /// <summary>
        /// Mirrors the picker into IdTrangThai; an empty selection means no status filter.
        /// </summary>
        private void pickerTrangThai_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedTrangThai = pickerTrangThai.SelectedItem as clsTrangThaiDonHang;
            if (selectedTrangThai != null)
            {
                tempOptions.IdTrangThai = selectedTrangThai.id;
            }
            else
            {
                tempOptions.IdTrangThai = null;
            }
        }

        private void btnXoaTrangThaiDonHang_Clicked(object sender, EventArgs e)
        {
            pickerTrangThai.SelectedItem = null;
            tempOptions.IdTrangThai = null;
        }

        /// <summary>
        /// A chosen unit reloads its accounts; an empty selection clears the unit, the account list
        /// and the account id together.
        /// </summary>
        private void pickerDonViGiaoHang_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedDonViGiaoHang = pickerDonViGiaoHang.SelectedItem as clsDonViGiaoHang;
            if (selectedDonViGiaoHang != null)
            {
                tempOptions.IdDonViGiaoHang = selectedDonViGiaoHang.id;
                LoadTaiKhoanDayDon(selectedDonViGiaoHang.id);
            }
            else
            {
                tempOptions.IdDonViGiaoHang = null;
                danhSachTaiKhoanDayDon = new List<clsTaiKhoanDayDon>();
                pickerTaiKhoanDayDon.ItemsSource = danhSachTaiKhoanDayDon;
                pickerTaiKhoanDayDon.SelectedItem = null;
                tempOptions.IdTaiKhoanDayDon = null;
            }
        }

        /// <summary>
        /// Clears the same state as the empty-selection branch of the delivery-unit handler, so the
        /// account cannot outlive its unit.
        /// </summary>
        private void btnXoaDonViGiaoHang_Clicked(object sender, EventArgs e)
        {
            pickerDonViGiaoHang.SelectedItem = null;
            tempOptions.IdDonViGiaoHang = null;
            danhSachTaiKhoanDayDon = new List<clsTaiKhoanDayDon>();
            pickerTaiKhoanDayDon.ItemsSource = danhSachTaiKhoanDayDon;
            pickerTaiKhoanDayDon.SelectedItem = null;
            tempOptions.IdTaiKhoanDayDon = null;
        }

        private void pickerTaiKhoanDayDon_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedTaiKhoan = pickerTaiKhoanDayDon.SelectedItem as clsTaiKhoanDayDon;
            if (selectedTaiKhoan != null)
            {
                tempOptions.IdTaiKhoanDayDon = selectedTaiKhoan.id;
            }
            else
            {
                tempOptions.IdTaiKhoanDayDon = null;
            }
        }

        private void btnXoaTaiKhoanDayDon_Clicked(object sender, EventArgs e)
        {
            pickerTaiKhoanDayDon.SelectedItem = null;
            tempOptions.IdTaiKhoanDayDon = null;
        }

        /// <summary>
        /// The "all" entry carries null, so choosing it also clears DaDay.
        /// </summary>
        private void pickerTrangThaiDayDon_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedItem = pickerTrangThaiDayDon.SelectedItem as TrangThaiDayDonItem;
            if (selectedItem != null)
            {
                tempOptions.DaDay = selectedItem.DaDay;
            }
            else
            {
                tempOptions.DaDay = null;
            }
        }

        /// <summary>
        /// Selects the "all" entry rather than null, so the picker still shows a value after
        /// clearing.
        /// </summary>
        private void btnXoaTrangThaiDayDon_Clicked(object sender, EventArgs e)
        {
            pickerTrangThaiDayDon.SelectedItem = danhSachTrangThaiDayDon[0]; // "Tất cả"
            tempOptions.DaDay = null;
        }

        /// <summary>
        /// Puts the controls back to today 00:00 to today 23:59, which Apply then treats as no date
        /// filter.
        /// </summary>
        private void btnXoaThoiGian_Clicked(object sender, EventArgs e)
        {
            tempOptions.TuNgay = null;
            tempOptions.DenNgay = null;
            
            // Reset về mặc định
            dpTuNgay.Date = DateTime.Today;
            dpDenNgay.Date = DateTime.Today;
            tpTuNgay.Time = new TimeSpan(0, 0, 0);
            tpDenNgay.Time = new TimeSpan(23, 59, 0);
        }

        /// <summary>
        /// Subscribes before pushing the customer picker; the callback fills the customer only if
        /// that page raises KhachHangDuocChon, otherwise nothing here changes.
        /// </summary>
        private async void btnChonKhachHang_Clicked(object sender, EventArgs e)
        {
            var pageChonKhachHang = new PageChonKhachHang();
            pageChonKhachHang.KhachHangDuocChon += (s, khachHang) =>
            {
                khachHangDaChon = khachHang;
                tempOptions.IdKhachHang = khachHang.id;
                txtKhachHang.Text = khachHang.TenKhachHang;
            };

            await Navigation.PushAsync(pageChonKhachHang);
        }

        private void btnXoaKhachHang_Clicked(object sender, EventArgs e)
        {
            khachHangDaChon = null;
            tempOptions.IdKhachHang = null;
            txtKhachHang.Text = string.Empty;
        }

        /// <summary>
        /// Resets the working copy through Reset, then puts every control back to its default,
        /// including the "all" push-state entry and the default date range.
        /// </summary>
        private void btnKhoiPhuc_Clicked(object sender, EventArgs e)
        {
            // Reset tất cả về giá trị mặc định
            tempOptions.Reset();

            // Cập nhật UI
            pickerTrangThai.SelectedItem = null;
            pickerDonViGiaoHang.SelectedItem = null;
            pickerTaiKhoanDayDon.SelectedItem = null;
            pickerTrangThaiDayDon.SelectedItem = danhSachTrangThaiDayDon[0];
            
            // Reset về mặc định
            dpTuNgay.Date = DateTime.Today;
            dpDenNgay.Date = DateTime.Today;
            tpTuNgay.Time = new TimeSpan(0, 0, 0);
            tpDenNgay.Time = new TimeSpan(23, 59, 0);
            
            txtKhachHang.Text = string.Empty;
            khachHangDaChon = null;
        }

        private async void btnApDung_Clicked(object sender, EventArgs e)
        {
            // Kết hợp ngày và giờ thành DateTime
            var tuNgayValue = (dpTuNgay.Date ?? DateTime.Today).Add(tpTuNgay.Time ?? TimeSpan.Zero);
            var denNgayValue = (dpDenNgay.Date ?? DateTime.Today).Add(tpDenNgay.Time ?? TimeSpan.Zero);

            // An end before the start shows an alert and keeps the page open, with no event raised
            // and no dates stored.
            if (denNgayValue < tuNgayValue)
            {
                await DisplayAlertAsync(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), mdlGlobals.DaNgonNgu["NgayKetThucPhaiLonHonNgayBatDau"].ToString(), "OK");
                return;
            }

            // If all four controls still hold their defaults (today 00:00 to today 23:59), both
            // dates are stored as null, meaning no date filter; changing any one of them stores
            // both bounds. For example, moving only the start to yesterday stores yesterday 00:00
            // and today 23:59.
            if (dpTuNgay.Date != DateTime.Today || tpTuNgay.Time != TimeSpan.Zero
                || dpDenNgay.Date != DateTime.Today || tpDenNgay.Time != new TimeSpan(23, 59, 0))
            {
                var TuNgayCombined = (dpTuNgay.Date ?? DateTime.Today).Add(tpTuNgay.Time ?? TimeSpan.Zero);
                var DenNgayCombined = (dpDenNgay.Date ?? DateTime.Today).Add(tpDenNgay.Time ?? TimeSpan.Zero);

                tempOptions.TuNgay = TuNgayCombined;
                tempOptions.DenNgay = DenNgayCombined;
            }
            else
            {
                tempOptions.TuNgay = null;
                tempOptions.DenNgay = null;
            }
            
            // The event is raised before the pop, so subscribers get the options while this page
            // is still on the stack.
            FilterOptionsChanged?.Invoke(this, tempOptions);
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Leaves without raising FilterOptionsChanged, so the edits in the working copy are not
        /// handed out.
        /// </summary>
        private async void btnHuy_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Only calls the base method and adds no cleanup.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
