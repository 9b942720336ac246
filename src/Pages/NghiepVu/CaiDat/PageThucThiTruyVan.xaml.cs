/*
 * Runs hand-typed SQL against the app's SQLite file at ServiceDatabase.dbPath and shows the
 * outcome as text in editorResult. The constructor opens a second connection to that file, shows
 * the file name and size, and loads the saved-query list from Preferences. OnExecuteClicked sends
 * the trimmed query down one of three paths based on its leading keyword: SELECT steps a raw
 * prepared statement and draws a padded text table, write and schema statements go through
 * Execute, and VACUUM asks ServiceDatabase to compact the file. Each path writes its own error
 * text and rethrows, so the caller can show the alert. Saving a query puts it at the front of the
 * list, and the template picker appends the saved list after its built-in samples.
 */
using FacebookLivePrinter.Services;
using System.Text;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace FacebookLivePrinter.Pages.NghiepVu.CaiDat;

public partial class PageThucThiTruyVan : ContentPage
{
    /// <summary>
    /// Used only for VACUUM, through ThuGonDungLuong.
    /// </summary>
    private readonly ServiceDatabase _db;
    /// <summary>
    /// Opened once in the constructor and used for SELECT and non-query statements; in sqlite-net
    /// the second argument is storeDateTimeAsTicks.
    /// </summary>
    private SQLite.SQLiteConnection _connection;
    /// <summary>
    /// Newest first; saving caps it at 20 entries, but a list loaded from Preferences is used as
    /// stored.
    /// </summary>
    private List<string> _savedQueries;

    public PageThucThiTruyVan()
    {
        InitializeComponent();
        _db = new ServiceDatabase();
        _connection = new SQLite.SQLiteConnection(ServiceDatabase.dbPath, true);
        _savedQueries = new List<string>();

        // Must come after InitializeComponent, because both loaders write to labels and fields
        // defined in XAML.
        LoadDatabaseInfo();
        LoadSavedQueries();
    }

    private void LoadDatabaseInfo()
    {
        try
        {
            var fileInfo = new FileInfo(ServiceDatabase.dbPath);
            // If the file is missing, the labels keep their XAML text.
            if (fileInfo.Exists)
            {
                // Bytes to mebibytes, e.g. 5,242,880 bytes gives 5.00.
                var sizeInMB = (fileInfo.Length / (1024.0 * 1024.0));
                lblDbInfo.Text = $"💾{fileInfo.Name}";
                lblDbSize.Text = $"📏{sizeInMB:F2} MB";
            }
        }
        catch (Exception ex)
        {
            // The alert is started without await because this method is synchronous and is called
            // from the constructor.
            DisplayAlertAsync("Lỗi", $"Không thể load thông tin database: {ex.Message}", "OK");
        }
    }

    private void LoadSavedQueries()
    {
        try
        {
            // Load from Preferences
            var savedJson = Preferences.Get("SavedQueries", "");
            if (!string.IsNullOrEmpty(savedJson))
            {
                // A stored "null" deserializes to null and falls back to an empty list; malformed
                // JSON throws and is reset in the catch.
                _savedQueries = JsonSerializer.Deserialize<List<string>>(savedJson) ?? new List<string>();
            }
        }
        catch
        {
            _savedQueries = new List<string>();
        }
    }

    private void SaveQueriesToPreferences()
    {
        try
        {
            var json = JsonSerializer.Serialize(_savedQueries);
            Preferences.Set("SavedQueries", json);
        }
        catch (Exception ex)
        {
            DisplayAlertAsync("Lỗi", $"Không thể lưu query: {ex.Message}", "OK");
        }
    }

