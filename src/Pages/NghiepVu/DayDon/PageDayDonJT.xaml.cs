/*
 * Lets the user send a batch of orders through the push account handed to the constructor, using
 * one clsJT instance for every carrier call. The constructor reads the account details, loads the
 * status choices and runs a first analysis that splits the orders into eligible ones and
 * ineligible ones with a reason. The push button sends only the eligible list, one order at a
 * time, and can also update each stored order, set a chosen status and print a slip. Every step is
 * written to a timestamped, coloured log. Orders that already have a tracking code can be viewed,
 * reprinted or cancelled, and a successful cancellation clears the push fields and repeats the
 * analysis.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa;
using FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoanDayDon;
using Microsoft.Maui.Storage;

namespace FacebookLivePrinter.Pages.NghiepVu.DayDon
{
    public partial class PageDayDonJT : ContentPage
    {
        /// <summary>
        /// The full list given to the constructor; it is never replaced, and every analysis starts
        /// again from it.
        /// </summary>
        private List<clsViewDonHang> _danhSachDonHang;
        private clsTaiKhoanDayDon _taiKhoanDayDon;
        private clsThongSoJT _thongSoJT;
        private clsDonViGiaoHang _donViJT;
        private clsJT _jtUtility;

        public clsTrangThaiDonHang TrangThaiDaChon { get; set; }

        public string TenTaiKhoan { get; private set; }
        public string ThongTinTaiKhoan { get; private set; }
        public string TextSoLuongDonHang { get; private set; }
        public bool DoiTrangThaiSauKhiDay { get; set; }
        public bool InKhiDayThanhCong { get; set; }
        public bool HuyDonSauKhiDay { get; set; }

        public ObservableCollection<LogEntry> LogEntriesCollection { get; private set; } = new ObservableCollection<LogEntry>();
        public ObservableCollection<clsTrangThaiDonHang> DanhSachTrangThai { get; private set; } = new ObservableCollection<clsTrangThaiDonHang>();
        public bool CoDonHangDuDieuKien { get; set; }

        private List<clsViewDonHang> _danhSachDonHangDuDieuKien = new List<clsViewDonHang>();
        /// <summary>
        /// Each ineligible order is kept with the reason text returned by the eligibility check, so
        /// the log can show why it was left out.
        /// </summary>
        private List<(clsViewDonHang DonHang, string LyDo)> _danhSachDonHangKhongDuDieuKien = new List<(clsViewDonHang, string)>();

        public PageDayDonJT(List<clsViewDonHang> danhSachDonHang, clsTaiKhoanDayDon taiKhoanDayDon)
        {
            // This must run first, because the log calls below scroll logCollectionView and the
            // later lines set the checkbox and picker.
            InitializeComponent();

            _danhSachDonHang = danhSachDonHang;
            _taiKhoanDayDon = taiKhoanDayDon;
            // The clsJT instance has to exist before KhoiTaoThongTinTaiKhoan and PhanTichDonHang,
            // which both call into it.
            _jtUtility = new clsJT(taiKhoanDayDon);

            KhoiTaoThongTinTaiKhoan();
            // This setter raises no change notification, so the text is only picked up once
            // BindingContext is assigned below.
            TextSoLuongDonHang = $"Đơn hàng ({_danhSachDonHang.Count})";
            LayDanhSachTrangThai();
            PhanTichDonHang();

            ThemLogMessage("Bắt đầu phiên đẩy đơn với tài khoản " + TenTaiKhoan);
            ThemLogMessage($"Số lượng đơn hàng: {_danhSachDonHang.Count}");

            // Binding is attached only after account name, info and order count are filled in.
            BindingContext = this;

            // The status change starts switched off, with its label and picker hidden.
            // chkDoiTrangThai_CheckedChanged later keeps the flag and the picker's visibility in
            // step.
            DoiTrangThaiSauKhiDay = false;
            chkDoiTrangThai.IsChecked = false;
            lblTrangThai.IsVisible = false;
            pickerTrangThai.IsVisible = false;

            btnXemDanhSach.Clicked += BtnXemDanhSach_Clicked;
            btnPhanTich.Clicked += BtnPhanTich_Clicked;
            btnDayDon.Clicked += BtnDayDon_Clicked;
        }

        /// <summary>
        /// Prefixes the message with the current time as HH:mm:ss and maps the level to a colour,
        /// with any unlisted level shown in black. It then adds the entry to the bound collection
        /// and scrolls so the newest entry is visible.
        /// </summary>
        private void ThemLogMessage(string message, LogLevel level = LogLevel.Info)
        {
            string time = DateTime.Now.ToString("HH:mm:ss");
            string formattedMessage = $"[{time}] {message}";

            Color textColor;
            switch (level)
            {
                case LogLevel.Info:     textColor = Colors.Black;  break;
                case LogLevel.Success:  textColor = Colors.Green;  break;
                case LogLevel.Warning:  textColor = Colors.Orange; break;
                case LogLevel.Error:    textColor = Colors.Red;    break;
                default:                textColor = Colors.Black;  break;
            }

            var entry = new LogEntry
            {
                Message = formattedMessage,
                TextColor = textColor,
                Timestamp = DateTime.Now
            };

            LogEntriesCollection.Add(entry);

            logCollectionView.ScrollTo(entry, position: ScrollToPosition.End);
        }

        /// <summary>
        /// Also called again after the account is edited, so the name and info raise change
        /// notifications here instead of relying on the first binding.
        /// </summary>
        private void KhoiTaoThongTinTaiKhoan()
        {
            _donViJT = App.dt.LayDonViGiaoHang(_taiKhoanDayDon.IdDonViGiaoHang);
            _thongSoJT = _taiKhoanDayDon.ThongSoJT;

            var (ten, info) = _jtUtility.LayThongTinTaiKhoan();
            TenTaiKhoan = ten;
            ThongTinTaiKhoan = info;
            OnPropertyChanged(nameof(TenTaiKhoan));
            OnPropertyChanged(nameof(ThongTinTaiKhoan));
        }

        private void LayDanhSachTrangThai()
        {
            var danhSach = App.dt.LayDanhSachTrangThaiDonHang();
            foreach (var trangThai in danhSach)
                DanhSachTrangThai.Add(trangThai);
        }

        private async void BtnXemDanhSach_Clicked(object sender, EventArgs e)
        {
            await DisplayAlertAsync("Thông báo", "Trang danh sách đơn hàng đẩy đơn J&T đang được phát triển", "OK");
        }

        private void BtnPhanTich_Clicked(object sender, EventArgs e)
        {
            PhanTichDonHang();
        }

        /// <summary>
        /// Both lists are cleared first, so running the analysis again rebuilds them instead of
        /// adding duplicates. A null or empty reason from KiemTraDonHangDuDieuKien means the order
        /// is eligible. For example, 5 orders with 2 reasons returned gives 3 eligible, 2
        /// ineligible and CoDonHangDuDieuKien true.
        /// </summary>
        private void PhanTichDonHang()
        {
            _danhSachDonHangDuDieuKien.Clear();
            _danhSachDonHangKhongDuDieuKien.Clear();

            foreach (var donHang in _danhSachDonHang)
            {
                string lyDoKhongDuDieuKien = _jtUtility.KiemTraDonHangDuDieuKien(donHang);

                if (string.IsNullOrEmpty(lyDoKhongDuDieuKien))
                    _danhSachDonHangDuDieuKien.Add(donHang);
                else
                    _danhSachDonHangKhongDuDieuKien.Add((donHang, lyDoKhongDuDieuKien));
            }

            CoDonHangDuDieuKien = _danhSachDonHangDuDieuKien.Count > 0;
            // CoDonHangDuDieuKien has a plain setter, so the change has to be announced by hand
            // for bindings to update.
            OnPropertyChanged("CoDonHangDuDieuKien");

            ThemLogMessage("Kết quả phân tích:");
            ThemLogMessage($"- Số đơn đủ điều kiện: {_danhSachDonHangDuDieuKien.Count}", LogLevel.Success);
            ThemLogMessage($"- Số đơn không đủ điều kiện: {_danhSachDonHangKhongDuDieuKien.Count}", LogLevel.Error);

            if (_danhSachDonHangKhongDuDieuKien.Count > 0)
            {
                ThemLogMessage("Các đơn không đủ điều kiện:", LogLevel.Warning);
                foreach (var (donHang, lyDo) in _danhSachDonHangKhongDuDieuKien)
                    ThemLogMessage($"- Đơn {donHang.MaDonHang}: {lyDo}");
            }
        }

        /// <summary>
        /// The two guards stop the push before any confirmation: there must be at least one
        /// eligible order, and if the status change is on, a status must be picked.
        /// </summary>
        private async void BtnDayDon_Clicked(object sender, EventArgs e)
        {
            if (_danhSachDonHangDuDieuKien.Count == 0)
            {
                await DisplayAlertAsync("Thông báo", "Không có đơn hàng đủ điều kiện để đẩy", "OK");
                return;
            }

            if (DoiTrangThaiSauKhiDay && TrangThaiDaChon == null)
            {
                await DisplayAlertAsync("Thông báo", "Vui lòng chọn trạng thái đơn cần chuyển khi đẩy thành công.", "OK");
                return;
            }

            bool xacNhan = await DisplayAlertAsync("Xác nhận đẩy đơn",
                $"Bạn có chắc muốn đẩy {_danhSachDonHangDuDieuKien.Count} đơn hàng lên J&T?", "Đồng ý", "Hủy");

            if (!xacNhan) return;

            ThemLogMessage("Bắt đầu quá trình đẩy đơn...");

            int thanhCong = 0;
            int thatBai = 0;
            List<string> danhSachMaVanDonThanhCong = new List<string>();

            // The buttons stay disabled while the loop awaits network calls, so the analysis
            // cannot clear and rebuild the eligible list halfway through. The finally block turns
            // them back on even if something escapes the loop.
            btnXemDanhSach.IsEnabled = false;
            btnPhanTich.IsEnabled = false;
            btnDayDon.IsEnabled = false;

            try
            {
                // The loop walks a copy because successful orders are removed from
                // _danhSachDonHangDuDieuKien inside it, and changing a List while enumerating it
                // throws. Removed orders are not sent again by a second press until the analysis
                // runs again.
                foreach (var donHang in new List<clsViewDonHang>(_danhSachDonHangDuDieuKien))
                {
                    ThemLogMessage($"Đang đẩy đơn {donHang.MaDonHang}...");

                    // Each order has its own try, so an exception before its push succeeds counts as
                    // a failure and the loop moves on to the remaining orders.
                    bool daDayThanhCong = false;
                    try
                    {
                        var upload = _jtUtility.ChuyenDonHangSangDonJT(donHang);
                        var (success, maVanDon, maLienKet, thongBao) = await _jtUtility.DayDonJTAsync(upload, "");

                        if (success)
                        {
                            // The flag is set before the later steps, so an exception from
                            // updating the order after a successful push is logged as a post-push
                            // error and not counted again as a failure.
                            thanhCong++;
                            daDayThanhCong = true;
                            _danhSachDonHangDuDieuKien.Remove(donHang);
                            ThemLogMessage($"Đẩy đơn {donHang.MaDonHang} thành công. Mã vận đơn: {maVanDon}", LogLevel.Success);

                            if (!string.IsNullOrEmpty(maVanDon))
                                danhSachMaVanDonThanhCong.Add(maVanDon);

                            // A null status id is passed whenever the status change is switched
                            // off, even if a status is still selected in the picker.
                            int? idTrangThai = DoiTrangThaiSauKhiDay ? TrangThaiDaChon?.id : null;

                            _jtUtility.CapNhatDonHangSauKhiDay(donHang, maVanDon, maLienKet, idTrangThai);

                            if (InKhiDayThanhCong)
                            {
                                ThemLogMessage($"Đang in phiếu giao hàng cho đơn {donHang.MaDonHang}...");
                                InPhieuGiaoHang(donHang);
                            }
                        }
                        else
                        {
                            thatBai++;
                            ThemLogMessage($"Đẩy đơn {donHang.MaDonHang} thất bại: {thongBao}", LogLevel.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Example: with 3 orders, where the first succeeds, the second gets
                        // success false and the third throws inside ChuyenDonHangSangDonJT, the
                        // summary shows 1 success and 2 failures.
                        if (!daDayThanhCong)
                            thatBai++;
                        ThemLogMessage(daDayThanhCong
                            ? $"Lỗi sau khi đẩy đơn {donHang.MaDonHang}: {ex.Message}"
                            : $"Lỗi khi đẩy đơn {donHang.MaDonHang}: {ex.Message}", LogLevel.Error);
                    }
                }
            }
            finally
            {
                btnXemDanhSach.IsEnabled = true;
                btnPhanTich.IsEnabled = true;
                btnDayDon.IsEnabled = true;
            }

            string ketQua = $"Hoàn tất quá trình đẩy đơn\nThành công: {thanhCong}\nThất bại: {thatBai}";
            ThemLogMessage(ketQua);

            await DisplayAlertAsync("Kết quả đẩy đơn", ketQua, "OK");
        }

        /// <summary>
        /// Print errors are caught and logged here, so a failed print never reaches the push loop's
        /// catch and never changes the success or failure counts.
        /// </summary>
        private void InPhieuGiaoHang(clsViewDonHang donHang)
        {
            try
            {
                clsDungChung.InPhieuJT(donHang);
                ThemLogMessage("Đã in phiếu giao hàng cho đơn " + donHang.MaDonHang, LogLevel.Success);
            }
            catch (Exception ex)
            {
                ThemLogMessage("Lỗi khi in phiếu: " + ex.Message, LogLevel.Error);
            }
        }

        /// <summary>
        /// Returns false without calling the carrier when the order has no tracking code. The
        /// sender code passed to HuyDonDaDay comes from clsDonViVanChuyen.MaDonGui, using the
        /// account's MaDonHangRieng setting. Any exception is logged and turned into false.
        /// </summary>
        private async Task<bool> HuyDonHang(clsViewDonHang donHang, string lyDo = "Khách hủy đơn")
        {
            try
            {
                if (string.IsNullOrEmpty(donHang.MaVanDon))
                {
                    ThemLogMessage($"Đơn {donHang.MaDonHang} chưa có mã vận đơn", LogLevel.Warning);
                    return false;
                }

                string? maKhachHang = clsDonViVanChuyen.MaDonGui(donHang, _thongSoJT.MaDonHangRieng);
                var (success, message) = await _jtUtility.HuyDonDaDay(maKhachHang, donHang.MaVanDon, lyDo);

                if (success)
                {
                    ThemLogMessage($"Hủy đơn {donHang.MaDonHang} thành công", LogLevel.Success);

                    // The stored order is reloaded by Id, and the five push fields are cleared and
                    // saved. The same fields are then cleared on the view object so the page and
                    // the next analysis treat the order as not pushed. If no stored order is
                    // found, nothing is changed locally but the method still returns true.
                    var donHangLocal = App.dt.LayDonHang(donHang.Id);
                    if (donHangLocal != null)
                    {
                        donHangLocal.MaVanDon = null;
                        donHangLocal.MaDonHangLienKet = null;
                        donHangLocal.DayDonLuc = null;
                        donHangLocal.IdDonViGiaoHang = null;
                        donHangLocal.IdTaiKhoanDayDon = null;
                        App.dt.CapNhatDonHang(donHangLocal);

                        donHang.MaVanDon = null;
                        donHang.MaDonHangLienKet = null;
                        donHang.DayDonLuc = null;
                        donHang.IdDonViGiaoHang = null;
                        donHang.IdTaiKhoanDayDon = null;
                    }

                    return true;
                }
                else
                {
                    ThemLogMessage($"Hủy đơn {donHang.MaDonHang} thất bại: {message}", LogLevel.Error);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ThemLogMessage($"Lỗi khi hủy đơn {donHang.MaDonHang}: {ex.Message}", LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// The account object is handed to the edit page. When that page disappears, a new clsJT is
        /// built from _taiKhoanDayDon and the account name and info are read again, so later pushes
        /// use whatever that object holds by then. PushAsync is not awaited.
        /// </summary>
        private void btnSuaTaiKhoanDayDon_Clicked(object sender, EventArgs e)
        {
            if (_taiKhoanDayDon != null)
            {
                var pageSuaTaiKhoan = new PageSuaTaiKhoanDayDon(_donViJT, _taiKhoanDayDon);

                pageSuaTaiKhoan.Disappearing += (s, args) =>
                {
                    {
                        _jtUtility = new clsJT(_taiKhoanDayDon);
                        KhoiTaoThongTinTaiKhoan();
                    }
                };

                Navigation.PushAsync(pageSuaTaiKhoan);
            }
        }

        /// <summary>
        /// Keeps the flag and the visibility of the status label and picker in step with the
        /// checkbox, and logs each change.
        /// </summary>
        private void chkDoiTrangThai_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            DoiTrangThaiSauKhiDay = e.Value;
            lblTrangThai.IsVisible = e.Value;
            pickerTrangThai.IsVisible = e.Value;
            ThemLogMessage("Đổi trạng thái sau khi đẩy: " + (e.Value ? "Bật" : "Tắt"));
        }

        /// <summary>
        /// Only affects orders pushed after the change; the push loop reads InKhiDayThanhCong for
        /// each successful order.
        /// </summary>
        private void chkInSauKhiDay_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            InKhiDayThanhCong = e.Value;
            ThemLogMessage("In phiếu giao hàng sau khi đẩy: " + (e.Value ? "Bật" : "Tắt"));
        }

        /// <summary>
        /// The menu is only offered for orders that already have a tracking code. The cancel option
        /// appears only when HuyDonSauKhiDay is set.
        /// </summary>
        private async void HienThiMenuDonHang(clsViewDonHang donHang)
        {
            if (string.IsNullOrEmpty(donHang.MaVanDon))
            {
                await DisplayAlertAsync("Thông báo", "Đơn hàng này chưa được đẩy lên J&T", "OK");
                return;
            }

            var menuOptions = new List<string>
            {
                "Xem thông tin đơn",
                "In lại phiếu vận đơn"
            };

            if (HuyDonSauKhiDay)
            {
                menuOptions.Add("Hủy đơn hàng");
            }

            var action = await DisplayActionSheetAsync(
                $"Đơn hàng {donHang.MaDonHang}",
                "Hủy",
                null,
                menuOptions.ToArray());

            // Choices are matched by their displayed text, so each label in menuOptions must stay
            // identical to its case. Pressing the sheet's cancel button returns text that matches
            // no case, so nothing happens.
            switch (action)
            {
                case "Xem thông tin đơn":
                    await XemThongTinDonHang(donHang);
                    break;
                case "In lại phiếu vận đơn":
                    InPhieuGiaoHang(donHang);
                    break;
                case "Hủy đơn hàng":
                    await XuLyHuyDonHang(donHang);
                    break;
            }
        }

        private async Task XemThongTinDonHang(clsViewDonHang donHang)
        {
            var info = new StringBuilder();
            info.AppendLine($"Mã đơn hàng: {donHang.MaDonHang}");
            info.AppendLine($"Mã vận đơn: {donHang.MaVanDon}");
            info.AppendLine($"Mã liên kết: {donHang.MaDonHangLienKet}");
            // A null DayDonLuc formats as empty text. TongTien uses N0, which adds group
            // separators and drops decimals.
            info.AppendLine($"Thời gian đẩy: {donHang.DayDonLuc:dd/MM/yyyy HH:mm:ss}");
            info.AppendLine($"Khách hàng: {donHang.TenKhachHang}");
            info.AppendLine($"SĐT: {donHang.SoDienThoaiKhachHang}");
            info.AppendLine($"Địa chỉ: {donHang.DiaChiKhachHang}");
            info.AppendLine($"Tổng tiền: {donHang.TongTien:N0} đ");

            await DisplayAlertAsync("Thông tin đơn hàng", info.ToString(), "OK");
        }

        private async Task XuLyHuyDonHang(clsViewDonHang donHang)
        {
            var xacNhan = await DisplayAlertAsync(
                "Xác nhận hủy đơn",
                $"Bạn có chắc muốn hủy đơn hàng {donHang.MaDonHang}?",
                "Đồng ý",
                "Hủy");

            if (!xacNhan) return;

            // An empty reason, or a null returned when the prompt is cancelled, falls back to the
            // default reason, so cancelling the prompt does not stop the cancellation.
            string lyDo = await DisplayPromptAsync(
                "Lý do hủy đơn",
                "Vui lòng nhập lý do hủy đơn:",
                "OK",
                "Hủy",
                placeholder: "Khách hủy đơn");

            if (string.IsNullOrEmpty(lyDo))
                lyDo = "Khách hủy đơn";

            ThemLogMessage($"Đang hủy đơn {donHang.MaDonHang}...");

            var ketQua = await HuyDonHang(donHang, lyDo);

            if (ketQua)
            {
                await DisplayAlertAsync("Thành công", $"Đã hủy đơn hàng {donHang.MaDonHang}", "OK");
                // The analysis is run again after a successful cancellation so the eligible and
                // ineligible lists reflect the cleared push fields.
                PhanTichDonHang();
            }
            else
            {
                await DisplayAlertAsync("Thất bại", $"Không thể hủy đơn hàng {donHang.MaDonHang}", "OK");
            }
        }
    }
}
