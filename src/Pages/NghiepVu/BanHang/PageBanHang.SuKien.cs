#if IOS
using UIKit;
using Foundation;
#endif

using CommunityToolkit.Maui.Behaviors;
using FacebookLivePrinter.Pages.NghiepVu.BanHang;
using FacebookLivePrinter.Pages.NghiepVu.SoDu;
using FacebookLivePrinter.Resources.Languages;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace FacebookLivePrinter.Pages.NghiepVu.BanHang;

public partial class PageBanHang : ContentPage
{
    private string _kieuKhachHang = "A";

    public PageBanHang()
    {
        InitializeComponent();

        lvDanhSachMatHang.ItemsSource = _dsLocMatHang;
        lvDanhSachTenMatHang.ItemsSource = _dsLocMatHang;
        lvChiTietDonHang.ItemsSource = DanhSachHangTrongDon;
    }

    void OnCloseFunc() => Close();

    void OnInputDone() => DismissKeyboard();

    void btnSuaDonHang_Clicked(object sender, EventArgs e)
    {
        OnMessageShowed("Đã thêm");
        return;
    }

    void btnChonKieu_Clicked(object sender, EventArgs e)
    {
        gridKieuBanHang1.IsVisible = false;
        gridKieuBanHang2.IsVisible = false;
        lvDanhSachTenMatHang.IsVisible = false;


        if (btnChonKieu.Text == "Kiểu 1")
        {
            _kieuKhachHang = "B";

            gridKieuBanHang1.IsVisible = false;
            gridKieuBanHang2.IsVisible = true;
            lvDanhSachTenMatHang.IsVisible = false;
            btnChonKieu.Text = "Kiểu 2";
        }
        else if (btnChonKieu.Text == "Kiểu 2")
        {
            _kieuKhachHang = "C";

            gridKieuBanHang1.IsVisible = true;
            gridKieuBanHang2.IsVisible = false;
            lvDanhSachTenMatHang.IsVisible = false;
            btnChonKieu.Text = "Kiểu 1";
        }

    }

    async void btnCaiDatBanHang_Clicked(object sender, EventArgs e)
    {
        gridKieuBanHang1.IsVisible = false;
        gridKieuBanHang2.IsVisible = false;
        lvDanhSachTenMatHang.IsVisible = false;
        await Navigation.PushModalAsync(new PageCaiDat(this));


    }

    async void btnLuuDonHang_Clicked(object sender, EventArgs e)
    {
        gridKieuBanHang1.IsVisible = false;
        gridKieuBanHang2.IsVisible = false;
        lvDanhSachTenMatHang.IsVisible = false;
        OnMessageShowed("Đã lưu");
        return;
    }

    void OnThemBan(DonHang donHang)
    {

        donHang.ThoiGianTao = DateTime.Now;

        DanhSachDonHang.Add(donHang);

        DanhSachDonHang = DanhSachDonHang;


        TinNhan? tinDatHang = AutoBanHang.DateMatHangTuCuPhap(Package.TinNhanDuocNghe.Message, false);

        if (tinDatHang != null)
        {
            UpdateDonHang(tinDatHang);
        }
        if (DonHangDangChon == null)
            ClearTinDonHang();

    }
    void ClearTinDonHang()
    {
        DanhSachHangTrongDon.Clear();

        lblNickKhachHang.Text = "";
        lblSoMatHang.Text = "0";
        lblSoDonHang.Text = "0";
        lblSoDT.Text = "";
        lblTenKhachHang.Text = "";
        lblTongSoLuong.Text = "0";
        lblTongTien.Text = "0";
        lblTongTienFooter.Text = "0 đ";
        lblDiaChi.Text = "";
        lblTrangThaiDonHang.Text = "";


        if (!string.IsNullOrEmpty(txtTimKiemMatHang.Text))
        {
            txtTimKiemMatHang.Text = "";
        }
        else
        {
            _dsLocMatHang.Clear();
            _dsLocChuoiKyTu.Clear();

            foreach (MatHang mh in Package.DanhSachMatHang)
            {
                if (mh != null)
                {
                    _dsLocMatHang.Add(mh);
                }
            }

        }

    }
    void OnTinDatHang(string msg)
    {
        TinNhan? item = AutoBanHang.DateMatHangTuCuPhap(msg, false);

        if (item != null)
        {
                List<DonHang> dh = DanhSachDonHang.Where(i => i.NickName == item.NickName).ToList();
                if (dh.Count != 0)
                    OnUpdateGridDonHang(dh[0]);
                else
                    ClearTinDonHang();
        }


    }

