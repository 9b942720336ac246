/*
 * Builds, in code, the card shown for each comment in the page's list. The card is a bordered
 * vertical stack holding a header with the live number and date, the comment text, a row with the
 * captured phone and product code, a row of order figures, and a note. Every value comes from a
 * binding by property name against the card's binding context. Each optional row hides itself
 * through a matching boolean property such as "CoSoDienThoai". Label colors come from application
 * resources through GetResourceColor, which yields null when the key is absent.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.Nick;

[XamlFilePath("Pages/ThemSuaXoa/Nick/PageDanhSachBinhLuan.xaml")]
public partial class PageDanhSachBinhLuan : ContentPage
{
    private sealed partial class MauBinhLuan
    {
        /// <summary>
        /// Each call creates a new tree of controls with no shared state, so one returned Border
        /// backs one item only. The bindings carry no Source, so they resolve against whatever
        /// BindingContext the Border receives. Until a BindingContext is set, bound labels show
        /// nothing.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var soLivestream = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = GetResourceColor("Primary")
            };
            // The fixed caption comes first and the bound value second, spaced 3 apart. The same
            // caption-then-value pattern repeats for each labeled row below.
            soLivestream.SetBinding(Label.TextProperty, new Binding("SoLivestream"));

            var liveInfo = new HorizontalStackLayout
            {
                Spacing = 3,
                Children =
                {
                    new Label
                    {
                        FontSize = 12,
                        Text = "Live #",
                        TextColor = GetResourceColor("Gray500")
                    },
                    soLivestream
                }
            };

            var ngayBinhLuan = new Label
            {
                FontSize = 12,
                TextColor = GetResourceColor("Gray500")
            };
            ngayBinhLuan.SetBinding(Label.TextProperty, new Binding("NgayBinhLuan"));

            var header = new HorizontalStackLayout
            {
                Spacing = 10,
                Children = { liveInfo, ngayBinhLuan }
            };

            var noiDung = new Label
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap
            };
            // WordWrap lets long comment text take as many lines as it needs instead of being cut
            // off, and the card grows taller with it.
            noiDung.SetBinding(Label.TextProperty, new Binding("NoiDung"));

            var soDienThoai = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Colors.Purple
            };
            soDienThoai.SetBinding(Label.TextProperty, new Binding("SoDienThoaiBatDuoc"));

            var soDienThoaiRow = new HorizontalStackLayout
            {
                Spacing = 3,
                Children =
                {
                    new Label
                    {
                        FontSize = 12,
                        Text = "SĐT:",
                        TextColor = GetResourceColor("Gray500")
                    },
                    soDienThoai
                }
            };
            // Visibility is set per row. When "CoSoDienThoai" is false only this row disappears,
            // and the maHang row moves left into its place.
            soDienThoaiRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("CoSoDienThoai"));

            var maHang = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Colors.Orange
            };
            maHang.SetBinding(Label.TextProperty, new Binding("MaHangBatDuoc"));

            var maHangRow = new HorizontalStackLayout
            {
                Spacing = 3,
                Children =
                {
                    new Label
                    {
                        FontSize = 12,
                        Text = "Mã hàng:",
                        TextColor = GetResourceColor("Gray500")
                    },
                    maHang
                }
            };
            maHangRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("CoMaHang"));

            var thongTinBatDuoc = new HorizontalStackLayout
            {
                Spacing = 15,
                Children = { soDienThoaiRow, maHangRow }
            };
            // This outer binding sits above both inner rows. If "CoThongTinBatDuoc" is false, the
            // whole row hides even when "CoSoDienThoai" or "CoMaHang" is true, so the item's flags
            // must agree for a row to show.
            thongTinBatDuoc.SetBinding(VisualElement.IsVisibleProperty, new Binding("CoThongTinBatDuoc"));

            var soChot = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Colors.Green
            };
            soChot.SetBinding(Label.TextProperty, new Binding("SoChot"));

            var soChotRow = new HorizontalStackLayout
            {
                Spacing = 3,
                Children =
                {
                    new Label
                    {
                        FontSize = 12,
                        Text = "Chốt:",
                        TextColor = GetResourceColor("Gray500")
                    },
                    soChot
                }
            };
            soChotRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("CoSoChot"));

            var tongSoChot = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Colors.DarkGreen
            };
            tongSoChot.SetBinding(Label.TextProperty, new Binding("TongSoChot"));

            var tongSoChotRow = new HorizontalStackLayout
            {
                Spacing = 3,
                Children =
                {
                    new Label
                    {
                        FontSize = 12,
                        Text = "Tổng chốt:",
                        TextColor = GetResourceColor("Gray500")
                    },
                    tongSoChot
                }
            };
            tongSoChotRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("CoTongSoChot"));

            var maDonHang = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Colors.Blue
            };
            maDonHang.SetBinding(Label.TextProperty, new Binding("MaDonHang"));

            var maDonHangRow = new HorizontalStackLayout
            {
                Spacing = 3,
                Children =
                {
                    new Label
                    {
                        FontSize = 12,
                        Text = "Đơn hàng:",
                        TextColor = GetResourceColor("Gray500")
                    },
                    maDonHang
                }
            };
            maDonHangRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("CoMaDonHang"));

            // Unlike thongTinBatDuoc, this row has no visibility binding of its own. When
            // "CoSoChot", "CoTongSoChot" and "CoMaDonHang" are all false, it stays in the stack as
            // an empty layout.
            var donHangInfo = new HorizontalStackLayout
            {
                Spacing = 15,
                Children = { soChotRow, tongSoChotRow, maDonHangRow }
            };

            // Only this second span is bound, so the italic "Ghi chú: " prefix stays fixed while
            // the note text changes per item. The span takes its data through the label's binding
            // context.
            var ghiChuSpan = new Span();
            ghiChuSpan.SetBinding(Span.TextProperty, new Binding("GhiChu"));

            var ghiChu = new Label
            {
                FontSize = 12,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = GetResourceColor("Gray600"),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span
                        {
                            FontAttributes = FontAttributes.Italic,
                            Text = "Ghi chú: "
                        },
                        ghiChuSpan
                    }
                }
            };
            // Hiding the whole label also hides the fixed prefix, so an item with no note shows no
            // empty "Ghi chú: " line.
            ghiChu.SetBinding(VisualElement.IsVisibleProperty, new Binding("CoGhiChu"));

            // The children stack in a fixed order: header, comment text, captured info, order
            // info, note. The margin adds 5 above and below each card so neighbouring items keep a
            // gap of their own.
            return new Border
            {
                Margin = new Thickness(0, 5),
                Padding = new Thickness(10),
                Content = new StackLayout
                {
                    Spacing = 5,
                    Children =
                    {
                        header,
                        noiDung,
                        thongTinBatDuoc,
                        donHangInfo,
                        ghiChu
                    }
                }
            };
        }

        private static Color GetResourceColor(string key)
        {
            // Returns null in three cases: no running Application, a missing key, or a resource
            // that is not a Color, because the as cast then yields null. A null TextColor leaves
            // the label on its default color, so a missing resource does not throw.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value))
            {
                return value as Color;
            }
            return null;
        }
    }
}
