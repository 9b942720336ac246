using System.Collections;
using CommunityToolkit.Maui.Behaviors;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages;

/// <summary>
/// The list page the management pages share, built in code as PageQuanLyLoaiKhachHang is in XAML:
/// add / edit / delete buttons, the count and the selected row, an optional search box, and the
/// rows. In choosing mode a tap on a row raises DuocChon and closes the page.
/// </summary>
public abstract class PageDanhSach<T> : ContentPage where T : class
{
    protected readonly Button btnThem, btnSua, btnXoa;
    protected readonly Entry txtTimKiem;
    protected readonly Label lblSoLuong, lblDangChon;
    protected readonly CollectionView lwDanhSach;
    protected readonly bool CheDoChon;

    /// <summary>Raised in choosing mode with the row the user tapped.</summary>
    public event EventHandler<T> DuocChon;

    protected PageDanhSach(string tieuDe, bool cheDoChon, bool coTimKiem)
    {
        CheDoChon = cheDoChon;
        Title = tieuDe;
        Behaviors.Add(new StatusBarBehavior { StatusBarColor = (Color)Application.Current!.Resources["Primary"] });

        Button Nut(string goiY, string glyph, EventHandler khiBam, bool choPhep)
        {
            var nut = new Button { IsEnabled = choPhep, ImageSource = new FontImageSource { FontFamily = "IconFontTypes", Glyph = glyph } };
            ToolTipProperties.SetText(nut, goiY);
            nut.Clicked += khiBam;
            return nut;
        }
        btnThem = Nut(NgonNgu.ThemVietThuong, "\uDB84\uDDEC", async (s, e) => await Them(), true);
        btnSua = Nut(NgonNgu.SuaVietThuong, "\uDB80\uDFEB", async (s, e) => await SuaDangChon(), false);
        btnXoa = Nut(NgonNgu.XoaVietThuong, "\uDB80\uDDB4", async (s, e) => await XoaDangChon(), false);

        txtTimKiem = new Entry { Placeholder = NgonNgu.GoTuKhoaDeTimKiem, IsVisible = coTimKiem };
        txtTimKiem.TextChanged += (s, e) => NapLai();

        lblSoLuong = new Label { Text = "0" };
        lblDangChon = new Label { Text = "...", TextColor = (Color)Application.Current.Resources["Primary"] };

        lwDanhSach = new CollectionView
        {
            SelectionMode = SelectionMode.Single,
            ItemTemplate = new DataTemplate(() => new Border { BackgroundColor = Colors.White, Padding = 5, Content = TaoDong() }),
        };
        lwDanhSach.SelectionChanged += lwDanhSach_SelectionChanged;

        Content = new Grid
        {
            Margin = 5,
            RowSpacing = 3,
            RowDefinitions = { new(GridLength.Auto), new(GridLength.Auto), new(GridLength.Auto), new(GridLength.Star) },
            Children =
            {
                new HorizontalStackLayout { Spacing = 2, Children = { btnThem, btnSua, btnXoa } },
                Hang(txtTimKiem, 1),
                Hang(new HorizontalStackLayout { Spacing = 2, Children = { lblSoLuong, new Label { Text = "|" }, lblDangChon } }, 2),
                Hang(lwDanhSach, 3),
            },
        };
    }

    static View Hang(View v, int hang) { Grid.SetRow(v, hang); return v; }

    /// <summary>The rows to show for the search text.</summary>
    protected abstract IEnumerable DanhSach(string tuKhoa);
    /// <summary>The view of one row, bound to the row's item.</summary>
    protected abstract View TaoDong();
    protected abstract string MoTa(T item);
    protected abstract Task Them();
    protected abstract Task Sua(T item);
    /// <summary>Deletes the row (after the question); false when it may not be deleted.</summary>
    protected abstract Task<bool> Xoa(T item);

    protected T DangChon => lwDanhSach.SelectedItem as T;

    protected override void OnAppearing()
    {
        base.OnAppearing();
        NapLai();
    }

    protected void NapLai()
    {
        var ds = DanhSach(txtTimKiem.Text);
        lwDanhSach.ItemsSource = ds;
        lblSoLuong.Text = ds.Cast<object>().Count().ToString("n0");
    }

    private void lwDanhSach_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var item = DangChon;
        btnSua.IsEnabled = btnXoa.IsEnabled = item != null;
        lblDangChon.Text = item == null ? "..." : MoTa(item);
        if (item != null && CheDoChon && DuocChon != null)
        {
            DuocChon(this, item);
            Navigation.PopAsync();
        }
    }

    private async Task SuaDangChon()
    {
        if (DangChon == null) { await mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanSua"); return; }
        await Sua(DangChon);
    }

    private async Task XoaDangChon()
    {
        var item = DangChon;
        if (item == null) { await mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanXoa"); return; }
        if (!await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["XoaDoiTuongHaiCham"].ToString() + MoTa(item) + ". " + mdlGlobals.DaNgonNgu["DuLieuLienQuanBiXoaTheo"].ToString()))
            return;
        if (await Xoa(item))
        {
            lblDangChon.Text = "...";
            NapLai();
        }
    }

    /// <summary>A label bound to a property of the row, for TaoDong.</summary>
    protected static Label Chu(string duongDan, bool dam = false, string dinhDang = null)
    {
        var lbl = new Label { FontAttributes = dam ? FontAttributes.Bold : FontAttributes.None };
        lbl.SetBinding(Label.TextProperty, new Binding(duongDan, stringFormat: dinhDang));
        return lbl;
    }

    /// <summary>A coloured tag bound to a name and a colour of the row.</summary>
    protected static Label The(string ten, string mau)
    {
        var lbl = new Label { Padding = new Thickness(5, 1), TextColor = Colors.White };
        lbl.SetBinding(Label.TextProperty, ten);
        lbl.SetBinding(VisualElement.BackgroundColorProperty, new Binding(mau, converter: new clsStringToColor()));
        return lbl;
    }

    protected static bool Co(string chuoi, string tuKhoa)
        => string.IsNullOrEmpty(tuKhoa) || mdlGlobals.BoDauTiengViet(chuoi ?? "").Contains(mdlGlobals.BoDauTiengViet(tuKhoa));
}
