/*
 * Builds the visual row used for one order detail line and resolves named resources for it. The
 * row is a four-column grid: the item name above a quantity × unit price line, then the line
 * total, an edit button and a delete button. Every value comes from a binding, so the row stays
 * empty until its BindingContext is set to an item. Both buttons pass the item's id as their
 * CommandParameter and send clicks to the page's edit and delete handlers.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using System.Collections.Generic;
using System.Text.Json;

using System.Text.Json.Serialization;

namespace FacebookLivePrinter.Pages.NghiepVu.BanHang
{
	public partial class PageBanHang : ContentPage
	{
		/// <summary>
		/// A new Grid and new handler subscriptions are created on each call, so each row gets its
		/// own controls. Bindings resolve TenMatHang, SoLuong, DonGia, ThanhTien and id on whatever
		/// object becomes the BindingContext.
		/// </summary>
		private Grid TaoMauChiTietDonHang()
			{
			// Only column 0 is Star, so the name takes whatever width is left after the total and
			// the two 40-wide buttons are sized to their content.
			var panel = new Grid
				{
				// Chừa Côt 4 Cho Nút Sửa Và Xóa
				ColumnDefinitions = new ColumnDefinitionCollection 
					{ 
					new ColumnDefinition(GridLength.Star), // Tên Mã Hàng
					new ColumnDefinition(GridLength.Auto),
					new ColumnDefinition(GridLength.Auto),
					new ColumnDefinition(GridLength.Auto)

					},
				ColumnSpacing = 2,
				Padding = new Thickness(5),
				};

			//Tạo Stack Chứa Tên Hàng Trong Cột Thứ Nhất
			var pnTenHang = new StackLayout
				{
				Spacing = 2
				};
			Grid.SetColumn(pnTenHang, 0);
			//Lable TenMatHang
			var lblTenMatHang = new Label
				{
				FontAttributes = FontAttributes.Bold
				};
			lblTenMatHang.SetBinding(Label.TextProperty, new Binding("TenMatHang"));
			pnTenHang.Children.Add(lblTenMatHang);
			//Stack Chứa Số Lượng Giá Tiền
			var pnSoLuongDonGia = new StackLayout
				{
				Orientation = StackOrientation.Horizontal,
				Spacing = 5
				};
			//Label Số Lượng
			pnSoLuongDonGia.Children.Add(new Label { Text = NgonNgu.SoLuongHaiCham, TextColor = TimTaiNguyen("Gray500") as Color });
			var lblSoLuong = new Label
				{
				FontAttributes = FontAttributes.Bold
				};
			// N0 uses the current culture, with group separators and no decimals: 1234567 shows as
			// "1,234,567" under en-US.
			lblSoLuong.SetBinding(Label.TextProperty, new Binding("SoLuong", stringFormat: "{0:N0}"));
			pnSoLuongDonGia.Children.Add(lblSoLuong);
			//Chữ X
			pnSoLuongDonGia.Children.Add(new Label { Text = "x" });
			//Đơn giá
			var lblDonGia = new Label
				{
				FontAttributes = FontAttributes.Bold,
				TextColor = Colors.Blue
				};
			// Same number format with a currency suffix: 25000 shows as "25,000 đ" under en-US.
			lblDonGia.SetBinding(Label.TextProperty, new Binding("DonGia", stringFormat: "{0:N0} đ"));
			pnSoLuongDonGia.Children.Add(lblDonGia);

			//Đưa Số Lượng Đơn Giá Vào StackChứa
			pnTenHang.Children.Add(pnSoLuongDonGia);
			//Đưa Tên Hàng Vào Trong Stack Của Cột Thứ 1
			panel.Children.Add(pnTenHang);


			//Thành Tiền
			var lblThanhTien = new Label
				{
				Margin = new Thickness(5, 0),
				FontAttributes = FontAttributes.Bold,
				TextColor = Colors.Purple,
				VerticalOptions = LayoutOptions.Center
				};
			Grid.SetColumn(lblThanhTien, 1);
			lblThanhTien.SetBinding(Label.TextProperty, new Binding("ThanhTien", stringFormat: "{0:N0} đ"));
			panel.Children.Add(lblThanhTien);
			//Nút Sửa
			var btnSua = new Button
				{
				Padding = new Thickness(0),
				BackgroundColor = TimTaiNguyen("Gray300") as Color,
				HeightRequest = 40,
				Text = "...",
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 40
				};
			Grid.SetColumn(btnSua, 2);
			// The handler can read the item's id from the sending button's CommandParameter.
			btnSua.SetBinding(Button.CommandParameterProperty, new Binding("id"));
			btnSua.Clicked += btnSuaChiTietDonHang_Clicked;
			panel.Children.Add(btnSua);
			//Nút Xóa
			var btnXoa = new Button
				{
				Padding = new Thickness(0),
				BackgroundColor = Colors.Red,
				HeightRequest = 40,
				Text = "X",
				TextColor = Colors.White,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 40
				};
			Grid.SetColumn(btnXoa, 3);
			btnXoa.SetBinding(Button.CommandParameterProperty, new Binding("id"));
			btnXoa.Clicked += btnXoaChiTietDonHang_Clicked;
			panel.Children.Add(btnXoa);

			return panel;
			}

		/// <summary>
		/// Looks in the page's own resources first, then in the application's. Returns null if
		/// neither has the key, so callers using "as Color" get a null colour.
		/// </summary>
		private object TimTaiNguyen(string key)
			{
			if (Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
			}
		}
	}
