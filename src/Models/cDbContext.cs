/*
 * Data classes for the app: request and reply shapes for the account service, a customer view row
 * with computed display text, a locality tree, log entries, updater manifests and search settings.
 * clsKetQua is the common result wrapper that mdlGlobals.ThucHienRequest fills, and clsKetQuaLoi
 * is the error body it tries to parse on a failed call. clsViewKhachHang reads App.dt to load its
 * full customer record on demand. The search-setting classes copy their delay values from App when
 * each instance is created.
 */
using System.Linq.Expressions;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SQLite;

namespace FacebookLivePrinter.Models;

public class clsKetQuaDangNhap
{
    public string token { get; set; }
}

public class clsDangNhapThanhVienMobile
{
    public string TenDangNhap { get; set; }
    public string MatKhau { get; set; }
    public string NgonNgu { get; set; }
    public string MaPhanMem { get; set; }
    public string PhienBanHienTai { get; set; }
    public string TenThietBi { get; set; }
    public string DinhDanhThietBi { get; set; }
    public string FCMKey { get; set; }
}

/// <summary>
/// Common result of a service call. ThanhCong tells success, and ThongBao carries the reply body on
/// success or the error text on failure. Data and Code stay null and 0 unless an error reply
/// supplied them.
/// </summary>
public class clsKetQua
{
    public clsKetQua(bool ThanhCong, string ThongBao, string Data = null, int Code = 0)
    {
        this.ThanhCong = ThanhCong;
        this.ThongBao = ThongBao;
        this.Data = Data;
        this.Code = Code;
    }
    public bool ThanhCong { get; set; }
    public string ThongBao { get; set; }
    public string Data { get; set; }
    public int Code { get; set; }
}

/// <summary>
/// Shape of an error reply body that ThucHienRequest deserializes. Its message, data and code are
/// copied into clsKetQua's ThongBao, Data and Code.
/// </summary>
public class clsKetQuaLoi
{
    public string message { get; set; }
    public int code { get; set; }
    public string data { get; set; }
}

public class clsThanhVienMobile
{
    public string TenDangNhap { get; set; }
    public string Email { get; set; }
    public string TenThat { get; set; }
    public string SoDienThoai { get; set; }
    public string ThongTinBanQuyen { get; set; }
    public string CapDo { get; set; }
    public string LinkGiaHan { get; set; }
    public string LinkGiaHanTheoPhanMem { get; set; }
    public string MaCapDo { get; set; }
    public int? Gia1Thang { get; set; }
    public int? Gia3Thang { get; set; }
    public int? Gia6Thang { get; set; }
    public int? Gia12Thang { get; set; }
   
}

public class clsDangKyThanhVienMobile
{
    public string TenDangNhap { get; set; }
    public string Email { get; set; }
    public string MatKhau { get; set; }
    public string SoDienThoai { get; set; }
    public string TenThat { get; set; }
    public string NgonNgu { get; set; }
    public string MaPhanMem { get; set; }
}

public class clsYeuCauMaXacNhanDoiMatKhau
{
    public clsYeuCauMaXacNhanDoiMatKhau(string email, string ngonNgu)
    {
        Email = email;
        NgonNgu = ngonNgu;
    }

    public string Email { get; set; }
    public string NgonNgu { get; set; }
}

public class clsDatMatKhauMoi
{
    public string MatKhauCu { get; set; }
    public string MatKhauMoi { get; set; }
    public string Email { get; set; }
    public string MaXacNhan { get; set; }
    public string NgonNgu { get; set; }
}

public class clsBinhLuanCmd
{
    public string NguoiComment { get; set; }
    public string NickComment { get; set; }
    public string NoiDung { get; set; }
    public string AnhDaiDien { get; set; }
    public long IdComment { get; set; }
    public long ThoiGian { get; set; }
    public long IdNguoiComment { get; set; }
}




/// <summary>
/// Ward level of the locality tree. idDiaPhuongQuanHuyen links each ward to its
/// clsDiaPhuongQuanHuyen, whose lstPhuongXa lists the wards in turn.
/// </summary>
public class clsDiaPhuongPhuongXa
{
    public int id { get; set; }
    public string Ten { get; set; }
    public string TenKhongDau { get; set; }
    public string Ma { get; set; }
    public string TenCap { get; set; }
    public string TenCapKhongDau { get; set; }
    public int idDiaPhuongQuanHuyen { get; set; }
    public int idDiaPhuongCapPhuongXa { get; set; }
}

