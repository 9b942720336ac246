/*
 * Builds one order row for a list entirely in code and returns the root Grid as the item
 * template's content. The Grid has a star column and an auto column; the header, customer block,
 * amounts, shipping and note are placed in cells and bound by path to the item's binding context.
 * Converters and colors come from FindResource, which checks root's resources before the
 * application's. CaptionLabel, ValueLabel and SummaryRow turn the amount lines and shipping lines
 * into right-aligned caption and value pairs.
 */
using FacebookLivePrinter.Resources.Languages;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace FacebookLivePrinter.Pages;

public partial class PageQuanLyDonHang : ContentPage
{
    private sealed partial class MauDonHang
	{
		internal object LoadDataTemplate()
		{
			// Each lookup uses "as", so a missing or wrongly typed resource yields null. A binding
			// given a null converter passes its raw value through, and the null checks below keep
			// the default color when a color is missing.
			var stringToColor = FindResource("StringToColor") as IValueConverter;
			var stringNotNullOrEmpty = FindResource("StringNotNullOrEmptyConverter") as IValueConverter;
			var numberGreaterThanZero = FindResource("NumberGreaterThanZeroConverter") as IValueConverter;
			var numberToColor = FindResource("NumberToColorConverter") as IValueConverter;
			var gray500 = FindResource("Gray500") as Color;
			var gray100 = FindResource("Gray100") as Color;

			// The star column takes whatever width the auto column leaves. The auto column is as
			// wide as its widest child, either createdAt or the amounts stack.
			var grid = new Grid
			{
				Padding = new Thickness(10d, 8d),
				ColumnDefinitions = new ColumnDefinitionCollection(
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(GridLength.Auto)),
				RowDefinitions = new RowDefinitionCollection(
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto))
			};

			// Order code and status
			var orderCode = new Label
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = 16d,
				TextColor = Colors.YellowGreen,
				VerticalOptions = LayoutOptions.Center
			};
			orderCode.SetBinding(Label.TextProperty, new Binding("MaDonHang"));

			var separator = new Label { Text = "-", VerticalOptions = LayoutOptions.Center };

			var status = new Label { Padding = new Thickness(5d, 2d), VerticalOptions = LayoutOptions.Center };
			// The status background comes from the MauTrangThaiDonHang string through the
			// StringToColor converter, while its text comes from a separate property.
			status.SetBinding(VisualElement.BackgroundColorProperty, new Binding("MauTrangThaiDonHang", converter: stringToColor));
			status.SetBinding(Label.TextProperty, new Binding("TenTrangThaiDonHang"));

			var header = new HorizontalStackLayout { Spacing = 5d };
			header.Children.Add(orderCode);
			header.Children.Add(separator);
			header.Children.Add(status);
			grid.Add(header, 0, 0);

			// Creation date
			var createdAt = new Label
			{
				FontSize = 12d,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			// The format renders a date as two-digit day, month and four-digit year, then a
			// 24-hour hour and minute.
			createdAt.SetBinding(Label.TextProperty, new Binding("NgayTao", stringFormat: "{0:dd/MM/yyyy HH:mm}"));
			if (gray500 != null)
				createdAt.TextColor = gray500;
			grid.Add(createdAt, 1, 0);

			// Customer
			var customerName = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.DeepSkyBlue };
			customerName.SetBinding(Label.TextProperty, new Binding("TenKhachHang"));

			var customerPhone = new Label { TextColor = Colors.Blue };
			// IsVisible is bound so an empty phone number removes the line from the stack rather
			// than leaving a blank gap. The address below uses the same pattern.
			customerPhone.SetBinding(VisualElement.IsVisibleProperty, new Binding("SoDienThoaiKhachHang", converter: stringNotNullOrEmpty));
			customerPhone.SetBinding(Label.TextProperty, new Binding("SoDienThoaiKhachHang"));

			var customerAddress = new Label { TextColor = Colors.Green };
			customerAddress.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiaChiKhachHang", converter: stringNotNullOrEmpty));
			customerAddress.SetBinding(Label.TextProperty, new Binding("DiaChiKhachHang"));

			var customer = new VerticalStackLayout();
			customer.Children.Add(customerName);
			customer.Children.Add(customerPhone);
			customer.Children.Add(customerAddress);
			grid.Add(customer, 0, 1);

			// Amounts
			var amounts = new VerticalStackLayout { Margin = new Thickness(0d, 5d, 0d, 5d), Spacing = 5d };

			// Each SummaryRow aligns to the End side, so the caption and value pairs line up at
			// the right edge of the auto column.
			amounts.Children.Add(SummaryRow(
				CaptionLabel(NgonNgu.TongSoLuong, gray500),
				ValueLabel("SoLuongMon", null, Colors.Maroon)));

			amounts.Children.Add(SummaryRow(
				CaptionLabel(NgonNgu.CongTien, gray500),
				ValueLabel("CongTien", "{0:N0} đ", Colors.DodgerBlue)));

