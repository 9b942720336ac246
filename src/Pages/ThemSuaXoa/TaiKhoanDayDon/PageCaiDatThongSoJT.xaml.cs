/*
 * Edits the J&T shipping settings held as a JSON string: the constructor parses the JSON into a
 * settings object, LoadThongSoLenUI copies it onto the form, and the save buttons copy the form
 * back, serialize it and hand the JSON to ThongSoCapNhat subscribers before closing the page. The
 * sender's ward is picked on a separate search page, whose callback stores only its id on the
 * settings object. The ward's J&T names and code are looked up from that id when saving. Handlers
 * for three pickers show or enable the controls that depend on them, and OnAppearing reruns them
 * so the form matches the current selections.
 */
using System;
using System.Text.Json;
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using Microsoft.Maui.Controls;
using FacebookLivePrinter.Pages.ThemSuaXoa.KhachHang.TimKiemDiaPhuong;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TaiKhoanDayDon;

public partial class PageCaiDatThongSoJT : ContentPage
{
    /// <summary>
    /// Raised only after validation passes, with the whole settings object serialized to JSON; the
    /// caller decides where to store it.
    /// </summary>
    public event EventHandler<string>? ThongSoCapNhat;

    /// <summary>
    /// Shared by loading, the ward-search callback and saving; fields with no control on this form
    /// are kept from the parsed JSON and written back unchanged.
    /// </summary>
    private clsThongSoJT thongSoJT;

    public PageCaiDatThongSoJT(string thongSoHienTai)
    {
        InitializeComponent();
        Title = "Cài đặt thông số J&T";

        try
        {
            // A JSON literal null gives null here and falls back to defaults; malformed JSON or a
            // null argument throws and is caught below, so the page always opens with a usable
            // object.
            thongSoJT = JsonSerializer.Deserialize<clsThongSoJT>(thongSoHienTai) ?? new clsThongSoJT();
        }
        catch
        {
            thongSoJT = new clsThongSoJT();
        }

        LoadThongSoLenUI();
    }

