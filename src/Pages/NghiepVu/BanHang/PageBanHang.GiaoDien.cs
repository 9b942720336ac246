/*
 * Builds the sales page entirely in code: InitializeComponent creates four toolbar items, an order
 * header, two item-picking panels stacked in one grid cell (style 1 shown, style 2 hidden), the
 * order-line list and a totals footer. It wires each control to handlers in the other partial
 * files, and since every field below is assigned only there, none may be read before it runs.
 */
using CommunityToolkit.Maui.Behaviors;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.NghiepVu.BanHang;

// The page built in code: the controls and InitializeComponent, moved from PageBanHang.SuKien.cs,
// whose other members are written against an order model that exists nowhere.
public partial class PageBanHang : ContentPage
{
    ToolbarItem btnSuaDonHang = null!;
    ToolbarItem btnChonKieu = null!;
    ToolbarItem btnCaiDatBanHang = null!;
    ToolbarItem btnLuuDonHang = null!;
    Label lblSoDonHang = null!;
    Label lblTrangThaiDonHang = null!;
    Label lblTongTien = null!;
    Label lblTenKhachHang = null!;
    Label lblNickKhachHang = null!;
    Label lblSoDT = null!;
    Label lblDiaChi = null!;
    Grid gridKieuBanHang1 = null!;
    Entry txtTimKiemMatHang = null!;
    ImageButton btnXoaTimKiem = null!;
    CollectionView lvDanhSachMatHang = null!;
    Grid gridKieuBanHang2 = null!;
    Entry txtTenMatHang = null!;
    CollectionView lvDanhSachTenMatHang = null!;
    Label lblDonGia = null!;
    CollectionView lvChiTietDonHang = null!;
    Label lblSoMatHang = null!;
    Label lblTongSoLuong = null!;
    Label lblTongTienFooter = null!;

    /// <summary>
    /// Reads an app-level resource by key and casts at the call site, so a missing key fails during
    /// page construction.
    /// </summary>
    static object TaiNguyen(string key) => Application.Current!.Resources[key];

    void InitializeComponent()
    {
        Title = NgonNgu.BanHang;
        Behaviors.Add(new StatusBarBehavior { StatusBarColor = (Color)TaiNguyen("Primary") });

        btnSuaDonHang = new ToolbarItem
        {
            IconImageSource = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB80\uDFEB", Size = 24 }
        };
        btnSuaDonHang.Clicked += btnSuaDonHang_Clicked;
        ToolbarItems.Add(btnSuaDonHang);

        btnChonKieu = new ToolbarItem { Text = "Kiểu 1" };
        btnChonKieu.Clicked += btnChonKieu_Clicked;
        ToolbarItems.Add(btnChonKieu);

        btnCaiDatBanHang = new ToolbarItem
        {
            IconImageSource = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB81\uDC93", Size = 24 }
        };
        btnCaiDatBanHang.Clicked += btnCaiDatBanHang_Clicked;
        ToolbarItems.Add(btnCaiDatBanHang);

        btnLuuDonHang = new ToolbarItem
        {
            IconImageSource = new FontImageSource { FontFamily = "IconFontTypes", Glyph = "\uDB80\uDD2C", Size = 24 }
        };
        btnLuuDonHang.Clicked += btnLuuDonHang_Clicked;
        ToolbarItems.Add(btnLuuDonHang);

        var gridChinh = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };

