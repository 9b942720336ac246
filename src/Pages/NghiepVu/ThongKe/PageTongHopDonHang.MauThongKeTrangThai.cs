/*
 * Builds, in code, the visual for one row of a status statistics list: a colored square, the
 * status name, the order count and its percentage. Each control binds to a property of the row's
 * binding context, so the returned Grid is meant to serve as a data template.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace FacebookLivePrinter.Pages.NghiepVu.ThongKe
{
	public partial class PageTongHopDonHang : ContentPage
	{
		private sealed partial class MauThongKeTrangThai
		{
			internal object LoadDataTemplate()
			{
				// The two Auto columns on the right size to their text, and the Star column gives
				// the status name whatever width remains.
				var grid = new Grid
				{
					Padding = new Thickness(5.0),
					ColumnDefinitions =
					{
						new ColumnDefinition(GridLength.Auto),
						new ColumnDefinition(GridLength.Star),
						new ColumnDefinition(GridLength.Auto),
						new ColumnDefinition(GridLength.Auto)
					}
				};

				var colorBox = new BoxView
				{
					CornerRadius = new CornerRadius(3.0),
					HeightRequest = 15.0,
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 15.0
				};
				Grid.SetColumn(colorBox, 0);
				colorBox.SetBinding(BoxView.ColorProperty, new Binding("Color"));
				grid.Children.Add(colorBox);

				var statusLabel = new Label
				{
					Margin = new Thickness(10.0, 0.0, 0.0, 0.0),
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetColumn(statusLabel, 1);
				statusLabel.SetBinding(Label.TextProperty, new Binding("StatusName"));
				grid.Children.Add(statusLabel);

				var countLabel = new Label
				{
					Margin = new Thickness(0.0, 0.0, 10.0, 0.0),
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetColumn(countLabel, 2);
				// N0 adds group separators and drops decimals, so 1234 shows as "1,234" under an
				// English culture.
				countLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0:N0}"));
				grid.Children.Add(countLabel);

				var percentLabel = new Label
				{
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetColumn(percentLabel, 3);
				// The literal % is only appended, not scaled as with the P format, so Percentage
				// must already be 0–100. For example, 12.345 shows as "12.3%".
				percentLabel.SetBinding(Label.TextProperty, new Binding("Percentage", stringFormat: "{0:F1}%"));
				grid.Children.Add(percentLabel);

				return grid;
			}
		}
	}
}
