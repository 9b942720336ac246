/*
 * Builds in code the view for one comment row of the livestream list. The view is a bordered grid
 * whose labels and buttons bind by path to properties of whatever object becomes the row's binding
 * context. Converters, colors and styles are looked up by key in the page's resources and then in
 * the application's, so a missing key gives null instead of an exception. Taps on the avatar and
 * clicks on the two buttons go to handlers of this page class. Each call builds a fresh set of
 * views and gesture recognizers.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace FacebookLivePrinter.Pages;

public partial class PageLivestream
{
    /// <summary>
    /// Looks up a resource by key with page-level entries taking precedence over application-level
    /// ones, and returns null when neither dictionary has the key.
    /// </summary>
    private object? FindTemplateResource(string key)
    {
        // Checked first so a page resource with the same key as an application resource wins.
        if (Resources.TryGetValue(key, out var value))
            return value;
        // Application.Current can be null, for example before the app object exists, so it is
        // tested before its resources are read.
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }

    /// <summary>
    /// Returns a new, unbound row view. Every binding below names only a path and sets no source,
    /// so values appear only once a binding context is set on the returned Border or inherited from
    /// its container. Calling it again yields an independent tree, so it can serve as a per-item
    /// factory.
    /// </summary>
    private Border CreateCommentItemView()
    {
        // Fetched once and reused by the two color bindings below. If the key is missing or holds
        // something other than an IValueConverter, the `as` cast leaves it null and those bindings
        // run without a converter.
        var stringToColor = FindTemplateResource("StringToColor") as IValueConverter;

        var root = new Border
        {
            Margin = new Thickness(1),
            BackgroundColor = Colors.White
        };

        var grid = new Grid
        {
            Padding = new Thickness(2),
            ColumnSpacing = 5
        };
        // Five rows: row 0 takes the remaining height and rows 1 to 4 size to their content, so
        // rows 3 and 4 collapse when their labels are empty or hidden.
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // Three columns: a fixed 40-unit avatar column, a star column for the text, and a fixed
        // 50-unit column.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

        // Avatar with the commenter's initials
        var btnAnhDaiDien = new Border
        {
            StyleId = "btnAnhDaiDien",
            Margin = new Thickness(3, 0, 0, 0),
            WidthRequest = 48,
            HeightRequest = 48,
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(3) }
        };
        Grid.SetRow(btnAnhDaiDien, 0);
        // Spans rows 0 and 1 so the avatar sits beside both the name line and the time line.
        Grid.SetRowSpan(btnAnhDaiDien, 2);
        Grid.SetColumn(btnAnhDaiDien, 0);
        // ClassId carries the item's IdNick, so the tapped Border itself holds the identifier of
        // the commenter it represents.
        btnAnhDaiDien.SetBinding(Element.ClassIdProperty, "IdNick");
        // A Border has no Clicked event, so a single-tap recognizer supplies the click behaviour
        // for the avatar.
        var tapAnhDaiDien = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        tapAnhDaiDien.Tapped += btnAnhDaiDien_Clicked;
        btnAnhDaiDien.GestureRecognizers.Add(tapAnhDaiDien);

        var lblChuCaiDau = new Label
        {
            TextColor = FindTemplateResource("Secondary") as Color,
            FontAttributes = FontAttributes.Bold,
            FontSize = 20,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        lblChuCaiDau.SetBinding(Label.TextProperty, "ChuCaiDau");
        btnAnhDaiDien.Content = lblChuCaiDau;
        grid.Add(btnAnhDaiDien);

        // Name and nick
        var stackTen = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Spacing = 1
        };
        Grid.SetRow(stackTen, 0);
        Grid.SetColumn(stackTen, 1);

        var lblTen = new Label
        {
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center,
            TextColor = FindTemplateResource("Secondary") as Color
        };
        lblTen.SetBinding(Label.TextProperty, "TenNguoiBinhLuan");
        stackTen.Children.Add(lblTen);

        // A fixed separator between the display name and the nick.
        stackTen.Children.Add(new Label
        {
            Text = "•@",
            VerticalOptions = LayoutOptions.Center
        });

        var lblNick = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
            LineBreakMode = LineBreakMode.TailTruncation,
            VerticalOptions = LayoutOptions.Center
        };
        lblNick.SetBinding(Label.TextProperty, "NickNguoiBinhLuan");
        stackTen.Children.Add(lblNick);
        grid.Add(stackTen);

        // Time and address
        var stackThoiGian = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Spacing = 1
        };
        Grid.SetRow(stackThoiGian, 1);
        Grid.SetColumn(stackThoiGian, 1);

        var lblThoiGian = new Label { TextColor = Colors.Gray };
        lblThoiGian.SetBinding(Label.TextProperty, "BinhLuanLucVaSoLanLivestream");
        stackThoiGian.Children.Add(lblThoiGian);

        var lblDiaChi = new Label
        {
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.TailTruncation,
            TextColor = Colors.BlueViolet
        };
        lblDiaChi.SetBinding(Label.TextProperty, "DiaChiKhachHang");
        stackThoiGian.Children.Add(lblDiaChi);
        grid.Add(stackThoiGian);

        // Detected product, phone and customer info
        var stackThongTin = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Spacing = 1
        };
        // Column 0 with span 2 lets this line start under the avatar and use the full width of the
        // first two columns.
        Grid.SetRow(stackThongTin, 2);
        Grid.SetColumn(stackThongTin, 0);
        Grid.SetColumnSpan(stackThongTin, 2);

        var lblMaHang = new Label
        {
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Blue
        };
        lblMaHang.SetBinding(Label.TextProperty, "MaHangBatDuoc");
        stackThongTin.Children.Add(lblMaHang);
        // Literal one-space labels separate the bound values, because the stack's spacing is only
        // 1.
        stackThongTin.Children.Add(new Label { Text = " " });

        var lblSoDienThoaiBatDuoc = new Label
        {
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Green
        };
        lblSoDienThoaiBatDuoc.SetBinding(Label.TextProperty, "SoDienThoaiBatDuoc");
        stackThongTin.Children.Add(lblSoDienThoaiBatDuoc);
        stackThongTin.Children.Add(new Label { Text = " " });

        var lblSoKhachHang = new Label
        {
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Maroon
        };
        lblSoKhachHang.SetBinding(Label.TextProperty, "SoKhachHang");
        stackThongTin.Children.Add(lblSoKhachHang);
        stackThongTin.Children.Add(new Label { Text = " " });

        var lblLoaiKhachHang = new Label();
        // The bound value under MauLoaiKhachHang is turned into the label's background color by
        // the StringToColor converter fetched above, so customer type shows as a colored tag.
        lblLoaiKhachHang.SetBinding(VisualElement.BackgroundColorProperty, new Binding("MauLoaiKhachHang", converter: stringToColor));
        lblLoaiKhachHang.SetBinding(Label.TextProperty, "TenLoaiKhachHang");
        stackThongTin.Children.Add(lblLoaiKhachHang);
        stackThongTin.Children.Add(new Label { Text = " " });

        var lblNhanKhachHang = new Label();
        lblNhanKhachHang.SetBinding(VisualElement.BackgroundColorProperty, new Binding("MauNhanKhachHang", converter: stringToColor));
        lblNhanKhachHang.SetBinding(Label.TextProperty, "TenNhanKhachHang");
        stackThongTin.Children.Add(lblNhanKhachHang);
        stackThongTin.Children.Add(new Label { Text = " " });

        var lblSoDienThoaiKhachHang = new Label
        {
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.DeepPink
        };
        lblSoDienThoaiKhachHang.SetBinding(Label.TextProperty, "SoDienThoaiKhachHang");
        stackThongTin.Children.Add(lblSoDienThoaiKhachHang);

        var lblSoDonHang = new Label
        {
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.YellowGreen
        };
        lblSoDonHang.SetBinding(Label.TextProperty, "SoDonHangString");
        stackThongTin.Children.Add(lblSoDonHang);
        grid.Add(stackThongTin);

        // Comment text
        var lblNoiDung = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap,
            TextColor = FindTemplateResource("Primary") as Color
        };
        Grid.SetRow(lblNoiDung, 3);
        Grid.SetColumn(lblNoiDung, 0);
        Grid.SetColumnSpan(lblNoiDung, 2);
        lblNoiDung.SetBinding(Label.TextProperty, "NoiDungBinhLuan");
        grid.Add(lblNoiDung);

        // Note, shown only when present
        var lblGhiChu = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap,
            TextColor = Colors.Blue
        };
        Grid.SetRow(lblGhiChu, 4);
        Grid.SetColumn(lblGhiChu, 0);
        Grid.SetColumnSpan(lblGhiChu, 2);
        // Visibility follows GhiChu through the StringNotNullOrEmptyConverter resource, so the
        // note row can disappear and, being Auto-sized, take no height.
        lblGhiChu.SetBinding(VisualElement.IsVisibleProperty, new Binding("GhiChu", converter: FindTemplateResource("StringNotNullOrEmptyConverter") as IValueConverter));
        lblGhiChu.SetBinding(Label.TextProperty, "GhiChu");
        grid.Add(lblGhiChu);

        // Confirm button
        var btnChot = new Button
        {
            StyleId = "btnChot",
            Margin = new Thickness(2),
            Padding = new Thickness(2),
            FontAttributes = FontAttributes.Bold,
            Style = FindTemplateResource("StyleTrongSuotTrongDanhSach") as Style
        };
        // Spans rows 0 through 2, the same height as the name, time and info lines.
        Grid.SetRow(btnChot, 0);
        Grid.SetRowSpan(btnChot, 3);
        Grid.SetColumn(btnChot, 3);
        btnChot.Clicked += btnChot_Clicked;
        // Button text is SoChot passed through the SoChotToString converter instead of the raw
        // value.
        btnChot.SetBinding(Button.TextProperty, new Binding("SoChot", converter: FindTemplateResource("SoChotToString") as IValueConverter));
        grid.Add(btnChot);

        // Actions button with the total count
        var btnTacVu = new Button
        {
            Margin = new Thickness(2),
            Padding = new Thickness(2),
            BorderColor = Colors.DarkViolet,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            Style = FindTemplateResource("StyleTrongSuotTrongDanhSach") as Style,
            TextColor = Colors.DarkViolet,
            VerticalOptions = LayoutOptions.Center
        };
        // Spans rows 3 and 4, below the confirm button.
        Grid.SetRow(btnTacVu, 3);
        Grid.SetRowSpan(btnTacVu, 2);
        Grid.SetColumn(btnTacVu, 3);
        btnTacVu.Clicked += btnTacVu_Clicked;
        // Bound without a converter, so the button shows TongSoChot as the binding's default
        // conversion to text renders it.
        btnTacVu.SetBinding(Button.TextProperty, "TongSoChot");
        grid.Add(btnTacVu);

        // The grid becomes the Border's only content, so the caller receives a single element to
        // add or attach a binding context to.
        root.Content = grid;
        return root;
    }
}
