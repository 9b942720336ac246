/*
 * Lets the user configure what happens when an order barcode is scanned: optionally move the order
 * to a chosen status, and optionally push it to a delivery unit and account, with delivery-slip
 * printing and an order-code suffix. The constructor receives the current settings, sets the
 * switches and text from them, and calls LoadData. LoadData fills the pickers from App.dt and
 * preselects entries by id; LoadTaiKhoanDayDon refills the account picker whenever a delivery unit
 * is chosen. Saving reads the controls back, checks the required choices, raises CaiDatDaThayDoi
 * with the new values and closes the page.
 */
using FacebookLivePrinter.Models;
using Microsoft.Maui.Controls;

namespace FacebookLivePrinter.Pages.NghiepVu.BanHang;

public partial class PageTacVuKhiQuetMaVachDonHang : ContentPage
{
    /// <summary>
    /// Raised only after a save passes validation. It carries all eight settings, and ids are 0 for
    /// any section that is switched off.
    /// </summary>
    public event EventHandler<TacVuKhiQuetEventArgs>? CaiDatDaThayDoi;

    /// <summary>
    /// Each list is in the same order as its picker's items, so a picker's SelectedIndex i maps to
    /// element i. The save logic relies on this to turn a selection into an id.
    /// </summary>
    private List<clsTrangThaiDonHang>? danhSachTrangThai;
    private List<clsDonViGiaoHang>? danhSachDonViGiaoHang;
    private List<clsTaiKhoanDayDon>? danhSachTaiKhoanDayDon;

    /// <summary>
    /// These hold the settings passed to the constructor. They preset the controls and preselect
    /// picker entries by id, and saving never writes them back.
    /// </summary>
    private bool _coChuyenTrangThai;
    private int _idTrangThaiDich;
    private bool _coDayDon;
    private bool _chiDayKhiChuaDayTruocDo;
    private int _idDonViGiaoHang;
    private int _idTaiKhoanDayDon;
    private bool _coInPhieuGiaoHang;
    private string _noiDuoiMaDonHang;

    public PageTacVuKhiQuetMaVachDonHang(
        bool coChuyenTrangThai,
        int idTrangThaiDich,
        bool coDayDon,
        bool chiDayKhiChuaDayTruocDo,
        int idDonViGiaoHang,
        int idTaiKhoanDayDon,
        bool coInPhieuGiaoHang,
        string noiDuoiMaDonHang)
    {
        InitializeComponent();

        _coChuyenTrangThai = coChuyenTrangThai;
        _idTrangThaiDich = idTrangThaiDich;
        _coDayDon = coDayDon;
        _chiDayKhiChuaDayTruocDo = chiDayKhiChuaDayTruocDo;
        _idDonViGiaoHang = idDonViGiaoHang;
        _idTaiKhoanDayDon = idTaiKhoanDayDon;
        _coInPhieuGiaoHang = coInPhieuGiaoHang;
        _noiDuoiMaDonHang = noiDuoiMaDonHang;

        swChuyenTrangThai.IsToggled = _coChuyenTrangThai;
        swDayDon.IsToggled = _coDayDon;
        swChiDayKhiChuaDayTruocDo.IsToggled = _chiDayKhiChuaDayTruocDo;
        swInPhieuGiaoHang.IsToggled = _coInPhieuGiaoHang;
        txtNoiDuoiMaDonHang.Text = _noiDuoiMaDonHang;

        // Sets each control's enabled state from its switch, matching what the Toggled handlers
        // would set, so the page opens in a consistent state.
        pkrTrangThai.IsEnabled = _coChuyenTrangThai;
        swChiDayKhiChuaDayTruocDo.IsEnabled = _coDayDon;
        pkrDonViGiaoHang.IsEnabled = _coDayDon;
        pkrTaiKhoanDayDon.IsEnabled = _coDayDon;
        swInPhieuGiaoHang.IsEnabled = _coDayDon;
        txtNoiDuoiMaDonHang.IsEnabled = _coDayDon;

        LoadData();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Retries loading only if an earlier load left a list null, for example after an
        // exception. Non-null lists, even empty ones, are not reloaded.
        if (danhSachTrangThai == null || danhSachDonViGiaoHang == null)
        {
            LoadData();
        }
    }