    private void LoadThongSoLenUI()
    {
        txtMaKhachHang.Text = thongSoJT.MaShop;
        txtMatKhau.Text = thongSoJT.MatKhau;
        pickerMaDonHangRieng.SelectedIndex = thongSoJT.MaDonHangRieng;
        // Some stored codes start at 1 while picker indexes start at 0, so the value is shifted
        // down. Max(0, …) keeps a stored 0 from becoming index -1: LoaiDon 0 shows index 0 and is
        // saved back as 1, while LoaiDon 2 shows index 1 and is saved back as 2.
        pickerLoaiDon.SelectedIndex = Math.Max(0, thongSoJT.LoaiDon - 1);
        pickerXacMinhDiaChiTheo.SelectedIndex = thongSoJT.XacMinhDiaChiTheo;
        pickerTramNhanHang.SelectedIndex = Math.Max(0, thongSoJT.KieuChuyenToiTram - 1);
        pickerHinhThucThanhToan.SelectedIndex = thongSoJT.HinhThucThanhToan;
        pickerGoiCuoc.SelectedIndex = thongSoJT.GoiCuoc;
        pickerLoaiHangHoa.SelectedIndex = thongSoJT.LoaiHangHoa;
        pickerPhatHang.SelectedIndex = Math.Max(0, thongSoJT.PhatHang - 1);
        nudKhoiLuong.Text = thongSoJT.KhoiLuong.ToString();

        // Khai Giá
        pickerKhaiGia.SelectedIndex = thongSoJT.CoKhaiGia;
        pickerKieuGiaTriHangHoa.SelectedIndex = thongSoJT.KieuGiaTriHangHoa;
        txtSoTienGiaTriHangHoa.Text = thongSoJT.SoTienBaoHiem.ToString();

        // Thông tin người Gửi
        txtTenNguoiGui.Text = thongSoJT.TenNguoiGui;
        txtSoDienThoaiGui.Text = thongSoJT.SDTGui;
        txtDiaChiGui.Text = thongSoJT.DiaChiGui;

        // Placeholder first; the lookup below replaces it with the ward's full name or a not-found
        // message.
        txtMaPhuongGui.Text = "Đang tải...";
        if (thongSoJT.IdPhuongGui > 0)
        {
            LoadTenPhuongXaGui(thongSoJT.IdPhuongGui);
        }
        else
        {
            txtMaPhuongGui.Text = "Chưa cài đặt";
        }

        // Lý do hủy đơn
        txtLyDoHuyDon.Text = thongSoJT.LyDoHuyDon;
        chkAnSoDienThoaiGui.IsChecked = thongSoJT.AnSDTGui;
        chkAnSoDienThoaiNhan.IsChecked = thongSoJT.AnSDTNhan;

        // Tiền Thu Hộ
        pickerTienThuHo.SelectedIndex = thongSoJT.KieuTienThuHo;
        nudSoTienThuHo.Text = thongSoJT.SoTienThuHo.ToString();

        // Phương thức vận chuyển
        pickerPhuongThucVanChuyen.SelectedIndex = thongSoJT.PhuongThucVanChuyen;

        // Ghi chú
        pickerKieuGhiChu.SelectedIndex = thongSoJT.KieuGhiChuTaiXe;
        txtGhiChuTaiXe.Text = thongSoJT.GhiChu;

        // Kích thước
        pickerKyNhan.SelectedIndex = thongSoJT.KieuKyNhan;
        nudChieuCao.Text = thongSoJT.ChieuCao.ToString();
        nudChieuRong.Text = thongSoJT.ChieuRong.ToString();
        nudChieuDai.Text = thongSoJT.ChieuDai.ToString();
        nudTrongLuongTheTich.Text = thongSoJT.KhoiLuongTheTich.ToString();

        // Only text in exactly this format, parsed with the current culture, turns the switch on;
        // anything else leaves the switch and pickers at their XAML defaults, and saving with the
        // switch off then clears the stored value.
        if (!string.IsNullOrEmpty(thongSoJT.LayHangSomNhatLuc) && DateTime.TryParseExact(thongSoJT.LayHangSomNhatLuc, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out DateTime dtSom))
        {
            dtpLayHangSomNhatLuc.Date = dtSom.Date;
            tmpLayHangSomNhatLuc.Time = dtSom.TimeOfDay;
            swLayHangSomNhatLuc.IsToggled = true;
        }

        if (!string.IsNullOrEmpty(thongSoJT.LayHangTreNhatLuc) && DateTime.TryParseExact(thongSoJT.LayHangTreNhatLuc, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out DateTime dtTre))
        {
            dtpLayHangTreNhatLuc.Date = dtTre.Date;
            tmpLayHangTreNhatLuc.Time = dtTre.TimeOfDay;
            swLayHangTreNhatLuc.IsToggled = true;
        }
    }

    private void LoadTenPhuongXaGui(int idPhuongXa)
    {
        // The label shows TenDayDu, while saving uses the J&T-specific names and code from the
        // same record.
        clsPhuongXa? phuongXa = App.dt.LayPhuongXa(idPhuongXa);
        if (phuongXa is not null)
            txtMaPhuongGui.Text = phuongXa.TenDayDu;
        else
            txtMaPhuongGui.Text = "Không tìm thấy";
    }