public class clsDiaPhuongQuanHuyen
{
    public int id { get; set; }
    public string Ten { get; set; }
    public string TenKhongDau { get; set; }
    public string Ma { get; set; }
    public string TenCap { get; set; }
    public string TenCapKhongDau { get; set; }
    public int idDiaPhuongTinhThanh { get; set; }
    public int idDiaPhuongCapQuanHuyen { get; set; }
    public List<clsDiaPhuongPhuongXa> lstPhuongXa { get; set; }
}

/// <summary>
/// Top of the locality tree: lstQuanHuyen holds the districts, and each district holds its wards in
/// lstPhuongXa.
/// </summary>
public class clsDiaPhuongTinhThanh
{
    public int id { get; set; }
    public string Ten { get; set; }
    public string TenKhongDau { get; set; }
    public string Ma { get; set; }
    public string TenCap { get; set; }
    public string TenCapKhongDau { get; set; }
    public int idDiaPhuongCapTinhThanh { get; set; }
    public List<clsDiaPhuongQuanHuyen> lstQuanHuyen { get; set; }
}

/// <summary>
/// Flattened customer row that joins label, type, nick and locality names. The computed properties
/// below build display strings from those names.
/// </summary>
public class clsViewKhachHang
{
    public int id { get; set; }
    public string TenKhachHang { get; set; }
    public string DiaChi { get; set; }
    public string SoDienThoai { get; set; }
    public int? IdLoaiKhachHang { get; set; }
    public int? IdNhanKhachHang { get; set; }
    public int? So { get; set; }
    public int? IdPhuongXa { get; set; }
    public string GhiChu { get; set; }
    public DateTime NgayTao { get; set; }
    public int? IdNick { get; set; }
    public string TenNhan { get; set; }
    public string MauNhan { get; set; }
    public string TenLoai { get; set; }
    public string MauLoai { get; set; }
    public string TenNick { get; set; }
    public string Nick { get; set; }
    public string UID { get; set; }
    public string TenPhuongXa { get; set; }
    public string TenQuanHuyen { get; set; }
    public string TenTinhThanh { get; set; }
    /// <summary>
    /// Marked so ToDataTable skips it. Each read calls App.dt.LayKhachHang(id) afresh with no
    /// caching, so including it would run one lookup per exported row.
    /// </summary>
    [IgnoreDataTable]
    public clsKhachHang tKhachHang { get { return App.dt.LayKhachHang(id); } }

    /// <summary>
    /// Null when no ward id is set. Otherwise it joins ward, district and province, e.g. "Ward 1",
    /// "District 3", "City A" gives "Ward 1, District 3, City A". Null names still keep their
    /// commas.
    /// </summary>
    public string TenPhuongXaDayDu
    {
        get { if (IdPhuongXa == null) return null; else return TenPhuongXa + ", " + TenQuanHuyen + ", " + TenTinhThanh; }

    }

    public string TenFacebookDayDu
    {
        get { if (IdNick == null) return null; else return TenNick + "|@" + Nick; }
    }

    /// <summary>
    /// Profile link built by appending Nick to the site address. It is an empty string, not null,
    /// when Nick is null or empty.
    /// </summary>
    public string DuongDanProfile
    {
        get
        {
            if (!String.IsNullOrEmpty(Nick))
                return "https://Facebook.com/" + Nick;
            return "";
        }
    }

    /// <summary>
    /// Multi-line customer summary. So prints blank when null, and the locality line is left out
    /// when no ward is set. NgayTao uses the current culture's default format.
    /// </summary>
    public string ThongTinKhachHang
    {
        get
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine("Thông tin khách hàng:");
            str.AppendLine("ID: " + this.id.ToString());
            str.AppendLine("Số: " + this.So.ToString());

            str.AppendLine("Tên khách hàng: " + this.TenKhachHang);
            str.AppendLine("Địa chỉ: " + this.DiaChi);
            if (!string.IsNullOrEmpty(this.TenPhuongXaDayDu))
                str.AppendLine("Địa phương: " + this.TenPhuongXaDayDu);
            str.AppendLine("SĐT: " + this.SoDienThoai);
            str.AppendLine("Ghi chú: " + this.GhiChu);
            str.AppendLine("Ngày tạo: " + this.NgayTao.ToString());

            str.AppendLine("Tên nhãn: " + this.TenNhan);
            str.AppendLine("Tên loại: " + this.TenLoai);
            str.AppendLine("Tên Facebook: " + this.TenNick);
            str.AppendLine("Nick Facebook: " + this.Nick);
            str.AppendLine("Link Profile: " + this.DuongDanProfile);
            str.AppendLine("UID Facebook: " + this.UID);


            return str.ToString();
        }
    }
}
#region  Buff
/// <summary>
/// Socket address returned together with the cookie and header pairs that belong to it.
/// </summary>
public class clsKetQuaLaySocketUrlFacebookLive
{
    public int Id { get; set; }
    public string Url { get; set; }
    public string Cookie { get; set; }
    public Dictionary<String, String> Headers { get; set; }

}
#endregion

