/*
 * Edits one livestream record. The constructor fills the controls from the record, and the
 * open-link button launches the typed URL. The save button writes the fields back onto the same
 * record object, derives the post ID from the link and passes the record to
 * App.dt.ThemHoacSuaLanLivestream. It then awaits the optional callback and pops the page.
 */
using FacebookLivePrinter.Models;
using System.Linq;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.LanLivestream;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PageSuaLanLivestream : ContentPage
{
    private Func<Task> _onSaved;

    private FacebookLivePrinter.Models.clsLanLivestream LanLivestream { get; set; }

    public PageSuaLanLivestream(FacebookLivePrinter.Models.clsLanLivestream lanLivestream, Func<Task> onSaved = null)
    {
        InitializeComponent();
        LanLivestream = lanLivestream;
        _onSaved = onSaved;
        capNhat();
    }

    private void capNhat()
    {
        lblSoLanLivestream.Text = $"#{LanLivestream.So}";
        pickerTaiKhoan.ItemsSource = App.lstTaiKhoan;
        // If no account id matches, FirstOrDefault yields null and the picker shows no selection.
        pickerTaiKhoan.SelectedItem = App.lstTaiKhoan.FirstOrDefault(x => x.id == LanLivestream.IdTaiKhoan);
        txtTen.Text = LanLivestream.Ten;
        txtLink.Text = LanLivestream.Link;
        // The post ID is display-only here; it is recomputed from the link on save.
        lblPostID.Text = LanLivestream.PostID;
        txtGhiChu.Text = LanLivestream.GhiChu;
    }

    private async void btnMoLink_Clicked(object sender, EventArgs e)
    {
        var url = txtLink.Text?.Trim();
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        try
        {
            await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri(url));
        }
        catch
        {
            // Catches both a malformed address thrown by new Uri and a failed launch.
            await DisplayAlertAsync("Lỗi", "Link không hợp lệ", "OK");
        }
    }

    private async void btnSua_Clicked(object sender, EventArgs e)
    {
        LanLivestream.Ten = txtTen.Text;
        LanLivestream.Link = txtLink.Text?.Trim();
        LanLivestream.PostID = await clsFacebookHelper.TrichPostIDAsync(LanLivestream.Link);
        LanLivestream.GhiChu = txtGhiChu.Text;
        // A SelectedIndex of -1 makes ElementAtOrDefault return null, so the record keeps its
        // previous account id.
        if (App.lstTaiKhoan.ElementAtOrDefault(pickerTaiKhoan.SelectedIndex) is clsTaiKhoan taiKhoan)
        {
            LanLivestream.IdTaiKhoan = taiKhoan.id;
        }

        App.dt.ThemHoacSuaLanLivestream(LanLivestream);
        // The callback is awaited before popping, so the caller sees the saved record.
        if (_onSaved != null)
        {
            await _onSaved();
        }

        await Navigation.PopAsync();
    }
}
