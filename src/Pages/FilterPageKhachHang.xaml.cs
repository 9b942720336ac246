/*
 * Holds a set of nullable filter criteria (a search term, several IDs, a date range and a yes/no
 * flag) plus a chosen customer object. Clone makes a separate copy of the criteria, and Reset
 * returns them to null.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Services;
using Microsoft.Maui.Controls;
using System;

namespace FacebookLivePrinter.Pages
{
    public class FilterOptions
    {
        public string TuKhoa { get; set; }
        public int? IdTrangThai { get; set; }
        public DateTime? TuNgay { get; set; }
        public DateTime? DenNgay { get; set; }
        public int? IdKhachHang { get; set; }
        public int? IdDonViGiaoHang { get; set; }
        public int? IdTaiKhoanDayDon { get; set; }
        public bool? DaDay { get; set; }

        /// <summary>
        /// The setter is internal, so only code in the same assembly can assign this.
        /// </summary>
        public clsKhachHang KhachHangDaChon { get; internal set; }

        /// <summary>
        /// Nulls are already the defaults for these types, so this only makes the starting state
        /// explicit.
        /// </summary>
        public FilterOptions()
        {
            TuKhoa = null;
            IdTrangThai = null;
            TuNgay = null;
            DenNgay = null;
            IdKhachHang = null;
            IdDonViGiaoHang = null;
            IdTaiKhoanDayDon = null;
            DaDay = null;
        }

        /// <summary>
        /// Each copied member is a string or nullable value type, so the copy shares nothing
        /// mutable with this instance.
        /// </summary>
        public FilterOptions Clone()
        {
            return new FilterOptions
            {
                TuKhoa = this.TuKhoa,
                IdTrangThai = this.IdTrangThai,
                TuNgay = this.TuNgay,
                DenNgay = this.DenNgay,
                IdKhachHang = this.IdKhachHang,
                IdDonViGiaoHang = this.IdDonViGiaoHang,
                IdTaiKhoanDayDon = this.IdTaiKhoanDayDon,
                DaDay = this.DaDay
            };
        }

        /// <summary>
        /// Clears the eight criteria in place, giving them the same values a new instance starts
        /// with.
        /// </summary>
        public void Reset()
        {
            TuKhoa = null;
            IdTrangThai = null;
            TuNgay = null;
            DenNgay = null;
            IdKhachHang = null;
            IdDonViGiaoHang = null;
            IdTaiKhoanDayDon = null;
            DaDay = null;
        }
    }
}