    private async void OnExecuteClicked(object sender, EventArgs e)
    {
        // Trimming stops leading whitespace from hiding the keyword checked below.
        var query = editorQuery.Text?.Trim();

        if (string.IsNullOrEmpty(query))
        {
            await DisplayAlertAsync("⚠️ Cảnh báo", "Vui lòng nhập câu truy vấn SQL!", "OK");
            return;
        }

        try
        {
            editorResult.Text = "⏳ Đang thực thi truy vấn...";
            // Yields so the "executing" text can render before the synchronous database work
            // starts.
            await Task.Delay(100); // Cho UI update

            // Determine query type
            var queryType = query.ToUpper().Trim();

            if (queryType.StartsWith("SELECT"))
            {
                ExecuteSelectQuery(query);
            }
            else if (queryType.StartsWith("INSERT") || queryType.StartsWith("UPDATE") ||
                     queryType.StartsWith("DELETE") || queryType.StartsWith("CREATE") ||
                     queryType.StartsWith("DROP") || queryType.StartsWith("ALTER"))
            {
                await ExecuteNonQuery(query);
            }
            else if (queryType.StartsWith("VACUUM"))
            {
                await ExecuteVacuum();
            }
            else
            {
                await DisplayAlertAsync("⚠️ Cảnh báo",
                    "Câu truy vấn không được hỗ trợ hoặc không hợp lệ.\n\n" +
                    "Các lệnh được hỗ trợ: SELECT, INSERT, UPDATE, DELETE, CREATE, DROP, ALTER, VACUUM",
                    "OK");
            }

            // Runs after every branch that returns normally, including the warning and a cancelled
            // confirmation.
            LoadDatabaseInfo(); // Refresh info after query
        }
        catch (Exception ex)
        {
            // The helpers rethrow after writing their own error text, so this replaces it with the
            // message and stack trace.
            editorResult.Text = $"❌ LỖI:\n{ex.Message}\n\nStackTrace:\n{ex.StackTrace}";
            await DisplayAlertAsync("❌ Lỗi", $"Không thể thực thi truy vấn:\n{ex.Message}", "OK");
        }
    }

    private void ExecuteSelectQuery(string query)
    {
        try
        {
            var cmd = _connection.CreateCommand(query);
            // Column names are read from the prepared statement, so the header is known even when
            // no rows come back.
            var statement = SQLite.SQLite3.Prepare2(_connection.Handle, query);

            // Get column names
            var columnCount = SQLite.SQLite3.ColumnCount(statement);
            var columns = new List<string>();
            for (var i = 0; i < columnCount; i++)
            {
                columns.Add(SQLite.SQLite3.ColumnName16(statement, i));
            }

            // Execute and get data
            var rows = new List<List<string>>();
            // Stepping stops at the first result that is not Row.
            while (SQLite.SQLite3.Step(statement) == SQLite.SQLite3.Result.Row)
            {
                var row = new List<string>();
                for (var i = 0; i < columnCount; i++)
                {
                    // Each cell's type is read separately because SQLite stores types per value,
                    // not per column.
                    var type = SQLite.SQLite3.ColumnType(statement, i);
                    string value;

                    switch (type)
                    {
                        case SQLite.SQLite3.ColType.Null:
                            value = "NULL";
                            break;
                        case SQLite.SQLite3.ColType.Integer:
                            var intValue = SQLite.SQLite3.ColumnInt64(statement, i);
                            value = intValue.ToString();
                            break;
                        case SQLite.SQLite3.ColType.Float:
                            var doubleValue = SQLite.SQLite3.ColumnDouble(statement, i);
                            // Floats are shown with two decimals, e.g. 3.14159 becomes "3.14".
                            value = doubleValue.ToString("F2");
                            break;
                        case SQLite.SQLite3.ColType.Text:
                            value = SQLite.SQLite3.ColumnString(statement, i);
                            break;
                        case SQLite.SQLite3.ColType.Blob:
                            value = "[BLOB]";
                            break;
                        default:
                            value = SQLite.SQLite3.ColumnString(statement, i);
                            break;
                    }

                    // Turns a null string from the reader into the same "NULL" text used for SQL
                    // NULL.
                    row.Add(value ?? "NULL");
                }
                rows.Add(row);
            }

            // Releases the statement before formatting; the rows are already copied into strings.
            SQLite.SQLite3.Finalize(statement);

            // Format results
            if (rows.Count == 0)
            {
                editorResult.Text = "ℹ️ Không có dữ liệu\n\nQuery đã thực thi thành công nhưng không trả về kết quả.";
                lblResultHeader.Text = "📊 Kết Quả (0 dòng)";
                return;
            }

            var sb = new StringBuilder();
            sb.AppendLine($"✅ Truy vấn thành công! Tìm thấy {rows.Count} dòng\n");
            sb.AppendLine("═══════════════════════════════════════════════════════════\n");

            // Calculate column widths
            var widths = new List<int>();
            for (var i = 0; i < columns.Count; i++)
            {
                // Width is the longest of the header and all cells, capped at 30: a 3-char header
                // over a 45-char value gives 30.
                var maxWidth = columns[i].Length;
                foreach (var row in rows)
                {
                    if (row[i].Length > maxWidth)
                        maxWidth = row[i].Length;
                }
                widths.Add(Math.Min(maxWidth, 30)); // Max 30 chars per column
            }

            // Header
            for (var i = 0; i < columns.Count; i++)
            {
                sb.Append(columns[i].PadRight(widths[i]));
                if (i < columns.Count - 1) sb.Append(" | ");
            }
            sb.AppendLine();

            // Separator
            sb.AppendLine(new string('─', widths.Sum() + (columns.Count - 1) * 3));

            // Data rows
            var rowNum = 1;
            foreach (var row in rows)
            {
                // Row numbers are padded to four places, e.g. "[  12] ".
                sb.Append($"[{rowNum.ToString().PadLeft(4)}] ");
                for (var i = 0; i < row.Count; i++)
                {
                    var value = row[i];
                    // Cuts to width minus 3 and adds "...", so the text fills the width exactly: a
                    // 45-char value at width 30 becomes 27 chars + "...".
                    if (value.Length > widths[i])
                        value = value.Substring(0, widths[i] - 3) + "...";

                    sb.Append(value.PadRight(widths[i]));
                    if (i < row.Count - 1) sb.Append(" | ");
                }
                sb.AppendLine();
                rowNum++;
            }

            sb.AppendLine("\n═══════════════════════════════════════════════════════════");
            sb.AppendLine($"📊 Tổng số dòng: {rows.Count}");
            sb.AppendLine($"📊 Số cột: {columns.Count}");

            editorResult.Text = sb.ToString();
            lblResultHeader.Text = $"📊 Kết Quả ({rows.Count} dòng, {columns.Count} cột)";
        }
        catch (Exception ex)
        {
            editorResult.Text = $"❌ LỖI THỰC THI SELECT:\n\n{ex.Message}\n\n{ex.StackTrace}";
            // Rethrows so OnExecuteClicked shows the error alert.
            throw;
        }
    }

