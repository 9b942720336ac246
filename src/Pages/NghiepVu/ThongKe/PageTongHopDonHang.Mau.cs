/*
 * Models and template holders for the order summary page. The tile model wraps an order status
 * together with an order count, and raises change notifications when the count is set. The
 * statistics row is a plain data holder. Each template holder's LoadDataTemplate returns the
 * content a list uses for each item; the status-tile holder calls back into the owning page
 * through its root field.
 */
using System.ComponentModel;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.NghiepVu.ThongKe;

public partial class PageTongHopDonHang
{
	/// <summary>A status tile of the filter: the status and how many orders of the result have it.</summary>
	public class TrangThaiViewModel : INotifyPropertyChanged
	{
		private readonly clsTrangThaiDonHang trangThai;
		private int soLuong;

		public TrangThaiViewModel(clsTrangThaiDonHang trangThai, int soLuong)
		{
			this.trangThai = trangThai;
			this.soLuong = soLuong;
		}

		public int Id => trangThai.id;
		public string TenTrangThaiDonHang => trangThai.TenTrangThaiDonHang;
		public string MauDaiDien => trangThai.MauDaiDien;
		/// <summary>
		/// N0 uses the current culture's group separator and no decimals, so 12345 shows as 12,345
		/// under an English culture.
		/// </summary>
		public string SoLuongText => soLuong.ToString("N0");

		public int SoLuong
		{
			get => soLuong;
			set
			{
				// An unchanged count returns early, so bound views are not notified for nothing. A
				// real change raises both SoLuong and SoLuongText, because the text is computed
				// from the same field and has no setter of its own.
				if (soLuong == value) return;
				soLuong = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SoLuong)));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SoLuongText)));
			}
		}

		public clsTrangThaiDonHang GetTrangThai() => trangThai;

		public event PropertyChangedEventHandler PropertyChanged;
	}

	/// <summary>One row of the per-status statistics.</summary>
	public class StatusStatistics
	{
		public string StatusName { get; set; }
		public string ColorHex { get; set; }
		public Color Color { get; set; }
		public int Count { get; set; }
		public float Percentage { get; set; }
	}

	private sealed class TrangThaiItemTemplate
	{
		public PageTongHopDonHang root;
		public object LoadDataTemplate() => root.TaoTemplateTrangThai().CreateContent();
	}

	private sealed class ThongKeTrangThaiItemTemplate
	{
		public PageTongHopDonHang root;
		public object LoadDataTemplate() => new MauThongKeTrangThai().LoadDataTemplate();
	}
}
