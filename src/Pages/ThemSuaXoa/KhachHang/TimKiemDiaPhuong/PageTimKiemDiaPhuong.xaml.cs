/*
 * Lets the user find a ward by typing, then hands the chosen ward and an address string to
 * TimKiemXong subscribers and closes the page. The constructor loads the ward, district and
 * province lists, builds id lookups and initials caches, and sets up a 200 ms timer. Each text
 * change restarts the timer, and its tick runs TimKiem. TimKiem picks one of three modes from the
 * first letter: "Z" matches a substring of unaccented names, "J" matches accented names, and any
 * other input is matched as words against name initials.
 */
using System.Collections.ObjectModel;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.KhachHang.TimKiemDiaPhuong;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PageTimKiemDiaPhuong : ContentPage
{
    /// <summary>
    /// Subscribers receive the selected ward and the address text built in
    /// CollectionView_SelectionChanged.
    /// </summary>
    public delegate void TimKiemXongEventHandler(clsPhuongXa PhuongXa, string DiaChiCuThe);
    public event TimKiemXongEventHandler? TimKiemXong;

    /// <summary>
    /// Bound to collectionView once in the constructor, so TimKiem refills this same instance
    /// instead of replacing it.
    /// </summary>
    private ObservableCollection<clsPhuongXa> searchResults;
    private List<clsPhuongXa> phuongXaList;
    private List<clsQuanHuyen> quanHuyenList;
    private List<clsTinhThanh> tinhThanhList;
    /// <summary>
    /// Debounce timer that fires once per pause in typing.
    /// </summary>
    private IDispatcherTimer trmTimKiemCham;

    // Cache cho tìm kiếm nhanh
    private Dictionary<int, string> phuongXaInitials;
    /// <summary>
    /// Initials per id, computed once by GetInitials so the initials mode does not rebuild them on
    /// every keystroke.
    /// </summary>
    private Dictionary<int, string> quanHuyenInitials;
    private Dictionary<int, string> tinhThanhInitials;

    // Lookup dictionaries cho tìm kiếm lúc gõ phím
    private Dictionary<int, clsQuanHuyen> quanHuyenIndex;
    /// <summary>
    /// Lets each search walk from ward to district to province by id without scanning the lists.
    /// </summary>
    private Dictionary<int, clsTinhThanh> tinhThanhIndex;

    public PageTimKiemDiaPhuong(string _DiaChiCuThe)
    {
        InitializeComponent();
        searchResults = [];
        collectionView.ItemsSource = searchResults;
        // Must run before any search, because TimKiem reads every list and dictionary this fills.
        LoadDataAndCreateIndexes();
        swNoi.IsToggled = App.LuonNoiDiaPhuong;
        entryDiaChiChiTiet.Text = _DiaChiCuThe;
        // A dispatcher timer ticks on the UI thread, so TimKiem can update searchResults directly.
        trmTimKiemCham = Application.Current.Dispatcher.CreateTimer();
        trmTimKiemCham.Interval = TimeSpan.FromMilliseconds(200);
        trmTimKiemCham.Tick += (s, e) => trmTimKiemCham_Tick();
    }

    private void LoadDataAndCreateIndexes()
    {
        // Load data
        phuongXaList = App.dt.LayDanhSachPhuongXa();
        quanHuyenList = App.dt.LayDanhSachQuanHuyen();
        tinhThanhList = App.dt.LayDanhSachTinhThanh();

        // Tạo lookup index
        quanHuyenIndex = quanHuyenList.ToDictionary(qh => qh.id);
        tinhThanhIndex = tinhThanhList.ToDictionary(tt => tt.id);

        // Tạo cache
        phuongXaInitials = phuongXaList.ToDictionary(
            px => px.id,
            px => GetInitials(px.TenNganGon)
        );

        quanHuyenInitials = quanHuyenList.ToDictionary(
            qh => qh.id,
            qh => GetInitials(qh.TenNganGon)
        );

        tinhThanhInitials = tinhThanhList.ToDictionary(
            tt => tt.id,
            tt => GetInitials(tt.TenNganGon)
        );
    }

    private void trmTimKiemCham_Tick()
    {
        // Stopping here makes each Start produce a single tick.
        trmTimKiemCham.Stop();
        TimKiem(entrySearch.Text);
    }

    private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(e.NewTextValue))
        {
            // Stop then Start resets the 200 ms countdown, so the search runs only after typing
            // pauses for 200 ms.
            trmTimKiemCham.Stop();
            trmTimKiemCham.Start();
            btnXoaTimKiem.IsVisible = true;
        }
        else
        {
            searchResults.Clear();
            btnXoaTimKiem.IsVisible = false;
        }
    }

    private void TimKiem(string searchText)
    {
        if (string.IsNullOrWhiteSpace(searchText))
        {
            searchResults.Clear();
            return;
        }

        var resultsTemp = new List<clsPhuongXa>();

        // Example: "Zben nghe" gives keyword "BEN NGHE", searched inside "ward district province"
        // built from unaccented names. A bare "Z" gives an empty keyword, which every name
        // contains, so the first 20 wards are returned.
        if (searchText.StartsWith("Z", StringComparison.OrdinalIgnoreCase))
        {
            string keyword = searchText.Substring(1).Trim().ToUpper();

            foreach (var px in phuongXaList)
            {
                // Wards whose district or province id is missing from the indexes are skipped.
                if (!quanHuyenIndex.TryGetValue(px.IdQuanHuyen, out var qh)) continue;
                if (!tinhThanhIndex.TryGetValue(qh.IdTinhThanh, out var tt)) continue;

                var fullText = $"{px.TenNganGonKhongDau} {qh.TenNganGonKhongDau} {tt.TenNganGonKhongDau}".ToUpper();

                if (fullText.Contains(keyword))
                {
                    resultsTemp.Add(px);
                    // Results are capped at 20 and follow the order of phuongXaList.
                    if (resultsTemp.Count >= 20) break;
                }
            }
        }
        else if (searchText.StartsWith("J", StringComparison.OrdinalIgnoreCase))
        {
            string keyword = searchText.Substring(1).Trim().ToUpper();

            foreach (var px in phuongXaList)
            {
                if (!quanHuyenIndex.TryGetValue(px.IdQuanHuyen, out var qh)) continue;
                if (!tinhThanhIndex.TryGetValue(qh.IdTinhThanh, out var tt)) continue;

                var fullText = $"{px.TenNganGon} {qh.TenNganGon} {tt.TenNganGon}".ToUpper();

                if (fullText.Contains(keyword))
                {
                    resultsTemp.Add(px);
                    if (resultsTemp.Count >= 20) break;
                }
            }
        }
        else
        {
            // Needs at least two words, one for the ward initials and one for the district
            // initials. A third word, if present, must equal the province initials, and any later
            // words are ignored.
            var words = searchText.ToUpper().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2)
            {
                searchResults.Clear();
                return;
            }

            foreach (var px in phuongXaList)
            {
                if (!quanHuyenIndex.TryGetValue(px.IdQuanHuyen, out var qh)) continue;
                if (!tinhThanhIndex.TryGetValue(qh.IdTinhThanh, out var tt)) continue;

                var initialPhuong = phuongXaInitials[px.id];
                var initialQuan = quanHuyenInitials[qh.id];
                var initialTinh = tinhThanhInitials[tt.id];

                // Each word must equal the whole initials string exactly, so "BN" matches a ward
                // whose initials are "BN" but not one whose initials are "BNA".
                if (words[0] == initialPhuong &&
                    (words.Length < 2 || words[1] == initialQuan) &&
                    (words.Length < 3 || words[2] == initialTinh))
                {
                    resultsTemp.Add(px);
                    if (resultsTemp.Count >= 20) break;
                }
            }
        }

        // The page list is replaced only after the scan finishes, so it never shows a partial set
        // of results.
        searchResults.Clear();
        foreach (var item in resultsTemp)
        {
            searchResults.Add(item);
        }
    }

    private string GetInitials(string text)
    {
        // An empty name gives "", which can never equal a search word because the split drops
        // empty entries.
        if (string.IsNullOrEmpty(text)) return "";
        var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Uppercases the first character of each word and maps "Đ" to "D" so users can type a
        // plain D. For example, "Bến Nghé" gives "BN".
        return string.Join("", words.Select(w => w[0].ToString().ToUpper())).Replace("Đ", "D");
    }

    private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Xử lý CollectionView SelectionChanged
        if (e.CurrentSelection.FirstOrDefault() is clsPhuongXa selectedPhuongXa)
        {
            // Lấy địa chỉ chi tiết từ entryDiaChiChiTiet
            var diaChiChiTiet = entryDiaChiChiTiet.Text?.Trim() ?? "";

            // Nếu swNoi được bật, nối địa chỉ đầy đủ
            if (swNoi.IsToggled)
            {

                // With no detail text the result is just the ward's full name; otherwise it
                // becomes "detail, full name".
                if (string.IsNullOrEmpty(diaChiChiTiet))
                {
                    // Nếu địa chỉ chi tiết trống, chỉ dùng địa chỉ từ phường xã
                    diaChiChiTiet = selectedPhuongXa.TenDayDu;
                }
                else
                {
                    // Nối địa chỉ chi tiết với địa chỉ phường xã
                    diaChiChiTiet = $"{diaChiChiTiet}, {selectedPhuongXa.TenDayDu}";
                }
            }

            // Gọi sự kiện với phường xã đã chọn và địa chỉ đầy đủ
            TimKiemXong?.Invoke(selectedPhuongXa, diaChiChiTiet);
            // The null selection fails the type check at the top of this handler, so the re-entry
            // it triggers does nothing.
            collectionView.SelectedItem = null; // Xóa lựa chọn

            // The switch state is saved only when it changed, and the constructor reads it back as
            // the next default.
            if (App.LuonNoiDiaPhuong != swNoi.IsToggled)
            {
                App.LuonNoiDiaPhuong = swNoi.IsToggled;
                Preferences.Set("LuonNoiDiaPhuong", App.LuonNoiDiaPhuong);
            }

            Navigation.PopAsync();
        }
    }

    private void mnHuongDanTimKiemDiaPhuong_Clicked(object sender, EventArgs e)
    {
        // Opens the help page for this search.
        mdlGlobals.MoLink("https://help.example/huong-dan/chon-nhanh-dia-chi-tren-ung-dung-mobile-t1842.html");
    }

    private void btnXoaTimKiem_Clicked(object sender, EventArgs e)
    {
        // Setting empty text raises TextChanged, which clears the results and hides this button.
        entrySearch.Text = "";
        entrySearch.Unfocus();
    }
}