/// <summary>
/// One log line. ThoiGian is taken from the local clock when the entry is constructed.
/// </summary>
public class clsLog
{
    public clsLog(string noiDung, Color mauSac, FontAttributes kieuChu, int thucVao)
    {
        this.ThoiGian = DateTime.Now;
        this.NoiDung = noiDung;
        this.MauSac = mauSac;
        this.KieuChu = kieuChu;
        this.ThucVao = thucVao;
    }

    public DateTime ThoiGian { get; set; }
    public string NoiDung { get; set; }
    /// <summary>
    /// Indents by ThucVao spaces, but never by fewer than one, because " ".PadLeft(n) has length
    /// max(1, n). For example, ThucVao 4 with "abc" gives "    abc", while ThucVao 0 and 1 both
    /// give " abc".
    /// </summary>
    public string NoiDungThucVao { get { return (" ").PadLeft(this.ThucVao) + this.NoiDung; } }
    public Color MauSac { get; set; }
    public FontAttributes KieuChu { get; set; }
    public int ThucVao { get; set; }
}

public class clsFileUpdater
{
    public string FileName { get; set; }
    public string FilePath { get; set; }
}

/// <summary>
/// Update manifest: old and new version, notes, file list, zip file, product identity, SQL text and
/// the list of programs to close.
/// </summary>
public class clsUpdater
{
    public List<clsFileUpdater> FileUpdater { get; set; }
    public string OldVersion { get; set; }
    public string NewVersion { get; set; }
    public string UpdateContent { get; set; }
    public DateTime UpdateDate { get; set; }
    public string ZipFile { get; set; }
    public string ProductName { get; set; }
    public string ProductCode { get; set; }
    public string SQLQuery { get; set; }

    //Danh sách phần mềm đóng khi update
    public string DanhSachPhanMemPhaiDong { get; set; }
}

/// <summary>
/// Comment-search settings. The prefix strings are plain public fields with defaults, so each
/// instance can change its own without affecting others.
/// </summary>
public class clsTimKiemBinhLuan
{
    public string TienToTimKiemTen = "!";
    public string TienToTimKiemNick = "@";
    public string TienToTimKiemMa = "#";
    public string TienToTimKiemSDT = "*";
    public string TienToTimKiemUID = "$";
    public bool LocBinhLuanChot { get; set; } = false;
    public bool LocBinhLuanCoSDT { get; set; } = false;
    public bool LocBinhLuanCoMa { get; set; } = false;
    public bool CoBoDau = true;
    /// <summary>
    /// Copied from App.DelayTimKiemBinhLuan when the instance is created. Later changes to the App
    /// value do not reach instances that already exist.
    /// </summary>
    public int DelayTimKiem = App.DelayTimKiemBinhLuan;
}

public class clsBackupOnline
{
    public string PhienBanBackup { get; set; }
    public DateTime BackupLuc { get; set; }
    public string Link { get; set; }
}

public class clsThongBaoGiaHan
{
    
    public string ThongBao { get; set; }
    public string LinkGiaHan { get; set; }
    public string LinkLienHe { get; set; }
    public string Token { get; set; }
}

/// <summary>
/// Customer-search settings. idNhanKhachHang and idLoaiKhachHang default to 0.
/// </summary>
public class clsTimKiemKhachHang
{
    public string TienToTimKiemSo = "#";
    public string TienToTimKiemNick = "@";

    public string TienToTimKiemSDT = "*";
    public string TienToTimKiemUID = "$";
    public int idNhanKhachHang { get; set; }
    public int idLoaiKhachHang { get; set; }
    public bool CoBoDau = true;
    /// <summary>
    /// Read from App.DelayTimKiemKhachHang once, at construction.
    /// </summary>
    public int DelayTimKiem = App.DelayTimKiemKhachHang;
}

public class clsTimKiemNick
{
    public string TienToTimKiemTen = "!";
    public string TienToTimKiemNick = "@";
    public string TienToTimKiemUID = "$";
    public bool CoBoDau = true;
    /// <summary>
    /// Read from App.DelayTimKiemNick once, at construction.
    /// </summary>
    public int DelayTimKiem = App.DelayTimKiemNick;
}
