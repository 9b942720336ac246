namespace FacebookLivePrinter.Pages.NghiepVu.BanHang;

/// <summary>What to do with an order when its barcode is scanned (set on PageTacVuKhiQuetMaVachDonHang).</summary>
public class TacVuKhiQuetEventArgs : EventArgs
{
    public bool CoChuyenTrangThai { get; set; }
    public int IdTrangThaiDich { get; set; }
    public bool CoDayDon { get; set; }
    public bool ChiDayKhiChuaDayTruocDo { get; set; }
    public int IdDonViGiaoHang { get; set; }
    public int IdTaiKhoanDayDon { get; set; }
    public bool CoInPhieuGiaoHang { get; set; }
    public string NoiDuoiMaDonHang { get; set; }
}
