/*
 * Manages customer types on a page whose list shows the shared App.lstLoaiKhachHang collection.
 * Adding and editing happen on separate pages, and deleting happens here after a check and a
 * confirmation. Context-menu items reuse the button handlers by selecting their row first. capNhat
 * recounts the collection into the count label after each change.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.LoaiKhachHang;

namespace FacebookLivePrinter.Pages;

public partial class PageQuanLyLoaiKhachHang : ContentPage
{
    public PageQuanLyLoaiKhachHang()
    {
        InitializeComponent();
        lwLoaiKhachHang.ItemsSource = App.lstLoaiKhachHang;
        capNhat();
    }

    private void capNhat()
    {
        // The "n0" format adds group separators and no decimals, following the current culture, so
        // 1234 shows as 1,234 under en-US.
        lblSoLuong.Text = App.lstLoaiKhachHang.Count.ToString("n0");
    }

    private async void btnThem_Click(object sender, EventArgs e)
    {
        PageThemLoaiKhachHang t = new PageThemLoaiKhachHang();
        // This handler only recounts and scrolls to the first row; it never adds the new item to
        // the list itself.
        t.ThemLoaiKhachHang += (sndr, LoaiKhachHang) =>
        {
            capNhat();
            lwLoaiKhachHang.ScrollTo(0, position: ScrollToPosition.MakeVisible);
        };
        await Navigation.PushAsync(t);
    }
    private async void btnSua_Click(object sender, EventArgs e)
    {
        if (lwLoaiKhachHang.SelectedItem != null)
        {
            await Navigation.PushAsync(new ThemSuaXoa.LoaiKhachHang.PageSuaLoaiKhachHang((clsLoaiKhachHang)lwLoaiKhachHang.SelectedItem));
        }
        else 
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanSua");
        }
    }
    private async void btnXoa_Click(object sender, EventArgs e)
    {
        if (lwLoaiKhachHang.SelectedItem != null)
        {
            clsLoaiKhachHang LoaiKhachHang = (clsLoaiKhachHang)lwLoaiKhachHang.SelectedItem;
            // Deletion is refused while any customer still belongs to the type; the count fills
            // the placeholder of the localized message.
            int nKhachHangTrongLoai = App.dt.DemKhachHangTheoLoai(LoaiKhachHang.id);
            if (nKhachHangTrongLoai > 0)
            {
                await DisplayAlert(mdlGlobals.DaNgonNgu["ThongBao"].ToString(), string.Format(mdlGlobals.DaNgonNgu["KhongTheXoaLoaiConKhachHang"].ToString(), nKhachHangTrongLoai), "OK");
            }
            else 
            {
                if (await mdlGlobals.ThongBaoCauHoi(this, mdlGlobals.DaNgonNgu["XoaDoiTuongHaiCham"].ToString() + LoaiKhachHang.TenLoai + ". " + mdlGlobals.DaNgonNgu["DuLieuLienQuanBiXoaTheo"].ToString()))
                {
                    // Storage is deleted before the in-memory list, so if that call throws, the
                    // item stays listed.
                    await App.dt.XoaLoaiKhachHang(LoaiKhachHang.id);
                    App.lstLoaiKhachHang.Remove(LoaiKhachHang);
                    lblDangChon.Text = "...";
                    capNhat();
                }
            }           
        }
        else
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongChonDoiTuongCanXoa");
        }
    }
    
    

    private void mnSua_Clicked(object sender, EventArgs e)
    {
        var ngu = (MenuItem)sender;
        var NgonNgu = (clsLoaiKhachHang)ngu.BindingContext;
        lwLoaiKhachHang.SelectedItem = NgonNgu;
        // Null sender and args do no harm because btnSua_Click reads only the list's SelectedItem.
        btnSua_Click(null, null);
    }

    private void mnXoa_Clicked(object sender, EventArgs e)
    {
        var ngu = (MenuItem)sender;
        var NgonNgu = (clsLoaiKhachHang)ngu.BindingContext;
        lwLoaiKhachHang.SelectedItem = NgonNgu;
        btnXoa_Click(null, null);
    }

    private void lwLoaiKhachHang_Selected(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection != null)
        {
            btnXoa.IsEnabled = true;
            btnSua.IsEnabled = true;
            if (e.CurrentSelection.Count > 0)
            {
                clsLoaiKhachHang LoaiKhachHang = (clsLoaiKhachHang)e.CurrentSelection[0];
                lblDangChon.Text = LoaiKhachHang.TenLoai;
            }
        }
        else 
        {
            btnXoa.IsEnabled = false;
            btnSua.IsEnabled = false;
            lblDangChon.Text = "...";
        }
    }

    private void refMain_Refreshing(object sender, EventArgs e)
    {
        // Pull-to-refresh only recounts the shared list without reloading from App.dt, then clears
        // IsRefreshing at once to stop the spinner.
        lblSoLuong.Text = App.lstLoaiKhachHang.Count.ToString("n0");
        refMain.IsRefreshing = false;
    }
}
