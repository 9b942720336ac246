/*
 * Builds the order summary page in code: toolbar buttons, a date and time range, carrier and
 * account pickers, a filter button, a multi-select status strip, six metric labels and a
 * per-status list. It wires their events to the page's handlers.
 */
using CommunityToolkit.Maui.Behaviors;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using System;


namespace FacebookLivePrinter.Pages.NghiepVu.ThongKe;

public partial class PageTongHopDonHang : ContentPage
{
	private ToolbarItem btnQuetMaVachDayDon;
	private ToolbarItem btnQuanLyDonHang;
	private DatePicker dpTuNgay;
	private TimePicker tpTuNgay;
	private DatePicker dpDenNgay;
	private TimePicker tpDenNgay;
	private Picker pickerDonViGiaoHang;
	private Picker pickerTaiKhoanDayDon;
	private Button btnLocDuLieu;
	private CollectionView cvTrangThai;
	private Label lblTongDonHang;
	private Label lblTongDoanhThu;
	private Label lblSoKhachHang;
	private Label lblDaGiaoHang;
	private Label lblTBDonNgay;
	private Label lblTBDoanhThuDon;
	private CollectionView cvThongKeTrangThai;


	private void InitializeComponent()
	{
		Title = "Tổng hợp đơn hàng";

		var primary = (Color)Application.Current.Resources["Primary"];

		Behaviors.Add(new StatusBarBehavior { StatusBarColor = primary });

		btnQuetMaVachDayDon = new ToolbarItem();
		btnQuetMaVachDayDon.Clicked += btnQuetMaVachDayDon_Clicked;
		btnQuetMaVachDayDon.IconImageSource = new FontImageSource
		{
			FontFamily = "IconFontTypes",
			Glyph = "\uDB80\uDC71",
			Size = 24
		};
		ToolbarItems.Add(btnQuetMaVachDayDon);

		btnQuanLyDonHang = new ToolbarItem();
		btnQuanLyDonHang.Clicked += btnQuanLyDonHang_Clicked;
		btnQuanLyDonHang.IconImageSource = new FontImageSource
		{
			FontFamily = "IconFontTypes",
			Glyph = "\uDB80\uDE4B",
			Size = 24
		};
		ToolbarItems.Add(btnQuanLyDonHang);

		Resources.Add("StringToColor", new clsStringToColor());

		var gridChinh = new Grid
		{
			Padding = new Thickness(15),
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Star)
			}
		};

		var stackLoc = new VerticalStackLayout { Spacing = 15 };
		Grid.SetRow(stackLoc, 0);

		// Khoảng thời gian
		var stackThoiGian = new VerticalStackLayout();
		stackThoiGian.Children.Add(new Label
		{
			FontAttributes = FontAttributes.Bold,
			Text = "Chọn khoảng thời gian",
			VerticalOptions = LayoutOptions.Center
		});

		dpTuNgay = new DatePicker();
		dpTuNgay.DateSelected += datePicker_DateSelected;
		dpTuNgay.Format = "dd/MM/yyyy";
		dpTuNgay.HorizontalOptions = LayoutOptions.Start;

		tpTuNgay = new TimePicker { Format = "HH:mm" };
		tpTuNgay.PropertyChanged += timePicker_PropertyChanged;
		tpTuNgay.Time = TimeSpan.Zero;

		var stackTuNgay = new HorizontalStackLayout { Spacing = 2 };
		stackTuNgay.Children.Add(dpTuNgay);
		stackTuNgay.Children.Add(tpTuNgay);

		dpDenNgay = new DatePicker();
		dpDenNgay.DateSelected += datePicker_DateSelected;
		dpDenNgay.Format = "dd/MM/yyyy";
		dpDenNgay.HorizontalOptions = LayoutOptions.Start;

		tpDenNgay = new TimePicker { Format = "HH:mm" };
		tpDenNgay.PropertyChanged += timePicker_PropertyChanged;
		tpDenNgay.Time = new TimeSpan(23, 59, 0);

		var stackDenNgay = new HorizontalStackLayout { Spacing = 2 };
		stackDenNgay.Children.Add(new Label { Text = ">", VerticalOptions = LayoutOptions.Center });
		stackDenNgay.Children.Add(dpDenNgay);
		stackDenNgay.Children.Add(tpDenNgay);

		var stackNgay = new HorizontalStackLayout { Spacing = 5 };
		stackNgay.Children.Add(stackTuNgay);
		stackNgay.Children.Add(stackDenNgay);

		stackThoiGian.Children.Add(new ScrollView
		{
			Orientation = ScrollOrientation.Horizontal,
			Content = stackNgay
		});

		stackLoc.Children.Add(new Border { Padding = new Thickness(10), Content = stackThoiGian });

		// Bộ lọc
		var gridLoc = new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star)
			},
			ColumnSpacing = 10,
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto)
			},
			RowSpacing = 10
		};

		var lblLocTheo = new Label { FontAttributes = FontAttributes.Bold, Text = "Lọc theo" };
		Grid.SetRow(lblLocTheo, 0);
		Grid.SetColumn(lblLocTheo, 0);
		Grid.SetColumnSpan(lblLocTheo, 2);
		gridLoc.Children.Add(lblLocTheo);

		var stackDonViGiaoHang = new VerticalStackLayout { Spacing = 5 };
		Grid.SetRow(stackDonViGiaoHang, 1);
		Grid.SetColumn(stackDonViGiaoHang, 0);
		stackDonViGiaoHang.Children.Add(new Label { Text = "Đơn vị giao hàng:" });
		pickerDonViGiaoHang = new Picker { ItemDisplayBinding = new Binding("TenRutGon") };
		pickerDonViGiaoHang.SelectedIndexChanged += pickerDonViGiaoHang_SelectedIndexChanged;
		stackDonViGiaoHang.Children.Add(pickerDonViGiaoHang);
		gridLoc.Children.Add(stackDonViGiaoHang);

		var stackTaiKhoan = new VerticalStackLayout { Spacing = 5 };
		Grid.SetRow(stackTaiKhoan, 1);
		Grid.SetColumn(stackTaiKhoan, 1);
		stackTaiKhoan.Children.Add(new Label { Text = "Tài khoản đẩy đơn:" });
		pickerTaiKhoanDayDon = new Picker { ItemDisplayBinding = new Binding("Ten") };
		pickerTaiKhoanDayDon.SelectedIndexChanged += pickerTaiKhoanDayDon_SelectedIndexChanged;
		stackTaiKhoan.Children.Add(pickerTaiKhoanDayDon);
		gridLoc.Children.Add(stackTaiKhoan);

		btnLocDuLieu = new Button();
		Grid.SetRow(btnLocDuLieu, 2);
		Grid.SetColumn(btnLocDuLieu, 0);
		Grid.SetColumnSpan(btnLocDuLieu, 2);
		btnLocDuLieu.Clicked += btnLocDuLieu_Clicked;
		btnLocDuLieu.Text = "Lọc dữ liệu";
		gridLoc.Children.Add(btnLocDuLieu);

		stackLoc.Children.Add(new Border { Padding = new Thickness(10), Content = gridLoc });

		// Trạng thái
		var stackTrangThai = new VerticalStackLayout { Spacing = 10 };
		stackTrangThai.Children.Add(new Label { FontAttributes = FontAttributes.Bold, Text = "Chọn trạng thái" });

		cvTrangThai = new CollectionView { HeightRequest = 60 };
		cvTrangThai.SelectionChanged += cvTrangThai_SelectionChanged;
		cvTrangThai.SelectionMode = SelectionMode.Multiple;
		cvTrangThai.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 5 };
		cvTrangThai.ItemTemplate = new DataTemplate(new TrangThaiItemTemplate { root = this }.LoadDataTemplate);
		stackTrangThai.Children.Add(cvTrangThai);

		stackLoc.Children.Add(new Border { Padding = new Thickness(10), Content = stackTrangThai });

		gridChinh.Children.Add(stackLoc);

		// Kết quả
		var stackKetQua = new VerticalStackLayout
		{
			Margin = new Thickness(0, 10, 0, 0),
			Spacing = 15
		};

		var gridTongHop = new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star)
			},
			ColumnSpacing = 15,
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto)
			},
			RowSpacing = 15
		};

		lblTongDonHang = new Label { FontAttributes = FontAttributes.Bold, FontSize = 24, Text = "0", TextColor = primary };
		lblTongDoanhThu = new Label { FontAttributes = FontAttributes.Bold, FontSize = 24, Text = "0 đ", TextColor = Colors.Green };
		lblSoKhachHang = new Label { FontAttributes = FontAttributes.Bold, FontSize = 24, Text = "0", TextColor = Colors.Orange };
		lblDaGiaoHang = new Label { FontAttributes = FontAttributes.Bold, FontSize = 24, Text = "0%", TextColor = Colors.YellowGreen };
		lblTBDonNgay = new Label { FontAttributes = FontAttributes.Bold, FontSize = 24, Text = "0", TextColor = Colors.Purple };
		lblTBDoanhThuDon = new Label { FontAttributes = FontAttributes.Bold, FontSize = 24, Text = "0 đ", TextColor = Colors.DodgerBlue };

		ThemChiSo(gridTongHop, 0, 0, "Tổng đơn hàng", lblTongDonHang);
		ThemChiSo(gridTongHop, 0, 1, "Tổng doanh thu", lblTongDoanhThu);
		ThemChiSo(gridTongHop, 1, 0, "Số khách hàng", lblSoKhachHang);
		ThemChiSo(gridTongHop, 1, 1, "Đã giao hàng", lblDaGiaoHang);
		ThemChiSo(gridTongHop, 2, 0, "TB đơn/ngày", lblTBDonNgay);
		ThemChiSo(gridTongHop, 2, 1, "TB doanh thu/đơn", lblTBDoanhThuDon);

		stackKetQua.Children.Add(new Border { Padding = new Thickness(15), Content = gridTongHop });

		var stackThongKe = new VerticalStackLayout { Spacing = 10 };
		stackThongKe.Children.Add(new Label
		{
			FontAttributes = FontAttributes.Bold,
			FontSize = 16,
			Text = "Thống kê theo trạng thái"
		});

		cvThongKeTrangThai = new CollectionView();
		cvThongKeTrangThai.ItemTemplate = new DataTemplate(new ThongKeTrangThaiItemTemplate { root = this }.LoadDataTemplate);
		stackThongKe.Children.Add(cvThongKeTrangThai);

		stackKetQua.Children.Add(new Border { Padding = new Thickness(15), Content = stackThongKe });

		var scrollKetQua = new ScrollView { Content = stackKetQua };
		Grid.SetRow(scrollKetQua, 1);
		gridChinh.Children.Add(scrollKetQua);

		Content = gridChinh;
	}

	/// <summary>
	/// Stacks a title over the given value label in one grid cell. The label stays in its field, so
	/// later results can update its text.
	/// </summary>
	private static void ThemChiSo(Grid grid, int row, int column, string tieuDe, Label lblGiaTri)
	{
		var stack = new VerticalStackLayout();
		Grid.SetRow(stack, row);
		Grid.SetColumn(stack, column);
		stack.Children.Add(new Label { FontSize = 14, Text = tieuDe });
		stack.Children.Add(lblGiaTri);
		grid.Children.Add(stack);
	}
}