        // Thông tin đơn hàng đang chọn
        var gridThongTin = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };

        var stackSoDonHang = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10 };
        lblSoDonHang = new Label { FontAttributes = FontAttributes.Bold, TextColor = (Color)TaiNguyen("Primary") };
        stackSoDonHang.Children.Add(lblSoDonHang);
        stackSoDonHang.Children.Add(new Label { Text = "|" });
        lblTrangThaiDonHang = new Label { Padding = new Thickness(5, 2), FontAttributes = FontAttributes.Bold };
        stackSoDonHang.Children.Add(lblTrangThaiDonHang);
        gridThongTin.Add(stackSoDonHang, 0, 0);

        lblTongTien = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16, Text = "___", TextColor = Colors.Purple };
        gridThongTin.Add(lblTongTien, 1, 0);

        lblTenKhachHang = new Label { Text = "___", TextColor = (Color)TaiNguyen("Primary") };
        gridThongTin.Add(lblTenKhachHang, 0, 1);

        lblNickKhachHang = new Label { Text = "___" };
        gridThongTin.Add(lblNickKhachHang, 1, 1);

        var stackLienHe = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
        stackLienHe.Children.Add(new Label { FontAttributes = FontAttributes.Bold, Text = NgonNgu.SoDTHaiCham });
        lblSoDT = new Label();
        stackLienHe.Children.Add(lblSoDT);
        stackLienHe.Children.Add(new Label { Text = "|" });
        stackLienHe.Children.Add(new Label { FontAttributes = FontAttributes.Bold, Text = NgonNgu.DiaChiHaiCham });
        lblDiaChi = new Label();
        stackLienHe.Children.Add(lblDiaChi);
        Grid.SetColumnSpan(stackLienHe, 2);
        gridThongTin.Add(stackLienHe, 0, 2);

        var borderThongTin = new Border { Margin = new Thickness(5), Padding = new Thickness(10), Content = gridThongTin };
        gridChinh.Add(borderThongTin, 0, 0);

        // Khu vực chọn mặt hàng và danh sách hàng trong đơn
        var gridGiua = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(new GridLength(3, GridUnitType.Star)),
                new RowDefinition(new GridLength(2, GridUnitType.Star))
            }
        };

        var gridKieuBanHang = new Grid();

        gridKieuBanHang1 = new Grid
        {
            IsVisible = true,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };

        var gridTimKiem = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        txtTimKiemMatHang = new Entry { Placeholder = NgonNgu.TimKiemMatHang };
        txtTimKiemMatHang.SetBinding(Entry.ReturnCommandProperty, "TimKiemCommand");
        txtTimKiemMatHang.TextChanged += txtTimKiemMatHang_TextChanged;
        gridTimKiem.Add(txtTimKiemMatHang, 0, 0);

        btnXoaTimKiem = new ImageButton
        {
            Margin = new Thickness(5, 0),
            IsVisible = false,
            WidthRequest = 24,
            Source = new FontImageSource
            {
                FontFamily = "IconFontTypes",
                Glyph = "\uDB80\uDD56",
                Size = 30,
                Color = (Color)TaiNguyen("Gray500")
            }
        };
        btnXoaTimKiem.Clicked += btnXoaTimKiem_Clicked;
        gridTimKiem.Add(btnXoaTimKiem, 1, 0);

        gridKieuBanHang1.Add(gridTimKiem, 0, 0);

        lvDanhSachMatHang = new CollectionView
        {
            Margin = new Thickness(0, 5, 0, 0),
            SelectionMode = SelectionMode.Single,
            ItemTemplate = TaoMauMatHang()
        };
        lvDanhSachMatHang.SelectionChanged += lvDanhSachMatHang_SelectionChanged;
        gridKieuBanHang1.Add(lvDanhSachMatHang, 0, 1);

        gridKieuBanHang.Children.Add(gridKieuBanHang1);

        gridKieuBanHang2 = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            IsVisible = false
        };

        var gridTenMatHang = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };

        txtTenMatHang = new Entry { Placeholder = "Nhập tên mặt hàng" };
        txtTenMatHang.TextChanged += txtTenMatHang_TextChanged;
        gridTenMatHang.Add(txtTenMatHang, 0, 0);

        lvDanhSachTenMatHang = new CollectionView
        {
            Margin = new Thickness(0, 5, 0, 0),
            SelectionMode = SelectionMode.Single,
            ItemTemplate = TaoMauTenMatHang()
        };
        lvDanhSachTenMatHang.SelectionChanged += lvDanhSachTenMatHang_SelectionChanged;
        gridTenMatHang.Add(lvDanhSachTenMatHang, 0, 1);

        gridKieuBanHang2.Add(gridTenMatHang, 0, 0);

        var gridNhapSo = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };

        var stackDonGia = new StackLayout { Padding = new Thickness(5) };
        lblDonGia = new Label { FontAttributes = FontAttributes.Bold, FontSize = 18, Text = "0 đ", TextColor = Colors.Blue };
        stackDonGia.Children.Add(lblDonGia);
        gridNhapSo.Add(stackDonGia, 0, 0);

        var gridBanPhim = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 2,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star)
            },
            RowSpacing = 2
        };

        Button TaoNut(string text, int hang, int cot, string mauNen)
        {
            var nut = new Button { Text = text, BackgroundColor = (Color)TaiNguyen(mauNen) };
            gridBanPhim.Add(nut, cot, hang);
            return nut;
        }

        string[] cacSo = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0", "000" };
        for (int i = 0; i < cacSo.Length; i++)
        {
            var nutSo = TaoNut(cacSo[i], i / 3, i % 3, "Secondary");
            nutSo.CommandParameter = cacSo[i];
            nutSo.Clicked += btnSo_Clicked;
        }

        var nutXoa = TaoNut("C", 3, 2, "Secondary");
        nutXoa.Clicked += btnXoaSo_Clicked;

        var nutThem = TaoNut("THÊM", 4, 0, "Primary");
        Grid.SetColumnSpan(nutThem, 3);
        nutThem.Clicked += btnThemBanNhanh_Clicked;

        gridNhapSo.Add(gridBanPhim, 0, 1);
        gridKieuBanHang2.Add(gridNhapSo, 1, 0);

        gridKieuBanHang.Children.Add(gridKieuBanHang2);

        var borderKieuBanHang = new Border { Margin = new Thickness(5), Padding = new Thickness(5), Content = gridKieuBanHang };
        gridGiua.Add(borderKieuBanHang, 0, 0);

        var gridChiTiet = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };

        var lblTieuDeChiTiet = new Label
        {
            Margin = new Thickness(0, 0, 0, 5),
            FontAttributes = FontAttributes.Bold,
            FontSize = 16,
            Text = NgonNgu.DanhSachMatHangTrongDon
        };
        gridChiTiet.Add(lblTieuDeChiTiet, 0, 0);

        lvChiTietDonHang = new CollectionView
        {
            SelectionMode = SelectionMode.Single,
            ItemTemplate = new DataTemplate(TaoMauChiTietDonHang)
        };
        gridChiTiet.Add(lvChiTietDonHang, 0, 1);

        var borderChiTiet = new Border { Margin = new Thickness(5, 0, 5, 5), Padding = new Thickness(5), Content = gridChiTiet };
        gridGiua.Add(borderChiTiet, 0, 1);

        gridChinh.Add(gridGiua, 0, 1);

        // Tổng cộng
        var gridTong = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        var stackTong = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10 };
        stackTong.Children.Add(new Label { FontAttributes = FontAttributes.Bold, Text = NgonNgu.TongHaiCham });
        lblSoMatHang = new Label { FontAttributes = FontAttributes.Bold, Text = "0" };
        stackTong.Children.Add(lblSoMatHang);
        stackTong.Children.Add(new Label { Text = "|" });
        lblTongSoLuong = new Label { FontAttributes = FontAttributes.Bold };
        stackTong.Children.Add(lblTongSoLuong);
        gridTong.Add(stackTong, 0, 0);

        lblTongTienFooter = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16, TextColor = Colors.Purple };
        gridTong.Add(lblTongTienFooter, 1, 0);

        var borderTong = new Border { Margin = new Thickness(5, 0, 5, 5), Padding = new Thickness(10), Content = gridTong };
        gridChinh.Add(borderTong, 0, 2);

        Content = gridChinh;
    }
}
