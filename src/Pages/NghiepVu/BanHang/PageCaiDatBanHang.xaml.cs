/*
 * A settings page that reads five values from Preferences into private fields at construction and
 * shows them in two switches, a picker, a pair of radio buttons and a label. The event handlers
 * change only those fields; nothing is written back until LuuCaiDat runs, which the reset button
 * and both save buttons call. In mode 2 a panel appears for choosing a default item on
 * PageChonMatHang, whose callback sets the item id and the label. Saving in mode 2 is refused
 * while that id is 0.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.MatHang;
using FacebookLivePrinter.Resources.Languages;
using CommunityToolkit.Maui.Alerts;

namespace FacebookLivePrinter.Pages.NghiepVu.BanHang
{
    public partial class PageCaiDatBanHang : ContentPage
    {
        #region - - - Keys for Preferences - - -

        /// <summary>
        /// These are the storage keys; if a key string is renamed, values saved under the old key
        /// are no longer read and Preferences.Get falls back to the default.
        /// </summary>
        private const string KEY_CO_XAC_NHAN_SO_LUONG_DON_GIA = "CoXacNhanSoLuongDonGia";
        private const string KEY_DON_GIA_CHI_GO_PHAN_NGAN = "DonGiaChiGoPhanNgan";
        private const string KEY_SO_DONG_MAT_HANG_HIEN_THI = "SoDongMatHangHienThi";
        private const string KEY_KIEU_BAN_HANG = "KieuBanHang";
        private const string KEY_ID_MAT_HANG_MAC_DINH = "IdMatHangMacDinh";

        #endregion - - - Keys for Preferences - - -

        #region - - - Default Values - - -

        /// <summary>
        /// These defaults serve both as fallbacks when a key is absent and as the values applied by
        /// the reset button.
        /// </summary>
        private const bool DEFAULT_CO_XAC_NHAN_SO_LUONG_DON_GIA = true;
        private const bool DEFAULT_DON_GIA_CHI_GO_PHAN_NGAN = false;
        private const int DEFAULT_SO_DONG_MAT_HANG_HIEN_THI = 10;
        private const int DEFAULT_KIEU_BAN_HANG = 1; // 1: Chọn mặt hàng trong danh sách, 2: Lưu id mặt hàng mặc định
        /// <summary>
        /// 0 means no default item; the code treats only ids greater than 0 as set.
        /// </summary>
        private const int DEFAULT_ID_MAT_HANG_MAC_DINH = 0;

        #endregion - - - Default Values - - -

        #region - - - Private Fields - - -

        /// <summary>
        /// These are working copies that the handlers edit; LuuCaiDat is the only place they are
        /// persisted.
        /// </summary>
        private bool _coXacNhanSoLuongDonGia;
        private bool _donGiaChiGoPhanNgan;
        private int _soDongMatHangHienThi;
        private int _kieuBanHang;
        private int _idMatHangMacDinh;
        /// <summary>
        /// This is the item resolved from _idMatHangMacDinh; it is null after a reset or when the
        /// lookup finds nothing.
        /// </summary>
        private clsMatHang _matHangMacDinh;

        #endregion - - - Private Fields - - -

        #region - - - Constructors - - -

        public PageCaiDatBanHang()
        {
            InitializeComponent();
            // This must follow InitializeComponent because LoadCaiDat writes to the named
            // controls.
            LoadCaiDat();
        }

        #endregion - - - Constructors - - -

        #region - - - Methods - - -

        /// <summary>
        /// Tải các cài đặt từ bộ nhớ đã lưu
        /// </summary>
        private void LoadCaiDat()
        {
            try
            {
                _coXacNhanSoLuongDonGia = Preferences.Get(KEY_CO_XAC_NHAN_SO_LUONG_DON_GIA, DEFAULT_CO_XAC_NHAN_SO_LUONG_DON_GIA);
                _donGiaChiGoPhanNgan = Preferences.Get(KEY_DON_GIA_CHI_GO_PHAN_NGAN, DEFAULT_DON_GIA_CHI_GO_PHAN_NGAN);
                _soDongMatHangHienThi = Preferences.Get(KEY_SO_DONG_MAT_HANG_HIEN_THI, DEFAULT_SO_DONG_MAT_HANG_HIEN_THI);
                _kieuBanHang = Preferences.Get(KEY_KIEU_BAN_HANG, DEFAULT_KIEU_BAN_HANG);
                _idMatHangMacDinh = Preferences.Get(KEY_ID_MAT_HANG_MAC_DINH, DEFAULT_ID_MAT_HANG_MAC_DINH);

                // Changing IsToggled can raise the Toggled handlers, which simply copy the same
                // value back into the fields.
                swCoXacNhanSoLuongDonGia.IsToggled = _coXacNhanSoLuongDonGia;
                swDonGiaChiGoPhanNgan.IsToggled = _donGiaChiGoPhanNgan;

                // Cập nhật Picker số dòng mặt hàng hiển thị
                switch (_soDongMatHangHienThi)
                {
                    // Only 5, 10, 15, 20 and 25 map to picker positions, so the picker's items
                    // must stay in that order.
                    case 5:
                        pickerSoDongHienThi.SelectedIndex = 0;
                        break;
                    case 10:
                        pickerSoDongHienThi.SelectedIndex = 1;
                        break;
                    case 15:
                        pickerSoDongHienThi.SelectedIndex = 2;
                        break;
                    case 20:
                        pickerSoDongHienThi.SelectedIndex = 3;
                        break;
                    case 25:
                        pickerSoDongHienThi.SelectedIndex = 4;
                        break;
                    // For example, a stored 7 selects index 1. The SelectedIndexChanged handler
                    // then replaces the field with that item's parsed number, so the unsupported
                    // value is overwritten on the next save.
                    default:
                        pickerSoDongHienThi.SelectedIndex = 1; // Mặc định 10
                        break;
                }

                // Any value other than 1 is shown as mode 2, for example a stored 0 or 3.
                if (_kieuBanHang == 1)
                {
                    radKieuBanHang1.IsChecked = true;
                    stackMatHangMacDinh.IsVisible = false;
                }
                else
                {
                    // Checking this radio raises CheckedChanged, which sets _kieuBanHang to 2, so
                    // a stored 3 becomes 2 in memory.
                    radKieuBanHang2.IsChecked = true;
                    stackMatHangMacDinh.IsVisible = true;
                }

                // Tải mặt hàng mặc định nếu có
                if (_idMatHangMacDinh > 0)
                {
                    // When the id is 0 or negative, no lookup is made and the label keeps whatever
                    // text the markup gave it.
                    LoadMatHangMacDinh();
                }
            }
            catch (Exception ex)
            {
                DisplayAlertAsync("Lỗi", $"Không thể tải cài đặt: {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Tải thông tin mặt hàng mặc định từ database
        /// </summary>
        private void LoadMatHangMacDinh()
        {
            try
            {
                if (_idMatHangMacDinh > 0)
                {
                    _matHangMacDinh = App.dt.LayMatHang(_idMatHangMacDinh);
                    if (_matHangMacDinh != null)
                    {
                        lblMatHangMacDinh.Text = _matHangMacDinh.ToString();
                    }
                    else
                    {
                        // The item no longer exists, so its id is cleared. The next save then
                        // drops it, and in mode 2 saving stays blocked until another item is
                        // chosen.
                        lblMatHangMacDinh.Text = NgonNgu.ChuaChonMatHang;
                        _idMatHangMacDinh = 0;
                    }
                }
                else
                {
                    lblMatHangMacDinh.Text = NgonNgu.ChuaChonMatHang;
                }
            }
            catch (Exception ex)
            {
                DisplayAlertAsync("Lỗi", $"Không thể tải mặt hàng mặc định: {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Lưu các cài đặt vào bộ nhớ
        /// </summary>
        private async void LuuCaiDat()
        {
            try
            {
                // All five fields are written on every save, including ones the user did not
                // change.
                Preferences.Set(KEY_CO_XAC_NHAN_SO_LUONG_DON_GIA, _coXacNhanSoLuongDonGia);
                Preferences.Set(KEY_DON_GIA_CHI_GO_PHAN_NGAN, _donGiaChiGoPhanNgan);
                Preferences.Set(KEY_SO_DONG_MAT_HANG_HIEN_THI, _soDongMatHangHienThi);
                Preferences.Set(KEY_KIEU_BAN_HANG, _kieuBanHang);
                Preferences.Set(KEY_ID_MAT_HANG_MAC_DINH, _idMatHangMacDinh);

                // The toast appears only after every write succeeds; any exception skips it and
                // shows the alert instead.
                await Toast.Make("Đã lưu cài đặt bán hàng", CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            }
            catch (Exception ex)
            {
                await DisplayAlertAsync("Lỗi", $"Không thể lưu cài đặt: {ex.Message}", "OK");
            }
        }

        #endregion - - - Methods - - -

        #region - - - Event Handlers - - -

        private void swCoXacNhanSoLuongDonGia_Toggled(object sender, ToggledEventArgs e)
        {
            _coXacNhanSoLuongDonGia = e.Value;
        }

        private void swDonGiaChiGoPhanNgan_Toggled(object sender, ToggledEventArgs e)
        {
            _donGiaChiGoPhanNgan = e.Value;
        }

        private void pickerSoDongHienThi_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and this guard keeps SelectedItem from
            // being read in that state.
            if (pickerSoDongHienThi.SelectedIndex >= 0)
            {
                // An item that does not parse as an int leaves the current value unchanged.
                if (int.TryParse(pickerSoDongHienThi.SelectedItem.ToString(), out int value))
                {
                    _soDongMatHangHienThi = value;
                }
            }
        }

        private void radKieuBanHang_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged fires for the radio being unchecked as well as the one being checked;
            // filtering on e.Value lets only the newly checked radio update the mode.
            if (e.Value)
            {
                if (sender == radKieuBanHang1)
                {
                    _kieuBanHang = 1;
                    stackMatHangMacDinh.IsVisible = false;
                }
                else if (sender == radKieuBanHang2)
                {
                    _kieuBanHang = 2;
                    stackMatHangMacDinh.IsVisible = true;
                }
            }
        }

        private async void btnChonMatHangMacDinh_Clicked(object sender, EventArgs e)
        {
            try
            {
                var pageChonMatHang = new PageChonMatHang();
                // The handler is attached before the page is pushed, and a null item is ignored so
                // the previous choice stays.
                pageChonMatHang.MatHangDuocChon += (s, matHang) =>
                {
                    if (matHang != null)
                    {
                        _matHangMacDinh = matHang;
                        // This only updates memory; a save button must be pressed to persist the
                        // new id.
                        _idMatHangMacDinh = matHang.id;
                        lblMatHangMacDinh.Text = matHang.ToString();
                    }
                };
                await Navigation.PushAsync(pageChonMatHang);
            }
            catch (Exception ex)
            {
                await DisplayAlertAsync("Lỗi", $"Không thể mở trang chọn mặt hàng: {ex.Message}", "OK");
            }
        }

        private async void btnThietLapMacDinh_Clicked(object sender, EventArgs e)
        {
            // The reset runs only if the user answers yes.
            bool confirm = await DisplayAlertAsync("Xác nhận", "Bạn có chắc chắn muốn thiết lập lại cài đặt mặc định?", "Có", "Không");
            if (confirm)
            {
                _coXacNhanSoLuongDonGia = DEFAULT_CO_XAC_NHAN_SO_LUONG_DON_GIA;
                _donGiaChiGoPhanNgan = DEFAULT_DON_GIA_CHI_GO_PHAN_NGAN;
                _soDongMatHangHienThi = DEFAULT_SO_DONG_MAT_HANG_HIEN_THI;
                _kieuBanHang = DEFAULT_KIEU_BAN_HANG;
                _idMatHangMacDinh = DEFAULT_ID_MAT_HANG_MAC_DINH;
                _matHangMacDinh = null;

                // Cập nhật UI
                swCoXacNhanSoLuongDonGia.IsToggled = _coXacNhanSoLuongDonGia;
                swDonGiaChiGoPhanNgan.IsToggled = _donGiaChiGoPhanNgan;
                // Index 1 is the position the load switch uses for the default of 10.
                pickerSoDongHienThi.SelectedIndex = 1; // 10
                radKieuBanHang1.IsChecked = true;
                stackMatHangMacDinh.IsVisible = false;
                lblMatHangMacDinh.Text = NgonNgu.ChuaChonMatHang;

                // Unlike other edits, the reset is persisted immediately and the page stays open.
                LuuCaiDat();
            }
        }

        private void btnLuuCaiDat_Clicked(object sender, EventArgs e)
        {
            // Mode 2 needs a nonzero id, which comes either from the picker callback or from a
            // successful load.
            if (radKieuBanHang2.IsChecked && _idMatHangMacDinh == 0)
            {
                DisplayAlertAsync("Thông báo", "Vui lòng chọn mặt hàng mặc định cho kiểu bán hàng 2.", "OK");
                return;
            }

            // LuuCaiDat is async void, so PopAsync starts without waiting for the toast. The
            // Preferences writes run synchronously before its first await, so they finish before
            // the pop.
            LuuCaiDat();
            Navigation.PopAsync();
        }

        private void btnLuuVaApDung_Clicked(object sender, EventArgs e)
        {
            // This performs the same check, save and pop as the save button.
            if (radKieuBanHang2.IsChecked && _idMatHangMacDinh == 0)
            {
                DisplayAlertAsync("Thông báo", "Vui lòng chọn mặt hàng mặc định cho kiểu bán hàng 2.", "OK");
                return;
            }

            LuuCaiDat();
            Navigation.PopAsync();
        }

        #endregion - - - Event Handlers - - -
    }
}