    private void LuuThongSoTuUI()
    {
        // Null text from an untouched Entry is stored as an empty string, so the JSON never
        // carries null for these fields.
        thongSoJT.MaShop = txtMaKhachHang.Text?.Trim() ?? "";
        thongSoJT.MatKhau = txtMatKhau.Text?.Trim() ?? "";
        thongSoJT.MaDonHangRieng = pickerMaDonHangRieng.SelectedIndex;
        // Reverses the -1 shift done when loading; the same pairing applies to KieuChuyenToiTram
        // and PhatHang below.
        thongSoJT.LoaiDon = pickerLoaiDon.SelectedIndex + 1;
        thongSoJT.XacMinhDiaChiTheo = pickerXacMinhDiaChiTheo.SelectedIndex;
        thongSoJT.KieuChuyenToiTram = pickerTramNhanHang.SelectedIndex + 1;
        thongSoJT.HinhThucThanhToan = pickerHinhThucThanhToan.SelectedIndex;
        thongSoJT.GoiCuoc = pickerGoiCuoc.SelectedIndex;
        thongSoJT.LoaiHangHoa = pickerLoaiHangHoa.SelectedIndex;
        thongSoJT.PhatHang = pickerPhatHang.SelectedIndex + 1;
        // Text that does not parse as a decimal, including empty text, is saved as 0 instead of
        // stopping the save; the other numeric fields follow the same rule.
        thongSoJT.KhoiLuong = decimal.TryParse(nudKhoiLuong.Text, out decimal kl) ? kl : 0;

        // Khai Giá
        thongSoJT.CoKhaiGia = pickerKhaiGia.SelectedIndex;
        thongSoJT.KieuGiaTriHangHoa = pickerKieuGiaTriHangHoa.SelectedIndex;
        thongSoJT.SoTienBaoHiem = decimal.TryParse(txtSoTienGiaTriHangHoa.Text, out decimal tienHang) ? tienHang : 0;

        // Thông tin người Gửi
        thongSoJT.TenNguoiGui = txtTenNguoiGui.Text?.Trim() ?? "";
        thongSoJT.SDTGui = txtSoDienThoaiGui.Text?.Trim() ?? "";
        thongSoJT.DiaChiGui = txtDiaChiGui.Text?.Trim() ?? "";

        // Resolved from the id at save time, so the names stay in step with the ward picked on the
        // search page; if the lookup returns null, the four fields keep whatever the loaded JSON
        // held.
        clsPhuongXa? phuongXa = App.dt.LayPhuongXa(thongSoJT.IdPhuongGui);
        if (phuongXa is not null)
        {
            thongSoJT.PhuongXaGui = phuongXa.TenJT;
            thongSoJT.MaPhuongXaGui = phuongXa.MaJT;
            thongSoJT.QuanHuyenGui = phuongXa.QuanHuyen.TenJT;
            thongSoJT.TinhThanhGui = phuongXa.QuanHuyen.TinhThanh.TenJT;
        }

        // Lý do hủy đơn
        thongSoJT.LyDoHuyDon = txtLyDoHuyDon.Text?.Trim() ?? "";
        thongSoJT.AnSDTGui = chkAnSoDienThoaiGui.IsChecked;
        thongSoJT.AnSDTNhan = chkAnSoDienThoaiNhan.IsChecked;

        // Tiền Thu Hộ
        thongSoJT.KieuTienThuHo = pickerTienThuHo.SelectedIndex;
        thongSoJT.SoTienThuHo = decimal.TryParse(nudSoTienThuHo.Text, out decimal tienThu) ? tienThu : 0;

        // Phương thức vận chuyển
        thongSoJT.PhuongThucVanChuyen = pickerPhuongThucVanChuyen.SelectedIndex;

        // Ghi chú
        thongSoJT.KieuGhiChuTaiXe = pickerKieuGhiChu.SelectedIndex;
        thongSoJT.GhiChu = txtGhiChuTaiXe.Text?.Trim() ?? "";

        // Kích thước
        thongSoJT.KieuKyNhan = pickerKyNhan.SelectedIndex;
        thongSoJT.ChieuCao = decimal.TryParse(nudChieuCao.Text, out decimal ch) ? ch : 0;
        thongSoJT.ChieuRong = decimal.TryParse(nudChieuRong.Text, out decimal crg) ? crg : 0;
        thongSoJT.ChieuDai = decimal.TryParse(nudChieuDai.Text, out decimal cd) ? cd : 0;
        thongSoJT.KhoiLuongTheTich = decimal.TryParse(nudTrongLuongTheTich.Text, out decimal tl) ? tl : 0;

        if (swLayHangSomNhatLuc.IsToggled)
        {
            try
            {
                DateTime d = dtpLayHangSomNhatLuc.Date ?? DateTime.Today;
                TimeSpan t = tmpLayHangSomNhatLuc.Time ?? TimeSpan.Zero;
                // Adding the picked time of day to the date gives the full timestamp, e.g. date 2
                // plus 14:30 gives 14:30:00 on that day, written in the same format the loader
                // parses.
                DateTime fullDt = d.Add(t);
                thongSoJT.LayHangSomNhatLuc = fullDt.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch { thongSoJT.LayHangSomNhatLuc = ""; }
        }
        else
        {
            thongSoJT.LayHangSomNhatLuc = "";
        }

        if (swLayHangTreNhatLuc.IsToggled)
        {
            try
            {
                DateTime d = dtpLayHangTreNhatLuc.Date ?? DateTime.Today;
                TimeSpan t = tmpLayHangTreNhatLuc.Time ?? TimeSpan.Zero;
                DateTime fullDt = d.Add(t);
                thongSoJT.LayHangTreNhatLuc = fullDt.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch { thongSoJT.LayHangTreNhatLuc = ""; }
        }
        else
        {
            thongSoJT.LayHangTreNhatLuc = "";
        }
    }

    private async void btnLuu_Clicked(object sender, EventArgs e)
    {
        // Checks run in order and the first empty field stops the save with its own message; the
        // ward is checked through the stored id, because its label always holds placeholder text.
        if (string.IsNullOrEmpty(txtMaKhachHang.Text)) { await DisplayAlertAsync("Thông báo", "Vui lòng nhập mã khách hàng J&T", "Đóng"); return; }
        if (string.IsNullOrEmpty(txtMatKhau.Text)) { await DisplayAlertAsync("Thông báo", "Vui lòng nhập mật khẩu khách hàng J&T", "Đóng"); return; }
        if (string.IsNullOrEmpty(txtTenNguoiGui.Text)) { await DisplayAlertAsync("Thông báo", "Vui lòng nhập tên người gửi", "Đóng"); return; }
        if (string.IsNullOrEmpty(txtSoDienThoaiGui.Text)) { await DisplayAlertAsync("Thông báo", "Vui lòng nhập SĐT người gửi", "Đóng"); return; }
        if (string.IsNullOrEmpty(txtDiaChiGui.Text)) { await DisplayAlertAsync("Thông báo", "Vui lòng nhập địa chỉ gửi", "Đóng"); return; }
        if (thongSoJT.IdPhuongGui <= 0) { await DisplayAlertAsync("Thông báo", "Vui lòng chọn Mã Phường người gửi", "Đóng"); return; }
        if (string.IsNullOrEmpty(txtLyDoHuyDon.Text)) { await DisplayAlertAsync("Thông báo", "Vui lòng nhập Lý do hủy đơn mặc định", "Đóng"); return; }

        // Copies the form into thongSoJT only after every check passes, so a failed check leaves
        // the object as it was loaded.
        LuuThongSoTuUI();

        string json = JsonSerializer.Serialize(thongSoJT);
        // Subscribers get the JSON before the toast and navigation, so they have it before the
        // page closes.
        ThongSoCapNhat?.Invoke(this, json);

        await Toast.Make("Lưu thông số thành công", CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
        await Navigation.PopAsync();
    }

    private void pickerKieuGiaTriHangHoa_SelectedIndexChanged(object? sender, EventArgs? e)
    {
        // Only the last option of the picker shows the amount field; if the picker is empty, Count
        // - 1 is -1 and matches the unselected index -1.
        txtSoTienGiaTriHangHoa.IsVisible = (pickerKieuGiaTriHangHoa.SelectedIndex == pickerKieuGiaTriHangHoa.Items.Count - 1);
    }

    private void pickerKieuGhiChu_SelectedIndexChanged(object? sender, EventArgs? e)
    {
        txtGhiChuTaiXe.IsVisible = (pickerKieuGhiChu.SelectedIndex == pickerKieuGhiChu.Items.Count - 1);
    }

    private void pickerTienThuHo_SelectedIndexChanged(object? sender, EventArgs? e)
    {
        // Only the fourth option enables the amount entry; the stored amount stays in the field
        // even when it is disabled.
        nudSoTienThuHo.IsEnabled = (pickerTienThuHo.SelectedIndex == 3);
    }

    private async void btnChonPhuongGui_Clicked(object sender, EventArgs e)
    {
        PageTimKiemDiaPhuong pageTimKiemDiaPhuong = new(string.Empty);
        // Only a non-null result updates the label and id; cancelling or an empty result keeps the
        // earlier ward.
        pageTimKiemDiaPhuong.TimKiemXong += (phuongXa, diaChiCuThe) =>
        {
            if (phuongXa is not null)
            {
                txtMaPhuongGui.Text = phuongXa.TenDayDu;
                thongSoJT.IdPhuongGui = phuongXa.id;
            }
        };
        await Navigation.PushAsync(pageTimKiemDiaPhuong);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs each dependent-control rule against the current selections whenever the page
        // appears, including after returning from the ward search page; the handlers ignore their
        // null arguments.
        pickerKieuGiaTriHangHoa_SelectedIndexChanged(null, null);
        pickerKieuGhiChu_SelectedIndexChanged(null, null);
        pickerTienThuHo_SelectedIndexChanged(null, null);
    }

    private void btnLuuTop_Clicked(object sender, EventArgs e)
    {
        // The top button runs the same validation and save path; the call is not awaited, so this
        // handler returns while the alerts or navigation are still pending.
        btnLuu_Clicked(sender, e);
    }
}
