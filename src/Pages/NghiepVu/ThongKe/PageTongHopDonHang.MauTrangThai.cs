/*
 * Builds in code the item template for order-status cells: a bordered box showing the status name
 * above a count, its background bound to the item's color value through a converter found by key.
 */
namespace FacebookLivePrinter.Pages.NghiepVu.ThongKe;

using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using FacebookLivePrinter.Services;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

public partial class PageTongHopDonHang : ContentPage
{

	private DataTemplate TaoTemplateTrangThai()
	{
		return new DataTemplate(() =>
		{
			var lblTenTrangThai = new Label { FontSize = 13 };
			lblTenTrangThai.SetBinding(Label.TextProperty, "TenTrangThaiDonHang");

			var lblSoLuong = new Label
			{
				FontSize = 12,
				HorizontalOptions = LayoutOptions.Center
			};
			lblSoLuong.SetBinding(Label.TextProperty, "SoLuongText");

			var border = new Border
			{
				Margin = new Thickness(2),
				Padding = new Thickness(5),
				Content = new VerticalStackLayout
				{
					Children = { lblTenTrangThai, lblSoLuong }
				}
			};

			// If TimConverter finds no converter, it returns null and the value is applied
			// unconverted; "Gray" shows only when the binding cannot resolve MauDaiDien.
			border.SetBinding(VisualElement.BackgroundColorProperty, new Binding("MauDaiDien")
			{
				Converter = TimConverter("StringToColor"),
				FallbackValue = "Gray"
			});

			return border;
		});
	}

	private IValueConverter TimConverter(string key)
	{
		// Page resources win over application resources, and an entry under the same key that is
		// not an IValueConverter is passed over.
		if (Resources != null && Resources.TryGetValue(key, out var value) && value is IValueConverter converter)
			return converter;

		if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue) && appValue is IValueConverter appConverter)
			return appConverter;

		return null;
	}
}