    DonHang? _donHang;
    void OnUpdateGridDonHang(DonHang dh)
    {
        if (dh != null)
        {
            _donHang = dh;

            lblNickKhachHang.Text = dh.NickName;
            lblSoMatHang.Text = dh.SoMatHang.ToString();
            lblSoDonHang.Text = dh.SoDonHang.ToString();
            lblSoDT.Text = dh.GroupSoDienThoai;
            lblTenKhachHang.Text = dh.GroupTenKhachHang;
            lblTongSoLuong.Text = dh.TongSoLuong.ToString();
            lblTongTien.Text = dh.ThanhTien;
            lblTongTienFooter.Text = $"{dh.ThanhTien} đ";
            lblDiaChi.Text = dh.GroupDiaChi;
            lblTrangThaiDonHang.Text = dh.TrangThai;

            DanhSachHangTrongDon.Clear();

            if (dh != null)
            {
                if (!string.IsNullOrEmpty(dh.SoDonHangHienThi) && !string.IsNullOrWhiteSpace(dh.SoDonHangHienThi))
                {
                    string? ngay = (dh.NgayTemp ?? dh.Ngay2 ?? dh.Ngay1 ?? dh.Ngay ?? "------");
                    txtTimKiemMatHang.Text = ngay;

                    foreach (CT_DonHang ct in dh.ListMatHang)
                    {
                        if (ct.PrefixMaSo == dh.PrefixMaSoCuaShopDangHoatDong || ct.PrefixMaSo == "ALL" || ct.PrefixMaSo == "")
                            DanhSachHangTrongDon.Add(ct); ;

                    }
                }
                else
                {
                    foreach (CT_DonHang ct in dh.ListMatHang)
                    {
                        DanhSachHangTrongDon.Add(ct); ;
                    }
                }

            }

        }


    }
    void xoaMatHang(string maMatHang)
    {
        DanhSachHangTrongDon = DanhSachHangTrongDon.Where(u => u.MaPhien != maMatHang).ToList();
    }



    void btnSo_Clicked(object sender, EventArgs e)
    {
        var btn = (Button)sender;


        OnAddSo(btn.CommandParameter.ToString());

    }

    void btnXoaSo_Clicked(object sender, EventArgs e)
    {
        OnXoaSo();

    }


    private void txtTimKiemMatHang_TextChanged(object sender, TextChangedEventArgs e)
    {
        OnSearchChanged();
    }
    private void lvDanhSachMatHang_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        OnMatHangChanched();
    }

    private void lvDanhSachTenMatHang_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        OnTenMatHangChanched();
    }

    private void txtTenMatHang_TextChanged(object sender, TextChangedEventArgs e)
    {
        OnSearchTenMatHangChanged();
    }

    async void btnThemBanNhanh_Clicked(object sender, EventArgs e)
    {
        OnThemNhanh();
    }

    void btnXoaTimKiem_Clicked(object sender, EventArgs e)
    {
        lvDanhSachMatHang.ItemsSource = _dsLocMatHang;
        lvDanhSachTenMatHang.ItemsSource = _dsLocMatHang;

        btnXoaTimKiem.IsVisible = false;
        txtTimKiemMatHang.Text = "";
    }

    private void Image_Loaded(object sender, EventArgs e)
    {
        var imageView = sender as Microsoft.Maui.Controls.Image;
        // Force redraw
        if (imageView.Source is FileImageSource)
        {
            var temp = imageView.Source;
            imageView.Source = null;
            imageView.Source = temp;
        }
    }
}
