/*
 * clsViewMatHang repeats the columns of clsMatHang as plain properties without change
 * notification. It adds TenLoaiMatHang, TenNhanMatHang and MauNhanMatHang, which have no
 * counterpart there. clsTimKiemMatHang holds search settings with defaults.
 */
namespace FacebookLivePrinter.Models
{
    public class clsViewMatHang
    {
        public int id { get; set; }
        public string? MaMatHang { get; set; }
        public string? TenMatHang { get; set; }
        public string? DonVi { get; set; }
        public string? QuyCach { get; set; }
        public string? AnhDaiDien { get; set; }
        public float? GiaBanSi { get; set; }
        public float? GiaBanLe { get; set; }
        public float? GiaNhap { get; set; }
        public float? TonKho { get; set; }
        public string? GhiChu { get; set; }
        public bool isNgungKinhDoanh { get; set; }
        public DateTime NgayTao { get; set; }
        public int idLoaiMatHang { get; set; }
        public string? TenLoaiMatHang { get; set; }
        public float? GiamGia { get; set; }
        public string? MaVach { get; set; }
        public DateTime? LanBanCuoi { get; set; }
        public int? idNhanMatHang { get; set; }
        public string? TenNhanMatHang { get; set; }
        public string? MauNhanMatHang { get; set; }


        /// <summary>
        /// Null unless a caller assigns the matching clsMatHang.
        /// </summary>
        public clsMatHang? tMatHang { get; set; }

    }

    public class clsTimKiemMatHang
    {
        public int idNhanMatHang { get; set; }
        public int idLoaiMatHang { get; set; }
        /// <summary>
        /// Plain public fields, not properties, so binding or sqlite-net mapping will not see them.
        /// </summary>
        public string TienToTimKiemMa = "#";
        public string TienToTimKiemTen = "@";
        public string TienToTimKiemMaVach = "*";
        public bool CoBoDau = true;
        public bool HienSanPhamNgungKinhDoanh = false;
        /// <summary>
        /// Default 300.
        /// </summary>
        public int DelayTimKiem = 300;
    }






}
