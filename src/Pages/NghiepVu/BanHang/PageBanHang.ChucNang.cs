using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.ChiTietDonHang;
using FacebookLivePrinter.Pages.ThemSuaXoa.DonHang;

namespace FacebookLivePrinter.Pages.NghiepVu.BanHang;

// The toolbar and order-line handlers of the page that InitializeComponent
// (PageBanHang.GiaoDien.cs) and the line template (PageBanHang.MauChiTietDonHang.cs) wire up.
public partial class PageBanHang
{
    /// <summary>Saves the order with the time of this change.</summary>
    private Task LuuDonHang()
    {
        if (_donHang == null) return Task.CompletedTask;
        _donHang.GhiDuLieuLuc = DateTime.Now;
        _donHang.LanSuaCuoi = DateTime.Now;
        App.dt.CapNhatDonHang(_donHang);
        return Task.CompletedTask;
    }

    private async void btnSuaDonHang_Clicked(object? sender, EventArgs e)
    {
        if (_donHang == null) return;
        var page = new PageSuaDonHang(_donHang.id);
        page.SuaDonHang += (s, donHang) => _donHang = donHang;   // shown again on return, and saved from here
        await Navigation.PushAsync(page);
    }

    /// <summary>Switches between style 1 (search the items) and style 2 (item names and a price pad).</summary>
    private void btnChonKieu_Clicked(object? sender, EventArgs e)
    {
        _kieuBanHang = _kieuBanHang == 1 ? 2 : 1;
        clsCaiDatBanHang.KieuBanHang = _kieuBanHang;
        ApDungCaiDat();
        NapDanhSachTheoKieu();
    }

    /// <summary>Fills the list the current style shows: the recent items in style 1, the item names in style 2.</summary>
    void NapDanhSachTheoKieu()
    {
        if (_kieuBanHang == 1) CapNhatKhiKhongTimKiem(); else CapNhatDanhSachTenMatHang();
    }

    private async void btnCaiDatBanHang_Clicked(object? sender, EventArgs e)
        => await Navigation.PushAsync(new PageCaiDatBanHang());

    private async void btnLuuDonHang_Clicked(object? sender, EventArgs e)
    {
        await LuuDonHang();
        await Toast.Make(mdlGlobals.DaNgonNgu["CapNhatDonHangThanhCong"].ToString()).Show();
    }

    clsChiTietDonHang? ChiTietCuaNut(object? sender)
        => (sender as Button)?.CommandParameter is int id ? _danhSachChiTietDonHang.FirstOrDefault(x => x.id == id) : null;

    private async void btnSuaChiTietDonHang_Clicked(object? sender, EventArgs e)
    {
        if (ChiTietCuaNut(sender) is clsChiTietDonHang chiTiet)
            await Navigation.PushAsync(new PageSuaChiTietDonHang(chiTiet));
    }

    private async void btnXoaChiTietDonHang_Clicked(object? sender, EventArgs e)
    {
        if (ChiTietCuaNut(sender) is not clsChiTietDonHang chiTiet) return;
        if (!await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["XoaDoiTuongHaiCham"].ToString() + chiTiet.TenMatHang))
            return;
        App.dt.XoaChiTietDonHang(chiTiet.id);
        _danhSachChiTietDonHang.Remove(chiTiet);
        CapNhatTongQuanTaiChinh();
        await LuuDonHang();
    }
}
