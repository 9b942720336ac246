/*
 * Data-access layer over one SQLite database file, built on sqlite-net: it opens or creates the
 * file, makes sure every mapped table exists, and then exposes synchronous reads, inserts, updates
 * and deletes for each table. The constructor must run before anything else, and every method
 * afterwards goes through the single `_database` connection it opens. Most single-row getters turn
 * a missing id into a logged null. Most save methods insert when id is not positive and update
 * otherwise. Several reads build joined SQL that maps onto view classes, and the order queries
 * compute their money totals inside SQL. Deletes of address rows cascade by hand: they null out
 * customer links before removing the rows. Methods typed `Task<bool>` do their work synchronously
 * and hand back an already completed task.
 */
using FacebookLivePrinter.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace FacebookLivePrinter.Services
{
    /// <summary>
    /// Keeps one connection for the life of the instance. Nothing in this class closes or disposes
    /// it, so each new instance opens another connection to the same file.
    /// </summary>
    public class ServiceDatabase
    {
        /// <summary>
        /// Opened with FullMutex in the constructor, so SQLite serializes calls on this one
        /// connection even when they come from several threads. Every member below reads and writes
        /// through this field.
        /// </summary>
        private readonly SQLiteConnection _database;
        /// <summary>
        /// Base SELECT that fills `clsViewBinhLuan`. It takes all `tbBinhLuan` columns plus aliased
        /// columns from the joined tables. The LEFT JOINs keep a `tbBinhLuan` row even when its
        /// nick, session, customer, order or address row is absent, and the aliases from that row
        /// are then null. The last alias joins three names with ', ', and SQLite's || gives NULL if
        /// any part is NULL. The three view methods further down repeat the same text inline and
        /// add their own WHERE clause.
        /// </summary>
        private const string QUERY_VIEW_BINHLUAN = @"SELECT 
                    tbBinhLuan.*,
                    tbNick.Ten AS TenNguoiBinhLuan,
                    tbNick.UID AS UIDNguoiBinhLuan,
                    tbNick.Nick AS NickNguoiBinhLuan,
                    tbNick.DuongDanAnh AS DuongDanAnhNguoiBinhLuan,
                    tbLanLivestream.So AS SoLanLivestream,
                    tbTaiKhoan.TaiKhoan AS TaiKhoanLanLivestream,
                    tbKhachHang.TenKhachHang AS TenKhachHang,
                    tbKhachHang.So AS SoKhachHang,
                    tbDonhang.SoDonHang as SoDonHang,
                    tbDonhang.NgayTao as NgayTaoDon,
                    tbKhachHang.SoDienThoai AS SoDienThoaiKhachHang,
                    tbKhachHang.DiaChi AS DiaChiKhachHang,
                    tbLoaiKhachHang.TenLoai AS TenLoaiKhachHang,
                    tbLoaiKhachHang.Mau AS MauLoaiKhachHang,
                    tbNhanKhachHang.TenNhan AS TenNhanKhachHang,
                    tbNhanKhachHang.Mau AS MauNhanKhachHang,
                    tbPhuongXa.Ten || ', ' || tbQuanHuyen.Ten || ', ' || tbTinhThanh.Ten AS TenPhuongXaKhachHang
                FROM 
                    tbBinhLuan
                LEFT JOIN 
                    tbNick ON tbBinhLuan.IdNick = tbNick.id
                LEFT JOIN 
                    tbLanLivestream ON tbBinhLuan.IdLanLivestream = tbLanLivestream.id
                LEFT JOIN 
                    tbTaiKhoan ON tbLanLivestream.IdTaiKhoan = tbTaiKhoan.id
                LEFT JOIN 
                    tbKhachHang ON tbBinhLuan.IdKhachHang = tbKhachHang.id
                LEFT JOIN 
                    tbDonHang ON tbBinhLuan.IdDonHang = tbDonHang.id
                LEFT JOIN 
                    tbLoaiKhachHang ON tbKhachHang.IdLoaiKhachHang = tbLoaiKhachHang.id
                LEFT JOIN 
                    tbNhanKhachHang ON tbKhachHang.IdNhanKhachHang = tbNhanKhachHang.id
                LEFT JOIN 
                    tbPhuongXa ON tbKhachHang.IdPhuongXa = tbPhuongXa.id
                LEFT JOIN 
                    tbQuanHuyen ON tbPhuongXa.IdQuanHuyen = tbQuanHuyen.id
                LEFT JOIN 
                    tbTinhThanh ON tbQuanHuyen.IdTinhThanh = tbTinhThanh.id";
        /// <summary>
        /// A Database subfolder under the per-user local application data folder. It is static so
        /// the path can be read without an instance and is combined with `dbName` into `dbPath`.
        /// </summary>
        public static readonly string dbFolder = Path.Combine(
           Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
           "Database"
       );
        public const string dbName = "DBMain.db";
        /// <summary>
        /// Full file path that every instance opens. As a static readonly field it is computed
        /// once, on the class's first use.
        /// </summary>
        public static readonly string dbPath = Path.Combine(dbFolder, dbName);
        /// <summary>
        /// Opening and table setup happen on every construction, so creating an instance always
        /// costs one file open and a run of CreateTable statements.
        /// </summary>
        public ServiceDatabase()
        {
            // ReadWrite together with Create opens the file and creates it if it is missing.
            // FullMutex selects SQLite's serialized threading mode, which lets the connection be
            // shared between threads.
            var flags = SQLiteOpenFlags.ReadWrite |
            SQLiteOpenFlags.Create |
            SQLiteOpenFlags.FullMutex;
            // With `storeDateTimeAsTicks` true, sqlite-net stores DateTime values as integer
            // ticks. Any raw SQL that compares dates has to work in ticks: `XoaAnhDaiDienNick`
            // computes ticks inline, and the `tuNgay`/`denNgay` filters in `TimKiemDonHang` pass
            // `.Ticks`.
            _database = new SQLiteConnection(dbPath, flags, storeDateTimeAsTicks: true);
            // When another connection holds a lock, a statement waits up to 5 seconds before it
            // fails with a busy error instead of failing at once.
            _database.BusyTimeout = TimeSpan.FromSeconds(5);
            // NORMAL syncs to disk less often than SQLite's default FULL. That speeds up writes at
            // the cost of some durability if power is lost.
            _database.Execute("PRAGMA synchronous=NORMAL;");
            // CreateTable creates a table only if it does not exist, and on an existing table it
            // adds columns for newly mapped properties. It never drops or changes existing
            // columns. Running it for every table here lets the later methods assume all tables
            // exist.
            _database.CreateTable<clsBinhLuan>();
            _database.CreateTable<clsLanLivestream>();
            _database.CreateTable<clsLoaiKhachHang>();
            _database.CreateTable<clsNhanKhachHang>();
            _database.CreateTable<clsPhuongXa>();
            _database.CreateTable<clsQuanHuyen>();
            _database.CreateTable<clsTaiKhoan>();
            _database.CreateTable<clsTinhThanh>();
            _database.CreateTable<clsNick>();
            _database.CreateTable<clsKhachHang>();
            _database.CreateTable<clsDinhDangIn>();

            // Order-side tables. `tbDonHang` rows are referenced by `tbBinhLuan.IdDonHang` and,
            // through idDonHang, by the line-item and adjustment tables created below.
            _database.CreateTable<clsTrangThaiDonHang>();
            _database.CreateTable<clsDonViGiaoHang>();
            _database.CreateTable<clsTaiKhoanDayDon>();
            _database.CreateTable<clsDonHang>();
            _database.CreateTable<clsTangGiamDonHang>();

            // Inventory Management
            _database.CreateTable<clsLoaiMatHang>();
            _database.CreateTable<clsNhanMatHang>();
            _database.CreateTable<clsMatHang>();
            // Line items and order adjustments. The SQL totals in `TimKiemDonHang` and
            // `LayChiTietDonHang` sum these per order through their idDonHang column.
            _database.CreateTable<clsChiTietDonHang>();
            _database.CreateTable<clsChiTietTangGiamDonHang>();

            // Product-name table used by the `TenMatHang` methods near the end. It has its own
            // sale counter, separate from `tbMatHang`.
            _database.CreateTable<clsTenMatHang>();
          
        }

        //Load Tài Khoản
        public List<clsTaiKhoan> LayDanhSachTaiKhoan()
        {
            // Sorts by descending id, so the rows inserted last come first when ids are
            // auto-assigned in increasing order.
            return _database.Table<clsTaiKhoan>().OrderByDescending(x => x.id).ToList();
        }

        // Lấy một tài khoản theo ID
        public clsTaiKhoan LayTaiKhoan(int id)
        {
            try
            {
                // Get throws when no row has this primary key. The catch turns that, and any other
                // failure, into a logged null, so callers must check for null. The other
                // `Lay...(int id)` getters below follow the same pattern unless noted.
                return _database.Get<clsTaiKhoan>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Tài Khoản với id = " + id.ToString());
                return null;
            }
        }

        // Thêm hoặc cập nhật tài khoản
        public bool ThemHoacSuaTaiKhoan(clsTaiKhoan TaiKhoan)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (TaiKhoan == null)
            {
                return false;
            }
            // A positive id is treated as an existing row, and Update rewrites every mapped column
            // of that row. An id of 0 or less is treated as new: Insert lets SQLite assign the
            // key, which sqlite-net copies back into the object when the model's key is
            // auto-increment.
            if (TaiKhoan.id > 0)
            {

                // Update matches on the primary key and returns the changed-row count. That count
                // is not checked, so true is returned whether or not a row matched.
                _database.Update(TaiKhoan);
            }
            else
            {
                _database.Insert(TaiKhoan);
            }
            return true;
        }

        // Xóa Tài Khoản theo ID
        public Task<bool> XoaTaiKhoan(int id)
        {
            // Deletes synchronously and returns an already completed task. The true result does
            // not depend on whether a row existed.
            _database.Delete<clsTaiKhoan>(id);
            return Task.FromResult(true);
        }

        // Phương thức Load Loại Khách Hàng
        public List<clsLoaiKhachHang> LayDanhSachLoaiKhachHang()
        {
            // Same newest-id-first ordering as the account list.
            return _database.Table<clsLoaiKhachHang>().OrderByDescending(x => x.id).ToList();
        }

        // Lấy một loại khách hàng theo ID
        public clsLoaiKhachHang LayLoaiKhachHang(int id)
        {
            try
            {
                return _database.Get<clsLoaiKhachHang>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Loại Khách Hàng với id = " + id.ToString());
                return null;
            }
        }

        // Thêm hoặc cập nhật loại khách hàng
        public bool ThemHoacSuaLoaiKhachHang(clsLoaiKhachHang LoaiKhachHang)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (LoaiKhachHang == null)
            {
                return false;
            }
            if (LoaiKhachHang.id > 0)
            {

                _database.Update(LoaiKhachHang);
            }
            else
            {
                _database.Insert(LoaiKhachHang);
            }
            return true;
        }

        // Xóa Loại Khách Hàng theo ID
        public Task<bool> XoaLoaiKhachHang(int id)
        {
            // Deleting a type does not touch customers. Rows in `tbKhachHang` whose
            // `IdLoaiKhachHang` equals this id keep that value, and `DemKhachHangTheoLoai` reports
            // how many such rows exist.
            _database.Delete<clsLoaiKhachHang>(id);
            return Task.FromResult(true);
        }

        // Đếm số lượng khách hàng sử dụng loại
        public int DemKhachHangTheoLoai(int idLoai)
        {
            // Parameterized count of customers assigned to `idLoai`. It returns 0 when there are
            // none, including for an id with no type row.
            return _database.ExecuteScalar<int>("SELECT COUNT(*) FROM tbKhachHang WHERE IdLoaiKhachHang = ?", idLoai);
        }

        // Phương thức Load Nhãn Khách Hàng
        public List<clsNhanKhachHang> LayDanhSachNhanKhachHang()
        {
            // Newest id first, like the other small lookup lists.
            return _database.Table<clsNhanKhachHang>().OrderByDescending(x => x.id).ToList();
        }

        // Lấy một nhãn khách hàng theo ID
        public clsNhanKhachHang LayNhanKhachHang(int id)
        {
            try
            {
                return _database.Get<clsNhanKhachHang>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Nhãn Khách Hàng với id = " + id.ToString());
                return null;
            }
        }

        // Thêm hoặc cập nhật nhãn khách hàng
        public bool ThemHoacSuaNhanKhachHang(clsNhanKhachHang NhanKhachHang)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (NhanKhachHang == null)
            {
                return false;
            }
            if (NhanKhachHang.id > 0)
            {

                _database.Update(NhanKhachHang);
            }
            else
            {
                _database.Insert(NhanKhachHang);
            }
            return true;
        }

        // Xóa Nhãn Khách Hàng theo ID
        public Task<bool> XoaNhanKhachHang(int id)
        {
            // Xóa nhãn khỏi tất cả khách hàng đang có nhãn này trước khi xóa nhãn
            GoNhanKhoiTatCaKhachHang(id);

            // Xóa nhãn
            _database.Delete<clsNhanKhachHang>(id);
            return Task.FromResult(true);
        }

        // Phương thức Load Tỉnh Thành
        public List<clsTinhThanh> LayDanhSachTinhThanh()
        {
            // Sorted by `TenNganGon`, unlike the plain name ordering used for `tbQuanHuyen` and
            // `tbPhuongXa` lists.
            return _database.Table<clsTinhThanh>().OrderBy(x => x.TenNganGon).ToList();
        }
        /// <summary>
        /// Returns `tbTinhThanh` rows whose `LanCuoiDongBo` is null or earlier than `Luc`, leaving
        /// out every row a customer reaches through `tbKhachHang.IdPhuongXa`,
        /// `tbPhuongXa.IdQuanHuyen` and `tbQuanHuyen.IdTinhThanh`. Example: a customer on
        /// `tbPhuongXa` 7, whose `tbQuanHuyen` 3 belongs to `tbTinhThanh` 2, keeps row 2 out of the
        /// result even when it is stale.
        /// </summary>
        public List<clsTinhThanh> LayDanhSachTinhThanhLanDongBoCuoi(DateTime Luc)
        {
            // The first Where is translated to SQL. SelectMany, the HasValue filter and Distinct
            // then run in memory over the loaded customers, leaving each referenced ward id once.
            var referencedWardIds = _database.Table<clsKhachHang>().Where(k => k.IdPhuongXa != null).SelectMany(k => new int?[] { k.IdPhuongXa }).Where(id => id.HasValue).Distinct().ToList();
            // Contains on an in-memory list inside a TableQuery Where becomes an SQL IN over that
            // list's values, so only referenced `tbPhuongXa` rows are loaded.
            var referencedPhuongXa = _database.Table<clsPhuongXa>().Where(p => referencedWardIds.Contains(p.id)).ToList();
            // Moves up one level: referenced ward rows give district ids, and the next two
            // statements turn those into province ids.
            var referencedDistrictIds = referencedPhuongXa.Select(p => p.IdQuanHuyen).Distinct().ToList();
            var referencedQuanHuyen = _database.Table<clsQuanHuyen>().Where(q => referencedDistrictIds.Contains(q.id)).ToList();
            var referencedProvinceIds = referencedQuanHuyen.Select(d => d.IdTinhThanh).Distinct().ToList();
            // Both conditions are applied in SQL. Null `LanCuoiDongBo` counts as never
            // synchronized, so such rows are returned unless a customer references them.
            return _database.Table<clsTinhThanh>().Where(t => (t.LanCuoiDongBo == null || t.LanCuoiDongBo < Luc) && !(referencedProvinceIds.Contains(t.id))).ToList();
        }
        /// <summary>
        /// Same rule one level down: stale `tbQuanHuyen` rows that no customer's ward points into.
        /// </summary>
        public List<clsQuanHuyen> LayDanhSachQuanHuyenLanDongBoCuoi(DateTime Luc)
        {
            var referencedWardIds = _database.Table<clsKhachHang>().Where(k => k.IdPhuongXa != null).SelectMany(k => new int?[] { k.IdPhuongXa }).Where(id => id.HasValue).Distinct().ToList();
            // Loads only the `IdQuanHuyen` of referenced wards and deduplicates them, skipping the
            // intermediate list the province version keeps.
            var referencedDistrictIds = _database.Table<clsPhuongXa>().Where(p => referencedWardIds.Contains(p.id)).Select(p => p.IdQuanHuyen).Distinct().ToList();
            return _database.Table<clsQuanHuyen>().Where(q => (q.LanCuoiDongBo == null || q.LanCuoiDongBo < Luc) && !(referencedDistrictIds.Contains(q.id))).ToList();
        }
        /// <summary>
        /// Same rule at the lowest level: stale `tbPhuongXa` rows that no customer references
        /// directly.
        /// </summary>
        public List<clsPhuongXa> LayDanhSachPhuongXaLanDongBoCuoi(DateTime Luc)
        {
            var referencedWardIds = _database.Table<clsKhachHang>().Where(k => k.IdPhuongXa != null).SelectMany(k => new int?[] { k.IdPhuongXa }).Where(id => id.HasValue).Distinct().ToList();
            return _database.Table<clsPhuongXa>().Where(x => (x.LanCuoiDongBo == null || x.LanCuoiDongBo < Luc) && !(referencedWardIds.Contains(x.id))).ToList();
        }
        /// <summary>
        /// Empties the three hierarchy tables, deleting children before parents. Customer
        /// `IdPhuongXa` values are not touched; `BoLienKetDiaChiKhachHang` clears those separately.
        /// </summary>
        public void XoaTatCaDuLieuDiaPhuong()
        {
            _database.Execute("delete from tbPhuongXa");
            _database.Execute("delete from tbQuanHuyen");
            _database.Execute("delete from tbTinhThanh");
        }
        public int LaySoTinhThanh()
        {
            // Row counts for `tbTinhThanh`. The next two count the rows where `MaGHN` or `TenJT`
            // is null. `tbQuanHuyen` and `tbPhuongXa` have matching trios below.
            return _database.ExecuteScalar<int>("select count(*) from tbTinhThanh");
        }
        public int LaySoTinhThanhKhongCoGHN()
        {
            return _database.ExecuteScalar<int>("select count(*) from tbTinhThanh where MaGHN is null");
        }
        public int LaySoTinhThanhKhongCoJT()
        {
            return _database.ExecuteScalar<int>("select count(*) from tbTinhThanh where TenJT is null");
        }

        // Lấy một tỉnh thành theo ID
        public clsTinhThanh LayTinhThanh(int id)
        {
            try
            {
                return _database.Get<clsTinhThanh>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Tỉnh Thành với id = " + id.ToString());
                return null;
            }
        }

        // Sửa tỉnh thành
        public bool SuaTinhThanh(clsTinhThanh TinhThanh)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (TinhThanh == null)
            {
                return false;
            }

            _database.Update(TinhThanh);
            return true;

        }

        // Thêm Tỉnh Thành
        public bool ThemTinhThanh(clsTinhThanh TinhThanh)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (TinhThanh == null)
            {
                return false;
            }

            _database.Insert(TinhThanh);
            return true;

        }



        // Xóa Tỉnh Thành theo ID (kèm theo quận huyện và phường xã của nó)
        public bool XoaTinhThanh(int id)
        {
            // Deletes bottom-up. For each district of the province and each ward in it, the ward's
            // customers get `IdPhuongXa` set to null and are saved, then the ward is deleted, then
            // the district, and the province row comes last. Any exception is logged and returns
            // false. There is no transaction, so rows changed before a failure stay changed.
            try
            {
                // Kiểm tra xem tỉnh thành có tồn tại hay không
                var tinhThanh = _database.Table<clsTinhThanh>().Where(t => t.id == id);
                if (tinhThanh == null)
                    return false;

                // Xóa tất cả phường xã của các quận huyện thuộc tỉnh thành này
                var quanHuyens = _database.Table<clsQuanHuyen>().Where(q => q.IdTinhThanh == id).ToList();
                foreach (var quanHuyen in quanHuyens)
                {
                    var phuongXas = _database.Table<clsPhuongXa>().Where(p => p.IdQuanHuyen == quanHuyen.id).ToList();
                    foreach (var phuongXa in phuongXas)
                    {
                        // Only customers linked to this exact ward are loaded. Each one is written
                        // back with a separate Update call.
                        var khachHangs = _database.Table<clsKhachHang>().Where(k => k.IdPhuongXa == phuongXa.id).ToList();
                        foreach (var khachHang in khachHangs)
                        {
                            if (khachHang.IdPhuongXa == phuongXa.id)
                            {
                                khachHang.IdPhuongXa = null;
                            }
                            _database.Update(khachHang);
                        }

                        // The ward is removed only after all its customers were unlinked, so no
                        // customer is left holding its id.
                        _database.Delete<clsPhuongXa>(phuongXa.id);
                    }
                    _database.Delete<clsQuanHuyen>(quanHuyen.id);
                }

                // Xóa tỉnh thành
                _database.Delete<clsTinhThanh>(id);
                return true;
            }
            catch (Exception ex)
            {
                App.GhiLog("Lỗi khi xóa tỉnh thành: " + ex.Message);
                return false;
            }
        }

        // Phương thức Load Quận Huyện
        public List<clsQuanHuyen> LayDanhSachQuanHuyen()
        {
            // Sorted by `Ten`, whereas the per-province list below sorts by `TenNganGon`.
            return _database.Table<clsQuanHuyen>().OrderBy(x => x.Ten).ToList();
        }

        public int LaySoQuanHuyen()
        {
            return _database.ExecuteScalar<int>("select count(*) from tbQuanHuyen");
        }
        public int LaySoQuanHuyenKhongCoGHN()
        {
            return _database.ExecuteScalar<int>("select count(*) from tbQuanHuyen where MaGHN is null");
        }
        public int LaySoQuanHuyenKhongCoJT()
        {
            return _database.ExecuteScalar<int>("select count(*) from tbQuanHuyen where TenJT is null");
        }
        // Lấy danh sách quận huyện theo ID Tỉnh Thành
        public List<clsQuanHuyen> LayDanhSachQuanHuyenTheoTinhThanh(int idTinhThanh)
        {
            // Districts of one province, sorted by `TenNganGon`. The list is empty for an unknown
            // province id.
            return _database.Table<clsQuanHuyen>().Where(x => x.IdTinhThanh == idTinhThanh).OrderBy(x => x.TenNganGon).ToList();
        }

        /// <summary>
        /// Exact match on `Ma`. It returns a list because nothing here makes `Ma` unique.
        /// </summary>
        public List<clsQuanHuyen> LayDanhSachQuanHuyenTheoMa(string Ma)
        {
            return _database.Table<clsQuanHuyen>().Where(x => x.Ma == Ma).ToList();
        }

        // Lấy một quận huyện theo ID
        public clsQuanHuyen LayQuanHuyen(int id)
        {
            try
            {
                return _database.Get<clsQuanHuyen>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Quận Huyện với id = " + id.ToString());
                return null;
            }
        }

        // Sửa quận huyện
        public bool SuaQuanHuyen(clsQuanHuyen QuanHuyen)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (QuanHuyen == null)
            {
                return false;
            }

            _database.Update(QuanHuyen);
            return true;

        }

        // Thêm Quận Huyện
        public bool ThemQuanHuyen(clsQuanHuyen QuanHuyen)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (QuanHuyen == null)
            {
                return false;
            }

            _database.Insert(QuanHuyen);
            return true;

        }

        // Xóa Quận Huyện theo ID (kèm theo phường xã của nó)
        public bool XoaQuanHuyen(int id)
        {
            // Same cascade as `XoaTinhThanh` one level lower. Each ward's customers are unlinked,
            // then the ward is deleted, then the district. Errors are logged and return false, and
            // work done before the error is kept.
            try
            {
                // Kiểm tra xem quận huyện có tồn tại hay không
                var quanHuyen = _database.Table<clsQuanHuyen>().Where(q => q.id == id);
                if (quanHuyen == null)
                    return false;

                // Xóa tất cả phường xã thuộc quận huyện này
                var phuongXas = _database.Table<clsPhuongXa>().Where(p => p.IdQuanHuyen == id).ToList();
                foreach (var phuongXa in phuongXas)
                {
                    // Loads the customers of the current ward so their link can be nulled before
                    // the ward row is deleted.
                    var khachHangs = _database.Table<clsKhachHang>().Where(k => k.IdPhuongXa == phuongXa.id).ToList();
                    foreach (var khachHang in khachHangs)
                    {
                        if (khachHang.IdPhuongXa == phuongXa.id)
                        {
                            khachHang.IdPhuongXa = null;
                        }
                        _database.Update(khachHang);
                    }

                    _database.Delete<clsPhuongXa>(phuongXa.id);

                }

                // Xóa quận huyện
                _database.Delete<clsQuanHuyen>(id);
                return true;
            }
            catch (Exception ex)
            {
                App.GhiLog("Lỗi khi xóa quận huyện: " + ex.Message);
                return false;
            }
        }

        // Phương thức Load Phường Xã
        public List<clsPhuongXa> LayDanhSachPhuongXa()
        {
            // All wards sorted by `Ten`. The filtered lists below sort by `TenNganGon` instead.
            return _database.Table<clsPhuongXa>().OrderBy(x => x.Ten).ToList();
        }

        // Lấy danh sách phường xã theo ID Quận Huyện
        public List<clsPhuongXa> LayDanhSachPhuongXaTheoQuanHuyen(int idQuanHuyen)
        {
            // Wards of one district, sorted by `TenNganGon`.
            return _database.Table<clsPhuongXa>().Where(x => x.IdQuanHuyen == idQuanHuyen).OrderBy(x => x.TenNganGon).ToList();
        }
        /// <summary>
        /// Returns the wards that at least one customer references, each once. The list is empty
        /// when no customer has `IdPhuongXa` set.
        /// </summary>
        public List<clsPhuongXa> LayDanhSachPhuongXaGanVoiKhachHang()
        {
            var danhSachIdPhuongXaDangDung = _database.Table<clsKhachHang>().Where(kh => kh.IdPhuongXa != null).SelectMany(kh => new int?[] { kh.IdPhuongXa }).Where(id => id.HasValue).Distinct().ToList();
            return _database.Table<clsPhuongXa>().Where(p => danhSachIdPhuongXaDangDung.Contains(p.id)).ToList();
        }

        public int LaySoPhuongXa()
        {
            return _database.ExecuteScalar<int>("select count(*) from tbPhuongXa");
        }
        public int LaySoPhuongXaKhongCoGHN()
        {
            return _database.ExecuteScalar<int>("select count(*) from tbPhuongXa where MaGHN is null");
        }
        public int LaySoPhuongXaKhongCoJT()
        {
            return _database.ExecuteScalar<int>("select count(*) from tbPhuongXa where TenJT is null");
        }
        public List<clsPhuongXa> LayDanhSachPhuongXaTheoMa(string Ma)
        {
            // Exact `Ma` match sorted by `TenNganGon`. Several rows can share a code.
            return _database.Table<clsPhuongXa>().Where(x => x.Ma == Ma).OrderBy(x => x.TenNganGon).ToList();
        }

        // Lấy một phường xã theo ID
        public clsPhuongXa LayPhuongXa(int id)
        {
            try
            {
                return _database.Get<clsPhuongXa>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Phường Xã với id = " + id.ToString());
                return null;
            }
        }

        // Sửa phường xã
        public bool SuaPhuongXa(clsPhuongXa PhuongXa)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (PhuongXa == null)
            {
                return false;
            }

            _database.Update(PhuongXa);
            return true;

        }

        // Thêm Phường Xã
        public bool ThemPhuongXa(clsPhuongXa PhuongXa)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (PhuongXa == null)
            {
                return false;
            }

            _database.Insert(PhuongXa);
            return true;

        }

        // Xóa Phường Xã theo ID
        public bool XoaPhuongXa(int id)
        {
            // Unlike the district and province versions, this one loads the row with
            // FirstOrDefault and returns false when it is absent, before any customer is touched.
            try
            {
                // Kiểm tra xem phường xã có tồn tại hay không
                var phuongXa = _database.Table<clsPhuongXa>().FirstOrDefault(p => p.id == id);
                if (phuongXa == null)
                    return false;

                // Each customer linked to this ward gets `IdPhuongXa` nulled and saved
                // individually, then the ward is deleted. Any exception is logged and returns
                // false.
                var khachHangs = _database.Table<clsKhachHang>().Where(k => k.IdPhuongXa == id).ToList();
                foreach (var khachHang in khachHangs)
                {
                    if (khachHang.IdPhuongXa == id)
                    {
                        khachHang.IdPhuongXa = null;
                    }
                    _database.Update(khachHang);
                }
                // Xóa phường xã
                _database.Delete<clsPhuongXa>(id);
                return true;
            }
            catch (Exception ex)
            {
                App.GhiLog("Lỗi khi xóa phường xã: " + ex.Message);
                return false;
            }
        }
        // Phương thức Load Định Dạng In
        public List<clsDinhDangIn> LayDanhSachDinhDangIn()
        {
            // Luôn sắp xếp theo SoThuTu để đảm bảo thứ tự hiển thị
            return _database.Table<clsDinhDangIn>().OrderBy(x => x.SoThuTu).ToList();
        }

        /// <summary>
        /// FirstOrDefault already gives null when no row has this `SoThuTu`, so the catch only
        /// covers database errors. If several rows share the number, the first row SQLite returns
        /// is used.
        /// </summary>
        public clsDinhDangIn LayDinhDangInTheoSoThuTu(int SoThuTu)
        {
            try
            {

                return _database.Table<clsDinhDangIn>().Where(x => x.SoThuTu == SoThuTu).FirstOrDefault();
            }
            catch
            {
                App.GhiLog("Không tìm thấy Định Dạng In với Số thứ tự = " + SoThuTu.ToString());
                return null;
            }
        }
        // Lấy một định dạng in theo ID
        public clsDinhDangIn LayDinhDangIn(int id)
        {
            // Get is not wrapped here, so a missing id throws to the caller instead of returning
            // null.
            return _database.Get<clsDinhDangIn>(id);
        }

        public clsDinhDangIn LayDinhDangInTheoMa(int MaNoiDung)
        {
            // Returns the first format whose `MaNoiDungIn` equals `MaNoiDung`, or null when none
            // does.
            return _database.Table<clsDinhDangIn>().FirstOrDefault(x => x.MaNoiDungIn == MaNoiDung);
        }

        // Thêm hoặc cập nhật định dạng in
        public bool ThemHoacSuaDinhDangIn(clsDinhDangIn DinhDangIn)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (DinhDangIn == null)
            {
                return false;
            }
            // Same insert-or-update rule as the other save methods: a positive id updates and
            // anything else inserts.
            if (DinhDangIn.id > 0)
            {

                _database.Update(DinhDangIn);
            }
            else
            {
                _database.Insert(DinhDangIn);
            }
            return true;
        }

        // Xóa Định Dạng In theo ID
        public Task<bool> XoaDinhDangIn(int id)
        {
            _database.Delete<clsDinhDangIn>(id);
            return Task.FromResult(true);
        }
        //LOAD Nick, Chat, livestream
        public List<clsLanLivestream> LayDanhSachLanLivestream()
        {
            // Sessions newest id first.
            return _database.Table<clsLanLivestream>().OrderByDescending(x => x.id).ToList();
        }

        public List<clsLanLivestream> LayDanhSacLanLivestreamTheoDanhSachID(int[] lstId)
        {
            // The id list is joined with commas into an IN clause, and integers format without
            // quotes. Rows come back in ascending id order.
            return _database.Query<clsLanLivestream>("select * from tbLanLivestream where id in (" + string.Join(",", lstId) + ") order by id asc");
        }
        public int LaySoBinhLuanTheoIdLanLivestream(int id)
        {
            // Counts all `tbBinhLuan` rows of one session. The next method counts only those with
            // `SoChot` set.
            return _database.ExecuteScalar<int>("select count(*) from tbBinhLuan where idLanLivestream = " + id.ToString());
        }
        public int LaySoBinhLuanDaChotTheoIdLanLivestream(int id)
        {
            return _database.ExecuteScalar<int>("select count(*) from tbBinhLuan where SoChot is not null and idLanLivestream = " + id.ToString());
        }
        // Lấy một lần livestream theo ID
        public clsLanLivestream LayLanLivestream(int id)
        {
            try
            {
                return _database.Get<clsLanLivestream>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Lần Livestream với id = " + id.ToString());
                return null;
            }
        }

        // Thêm hoặc cập nhật lần livestream
        public bool ThemHoacSuaLanLivestream(clsLanLivestream LanLivestream)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (LanLivestream == null)
            {
                return false;
            }
            if (LanLivestream.id > 0)
            {

                _database.Update(LanLivestream);
            }
            else
            {
                _database.Insert(LanLivestream);
            }
            return true;
        }


        // Xóa lần livestream theo ID
        public Task<bool> XoaLanLivestream(int id)
        {
            // Removes the session's `tbBinhLuan` rows first, then the session row, so no row is
            // left pointing at a deleted session. ExecuteScalar still runs the DELETE even though
            // no row comes back. On error it logs and returns a false task.
            try
            {
                _database.ExecuteScalar<int>("delete from tbBinhLuan where idLanLivestream = " + id.ToString());
                _database.Delete<clsLanLivestream>(id);
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                App.GhiLog("Lỗi xóa Lần Livestream với id = " + id.ToString() + " Lỗi: " + ex.Message);
                return Task.FromResult(false);
            }
        }
        /// <summary>
        /// Returns the `So` of one session. The result is 0 for a null or 0 id, for a missing row,
        /// for a null `So` and for any exception. The nullable type lets ExecuteScalar report "no
        /// row" as null, which ?? maps to 0.
        /// </summary>
        public int LaySoLivestreamTheoId(int? idLanLivestream)
        {
            if (idLanLivestream == null || idLanLivestream == 0) return 0;
            try
            {
                var sql = "SELECT So FROM tbLanLivestream WHERE id = ? LIMIT 1";
                return _database.ExecuteScalar<int?>(sql, idLanLivestream) ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        // Phương thức Load Bình Luận
        public List<clsBinhLuan> LayDanhSachBinhLuan()
        {
            // Oldest first by `BinhLuanLuc`.
            return _database.Table<clsBinhLuan>().OrderBy(x => x.BinhLuanLuc).ToList();
        }

        public void GoDonHangRaKhoiBinhLuan(int idDonHang)
        {
            // Detaches every `tbBinhLuan` row from this order by nulling `IdDonHang`. The order
            // row itself is not changed.
            _database.Execute("update tbBinhLuan set idDonHang = null where idDonHang = " + idDonHang.ToString());
        }

        // Lấy danh sách bình luận kèm thông tin từ các bảng liên quan (LEFT JOIN)
        public List<clsViewBinhLuan> LayDanhSachBinhLuanTheoIdNick(int id)
        {
            // Same projection as `QUERY_VIEW_BINHLUAN`, filtered to one nick. SQLite identifiers
            // are case-insensitive, so `idNick` is the `IdNick` column and `tbDonhang` is
            // `tbDonHang`.
            string sql = @"SELECT 
                    tbBinhLuan.*,
                    tbNick.Ten AS TenNguoiBinhLuan,
                    tbNick.UID AS UIDNguoiBinhLuan,
                    tbNick.Nick AS NickNguoiBinhLuan,
                    tbNick.DuongDanAnh AS DuongDanAnhNguoiBinhLuan,
                    tbLanLivestream.So AS SoLanLivestream,
                    tbTaiKhoan.TaiKhoan AS TaiKhoanLanLivestream,
                    tbKhachHang.TenKhachHang AS TenKhachHang,
                    tbKhachHang.So AS SoKhachHang,
                    tbDonhang.SoDonHang as SoDonHang,
                    tbDonhang.NgayTao as NgayTaoDon,
                    tbKhachHang.SoDienThoai AS SoDienThoaiKhachHang,
                    tbKhachHang.DiaChi AS DiaChiKhachHang,
                    tbLoaiKhachHang.TenLoai AS TenLoaiKhachHang,
                    tbLoaiKhachHang.Mau AS MauLoaiKhachHang,
                    tbNhanKhachHang.TenNhan AS TenNhanKhachHang,
                    tbNhanKhachHang.Mau AS MauNhanKhachHang,
                    tbPhuongXa.Ten || ', ' || tbQuanHuyen.Ten || ', ' || tbTinhThanh.Ten AS TenPhuongXaKhachHang
                FROM 
                    tbBinhLuan
                LEFT JOIN 
                    tbNick ON tbBinhLuan.IdNick = tbNick.id
                LEFT JOIN 
                    tbLanLivestream ON tbBinhLuan.IdLanLivestream = tbLanLivestream.id
                LEFT JOIN 
                    tbTaiKhoan ON tbLanLivestream.IdTaiKhoan = tbTaiKhoan.id
                LEFT JOIN 
                    tbKhachHang ON tbBinhLuan.IdKhachHang = tbKhachHang.id
                LEFT JOIN 
                    tbDonHang ON tbBinhLuan.IdDonHang = tbDonHang.id
                LEFT JOIN 
                    tbLoaiKhachHang ON tbKhachHang.IdLoaiKhachHang = tbLoaiKhachHang.id
                LEFT JOIN 
                    tbNhanKhachHang ON tbKhachHang.IdNhanKhachHang = tbNhanKhachHang.id
                LEFT JOIN 
                    tbPhuongXa ON tbKhachHang.IdPhuongXa = tbPhuongXa.id
                LEFT JOIN 
                    tbQuanHuyen ON tbPhuongXa.IdQuanHuyen = tbQuanHuyen.id
                LEFT JOIN 
                    tbTinhThanh ON tbQuanHuyen.IdTinhThanh = tbTinhThanh.id WHERE tbBinhLuan.idNick = " + id.ToString();

            // Query maps result columns to `clsViewBinhLuan` properties by name, so each alias has
            // to match a property name.
            return _database.Query<clsViewBinhLuan>(sql);
        }
        public List<clsViewBinhLuan> LayDanhSachBinhLuanTheoIdLanLivestream(int[] lstId)
        {
            // Filters on the joined `tbLanLivestream.Id`. Rows whose session row is missing
            // therefore drop out despite the LEFT JOIN. The rest come oldest first.
            string sql = @"SELECT 
                    tbBinhLuan.*,
                    tbNick.Ten AS TenNguoiBinhLuan,
                    tbNick.UID AS UIDNguoiBinhLuan,
                    tbNick.Nick AS NickNguoiBinhLuan,
                    tbNick.DuongDanAnh AS DuongDanAnhNguoiBinhLuan,
                    tbLanLivestream.So AS SoLanLivestream,
                    tbTaiKhoan.TaiKhoan AS TaiKhoanLanLivestream,
                    tbKhachHang.TenKhachHang AS TenKhachHang,
                    tbKhachHang.So AS SoKhachHang,
                    tbDonhang.SoDonHang as SoDonHang,
                    tbDonhang.NgayTao as NgayTaoDon,
                    tbKhachHang.SoDienThoai AS SoDienThoaiKhachHang,
                    tbKhachHang.DiaChi AS DiaChiKhachHang,
                    tbLoaiKhachHang.TenLoai AS TenLoaiKhachHang,
                    tbLoaiKhachHang.Mau AS MauLoaiKhachHang,
                    tbNhanKhachHang.TenNhan AS TenNhanKhachHang,
                    tbNhanKhachHang.Mau AS MauNhanKhachHang,
                    tbPhuongXa.Ten || ', ' || tbQuanHuyen.Ten || ', ' || tbTinhThanh.Ten AS TenPhuongXaKhachHang
                FROM 
                    tbBinhLuan
                LEFT JOIN 
                    tbNick ON tbBinhLuan.IdNick = tbNick.id
                LEFT JOIN 
                    tbLanLivestream ON tbBinhLuan.IdLanLivestream = tbLanLivestream.id
                LEFT JOIN 
                    tbTaiKhoan ON tbLanLivestream.IdTaiKhoan = tbTaiKhoan.id
                LEFT JOIN 
                    tbKhachHang ON tbBinhLuan.IdKhachHang = tbKhachHang.id
                LEFT JOIN 
                    tbDonHang ON tbBinhLuan.IdDonHang = tbDonHang.id
                LEFT JOIN 
                    tbLoaiKhachHang ON tbKhachHang.IdLoaiKhachHang = tbLoaiKhachHang.id
                LEFT JOIN 
                    tbNhanKhachHang ON tbKhachHang.IdNhanKhachHang = tbNhanKhachHang.id
                LEFT JOIN 
                    tbPhuongXa ON tbKhachHang.IdPhuongXa = tbPhuongXa.id
                LEFT JOIN 
                    tbQuanHuyen ON tbPhuongXa.IdQuanHuyen = tbQuanHuyen.id
                LEFT JOIN 
                    tbTinhThanh ON tbQuanHuyen.IdTinhThanh = tbTinhThanh.id WHERE tbLanLivestream.Id IN (" + string.Join(",", lstId) + ") order by BinhLuanLuc asc";
            return _database.Query<clsViewBinhLuan>(sql);

        }

        // Lấy một ViewBinhLuan theo ID (kèm thông tin từ các bảng liên quan)
        public clsViewBinhLuan LayViewBinhLuanTheoId(int id)
        {
            // Same projection filtered to a single `tbBinhLuan` id.
            string sql = @"SELECT 
                    tbBinhLuan.*,
                    tbNick.Ten AS TenNguoiBinhLuan,
                    tbNick.UID AS UIDNguoiBinhLuan,
                    tbNick.Nick AS NickNguoiBinhLuan,
                    tbNick.DuongDanAnh AS DuongDanAnhNguoiBinhLuan,
                    tbLanLivestream.So AS SoLanLivestream,
                    tbTaiKhoan.TaiKhoan AS TaiKhoanLanLivestream,
                    tbKhachHang.TenKhachHang AS TenKhachHang,
                    tbKhachHang.So AS SoKhachHang,
                    tbDonhang.SoDonHang as SoDonHang,
                    tbDonhang.NgayTao as NgayTaoDon,
                    tbKhachHang.SoDienThoai AS SoDienThoaiKhachHang,
                    tbKhachHang.DiaChi AS DiaChiKhachHang,
                    tbLoaiKhachHang.TenLoai AS TenLoaiKhachHang,
                    tbLoaiKhachHang.Mau AS MauLoaiKhachHang,
                    tbNhanKhachHang.TenNhan AS TenNhanKhachHang,
                    tbNhanKhachHang.Mau AS MauNhanKhachHang,
                    tbPhuongXa.Ten || ', ' || tbQuanHuyen.Ten || ', ' || tbTinhThanh.Ten AS TenPhuongXaKhachHang
                FROM 
                    tbBinhLuan
                LEFT JOIN 
                    tbNick ON tbBinhLuan.IdNick = tbNick.id
                LEFT JOIN 
                    tbLanLivestream ON tbBinhLuan.IdLanLivestream = tbLanLivestream.id
                LEFT JOIN 
                    tbTaiKhoan ON tbLanLivestream.IdTaiKhoan = tbTaiKhoan.id
                LEFT JOIN 
                    tbKhachHang ON tbBinhLuan.IdKhachHang = tbKhachHang.id
                LEFT JOIN 
                    tbDonHang ON tbBinhLuan.IdDonHang = tbDonHang.id
                LEFT JOIN 
                    tbLoaiKhachHang ON tbKhachHang.IdLoaiKhachHang = tbLoaiKhachHang.id
                LEFT JOIN 
                    tbNhanKhachHang ON tbKhachHang.IdNhanKhachHang = tbNhanKhachHang.id
                LEFT JOIN 
                    tbPhuongXa ON tbKhachHang.IdPhuongXa = tbPhuongXa.id
                LEFT JOIN 
                    tbQuanHuyen ON tbPhuongXa.IdQuanHuyen = tbQuanHuyen.id
                LEFT JOIN 
                    tbTinhThanh ON tbQuanHuyen.IdTinhThanh = tbTinhThanh.id WHERE tbBinhLuan.id = " + id.ToString();

            // FirstOrDefault gives null when no row has that id.
            return _database.Query<clsViewBinhLuan>(sql).FirstOrDefault();
        }

        // Phương thức để xóa index
        public void XoaIndexBinhLuan()
        {
            // IF EXISTS makes this a no-op when the index is absent.
            _database.Execute("DROP INDEX IF EXISTS IX_IDChatBinhLuan");
        }
        public void XoaAnhDaiDienNick()
        {
            // `TaoLuc` is stored in ticks, so the right side turns the current Unix seconds into
            // .NET ticks: seconds times 10,000,000 plus the tick count at the Unix epoch.
            // 864000000000 is the number of ticks in a day. A nick is cleared once `TaoLuc` plus
            // 119 days lies in the past. Example: `TaoLuc` 120 days ago plus 119 days is one day
            // ago, so that row is cleared.
            _database.Execute("UPDATE tbNick SET DuongDanAnh = NULL WHERE TaoLuc + (119 * 864000000000) < strftime('%s', 'now') * 10000000 + 621355968000000000;");
        }

        public void XoaAnhDaiDienTatCaNick()
        {
            // Clears `DuongDanAnh` on every nick with no condition.
            _database.Execute("UPDATE tbNick SET DuongDanAnh = NULL;");
        }
        public List<clsBinhLuan> LayDanhSachBinhLuanChungNick(int idNick, int[] lstId)
        {
            // All `tbBinhLuan` rows of one nick across the given sessions. The ids are joined into
            // an IN list.
            return _database.Query<clsBinhLuan>("select * from tbBinhLuan where idLanLivestream in (" + string.Join(",", lstId) + ")  and idNick=" + idNick.ToString());
        }

        /// <summary>
        /// MAX over no matching rows still returns one row holding NULL, which the nullable
        /// ExecuteScalar returns as null. That is why the return type is `int?`.
        /// </summary>
        public int? LaySoChotLonNhat(int idNick, int[] lstId)
        {
            string sql = "SELECT MAX(SoChot) FROM tbBinhLuan where idLanLivestream in (" + string.Join(",", lstId) + ") and idNick=" + idNick.ToString() + " and SoChot is not null";
            return _database.ExecuteScalar<int?>(sql);
        }
        public int DemTongSoChotDon(int idNick, int[] lstId)
        {
            // Number of the nick's rows with `SoChot` set across the given sessions. It is 0 when
            // there are none.
            return _database.ExecuteScalar<int>("SELECT count(*) FROM tbBinhLuan where idLanLivestream in (" + string.Join(",", lstId) + ") and idNick=" + idNick.ToString() + " and SoChot is not null");
        }

        public string LaySoDienThoaiBatDuocTheoNick(int idNick)
        {
            // ExecuteScalar reads the first column of the first row. With the descending
            // `BinhLuanLuc` order, the result is the nick's most recent non-null
            // `SoDienThoaiBatDuoc`, or null if there is none.
            return _database.ExecuteScalar<string>("SELECT SoDienThoaiBatDuoc FROM tbBinhLuan where SoDienThoaiBatDuoc is not null and idNick=" + idNick.ToString() + " order by BinhLuanLuc desc");
        }


        public bool BinhLuanDaCo(string idChat, int idLanLivestream)
        {
            // ExecuteScalar returns 0 when the query yields no row, so true means some row with
            // this `IDChat` exists in the session. `idChat` is passed as a parameter, while the
            // session id is concatenated into the SQL.
            return _database.ExecuteScalar<int>("SELECT id FROM tbBinhLuan where IDChat = ? and IdLanLivestream = " + idLanLivestream.ToString(), idChat) != 0;
        }

        public void ResetSoKhachHang()
        {
            // Sets `So` to 0 for every customer. After this, `SoKhachHangCuoi` computes MAX(So) as
            // 0 and starts numbering again at 1.
            _database.Execute("update tbKhachHang set So = 0");
        }

        // Lấy một bình luận theo ID
        public clsBinhLuan LayBinhLuan(int id)
        {
            try
            {
                return _database.Get<clsBinhLuan>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Bình Luận với id = " + id.ToString());
                return null;
            }
        }


        // Thêm bình luận mới
        public bool ThemBinhLuan(clsBinhLuan BinhLuan)
        {
            // A null argument returns false before any database call.
            if (BinhLuan == null)
            {
                return false;
            }
            try
            {
                // Insert failures such as constraint violations are caught and reported as false.
                // The `ThemHoacSua` methods above let such exceptions reach the caller.
                _database.Insert(BinhLuan);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool SuaBinhLuan(clsBinhLuan BinhLuan)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (BinhLuan == null)
            {
                return false;
            }
            try
            {
                // Update errors are also swallowed into false. A row with no matching id is not
                // written, but true is still returned.
                _database.Update(BinhLuan);
                return true;
            }
            catch
            {
                return false;
            }
        }
        // Xóa bình luận theo ID
        public Task<bool> XoaBinhLuan(int id)
        {
            _database.Delete<clsBinhLuan>(id);
            return Task.FromResult(true);
        }
        public List<clsNick> LayDanhSachNick()
        {
            // Returns all nicks with no ORDER BY, so the order is whatever SQLite returns.
            return _database.Table<clsNick>().ToList();
        }

        public int LayIdNickTheoUID(string userID)
        {
            // Returns 0 when no nick has this `UID`, because that is ExecuteScalar's default for
            // an empty result.
            return _database.ExecuteScalar<int>("SELECT id FROM tbNick where UID = ?", userID);
        }

        public clsNick LayNickTheoUID(string userID)
        {
            // Returns the first nick with this `UID`, or null when there is none.
            return _database.Query<clsNick>("SELECT * FROM tbNick where UID = ?", userID).FirstOrDefault();
        }

        public List<clsNick> LayDanhSachNickChuaCoIDAnh()
        {
            // Nicks that have a `DuongDanAnh` but no `IDAnh` yet.
            return _database.Query<clsNick>("SELECT * FROM tbNick where DuongDanAnh is not null and IDAnh is null");
        }
        public List<clsNick> LayDanhSachNickCoAnhLaDuongLink()
        {
            return _database.Query<clsNick>("SELECT * FROM tbNick WHERE DuongDanAnh LIKE 'https://%';");
        }
        public List<clsNick> LayDanhSachNickCoAnhLaDuongLinkTop2000()
        {
            // Same filter, capped by LIMIT 500, which returns at most 500 rows in SQLite's scan
            // order.
            return _database.Query<clsNick>("SELECT * FROM tbNick WHERE DuongDanAnh IS NOT NULL AND DuongDanAnh LIKE 'https://%' LIMIT 500;");
        }

        public int DatDuongDanAnhBangNull(string idNick)
        {
            // The string is bound as a parameter and compared with the integer id column. SQLite
            // applies the column's integer affinity to the text value before comparing.
            return _database.ExecuteScalar<int>("UPDATE tbNick Set DuongDanAnh = null where id = ?", idNick);
        }
        // Lấy một nick theo ID
        public clsNick LayNick(int id)
        {
            try
            {
                return _database.Get<clsNick>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Nick với id = " + id.ToString());
                return null;
            }
        }
        // Thêm hoặc cập nhật nick
        public bool ThemHoacSuaNick(clsNick Nick)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (Nick == null)
            {

                return false;
            }
            // Insert-or-update split on `Nick.id`, as in the other save methods.
            if (Nick.id > 0)
            {
                _database.Update(Nick);

            }
            else
            {
                _database.Insert(Nick);
            }
            return true;
        }

        // Xóa Nick theo ID
        public Task<bool> XoaNick(int id)
        {
            // Only the `tbNick` row is deleted. `tbBinhLuan` and `tbKhachHang` rows that refer to
            // it keep their `IdNick`.
            _database.Delete<clsNick>(id);
            return Task.FromResult(true);
        }

        // Phương thức lấy danh sách khách hàng
        public List<clsKhachHang> LayDanhSachKhachHang()
        {
            // Customers newest id first.
            return _database.Table<clsKhachHang>().OrderByDescending(x => x.id).ToList();
        }
        public int LaySoKhachHangCoLienKetPhuongXa()
        {
            // Number of customers whose `idPhuongXa` is set.
            return _database.ExecuteScalar<int>("select count(*) from tbKhachHang where idPhuongXa is not null");
        }

        public int BoLienKetDiaChiKhachHang()
        {
            // Execute returns the number of changed rows, so the result is how many customers lost
            // their `IdPhuongXa` link.
            return _database.Execute($"UPDATE tbKhachHang SET IdPhuongXa = NULL WHERE IdPhuongXa IS NOT NULL");
        }
        // Phương thức lấy danh sách khách hàng đủ thông tin
        public List<clsViewKhachHang> LayDanhSachViewKhachHang()
        {
            // Customer rows plus names from the label, type, nick and the three hierarchy tables.
            // The LEFT JOINs keep customers that lack any of these, leaving those columns null.
            // Aliases such as `MauNhan`, `MauLoai` and `TenNick` must match `clsViewKhachHang`
            // property names.
            string sql = @"
                            SELECT 
                                kh.*, 
                                nh.TenNhan, 
                                nh.Mau AS MauNhan, 
                                lh.TenLoai, 
                                lh.Mau AS MauLoai, 
                                n.Ten AS TenNick, 
                                n.Nick, 
                                n.UID, 
                                px.Ten AS TenPhuongXa, 
                                qh.Ten AS TenQuanHuyen, 
                                tt.Ten AS TenTinhThanh
                            FROM 
                                tbKhachHang kh
                            LEFT JOIN 
                                tbNhanKhachHang nh ON kh.IdNhanKhachHang = nh.id
                            LEFT JOIN 
                                tbLoaiKhachHang lh ON kh.IdLoaiKhachHang = lh.id
                            LEFT JOIN 
                                tbNick n ON kh.IdNick = n.id
                            LEFT JOIN 
                                tbPhuongXa px ON kh.IdPhuongXa = px.id
                            LEFT JOIN 
                                tbQuanHuyen qh ON px.IdQuanHuyen = qh.id
                            LEFT JOIN 
                                tbTinhThanh tt ON qh.IdTinhThanh = tt.id
                            order by id desc;";

            var results = _database.Query<clsViewKhachHang>(sql);
            return results.ToList();
        }

        public clsKhachHang LayKhachHangTheoIdNick(int idNick)
        {
            // Returns the first customer with this `IdNick`, or null when there is none.
            return _database.Table<clsKhachHang>().FirstOrDefault(x => x.IdNick == idNick);
        }
        public int SoKhachHangCuoi()
        {
            // Next customer number is the highest `So` plus 1. On an empty table MAX gives NULL
            // and COALESCE turns that into 1. Example: `So` values 3 and 8 give 9.
            return _database.ExecuteScalar<int>("SELECT COALESCE(MAX(So) + 1, 1) AS NextCustomerNumber FROM tbKhachHang;");
        }

        // Phương thức lấy khách hàng theo id
        public clsKhachHang LayKhachHang(int id)
        {
            try
            {
                return _database.Get<clsKhachHang>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Khách Hàng với id = " + id.ToString());
                return null;
            }
        }

        public bool ThemHoacSuaKhachHang(clsKhachHang KhachHang)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (KhachHang == null)
            {

                return false;
            }
            if (KhachHang.id > 0)
            {
                // Insert-or-update on `KhachHang.id`. A positive id that matches no row writes
                // nothing and still returns true.
                _database.Update(KhachHang);

            }
            else
            {
                _database.Insert(KhachHang);
            }
            return true;
        }

        // Phương thức xóa khách hàng
        public Task<bool> XoaKhachHang(int id)
        {
            // Deletes only the customer. `tbBinhLuan.IdKhachHang` and `tbDonHang.idKhachHang`
            // values pointing at it are left unchanged.
            _database.Delete<clsKhachHang>(id);
            return Task.FromResult(true);
        }

        // Trạng Thái Đơn Hàng Methods
        public List<clsTrangThaiDonHang> LayDanhSachTrangThaiDonHang()
        {
            // Statuses in `ThuTu` order.
            return _database.Table<clsTrangThaiDonHang>().OrderBy(x => x.ThuTu).ToList();
        }

        public clsTrangThaiDonHang LayTrangThaiDonHang(int id)
        {
            try
            {
                return _database.Get<clsTrangThaiDonHang>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Trạng Thái Đơn Hàng với id = " + id.ToString());
                return null;
            }
        }

        public clsTrangThaiDonHang LayTrangThaiDonHangMacDinh()
        {
            // Returns the first status flagged `IsMacDinhLucMoiTao`, or null if none is flagged.
            return _database.Table<clsTrangThaiDonHang>().FirstOrDefault(x => x.IsMacDinhLucMoiTao);
        }

        public bool ThemHoacSuaTrangThaiDonHang(clsTrangThaiDonHang trangThai)
        {
            if (trangThai == null)
                return false;

            if (trangThai.id > 0)
                _database.Update(trangThai);
            else
                _database.Insert(trangThai);

            return true;
        }

        public Task<bool> XoaTrangThaiDonHang(int id)
        {
            _database.Delete<clsTrangThaiDonHang>(id);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Clears the flag on every flagged status, then sets it on the given id, so at most one
        /// status remains flagged. An id of 0 or less, or an id with no row, leaves no default at
        /// all. `LayTrangThaiDonHangMacDinh` then returns null.
        /// </summary>
        public Task<bool> CapNhatTrangThaiMacDinh(int idTrangThaiDonHangMacDinh)
        {
            // Clear existing default
            var trangThaiMacDinhes = _database.Table<clsTrangThaiDonHang>().Where(x => x.IsMacDinhLucMoiTao).ToList();
            foreach (var tt in trangThaiMacDinhes)
            {
                tt.IsMacDinhLucMoiTao = false;
                _database.Update(tt);
            }

            if (idTrangThaiDonHangMacDinh > 0)
            {
                // Set new default
                clsTrangThaiDonHang trangThai;
                try
                {
                    // Get throws for a missing id. It is caught locally so the clearing already
                    // done stays in effect and the method still completes.
                    trangThai = _database.Get<clsTrangThaiDonHang>(idTrangThaiDonHangMacDinh);
                }
                catch
                {
                    trangThai = null;
                }
                if (trangThai != null)
                {
                    trangThai.IsMacDinhLucMoiTao = true;
                    _database.Update(trangThai);
                }
            }

            return Task.FromResult(true);
        }

        // Tài Khoản Đẩy Đơn Methods
        public List<clsTaiKhoanDayDon> LayDanhSachTaiKhoanDayDon()
        {
            // Push accounts sorted by name.
            return _database.Table<clsTaiKhoanDayDon>().OrderBy(x => x.Ten).ToList();
        }

        public List<clsTaiKhoanDayDon> LayDanhSachTaiKhoanDayDonTheoIDDonViGiaoHang(int idDonViGiaoHang)
        {
            // false sorts before true, so accounts still in use (`NgungSuDung` false) come first.
            // Among those, the main account comes first, then the rest by name.
            return _database.Table<clsTaiKhoanDayDon>().Where(x => x.IdDonViGiaoHang == idDonViGiaoHang).OrderBy(x => x.NgungSuDung).ThenByDescending(x => x.TaiKhoanChinh).ThenBy(x => x.Ten).ToList();
        }

        public clsTaiKhoanDayDon LayTaiKhoanDayDon(int id)
        {
            try
            {
                return _database.Get<clsTaiKhoanDayDon>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Tài Khoản Đẩy Đơn với id = " + id.ToString());
                return null;
            }
        }
        public clsTaiKhoanDayDon LayTaiKhoanChinhTheoDonViGiaoHang(int idDonViGiaoHang)
        {
            // Returns the unit's main account that is not stopped. If several qualify,
            // FirstOrDefault picks one; if none, it returns null.
            return _database.Table<clsTaiKhoanDayDon>().Where(x => x.IdDonViGiaoHang == idDonViGiaoHang && x.TaiKhoanChinh && !x.NgungSuDung).FirstOrDefault();
        }

        public bool ThemHoacSuaTaiKhoanDayDon(clsTaiKhoanDayDon taiKhoan)
        {
            // The whole save is inside try, so any insert or update error comes back as false
            // instead of an exception.
            try
            {
                if (taiKhoan == null)
                    return false;

                if (taiKhoan.id > 0)
                    _database.Update(taiKhoan);
                else
                    _database.Insert(taiKhoan);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Task<bool> XoaTaiKhoanDayDon(int id)
        {
            try
            {
                // Delete errors become a false task. A missing id is not an error and still gives
                // true.
                _database.Delete<clsTaiKhoanDayDon>(id);
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
        }

        // Đơn Vị Giao Hàng Methods
        public List<clsDonViGiaoHang> LayDanhSachDonViGiaoHang()
        {
            // Units sorted by `TenRutGon`.
            return _database.Table<clsDonViGiaoHang>().OrderBy(x => x.TenRutGon).ToList();
        }

        public clsDonViGiaoHang LayDonViGiaoHang(int id)
        {
            try
            {
                return _database.Get<clsDonViGiaoHang>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Đơn Vị Giao Hàng với id = " + id.ToString());
                return null;
            }
        }

        public bool ThemHoacSuaDonViGiaoHang(clsDonViGiaoHang donViGiaoHang)
        {
            if (donViGiaoHang == null)
                return false;

            // A positive id updates and anything else inserts. Errors are not caught here.
            if (donViGiaoHang.id > 0)
                _database.Update(donViGiaoHang);
            else
                _database.Insert(donViGiaoHang);

            return true;
        }

        public Task<bool> XoaDonViGiaoHang(int id)
        {
            // Only the unit row is deleted. Its `tbTaiKhoanDayDon` rows and the orders pointing at
            // it keep the id.
            _database.Delete<clsDonViGiaoHang>(id);
            return Task.FromResult(true);
        }
        // Tăng Giảm Đơn Hàng Methods
        public List<clsTangGiamDonHang> LayDanhSachTangGiamDonHang()
        {
            // Adjustment types in `ThuTu` order.
            return _database.Table<clsTangGiamDonHang>().OrderBy(x => x.ThuTu).ToList();
        }

        public clsTangGiamDonHang LayTangGiamDonHang(int id)
        {
            try
            {
                return _database.Get<clsTangGiamDonHang>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Tăng Giảm Đơn Hàng với id = " + id.ToString());
                return null;
            }
        }

        public bool ThemHoacSuaTangGiamDonHang(clsTangGiamDonHang tangGiamDonHang)
        {
            if (tangGiamDonHang == null)
                return false;

            // Insert-or-update on id, with no error handling.
            if (tangGiamDonHang.id > 0)
                _database.Update(tangGiamDonHang);
            else
                _database.Insert(tangGiamDonHang);

            return true;
        }

        public Task<bool> XoaTangGiamDonHang(int id)
        {
            _database.Delete<clsTangGiamDonHang>(id);
            return Task.FromResult(true);
        }

        //Đơn hàng
         
        public List<clsDonHang> LayDanhSachDonHang()
        {
            // Orders newest `NgayTao` first.
            return _database.Table<clsDonHang>().OrderByDescending(x => x.NgayTao).ToList();
        }
        /// <summary>
        /// Order numbers restart each day. It finds today's orders by `NgayTao` in [midnight today,
        /// midnight tomorrow) in local time and returns the highest `SoDonHang` plus one. It
        /// returns 1 when there is no order today or on any error. Example: today's numbers 1 to 4
        /// give 5, and the first order after midnight gets 1.
        /// </summary>
        public int LaySoDonHangMoiNhat()
        {
            try
            {
                // Get the current date from the device
                DateTime ngayHienTai = DateTime.Today;
                DateTime ngayMai = ngayHienTai.AddDays(1);

                // Get the latest order for today only
                var donHangMoiNhat = _database.Table<clsDonHang>()
                    .Where(x => x.NgayTao >= ngayHienTai && x.NgayTao < ngayMai)
                    .OrderByDescending(x => x.SoDonHang)
                    .FirstOrDefault();

                return donHangMoiNhat != null ? donHangMoiNhat.SoDonHang + 1 : 1;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Lỗi khi lấy số đơn hàng mới nhất: {ex.Message}");
                return 1;
            }
        }

        /// <summary>
        /// Among sessions flagged `DangChon`, finds this customer's newest `tbBinhLuan` row that
        /// has an order, and returns that order. It returns null when no session is flagged, when
        /// no such row exists, or when the order row is gone.
        /// </summary>
        public clsDonHang LayDonHangDaCoTrongCacLanLivestream(int idKhachHang)
        {

            // Lấy danh sách các phiên livestream có trạng thái DangChon = true
            var listLivestream = _database.Table<clsLanLivestream>().Where(x => x.DangChon).ToList();

            if (listLivestream.Count == 0)
            {
                return null;
            }

            // Lấy ID của các phiên livestream đang chọn
            string listIdLanLivestream = string.Join(",", listLivestream.Select(x => x.id));
            // Lấy bình luận mới nhất của khách hàng trong các phiên livestream được chọn
            var sql = $"SELECT * FROM tbBinhLuan WHERE IdLanLivestream IN ({listIdLanLivestream}) AND IdKhachHang = {idKhachHang} AND IdDonHang IS NOT NULL ORDER BY BinhLuanLuc DESC LIMIT 1";
            var danhSachBinhLuan = _database.Query<clsBinhLuan>(sql);

            // The SQL already requires `IdDonHang` not null, so this check mainly covers the
            // no-row case.
            if (danhSachBinhLuan.Count == 0 || !danhSachBinhLuan[0].IdDonHang.HasValue)
            {
                return null;
            }

            // Lấy thông tin đơn hàng từ bình luận
            var idDonHang = danhSachBinhLuan[0].IdDonHang.Value;
            // Looked up with FirstOrDefault rather than Get, so a missing order gives null instead
            // of an exception.
            return _database.Table<clsDonHang>().Where(x => x.id == idDonHang).FirstOrDefault();
        }
        public clsDonHang LayDonHang(int id)
        {
            try
            {
                return _database.Get<clsDonHang>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Đơn Hàng với id = " + id.ToString());
                return null;
            }
        }


        /// <summary>
        /// All parameters are optional filters. A null or empty argument adds no condition, so
        /// calling it with none returns every order, newest first.
        /// </summary>
        public List<clsViewDonHang> TimKiemDonHang(
            string tuKhoa = "",
            int? idTrangThai = null,
            DateTime? tuNgay = null,
            DateTime? denNgay = null,
            int? idKhachHang = null,
            int? idDonViGiaoHang = null,
            int? idTaiKhoanDayDon = null,
            bool? daDay = null)
        {
            var sql = @"
SELECT 
    dh.*, 
    kh.TenKhachHang, 
    kh.SoDienThoai AS SoDienThoaiKhachHang, 
    kh.DiaChi AS DiaChiKhachHang,
    tt.TenTrangThaiDonHang,
    tt.MauDaiDien AS MauTrangThaiDonHang,
    dvgh.TenRutGon AS TenDonViGiaoHang,
    tkdd.Ten AS TenTaiKhoanDayDon,
    (SELECT CASE WHEN dh.MaVanDon IS NOT NULL AND dh.DayDonLuc IS NOT NULL THEN 1 ELSE 0 END) AS DaDay,
    
    /* Tính CongTien - Tổng thành tiền của tất cả chi tiết đơn hàng */
    (SELECT IFNULL(SUM(
        ctdh.SoLuong * ctdh.DonGia * (1 - ctdh.ChietKhauPhanTram / 100) - ctdh.ChietKhauTien
    ), 0) FROM tbChiTietDonHang ctdh WHERE ctdh.idDonHang = dh.id) AS CongTien,
    
    /* Tính TongTangGiam - Tổng các khoản tăng giảm */
    (SELECT IFNULL(SUM(
        CASE 
            WHEN tg.isCongTien = 1 THEN cttg.SoTien 
            ELSE -cttg.SoTien 
        END
    ), 0)
    FROM tbChiTietTangGiamDonHang cttg 
    JOIN tbTangGiamDonHang tg ON cttg.idTangGiamDonHang = tg.id
    WHERE cttg.idDonHang = dh.id) AS TongTangGiam,
    
    /* Tính TongTien = CongTien * (1 - ChietKhauPhanTram/100) - GiamTien + TongTangGiam */
    (
        (SELECT IFNULL(SUM(
            ctdh.SoLuong * ctdh.DonGia * (1 - ctdh.ChietKhauPhanTram / 100) - ctdh.ChietKhauTien
        ), 0) FROM tbChiTietDonHang ctdh WHERE ctdh.idDonHang = dh.id) * (1 - dh.ChietKhauPhanTram / 100) - dh.GiamTien
        +
        (SELECT IFNULL(SUM(
            CASE 
                WHEN tg.isCongTien = 1 THEN cttg.SoTien 
                ELSE -cttg.SoTien 
            END
        ), 0)
        FROM tbChiTietTangGiamDonHang cttg 
        JOIN tbTangGiamDonHang tg ON cttg.idTangGiamDonHang = tg.id
        WHERE cttg.idDonHang = dh.id)
    ) AS TongTien,
    
    /* Thêm đếm số chi tiết đơn hàng */
    (SELECT COUNT(*) FROM tbChiTietDonHang ctdh WHERE ctdh.idDonHang = dh.id) AS SoChiTietDonHang,
    
    /* Thêm tổng số lượng sản phẩm */
    (SELECT IFNULL(SUM(ctdh.SoLuong), 0) FROM tbChiTietDonHang ctdh WHERE ctdh.idDonHang = dh.id) AS TongSoLuong
    
FROM 
    tbDonHang dh
LEFT JOIN 
    tbKhachHang kh ON dh.idKhachHang = kh.id
LEFT JOIN 
    tbTrangThaiDonHang tt ON dh.idTrangThaiDonHang = tt.id
LEFT JOIN 
    tbDonViGiaoHang dvgh ON dh.idDonViGiaoHang = dvgh.id
LEFT JOIN 
    tbTaiKhoanDayDon tkdd ON dh.idTaiKhoanDayDon = tkdd.id
WHERE 
    1=1";

            // Values are added in the same order as the ? placeholders are appended below, since
            // binding is positional.
            var parameters = new List<object>();

            // One %keyword% value is added six times, once per LIKE placeholder. SQLite LIKE
            // ignores case only for ASCII letters, and any % or _ in the keyword act as wildcards.
            if (!string.IsNullOrEmpty(tuKhoa))
            {
                sql += @" AND (
kh.TenKhachHang LIKE ? OR 
kh.SoDienThoai LIKE ? OR
dh.SoDonHang LIKE ? OR
dh.MaVanDon LIKE ? OR
dh.MaDonHangLienKet LIKE ? OR
dh.GhiChu LIKE ?)";
                var tuKhoaParam = $"%{tuKhoa}%";
                parameters.Add(tuKhoaParam);
                parameters.Add(tuKhoaParam);
                parameters.Add(tuKhoaParam);
                parameters.Add(tuKhoaParam);
                parameters.Add(tuKhoaParam);
                parameters.Add(tuKhoaParam);
            }

            if (idTrangThai.HasValue)
            {
                sql += " AND dh.idTrangThaiDonHang = ?";
                parameters.Add(idTrangThai.Value);
            }

            if (tuNgay.HasValue)
            {
                sql += " AND dh.NgayTao >= ?";
                // `NgayTao` is stored as ticks, so the bound is passed as Ticks. `denNgay` is
                // inclusive: a value at midnight leaves out later times on that day.
                parameters.Add(tuNgay.Value.Ticks);
            }

            if (denNgay.HasValue)
            {
                sql += " AND dh.NgayTao <= ?";
                parameters.Add(denNgay.Value.Ticks);
            }

            if (idKhachHang.HasValue)
            {
                sql += " AND dh.idKhachHang = ?";
                parameters.Add(idKhachHang.Value);
            }

            if (idDonViGiaoHang.HasValue)
            {
                sql += " AND dh.idDonViGiaoHang = ?";
                parameters.Add(idDonViGiaoHang.Value);
            }

            if (idTaiKhoanDayDon.HasValue)
            {
                sql += " AND dh.idTaiKhoanDayDon = ?";
                parameters.Add(idTaiKhoanDayDon.Value);
            }

            // When true, the order needs a non-empty `MaVanDon` and a `DayDonLuc`. When false, the
            // condition is the exact logical complement, so the two settings split all orders
            // between them.
            if (daDay.HasValue)
            {
                if (daDay.Value)
                {
                    sql += " AND dh.MaVanDon IS NOT NULL AND dh.MaVanDon <> '' AND dh.DayDonLuc IS NOT NULL";
                }
                else
                {
                    sql += " AND (dh.MaVanDon IS NULL OR dh.MaVanDon = '' OR dh.DayDonLuc IS NULL)";
                }
            }

            sql += " ORDER BY dh.NgayTao DESC";

            // The parameter list is converted to an array and bound positionally. Columns map to
            // `clsViewDonHang` properties by name.
            return _database.Query<clsViewDonHang>(sql, parameters.ToArray());
        }

        public clsViewDonHang LayChiTietDonHang(int id)
        {
            // Same projection and totals as `TimKiemDonHang`, limited to one order id.
            var sql = @"
SELECT 
    dh.*, 
    kh.TenKhachHang, 
    kh.SoDienThoai AS SoDienThoaiKhachHang, 
    kh.DiaChi AS DiaChiKhachHang,
    tt.TenTrangThaiDonHang,
    tt.MauDaiDien AS MauTrangThaiDonHang,
    dvgh.TenRutGon AS TenDonViGiaoHang,
    tkdd.Ten AS TenTaiKhoanDayDon,
    (SELECT CASE WHEN dh.MaVanDon IS NOT NULL AND dh.DayDonLuc IS NOT NULL THEN 1 ELSE 0 END) AS DaDay,
    
    /* Tính CongTien - Tổng thành tiền của tất cả chi tiết đơn hàng */
    (SELECT IFNULL(SUM(
        ctdh.SoLuong * ctdh.DonGia * (1 - ctdh.ChietKhauPhanTram / 100) - ctdh.ChietKhauTien
    ), 0) FROM tbChiTietDonHang ctdh WHERE ctdh.idDonHang = dh.id) AS CongTien,
    
    /* Tính TongTangGiam - Tổng các khoản tăng giảm */
    (SELECT IFNULL(SUM(
        CASE 
            WHEN tg.isCongTien = 1 THEN cttg.SoTien 
            ELSE -cttg.SoTien 
        END
    ), 0)
    FROM tbChiTietTangGiamDonHang cttg 
    JOIN tbTangGiamDonHang tg ON cttg.idTangGiamDonHang = tg.id
    WHERE cttg.idDonHang = dh.id) AS TongTangGiam,
    
    /* Tính TongTien = CongTien * (1 - ChietKhauPhanTram/100) - GiamTien + TongTangGiam */
    (
        (SELECT IFNULL(SUM(
            ctdh.SoLuong * ctdh.DonGia * (1 - ctdh.ChietKhauPhanTram / 100) - ctdh.ChietKhauTien
        ), 0) FROM tbChiTietDonHang ctdh WHERE ctdh.idDonHang = dh.id) * (1 - dh.ChietKhauPhanTram / 100) - dh.GiamTien
        +
        (SELECT IFNULL(SUM(
            CASE 
                WHEN tg.isCongTien = 1 THEN cttg.SoTien 
                ELSE -cttg.SoTien 
            END
        ), 0)
        FROM tbChiTietTangGiamDonHang cttg 
        JOIN tbTangGiamDonHang tg ON cttg.idTangGiamDonHang = tg.id
        WHERE cttg.idDonHang = dh.id)
    ) AS TongTien,
   /* Thêm đếm số chi tiết đơn hàng */
    (SELECT COUNT(*) FROM tbChiTietDonHang ctdh WHERE ctdh.idDonHang = dh.id) AS SoChiTietDonHang,
    
    /* Thêm tổng số lượng sản phẩm */
    (SELECT IFNULL(SUM(ctdh.SoLuong), 0) FROM tbChiTietDonHang ctdh WHERE ctdh.idDonHang = dh.id) AS TongSoLuong    
    
FROM 
    tbDonHang dh
LEFT JOIN 
    tbKhachHang kh ON dh.idKhachHang = kh.id
LEFT JOIN 
    tbTrangThaiDonHang tt ON dh.idTrangThaiDonHang = tt.id
LEFT JOIN 
    tbDonViGiaoHang dvgh ON dh.idDonViGiaoHang = dvgh.id
LEFT JOIN 
    tbTaiKhoanDayDon tkdd ON dh.idTaiKhoanDayDon = tkdd.id
WHERE 
    dh.id = ?";

            // Returns null when no order has this id.
            return _database.Query<clsViewDonHang>(sql, id).FirstOrDefault();
        }

        /// <summary>
        /// Fills `NgayTao` and `GhiDuLieuLuc` with the current time when they hold
        /// default(DateTime). It assigns `SoDonHang` when that is 0, inserts, and returns the id
        /// that Insert wrote back. Any failure returns 0, which callers can use as the failure
        /// signal.
        /// </summary>
        public int ThemDonHang(clsDonHang donHang)
        {
            try
            {
                // Set creation date and time if not already set
                if (donHang.NgayTao == default)
                {
                    donHang.NgayTao = DateTime.Now;
                }

                if (donHang.GhiDuLieuLuc == default)
                {
                    donHang.GhiDuLieuLuc = DateTime.Now;
                }

                // Set order number if not already set
                if (donHang.SoDonHang == 0)
                {
                    // The number comes from today's sequence in `LaySoDonHangMoiNhat`, even when
                    // `NgayTao` was preset to another date.
                    donHang.SoDonHang = LaySoDonHangMoiNhat();
                }

                _database.Insert(donHang);
                return donHang.id;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public bool CapNhatDonHang(clsDonHang donHang)
        {
            try
            {
                // Stamps `LanSuaCuoi` on the passed object before writing, so the caller's
                // instance also carries the new time.
                donHang.LanSuaCuoi = DateTime.Now;
                _database.Update(donHang);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool XoaDonHang(int id)
        {
            try
            {
                // Only the `tbDonHang` row is removed. Line items, adjustments and
                // `tbBinhLuan.IdDonHang` links stay; `GoDonHangRaKhoiBinhLuan` clears the links.
                _database.Delete<clsDonHang>(id);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the customer flagged `MacDinh`. If none exists it creates one, first finding or
        /// creating a default customer type for it. Repeat calls return the same row once it
        /// exists.
        /// </summary>
        public clsKhachHang LayHoacTaoKhachHangMacDinh()
        {
            // First try to get the default customer
            var khachHangMacDinh = _database.Table<clsKhachHang>().Where(x => x.MacDinh).FirstOrDefault();
            if (khachHangMacDinh != null)
                return khachHangMacDinh;

            // If no default customer exists, create one
            // First, find or create a default customer type
            var loaiKhachHangMacDinh = _database.Table<clsLoaiKhachHang>().Where(x => x.MacDinh).FirstOrDefault();

            // The new type's `Mau` is LightGray written by ToArgbHex(false), a hex string without
            // an alpha component.
            if (loaiKhachHangMacDinh == null)
            {
                // Create a default customer type if none exists
                loaiKhachHangMacDinh = new clsLoaiKhachHang
                {
                    TenLoai = "Loại mặc định",
                    MacDinh = true,
                    Mau = Colors.LightGray.ToArgbHex(false),
                };
                // Insert fills `loaiKhachHangMacDinh.id`, which the new customer's
                // `IdLoaiKhachHang` needs on the next step.
                _database.Insert(loaiKhachHangMacDinh);
            }

            // Create a default customer
            var khachHang = new clsKhachHang
            {
                TenKhachHang = "Khách lẻ",
                MacDinh = true,
                NgayTao = DateTime.Now,
                IdLoaiKhachHang = loaiKhachHangMacDinh.id
            };
            _database.Insert(khachHang);

            // The returned object carries the id that Insert assigned.
            return khachHang;
        }

        // Logistics Methods
        public bool CapNhatThongTinDayDon(int id, string maVanDon, string maDonHangLienKet)
        {
            // Stores the tracking code and linked code and sets `DayDonLuc` and `LanSuaCuoi` to
            // now. A `DayDonLuc` together with a non-empty `MaVanDon` is what the daDay filter in
            // `TimKiemDonHang` tests. Returns false for a missing order or any error.
            try
            {
                var donHang = LayDonHang(id);
                if (donHang == null)
                    return false;

                donHang.MaVanDon = maVanDon;
                donHang.MaDonHangLienKet = maDonHangLienKet;
                donHang.DayDonLuc = DateTime.Now;
                donHang.LanSuaCuoi = DateTime.Now;
                _database.Update(donHang);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        // View Mat Hang methods
        public List<clsViewMatHang> LayDanhSachViewMatHang()
        {
            // Copies each product into a view object and fills the names with one query for its
            // type and one for its label. N products therefore cost up to 2N+1 queries.
            var result = new List<clsViewMatHang>();
            var matHangs = _database.Table<clsMatHang>().ToList();

            foreach (var matHang in matHangs)
            {
                var viewMatHang = new clsViewMatHang
                {
                    id = matHang.id,
                    MaMatHang = matHang.MaMatHang,
                    TenMatHang = matHang.TenMatHang,
                    DonVi = matHang.DonVi,
                    QuyCach = matHang.QuyCach,
                    AnhDaiDien = matHang.AnhDaiDien,
                    GiaBanSi = matHang.GiaBanSi,
                    GiaBanLe = matHang.GiaBanLe,
                    GiaNhap = matHang.GiaNhap,
                    TonKho = matHang.TonKho,
                    GhiChu = matHang.GhiChu,
                    isNgungKinhDoanh = matHang.IsNgungKinhDoanh,
                    NgayTao = matHang.NgayTao,
                    idLoaiMatHang = matHang.IdLoaiMatHang,
                    GiamGia = matHang.GiamGia,
                    MaVach = matHang.MaVach,
                    LanBanCuoi = matHang.LanBanCuoi,
                    idNhanMatHang = matHang.IdNhanMatHang,
                    tMatHang = matHang
                };

                // Get category name
                var loaiMatHang = _database.Table<clsLoaiMatHang>().FirstOrDefault(x => x.id == matHang.IdLoaiMatHang);
                // A product whose type row is missing keeps `TenLoaiMatHang` at its default.
                if (loaiMatHang != null)
                {
                    viewMatHang.TenLoaiMatHang = loaiMatHang.TenLoai;
                }

                // Get tag details if applicable
                if (matHang.IdNhanMatHang.HasValue)
                {
                    var nhanMatHang = _database.Table<clsNhanMatHang>().FirstOrDefault(x => x.id == matHang.IdNhanMatHang.Value);
                    if (nhanMatHang != null)
                    {
                        viewMatHang.TenNhanMatHang = nhanMatHang.TenNhan;
                        viewMatHang.MauNhanMatHang = nhanMatHang.Mau;
                    }
                }

                result.Add(viewMatHang);
            }

            return result;
        }
        // Mat Hang methods
        public List<clsMatHang> TimKiemMatHang(string tuKhoaKhongDau, int soLuong = 10)
        {
            // Compares the keyword with the lowercased `MaMatHangKhongDau` and
            // `TenMatHangKhongDau`, and with `MaVach` as stored. It returns up to `soLuong`
            // matches with no ORDER BY.
            return _database
                .Table<clsMatHang>()
                .Where(m => m.MaMatHangKhongDau.ToLower().Contains(tuKhoaKhongDau) || m.TenMatHangKhongDau.ToLower().Contains(tuKhoaKhongDau) || (m.MaVach != null && m.MaVach.Contains(tuKhoaKhongDau)))
                .Take(soLuong)
                .ToList();
        }

        public List<clsMatHang> LayNhungMatHangBanGanDay(int soLuong = 10)
        {
            // In SQLite NULL sorts lowest, so with DESC order products never sold (`LanBanCuoi`
            // null) come last.
            return _database
                .Table<clsMatHang>()
                .OrderByDescending(x => x.LanBanCuoi)
                .Take(soLuong)
                .ToList();
        }

        public clsMatHang LayMatHang(int id)
        {
            try
            {
                return _database.Get<clsMatHang>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Mặt Hàng với id = " + id.ToString());
                return null;
            }
        }
        public clsMatHang LayMatHangDauTien()
        {
            // Returns the product with the smallest id, or null when the table is empty.
            return _database.Table<clsMatHang>().OrderBy(x => x.id).FirstOrDefault();
        }

        public bool ThemHoacSuaMatHang(clsMatHang matHang)
        {
            if (matHang == null)
                return false;

            try
            {
                // A positive id updates and anything else inserts. Errors are reported as false.
                if (matHang.id > 0)
                    _database.Update(matHang);
                else
                    _database.Insert(matHang);
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool XoaMatHang(int id)
        {
            try
            {
                _database.Delete<clsMatHang>(id);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool KiemTraMaMatHangTonTai(string maMatHang)
        {
            // True when any product already has exactly this `MaMatHang`.
            return _database.Table<clsMatHang>().Any(x => x.MaMatHang == maMatHang);
        }

        public List<clsMatHang> LayDanhSachMatHangTheoLoai(int idLoai)
        {
            // Products of one type sorted by name. The label version below works the same way.
            return _database.Table<clsMatHang>().Where(x => x.IdLoaiMatHang == idLoai).OrderBy(x => x.TenMatHang).ToList();
        }

        public List<clsMatHang> LayDanhSachMatHangTheoNhan(int idNhan)
        {
            return _database.Table<clsMatHang>().Where(x => x.IdNhanMatHang == idNhan).OrderBy(x => x.TenMatHang).ToList();
        }

        public List<clsMatHang> TimKiemMatHang(string tuKhoa)
        {
            // A null or empty keyword returns every product sorted by name.
            if (string.IsNullOrEmpty(tuKhoa))
                return _database.Table<clsMatHang>().OrderBy(x => x.TenMatHang).ToList();

            // The keyword is lowercased here and all three columns are lowercased in the query, so
            // the search ignores case on both sides.
            string tuKhoaThuong = tuKhoa.ToLower();
            return _database.Table<clsMatHang>()
                .Where(x => x.TenMatHangKhongDau.ToLower().Contains(tuKhoaThuong) || x.MaMatHangKhongDau.ToLower().Contains(tuKhoaThuong) || (x.MaVach != null && x.MaVach.ToLower().Contains(tuKhoaThuong)))
                .OrderBy(x => x.TenMatHang)
                .ToList();
        }

        /// <summary>
        /// Adds `soLuongThayDoi` to `TonKho`, treating null stock as a start from that amount. A
        /// negative change also stamps `LanBanCuoi`. The product is then saved. Example: `TonKho`
        /// 10 with -3 gives 7 and updates `LanBanCuoi`. A missing product does nothing.
        /// </summary>
        public void CapNhatTonKho(int idMatHang, float soLuongThayDoi)
        {
            var matHang = LayMatHang(idMatHang);
            if (matHang != null)
            {
                if (matHang.TonKho != null)
                {
                    matHang.TonKho += soLuongThayDoi;
                }
                else
                {
                    matHang.TonKho = soLuongThayDoi;
                }
                if (soLuongThayDoi < 0f)
                {
                    matHang.LanBanCuoi = DateTime.Now;
                }
                // Saved through `ThemHoacSuaMatHang`, whose false result on error is not checked
                // here.
                ThemHoacSuaMatHang(matHang);
            }
        }

        // Phương thức Load Nhãn Mặt Hàng
        public List<clsNhanMatHang> LayDanhSachNhanMatHang()
        {
            // Product labels newest id first.
            return _database.Table<clsNhanMatHang>().OrderByDescending(x => x.id).ToList();
        }

        // Lấy một nhãn mặt hàng theo ID
        public clsNhanMatHang LayNhanMatHang(int id)
        {
            try
            {
                return _database.Get<clsNhanMatHang>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Nhãn Mặt Hàng với id = " + id.ToString());
                return null;
            }
        }

        // Thêm hoặc cập nhật nhãn mặt hàng
        public bool ThemHoacSuaNhanMatHang(clsNhanMatHang NhanMatHang)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (NhanMatHang == null)
            {
                return false;
            }
            if (NhanMatHang.id > 0)
            {

                _database.Update(NhanMatHang);
            }
            else
            {
                _database.Insert(NhanMatHang);
            }
            return true;
        }

        // Xóa Nhãn Mặt Hàng theo ID
        public Task<bool> XoaNhanMatHang(int id)
        {
            _database.Delete<clsNhanMatHang>(id);
            return Task.FromResult(true);
        }

        // Phương thức Load Loại Mặt Hàng
        public List<clsLoaiMatHang> LayDanhSachLoaiMatHang()
        {
            // Sorted by `TenLoai`. Each type then gets `SoLuongMatHang` from one count query per
            // type.
            var danhSach = _database.Table<clsLoaiMatHang>().OrderBy(x => x.TenLoai).ToList();
            foreach (var loai in danhSach)
            {
                loai.SoLuongMatHang = DemSoMatHangTheoLoai(loai.id);
            }
            return danhSach;
        }

        // Lấy một loại mặt hàng theo ID
        public clsLoaiMatHang LayLoaiMatHang(int id)
        {
            // Same null-on-missing rule as the other getters, with `SoLuongMatHang` filled only
            // when a row was found.
            clsLoaiMatHang loaiMatHang;
            try
            {
                loaiMatHang = _database.Get<clsLoaiMatHang>(id);
            }
            catch
            {
                App.GhiLog("Không tìm thấy Loại Mặt Hàng với id = " + id.ToString());
                loaiMatHang = null;
            }

            if (loaiMatHang != null)
            {
                loaiMatHang.SoLuongMatHang = DemSoMatHangTheoLoai(loaiMatHang.id);
            }

            return loaiMatHang;
        }
        public clsLoaiMatHang LayLoaiMatHangDauTien()
        {
            // Returns the product type with the smallest id, or null when there is none.
            return _database.Table<clsLoaiMatHang>().OrderBy(x => x.id).FirstOrDefault();
        }

        // Thêm hoặc cập nhật loại mặt hàng
        public bool ThemHoacSuaLoaiMatHang(clsLoaiMatHang loaiMatHang)
        {
            // Kiểm tra dữ liệu hợp lệ, tránh ghi đè dữ liệu với giá trị rỗng
            if (loaiMatHang == null)
            {
                return false;
            }
            if (loaiMatHang.id > 0)
            {

                _database.Update(loaiMatHang);
            }
            else
            {
                _database.Insert(loaiMatHang);
            }
            return true;
        }

        // Xóa Loại Mặt Hàng theo ID
        public Task<bool> XoaLoaiMatHang(int id)
        {
            // Products of this type keep their `IdLoaiMatHang`. `DemSoMatHangTheoLoai` shows how
            // many still reference it.
            _database.Delete<clsLoaiMatHang>(id);
            return Task.FromResult(true);
        }

        // Helper method to count products by category
        private int DemSoMatHangTheoLoai(int idLoai)
        {
            // Count is translated to SQL COUNT, so no product rows are loaded.
            return _database.Table<clsMatHang>().Count(x => x.IdLoaiMatHang == idLoai);
        }

        // Chi Tiết Đơn Hàng methods
        public List<clsChiTietDonHang> LayDanhSachChiTietDonHang(int idDonHang)
        {
            // Line items of one order, newest `NgayTao` first.
            return _database.Table<clsChiTietDonHang>()
                .Where(x => x.IdDonHang == idDonHang)
                .OrderByDescending(x => x.NgayTao)
                .ToList();
        }

        public bool ThemChiTietDonHang(clsChiTietDonHang chiTietDonHang)
        {
            try
            {
                // Insert only. Stock is not adjusted here, and errors come back as false.
                _database.Insert(chiTietDonHang);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool CapNhatChiTietDonHang(clsChiTietDonHang chiTietDonHang)
        {
            try
            {
                // Update errors come back as false. A row id with no match is not written but
                // still returns true.
                _database.Update(chiTietDonHang);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool XoaChiTietDonHang(int id)
        {
            try
            {
                // Get throws for a missing id, and the catch reports that as false.
                var chiTiet = _database.Get<clsChiTietDonHang>(id);
                if (chiTiet != null)
                {
                    // Cập nhật tồn kho trước khi xóa
                    CapNhatTonKho(chiTiet.IdMatHang, chiTiet.SoLuong);
                    // The line's `SoLuong` has already been added back to the product's stock, so
                    // this delete follows the stock restore.
                    _database.Delete<clsChiTietDonHang>(id);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds up the `ThanhTien` of the order's line items in memory, giving 0 for an order
        /// without items. The SQL views compute `CongTien` directly from the columns instead.
        /// </summary>
        public float TinhTongTienDonHang(int idDonHang)
        {
            var chiTiets = LayDanhSachChiTietDonHang(idDonHang);
            float tongTien = 0;
            foreach (var chiTiet in chiTiets)
            {
                tongTien += chiTiet.ThanhTien;
            }
            return tongTien;
        }

        // Chi Tiết Tăng Giảm Đơn Hàng methods
        public List<clsChiTietTangGiamDonHang> LayDanhSachChiTietTangGiamDonHang(int idDonHang)
        {
            // Adjustment rows of one order in `ThuTu` order.
            return _database.Table<clsChiTietTangGiamDonHang>()
                .Where(x => x.IdDonHang == idDonHang)
                .OrderBy(x => x.ThuTu)
                .ToList();
        }

        /// <summary>
        /// Returns the highest `ThuTu` among the order's adjustments, or 0 when there are none. An
        /// order with no rows and one whose top `ThuTu` is 0 give the same result.
        /// </summary>
        public int LayThuTuCuoiChiTietTangGiamDonHang(int idDonHang)
        {

            var list = _database.Table<clsChiTietTangGiamDonHang>()
                .Where(x => x.IdDonHang == idDonHang)
            .OrderByDescending(x => x.ThuTu)
            .FirstOrDefault();
            if (list == null)
            {
                return 0;
            }
            return list.ThuTu;
        }

        public bool ThemChiTietTangGiamDonHang(clsChiTietTangGiamDonHang chiTietTangGiam)
        {
            try
            {
                // Insert errors are caught and reported as false.
                _database.Insert(chiTietTangGiam);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool CapNhatChiTietTangGiamDonHang(clsChiTietTangGiamDonHang chiTietTangGiam)
        {
            try
            {
                _database.Update(chiTietTangGiam);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool XoaChiTietTangGiamDonHang(int id)
        {
            try
            {
                // Delete errors come back as false. A missing id is not an error.
                _database.Delete<clsChiTietTangGiamDonHang>(id);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads each adjustment's type row one at a time. Types with `IsCongTien` add `SoTien` and
        /// the others subtract it. Rows whose type is missing are skipped, just as the inner JOIN
        /// in the SQL `TongTangGiam` drops them. Example: +30000 and -5000 give 25000.
        /// </summary>
        public float TinhTongGiaTriTangGiamDonHang(int idDonHang)
        {
            var chiTietTangGiams = LayDanhSachChiTietTangGiamDonHang(idDonHang);
            float tongGiaTri = 0;
            foreach (var chiTiet in chiTietTangGiams)
            {
                var tangGiam = LayTangGiamDonHang(chiTiet.IdTangGiamDonHang);
                if (tangGiam != null)
                {
                    // Nếu là tăng tiền thì cộng vào, nếu là giảm tiền thì trừ đi
                    if (tangGiam.IsCongTien)
                        tongGiaTri += chiTiet.SoTien;
                    else
                        tongGiaTri -= chiTiet.SoTien;
                }
            }
            return tongGiaTri;
        }

        public List<clsTenMatHang> LayDanhSachTenMatHang()
        {
            // All name rows, with no ORDER BY.
            return _database.Table<clsTenMatHang>().ToList();
        }

        public clsTenMatHang LayTenMatHang(int id)
        {
            // Returns null when no row has this id.
            return _database.Table<clsTenMatHang>().FirstOrDefault(x => x.id == id);
        }

        public int ThemHoacSuaTenMatHang(clsTenMatHang tenMatHang)
        {
            // Any non-zero id updates, unlike the > 0 test elsewhere. The result is the row count
            // from Update or Insert, 1 when a row was written. A null argument throws.
            if (tenMatHang.id != 0)
            {
                return _database.Update(tenMatHang);
            }
            else
            {
                return _database.Insert(tenMatHang);
            }
        }

        public bool XoaTenMatHang(int id)
        {
            try
            {
                _database.Delete<clsTenMatHang>(id);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public  clsTenMatHang LayTenMatHangDauTien()
		{
			// Returns the row with the smallest id, or null when the table is empty.
			return _database.Table<clsTenMatHang>().OrderBy(x => x.id).FirstOrDefault();
		 }
        public void CapNhatThongTinBanHang( int idTenMatHang)
        {
            // Increments `SoLanBan` by one and stamps `LanBanCuoi` on the matching row. Nothing
            // happens when no row has this id.
            var tenMatHang = _database.Table<clsTenMatHang>().FirstOrDefault(x => x.id == idTenMatHang);
            if (tenMatHang != null)
            {
                tenMatHang.SoLanBan += 1;
                tenMatHang.LanBanCuoi = DateTime.Now;
                _database.Update(tenMatHang);
            }
        }
        public List<clsTenMatHang> TimKiemTenMatHang(string keyWord, int soLuong = 10)
        {
            // The keyword is lowercased but the column is compared as stored. Results come back
            // most-sold first, capped at `soLuong`. A null keyword throws at ToLower.
            var keyWordLower = keyWord.ToLower();
            return _database.Table<clsTenMatHang>()
                .Where(x => x.TenMatHangKhongDau.Contains(keyWordLower))
                .OrderByDescending(x => x.SoLanBan)
                    .Take(soLuong)
                    .ToList();
        }
        internal void ThuGonDungLuong()
        {
            // VACUUM rebuilds the database file to release unused pages. SQLite refuses to run it
            // while a transaction is open on the connection.
            _database.Execute("VACUUM;");
        }

        public int GoNhanKhoiTatCaKhachHang(int idNhan)
        {
            // Nulls `IdNhanKhachHang` on every customer with this label and returns how many rows
            // changed. `XoaNhanKhachHang` calls this before deleting the label row.
            return _database.Execute("UPDATE tbKhachHang SET IdNhanKhachHang = NULL WHERE IdNhanKhachHang = ?", idNhan);
        }
    }
}