			var percentCaption = new Label();
			// The caption text is itself bound, so it shows the bound ChietKhauPhanTram value. For
			// example, 10 becomes "Giảm 10%:".
			percentCaption.SetBinding(Label.TextProperty, new Binding("ChietKhauPhanTram", stringFormat: "Giảm {0}%:"));
			if (gray500 != null)
				percentCaption.TextColor = gray500;
			var percentDiscount = SummaryRow(
				percentCaption,
				ValueLabel("SoTienGiamPhanTram", "-{0:N0} đ", Colors.Orange));
			// Visibility is bound on the whole row, hiding both caption and value unless the
			// converter accepts ChietKhauPhanTram.
			percentDiscount.SetBinding(VisualElement.IsVisibleProperty, new Binding("ChietKhauPhanTram", converter: numberGreaterThanZero));
			amounts.Children.Add(percentDiscount);

			var directDiscount = SummaryRow(
				CaptionLabel(NgonNgu.GiamTrucTiep, gray500),
				ValueLabel("GiamTien", "-{0:N0} đ", Colors.Orange));
			directDiscount.SetBinding(VisualElement.IsVisibleProperty, new Binding("GiamTien", converter: numberGreaterThanZero));
			amounts.Children.Add(directDiscount);

			// No fixed color is passed, because the next line binds TextColor to the same
			// TongTangGiam value through NumberToColorConverter.
			var adjustment = ValueLabel("TongTangGiam", "{0:N0} đ", null);
			adjustment.SetBinding(Label.TextColorProperty, new Binding("TongTangGiam", converter: numberToColor));
			amounts.Children.Add(SummaryRow(
				CaptionLabel(NgonNgu.TangGiam, gray500),
				adjustment));

			amounts.Children.Add(SummaryRow(
				CaptionLabel(NgonNgu.TongTien, gray500),
				ValueLabel("TongTien", "{0:N0} đ", Colors.Purple)));

			grid.Add(amounts, 1, 1);

			// Shipping
			var carrier = new HorizontalStackLayout { Spacing = 5d };
			// The carrier line and tracking line each hide independently when their bound string
			// is empty.
			carrier.SetBinding(VisualElement.IsVisibleProperty, new Binding("TenDonViGiaoHang", converter: stringNotNullOrEmpty));
			carrier.Children.Add(CaptionLabel(NgonNgu.DonViGiaoHangHaiCham, gray500));
			carrier.Children.Add(ValueLabel("TenDonViGiaoHang", null, null));

			var trackingNumber = new HorizontalStackLayout { Spacing = 5d };
			trackingNumber.SetBinding(VisualElement.IsVisibleProperty, new Binding("MaVanDon", converter: stringNotNullOrEmpty));
			trackingNumber.Children.Add(CaptionLabel(NgonNgu.MaVanDonHaiCham, gray500));
			trackingNumber.Children.Add(ValueLabel("MaVanDon", null, null));

			var shipping = new VerticalStackLayout();
			shipping.Children.Add(carrier);
			shipping.Children.Add(trackingNumber);
			// The shipping block spans both columns so it can use the full row width.
			grid.Add(shipping, 0, 3);
			Grid.SetColumnSpan(shipping, 2);

			// Note
			var noteText = new Label { LineBreakMode = LineBreakMode.TailTruncation };
			noteText.SetBinding(Label.TextProperty, new Binding("GhiChu"));

			var note = new HorizontalStackLayout();
			note.SetBinding(VisualElement.IsVisibleProperty, new Binding("GhiChu", converter: stringNotNullOrEmpty));
			note.Children.Add(CaptionLabel(NgonNgu.GhiChuHaiCham, gray500));
			note.Children.Add(noteText);
			// The note shares cell (0,4) with the divider, and Grid draws both in the same cell.
			// TailTruncation cuts long text at the end instead of wrapping it.
			grid.Add(note, 0, 4);
			Grid.SetColumnSpan(note, 2);

			// Bottom divider
			var divider = new BoxView
			{
				Margin = new Thickness(0d, 5d, 0d, 0d),
				HeightRequest = 1d,
				VerticalOptions = LayoutOptions.End
			};
			if (gray100 != null)
				divider.Color = gray100;
			// VerticalOptions End places the 1-unit line at the bottom of row 4, beneath the note.
			// The auto row keeps at least the divider's height plus its top margin.
			grid.Add(divider, 0, 4);
			Grid.SetColumnSpan(divider, 2);

			return grid;
		}

		/// <summary>
		/// Only root's own Resources dictionary is tried first, then Application.Current.Resources.
		/// Null is returned when neither holds the key or when root is not a VisualElement.
		/// </summary>
		private object FindResource(string key)
		{
			if (root is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}

		/// <summary>
		/// The caption is static text. A null color keeps the platform default text color.
		/// </summary>
		private static Label CaptionLabel(string text, Color color)
		{
			var label = new Label { Text = text };
			if (color != null)
				label.TextColor = color;
			return label;
		}

		/// <summary>
		/// A null stringFormat shows the bound value's plain string form. The label is always bold.
		/// </summary>
		private static Label ValueLabel(string path, string stringFormat, Color color)
		{
			var label = new Label { FontAttributes = FontAttributes.Bold };
			label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
			if (color != null)
				label.TextColor = color;
			return label;
		}

		/// <summary>
		/// HorizontalOptions End pushes the pair to the right edge of its parent, with 5 units
		/// between caption and value.
		/// </summary>
		private static HorizontalStackLayout SummaryRow(Label caption, Label value)
		{
			var row = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.End, Spacing = 5d };
			row.Children.Add(caption);
			row.Children.Add(value);
			return row;
		}
	}
}