    private async Task ExecuteNonQuery(string query)
    {
        try
        {
            // Nguy hiểm: DELETE, DROP, ALTER
            var queryType = query.ToUpper().Trim();

            // Only DELETE, DROP and ALTER ask for confirmation; INSERT, UPDATE and CREATE run at
            // once.
            if (queryType.StartsWith("DELETE") || queryType.StartsWith("DROP") || queryType.StartsWith("ALTER"))
            {
                var confirm = await DisplayAlertAsync("⚠️ Xác nhận",
                    $"Bạn có chắc muốn thực thi câu lệnh này?\n\n{query}\n\nThao tác này có thể không thể hoàn tác!",
                    "Thực thi", "Hủy");

                // Cancelling returns normally, so the caller still refreshes the database info.
                if (!confirm)
                {
                    editorResult.Text = "❌ Đã hủy thực thi";
                    return;
                }
            }

            // The count comes from sqlite-net's Execute on the page's own connection.
            var rowsAffected = _connection.Execute(query);

            var sb = new StringBuilder();
            sb.AppendLine("✅ THỰC THI THÀNH CÔNG!\n");
            sb.AppendLine("═══════════════════════════════════════════════════════════\n");
            sb.AppendLine($"📝 Câu lệnh: {query}\n");
            sb.AppendLine($"✨ Số dòng bị ảnh hưởng: {rowsAffected}\n");
            sb.AppendLine("═══════════════════════════════════════════════════════════");

            editorResult.Text = sb.ToString();
            lblResultHeader.Text = $"📊 Kết Quả ({rowsAffected} dòng bị ảnh hưởng)";

            await DisplayAlertAsync("✅ Thành công", $"Đã thực thi thành công!\nSố dòng bị ảnh hưởng: {rowsAffected}", "OK");
        }
        catch (Exception ex)
        {
            editorResult.Text = $"❌ LỖI THỰC THI:\n\n{ex.Message}\n\n{ex.StackTrace}";
            throw;
        }
    }

    private async Task ExecuteVacuum()
    {
        try
        {
            var fileInfo = new FileInfo(ServiceDatabase.dbPath);
            // A new FileInfo is created after the vacuum because FileInfo caches Length once it
            // has been read.
            var sizeBefore = (fileInfo.Length / (1024.0 * 1024.0));

            _db.ThuGonDungLuong();

            fileInfo = new FileInfo(ServiceDatabase.dbPath);
            var sizeAfter = (fileInfo.Length / (1024.0 * 1024.0));
            // E.g. 12.00 MB before and 9.00 MB after gives 3.00 MB saved, 25.0%.
            var saved = sizeBefore - sizeAfter;

            var sb = new StringBuilder();
            sb.AppendLine("✅ VACUUM THÀNH CÔNG!\n");
            sb.AppendLine("═══════════════════════════════════════════════════════════\n");
            sb.AppendLine($"📊 Kích thước trước: {sizeBefore:F2} MB");
            sb.AppendLine($"📊 Kích thước sau: {sizeAfter:F2} MB");
            sb.AppendLine($"💾 Đã tiết kiệm: {saved:F2} MB ({(saved / sizeBefore * 100):F1}%)\n");
            sb.AppendLine("═══════════════════════════════════════════════════════════");

            editorResult.Text = sb.ToString();
            lblResultHeader.Text = "📊 Kết Quả VACUUM";

            await DisplayAlertAsync("✅ Thành công",
                $"Đã thu gọn database thành công!\n\nTrước: {sizeBefore:F2} MB\nSau: {sizeAfter:F2} MB\nTiết kiệm: {saved:F2} MB",
                "OK");

            // When reached through OnExecuteClicked, the caller refreshes the info a second time.
            LoadDatabaseInfo();
        }
        catch (Exception ex)
        {
            editorResult.Text = $"❌ LỖI VACUUM:\n\n{ex.Message}\n\n{ex.StackTrace}";
            throw;
        }
    }

