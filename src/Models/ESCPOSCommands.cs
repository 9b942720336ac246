/*
 * Defines SQLite-mapped row types whose fields the MVVM toolkit generator turns into
 * change-notifying properties, so the same objects serve as table rows and as bindable view data.
 * Each table type has an integer id primary key that is auto-incremented. clsTaiKhoanDayDon stores
 * its settings as one JSON string and exposes typed views that are parsed on every read.
 * ESCPOSCommands supplies byte sequences for ESC/POS receipt printers: fixed commands as shared
 * arrays, plus a header builder for raster images whose pixel rows a caller writes right after the
 * header.
 */
using System;

namespace FacebookLivePrinter.Models
{
    [SQLite.Table("tbTaiKhoan")]
    public partial class clsTaiKhoan : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public string _TenFacebook;

        /// <summary>
        /// sqlite-net assigns this value when the row is inserted, so a new object keeps its
        /// default until then.
        /// </summary>
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int id { set; get; }
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public string _UserID;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public DateTime _TaoLuc;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public DateTime? _LanCuoiSuDung;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public bool _SuDung = true;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public string _Token;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public string _Cookie;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public string _GhiChu;
        /// <summary>The account's name as the comment queries read it (tbTaiKhoan.TaiKhoan).</summary>
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public string _TaiKhoan;
    }
    [SQLite.Table("tbTaiKhoanDayDon")]
    public partial class clsTaiKhoanDayDon : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int id { set; get; }
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _idDonViGiaoHang;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _Ten;

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _ThongSoJson;

        /// <summary>
        /// Ignore keeps this computed value out of the table's columns; only ThongSoJson is
        /// persisted.
        /// </summary>
        [SQLite.Ignore]
        public clsThongSoGHN? ThongSoGHN
        {
            get
            {
                // Each read parses the string again and returns a new object, so edits to the
                // result never reach ThongSoJson unless it is serialized back.
                if (string.IsNullOrEmpty(ThongSoJson)) return null;
                try
                {
                    // Empty input and malformed JSON both yield null, so a caller cannot tell a
                    // missing setting from a broken one.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<clsThongSoGHN>(ThongSoJson);
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// Parses the same ThongSoJson into another type. Newtonsoft ignores unknown members by
        /// default, so JSON saved in a different shape may still give a non-null object with
        /// default fields.
        /// </summary>
        public clsThongSoBest? ThongSoBest
        {
            get
            {
                if (string.IsNullOrEmpty(ThongSoJson)) return null;
                try
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<clsThongSoBest>(ThongSoJson);
                }
                catch { return null; }
            }
        }

        public clsThongSoJT? ThongSoJT
        {
            get
            {
                if (string.IsNullOrEmpty(ThongSoJson)) return null;
                try
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<clsThongSoJT>(ThongSoJson);
                }
                catch { return null; }
            }
        }
        
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _TaiKhoanChinh;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _NgungSuDung;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _GhiChu;
    }
    [SQLite.Table("tbTangGiamDonHang")]
    public partial class clsTangGiamDonHang : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int id { set; get; }
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _TenKhoangTangGiam;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _isCongTien;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _MoTa;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _ThuTu;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _Loai;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _isTinhVaoDoanhSo;
        /// <summary>
        /// Stored as float, so amounts carry float rounding.
        /// </summary>
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private float _SoTienMacDinh;
    }
    [SQLite.Table("tbTenMatHang")]
    public partial class clsTenMatHang : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int id { set; get; }
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _TenMatHang;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _TenMatHangKhongDau;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private DateTime _NgayTao;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private DateTime? _LanBanCuoi;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _SoLanBan;
    }
    /// <summary>
    /// Byte sequences are written to the printer as they are, with no framing added here.
    /// </summary>
    public class ESCPOSCommands
    {
        /// <summary>
        /// Renders an image into a byte array that can be printed on anos256 based pos printer
        /// </summary>	
        /// <param name="width">ideally width is same as the actual image width loaded</param>
        /// <param name="height">ideally height is same as the actual image height loaded</param>
        public static byte[] RasterBitImageCommand(int width, int height)
        {
            //set up the Print Raster Bit Image command, see http://content.epson.de/fileadmin/content/files/RSD/downloads/escpos.pdf page 179 for details
            var data = new byte[8];
            // Each byte holds 8 horizontal dots, so the width is rounded up: 384 dots gives 48
            // bytes and 385 gives 49.
            int arrayLengthOfSingleScanline = ((width + 7) / 8);
            data[0] = 0x1D; // GS
            data[1] = 0x76; // v
            data[2] = 0x30; // 0
            // Mode 0 prints at normal width and height.
            data[3] = 0x00; // m
            // The count is split low byte first. For example, 48 gives xL 48 and xH 0, and a
            // height of 500 gives yL 244 and yH 1. The image data that follows must be exactly
            // bytes-per-row times height bytes long.
            data[4] = (byte)(arrayLengthOfSingleScanline % 256); //xL = Number of bytes in the horizontal direction
            data[5] = (byte)(arrayLengthOfSingleScanline / 256); //xH
            data[6] = (byte)(height % 256); //yL = Number of dots in the vertical direction
            data[7] = (byte)(height / 256); //yH
            return data;
        }

        /// <summary>
        /// The arrays are shared and writable, so a caller that changes one changes it for every
        /// later use. ESC @ resets the printer's settings.
        /// </summary>
        public static readonly byte[] INIT = new byte[] { 27, 64 };
        /// <summary>
        /// ESC a n sets justification, with n 0, 1 or 2 for left, center or right.
        /// </summary>
        public static readonly byte[] ALIGN_LEFT = new byte[] { 27, 97, 0 };
        public static readonly byte[] ALIGN_CENTER = new byte[] { 27, 97, 1 };
        public static readonly byte[] ALIGN_RIGHT = new byte[] { 27, 97, 2 };
        public static readonly byte[] LF = new byte[] { 10 };
        /// <summary>
        /// GS V m cuts the paper, with m 0 for a full cut and 1 for a partial cut.
        /// </summary>
        public static readonly byte[] CUT_FULL = new byte[] { 29, 86, 0 };
        public static readonly byte[] CUT_PARTIAL = new byte[] { 29, 86, 1 };

        public static readonly byte[] STATUS_REQUEST = new byte[] { 27, 118 };


    }
}
