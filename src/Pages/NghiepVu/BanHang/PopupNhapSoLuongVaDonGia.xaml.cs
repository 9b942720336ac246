/*
 * Popup for entering a quantity and unit price for one item, showing its name, code, stock, retail
 * price and a running line total. Either constructor seeds the fields and writes the entry boxes.
 * Each write raises the TextChanged handlers, which parse the text back into _soLuong or _donGia
 * and call TinhThanhTien. When the DonGiaChiGoPhanNgan setting is on, the price box holds
 * thousands and the handler multiplies by 1000. Cancel closes with null, and confirm validates
 * before closing with a KetQuaNhapSoLuongDonGia.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.NghiepVu.BanHang;

public partial class PopupNhapSoLuongVaDonGia : CommunityToolkit.Maui.Views.Popup<KetQuaNhapSoLuongDonGia>
{
    private clsMatHang _matHang;
    private float _soLuong = 1;
    private float _donGia;
    /// <summary>
    /// Read once per popup from the sales settings; when true, the price box shows and accepts the
    /// price divided by 1000.
    /// </summary>
    private bool _isDonGiaChiGoPhanNgan;

    public PopupNhapSoLuongVaDonGia(clsMatHang matHang)
    {
        InitializeComponent();

        _matHang = matHang;
        // A missing retail price starts the price at 0.
        _donGia = matHang.GiaBanLe ?? 0;
        _isDonGiaChiGoPhanNgan  = clsCaiDatBanHang.DonGiaChiGoPhanNgan;

        HienThiThongTinMatHang();

        txtSoLuong.Text = "1";
        if (_isDonGiaChiGoPhanNgan == true)
        {
            // Setting this text raises txtDonGia_TextChanged, which parses the shown text again
            // and overwrites _donGia. Because N0 rounds, 12345 shows as "12", so the exact price is set again.
            txtDonGia.Text = (_donGia / 1000).ToString("N0");
            _donGia = matHang.GiaBanLe ?? 0;
        }
        else
        {
            txtDonGia.Text = _donGia.ToString("N0");
        }
        TinhThanhTien();
    }

    public PopupNhapSoLuongVaDonGia(clsMatHang matHang, float soLuong, float donGia)
    {
        InitializeComponent();

        _matHang = matHang;
        _soLuong = soLuong;
        _donGia = donGia;
        _isDonGiaChiGoPhanNgan = clsCaiDatBanHang.DonGiaChiGoPhanNgan;

        HienThiThongTinMatHang();

        txtSoLuong.Text = soLuong.ToString();
        if (_isDonGiaChiGoPhanNgan == true)
        {
            txtDonGia.Text = (_donGia/1000).ToString("N0");
            // Restores the exact price after the rounded text written above was parsed back, as in
            // the other constructor.
            _donGia = donGia;
        }
        else
        {
            // N0 rounds and the TextChanged handler reads the shown text back, so a price of
            // 12345.6 is shown as 12,346 and stored as 12346 in _donGia.
            txtDonGia.Text = donGia.ToString("N0");
        }
        TinhThanhTien();

    }

    private void HienThiThongTinMatHang()
    {
        if (_matHang != null)
        {
            lblTenMatHang.Text = _matHang.TenMatHang;
            lblMaMatHang.Text = _matHang.MaMatHang;
            // A null stock shows as an underscore rather than as 0.
            lblTonKho.Text = _matHang.TonKho == null ? "_" :  _matHang.TonKho.GetValueOrDefault().ToString("N0");
            lblGiaBanLe.Text = $"{_matHang.GiaBanLe:N0} đ";
        }
    }

    private void TinhThanhTien()
    {
        // For example, 3 units at 12000 gives 36000, shown with N0 digit grouping.
        float thanhTien = _soLuong * _donGia;
        lblThanhTien.Text = $"{thanhTien:N0} đ";
    }

    private void btnGiamSoLuong_Clicked(object sender, EventArgs e)
    {
        // The buttons never take a whole-number quantity below 1; typing can still set 0, which
        // confirm then rejects.
        if (_soLuong > 1)
        {
            _soLuong--;
            txtSoLuong.Text = _soLuong.ToString();
            TinhThanhTien();
        }
    }

    private void btnTangSoLuong_Clicked(object sender, EventArgs e)
    {
        // Writing the box also raises txtSoLuong_TextChanged, which parses the same value again.
        _soLuong++;
        txtSoLuong.Text = _soLuong.ToString();
        TinhThanhTien();
    }

    private void txtSoLuong_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Empty text counts as 0 so the total clears; text that fails to parse keeps the previous
        // quantity, but the total is still redrawn.
        if (string.IsNullOrEmpty(e.NewTextValue))
        {
            _soLuong = 0;
        }
        else if (float.TryParse(e.NewTextValue, out float newValue))
        {
            _soLuong = newValue;
        }
        TinhThanhTien();
    }

    private void txtDonGia_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.NewTextValue))
        {
            _donGia = 0;
        }
        else if (float.TryParse(e.NewTextValue.Replace(",", "").Replace(".", ""), out float newValue))
        {
            // Separators were removed before parsing, so "12,000" reads as 12000; in thousands
            // mode a typed 12 is stored as 12000 and the label echoes the full price.
            if (_isDonGiaChiGoPhanNgan == true)
            {
                _donGia = newValue * 1000;

                if (lblDonGia != null)
                {
                    lblDonGia.Text = _donGia.ToString("n0") + "đ";
                }
            }
            else
            {
                _donGia = newValue;

                if (lblDonGia != null)
                {
                    lblDonGia.Text = newValue.ToString("n0") + "đ";
                }
            }
        }
        TinhThanhTien();
    }

    private async void btnHuy_Clicked(object sender, EventArgs e)
    {
        // Closes with null instead of a KetQuaNhapSoLuongDonGia.
        await CloseAsync(null);
    }

    private async void btnXacNhan_Clicked(object sender, EventArgs e)
    {
        // A quantity of zero or less is refused; a price of 0 is allowed but a negative one is
        // not.
        if (_soLuong <= 0)
        {
            await Shell.Current.DisplayAlertAsync("Lỗi", "Số lượng phải lớn hơn 0", "OK");
            return;
        }

        if (_donGia < 0)
        {
            await Shell.Current.DisplayAlertAsync("Lỗi", "Đơn giá không được âm", "OK");
            return;
        }

        var result = new KetQuaNhapSoLuongDonGia
        {
            SoLuong = _soLuong,
            DonGia = _donGia
        };

        await CloseAsync(result);
    }

    private void txtDonGia_Focused(object sender, FocusEventArgs e)
    {
        // Dispatch queues the cursor move and selection to run after the focus event, so typing
        // replaces the whole price.
        Dispatcher.Dispatch(() =>
        {
            // Đưa con trỏ về đầu
            txtDonGia.CursorPosition = 0;
            // Chọn toàn bộ text
            txtDonGia.SelectionLength = txtDonGia.Text?.Length ?? 0;
        });
    }
}