    private void LoadData()
    {
        try
        {
            // Load trạng thái đơn hàng
            danhSachTrangThai = App.dt.LayDanhSachTrangThaiDonHang();
            if (danhSachTrangThai != null && danhSachTrangThai.Count > 0)
            {
                pkrTrangThai.Items.Clear();
                foreach (var item in danhSachTrangThai)
                {
                    pkrTrangThai.Items.Add(item.TenTrangThaiDonHang);
                }

                // Set trạng thái đã chọn
                if (_idTrangThaiDich > 0)
                {
                    var index = danhSachTrangThai.FindIndex(t => t.id == _idTrangThaiDich);
                    if (index >= 0)
                    {
                        pkrTrangThai.SelectedIndex = index;
                    }
                }
            }

            // Load đơn vị giao hàng
            danhSachDonViGiaoHang = App.dt.LayDanhSachDonViGiaoHang();
            if (danhSachDonViGiaoHang != null && danhSachDonViGiaoHang.Count > 0)
            {
                pkrDonViGiaoHang.Items.Clear();
                foreach (var item in danhSachDonViGiaoHang)
                {
                    pkrDonViGiaoHang.Items.Add(item.TenDayDu);
                }

                // Set đơn vị đã chọn
                if (_idDonViGiaoHang > 0)
                {
                    var index = danhSachDonViGiaoHang.FindIndex(d => d.id == _idDonViGiaoHang);
                    if (index >= 0)
                    {
                        pkrDonViGiaoHang.SelectedIndex = index;
                        // Loads the accounts for the preselected unit so the saved account can
                        // also be preselected.
                        LoadTaiKhoanDayDon(_idDonViGiaoHang);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            DisplayAlertAsync("Lỗi", $"Lỗi khi tải dữ liệu: {ex.Message}", "Đóng");
        }
    }

    private void LoadTaiKhoanDayDon(int idDonViGiaoHang)
    {
        try
        {
            // Clears before fetching so accounts from a previously chosen unit never remain. If
            // the new list is null or empty, the picker stays empty.
            pkrTaiKhoanDayDon.Items.Clear();
            danhSachTaiKhoanDayDon = App.dt.LayDanhSachTaiKhoanDayDonTheoIDDonViGiaoHang(idDonViGiaoHang);
            if (danhSachTaiKhoanDayDon != null && danhSachTaiKhoanDayDon.Count > 0)
            {
                foreach (var item in danhSachTaiKhoanDayDon)
                {
                    pkrTaiKhoanDayDon.Items.Add(item.Ten);
                }

                // Set tài khoản đã chọn
                if (_idTaiKhoanDayDon > 0)
                {
                    var index = danhSachTaiKhoanDayDon.FindIndex(t => t.id == _idTaiKhoanDayDon);
                    if (index >= 0)
                    {
                        pkrTaiKhoanDayDon.SelectedIndex = index;
                    }
                }
                else if (danhSachTaiKhoanDayDon.Count > 0)
                {
                    pkrTaiKhoanDayDon.SelectedIndex = 0;
                }
            }
        }
        catch (Exception ex)
        {
            DisplayAlertAsync("Lỗi", $"Lỗi khi tải tài khoản: {ex.Message}", "Đóng");
        }
    }

    private void SwChuyenTrangThai_Toggled(object? sender, ToggledEventArgs e)
    {
        pkrTrangThai.IsEnabled = e.Value;
    }

    private void SwDayDon_Toggled(object? sender, ToggledEventArgs e)
    {
        var enabled = e.Value;
        swChiDayKhiChuaDayTruocDo.IsEnabled = enabled;
        pkrDonViGiaoHang.IsEnabled = enabled;
        pkrTaiKhoanDayDon.IsEnabled = enabled;
        swInPhieuGiaoHang.IsEnabled = enabled;
        txtNoiDuoiMaDonHang.IsEnabled = enabled;
    }

    /// <summary>
    /// Runs when the user picks a unit. The unit's id is looked up through the shared index, and
    /// that unit's account list is reloaded.
    /// </summary>
    private void PkrDonViGiaoHang_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (pkrDonViGiaoHang.SelectedIndex >= 0 && danhSachDonViGiaoHang != null)
        {
            var idDonViGiaoHang = danhSachDonViGiaoHang[pkrDonViGiaoHang.SelectedIndex].id;
            LoadTaiKhoanDayDon(idDonViGiaoHang);
        }
    }

    private void BtnLuu_Clicked(object? sender, EventArgs e)
    {
        try
        {
            // Lấy giá trị từ toggle chuyển trạng thái (hoạt động độc lập)
            bool coChuyenTrangThai = swChuyenTrangThai.IsToggled;
            // An id of 0 stands for "nothing chosen". It also stays 0 when the section's switch is
            // off, so disabled sections never pass a stale selection.
            int idTrangThaiDich = 0;
            if (coChuyenTrangThai && pkrTrangThai.SelectedIndex >= 0)
            {
                idTrangThaiDich = danhSachTrangThai![pkrTrangThai.SelectedIndex].id;
            }

            // Lấy giá trị từ toggle đẩy đơn (hoạt động độc lập)
            bool coDayDon = swDayDon.IsToggled;
            // Unlike the ids, this switch and the print switch are read whatever the push switch
            // says.
            bool chiDayKhiChuaDayTruocDo = swChiDayKhiChuaDayTruocDo.IsToggled;
            int idDonViGiaoHang = 0;
            if (coDayDon && pkrDonViGiaoHang.SelectedIndex >= 0)
            {
                idDonViGiaoHang = danhSachDonViGiaoHang![pkrDonViGiaoHang.SelectedIndex].id;
            }
            int idTaiKhoanDayDon = 0;
            if (coDayDon && pkrTaiKhoanDayDon.SelectedIndex >= 0 && danhSachTaiKhoanDayDon != null)
            {
                idTaiKhoanDayDon = danhSachTaiKhoanDayDon[pkrTaiKhoanDayDon.SelectedIndex].id;
            }
            bool coInPhieuGiaoHang = swInPhieuGiaoHang.IsToggled;
            var noiDuoiMaDonHang = txtNoiDuoiMaDonHang.Text ?? "";

            // Validation
            if (coChuyenTrangThai && idTrangThaiDich == 0)
            {
                DisplayAlertAsync("Lỗi", "Vui lòng chọn trạng thái mới", "Đóng");
                return;
            }
            if (coDayDon && idDonViGiaoHang == 0)
            {
                DisplayAlertAsync("Lỗi", "Vui lòng chọn đơn vị giao hàng", "Đóng");
                return;
            }
            if (coDayDon && idTaiKhoanDayDon == 0)
            {
                DisplayAlertAsync("Lỗi", "Vui lòng chọn tài khoản đẩy đơn", "Đóng");
                return;
            }

            var eventArgs = new TacVuKhiQuetEventArgs
            {
                CoChuyenTrangThai = coChuyenTrangThai,
                IdTrangThaiDich = idTrangThaiDich,
                CoDayDon = coDayDon,
                ChiDayKhiChuaDayTruocDo = chiDayKhiChuaDayTruocDo,
                IdDonViGiaoHang = idDonViGiaoHang,
                IdTaiKhoanDayDon = idTaiKhoanDayDon,
                CoInPhieuGiaoHang = coInPhieuGiaoHang,
                NoiDuoiMaDonHang = noiDuoiMaDonHang
            };

            // Subscribers receive the settings before the page is popped.
            CaiDatDaThayDoi?.Invoke(this, eventArgs);

            DisplayAlertAsync("Thông báo", "Lưu cài đặt thành công", "Đóng");
            Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            DisplayAlertAsync("Lỗi", $"Lỗi khi lưu cài đặt: {ex.Message}", "Đóng");
        }
    }

    private void btnXacNhanTop_Clicked(object? sender, EventArgs e)
    {
        // The top confirm button takes the same validation and save path. BtnLuu_Clicked never
        // reads its sender or event arguments.
        BtnLuu_Clicked(null, null!);
    }
}