    private void OnClearClicked(object sender, EventArgs e)
    {
        // Clears both editors and puts the header back to its plain label.
        editorQuery.Text = string.Empty;
        editorResult.Text = string.Empty;
        lblResultHeader.Text = "📊 Kết Quả";
    }

    private async void OnCopyResultClicked(object sender, EventArgs e)
    {
        // Covers both an empty result and one that has never been set.
        if (string.IsNullOrEmpty(editorResult.Text))
        {
            await DisplayAlertAsync("⚠️ Cảnh báo", "Không có kết quả để copy!", "OK");
            return;
        }

        await Clipboard.SetTextAsync(editorResult.Text);
        await DisplayAlertAsync("✅ Thành công", "Đã copy kết quả vào clipboard!", "OK");
    }

    private async void OnSaveQueryClicked(object sender, EventArgs e)
    {
        var query = editorQuery.Text?.Trim();

        if (string.IsNullOrEmpty(query))
        {
            await DisplayAlertAsync("⚠️ Cảnh báo", "Vui lòng nhập câu truy vấn để lưu!", "OK");
            return;
        }

        // Matching is by exact trimmed text; a repeat keeps its old position and is not moved to
        // the front.
        if (!_savedQueries.Contains(query))
        {
            // Newest goes first, so Take(20) drops the oldest entries.
            _savedQueries.Insert(0, query);
            if (_savedQueries.Count > 20)
                _savedQueries = _savedQueries.Take(20).ToList();

            SaveQueriesToPreferences();
            await DisplayAlertAsync("✅ Thành công", "Đã lưu câu truy vấn!", "OK");
        }
        else
        {
            await DisplayAlertAsync("ℹ️ Thông báo", "Câu truy vấn này đã được lưu trước đó!", "OK");
        }
    }

    private async void OnTemplateClicked(object sender, EventArgs e)
    {
        // Entries starting with "--" are section headings and are ignored when chosen.
        var templates = new List<string>
        {
            "-- Query mẫu --",
            "SELECT * FROM tbKhachHang LIMIT 10",
            "SELECT * FROM tbDonHang ORDER BY NgayTao DESC LIMIT 10",
            "SELECT * FROM tbMatHang WHERE IsNgungKinhDoanh = 0",
            "SELECT COUNT(*) as TongSo FROM tbKhachHang",
            "SELECT * FROM sqlite_master WHERE type='table'",
            "PRAGMA table_info(tbKhachHang)",
            "-- Query đã lưu --"
        };

        // Add saved queries
        templates.AddRange(_savedQueries);

        // The cancel button returns its own text "Hủy", and dismissing the sheet returns null.
        var result = await DisplayActionSheetAsync("Chọn Query", "Hủy", null, templates.ToArray());

        // Ignores cancel, null and any heading; a saved query that starts with "--" is ignored
        // too.
        if (!string.IsNullOrEmpty(result) && result != "Hủy" && !result.StartsWith("--"))
        {
            editorQuery.Text = result;
        }
    }

    private async void OnVacuumClicked(object sender, EventArgs e)
    {
        var confirmResult = await DisplayAlertAsync("⚠️ Xác nhận",
            "Bạn có muốn thu gọn database?\n\n" +
            "Thao tác này sẽ:\n" +
            "• Xóa các trang trống\n" +
            "• Sắp xếp lại dữ liệu\n" +
            "• Giảm kích thước file\n\n" +
            "Database sẽ bị khóa trong quá trình thực hiện.",
            "Thực hiện",
            "Hủy");

        // Does nothing unless the user confirms.
        if (!confirmResult) return;

        try
        {
            // Errors are caught here, because ExecuteVacuum rethrows after writing its error text.
            await ExecuteVacuum();
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("❌ Lỗi", $"Không thể thực hiện VACUUM:\n{ex.Message}", "OK");
        }
    }
}
