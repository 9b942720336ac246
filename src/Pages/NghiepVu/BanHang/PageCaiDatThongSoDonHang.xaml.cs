/*
 * Lets the user edit the shop name, two shop info lines, the slip title, two reminder notes and an
 * item-code printing flag, all stored in Preferences. Values load with defaults when the page is
 * built, and each text edit is copied into the preview labels. Saving writes every value back,
 * sets App.CoInKemMaMatHang and closes the page. Cancelling closes it without writing anything.
 */
namespace FacebookLivePrinter.Pages.NghiepVu.BanHang;

public partial class PageCaiDatThongSoDonHang : ContentPage
{
    /// <summary>
    /// Maps preference keys to the Entry whose text is saved under each key. The second reminder
    /// note and the checkbox are not in it and are saved separately in btnLuu_Clicked.
    /// </summary>
    private readonly Dictionary<string, Entry> settingsEntries;

    public PageCaiDatThongSoDonHang()
    {
        InitializeComponent();

        // Khởi tạo Dictionary ánh xạ các cặp key-value
        settingsEntries = new Dictionary<string, Entry>
        {
            { "TenShop", txtTenShop },
            { "ThongTinShop1", txtThongTinShop1 },
            { "ThongTinShop2", txtThongTinShop2 },
            { "TenPhieu", txtTenPhieu },
            { "GhiChuNhacNho1", txtGhiChuNhacNho1 },
        };

        // Loading runs before the handlers are attached, so setting Text here does not trigger
        // UpdatePreview. That is why LoadSettings calls it once itself.
        LoadSettings();
        SetupTextChangedEvents();
    }

    private void LoadSettings()
    {
        // Load settings cho Entry/Editor
        txtTenShop.Text = Preferences.Get("TenShop", "TÊN CỬA HÀNG CỦA BẠN");
        txtThongTinShop1.Text = Preferences.Get("ThongTinShop1", "Địa chỉ");
        txtThongTinShop2.Text = Preferences.Get("ThongTinShop2", "Thông tin liên hệ");
        txtTenPhieu.Text = Preferences.Get("TenPhieu", "ĐƠN HÀNG");
        txtGhiChuNhacNho1.Text = Preferences.Get("GhiChuNhacNho1", "Kiểm tra hàng trước khi nhận");
        txtGhiChuNhacNho2.Text = Preferences.Get("GhiChuNhacNho2", "Cảm ơn quý khách đã mua hàng");
        chkCoInMaMatHang.IsChecked = Preferences.Get("CoInKemMaMatHang", false);

        // Tự động update preview sau khi load
        UpdatePreview();
    }

    private void SetupTextChangedEvents()
    {
        // Mọi ô nhập đều cập nhật preview khi thay đổi
        txtTenShop.TextChanged += (s, e) => UpdatePreview();
        txtThongTinShop1.TextChanged += (s, e) => UpdatePreview();
        txtThongTinShop2.TextChanged += (s, e) => UpdatePreview();
        txtTenPhieu.TextChanged += (s, e) => UpdatePreview();
        txtGhiChuNhacNho1.TextChanged += (s, e) => UpdatePreview();
        txtGhiChuNhacNho2.TextChanged += (s, e) => UpdatePreview();
    }

    /// <summary>
    /// Copies each field's current text into its preview label. The item-code checkbox has no
    /// preview.
    /// </summary>
    private void UpdatePreview()
    {
        lblPreviewTenShop.Text = txtTenShop.Text;
        lblPreviewThongTinShop1.Text = txtThongTinShop1.Text;
        lblPreviewThongTinShop2.Text = txtThongTinShop2.Text;
        lblPreviewTenPhieu.Text = txtTenPhieu.Text;
        lblPreviewGhiChuNhacNho1.Text = txtGhiChuNhacNho1.Text;
        lblPreviewGhiChuNhacNho2.Text = txtGhiChuNhacNho2.Text;
    }

    private async void btnLuu_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Tự động lưu tất cả entry từ dictionary
            foreach (var kvp in settingsEntries)
            {
                // These keys match the ones read in LoadSettings, so saved values reappear the
                // next time the page opens.
                Preferences.Set(kvp.Key, kvp.Value.Text);
            }

            // Lưu các setting đặc biệt
            Preferences.Set("CoInKemMaMatHang", chkCoInMaMatHang.IsChecked);
            Preferences.Set("GhiChuNhacNho2", txtGhiChuNhacNho2.Text);

            // Cập nhật trực tiếp biến static
            App.CoInKemMaMatHang = chkCoInMaMatHang.IsChecked;

            await DisplayAlertAsync("Thành công", "Đã lưu thiết lập thông tin đơn hàng", "OK");
            // The page closes only after every write succeeds. If an exception occurs, the page
            // stays open with its edits.
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Lỗi", $"Không thể lưu thiết lập: {ex.Message}", "OK");
        }
    }

    private async void btnHuy_Clicked(object sender, EventArgs e)
    {
        bool answer = await DisplayAlertAsync("Xác nhận", "Bạn có chắc muốn hủy các thay đổi?", "Có", "Không");
        if (answer)
        {
            // Nothing is written here, so unsaved edits are dropped and the stored values stay as
            // they were.
            await Navigation.PopAsync();
        }
    }
}
