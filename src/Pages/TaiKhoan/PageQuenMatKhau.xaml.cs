/*
 * Asks the server for a password-change confirmation code for the typed email. On success it opens
 * the new-password page with the trimmed email, then raises CapNhatTenDangNhap; otherwise it shows
 * the server's message.
 */
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.TaiKhoan;
using Newtonsoft.Json;

namespace FacebookLivePrinter.Pages.TaiKhoan;

public partial class PageQuenMatKhau : ContentPage
{
    public delegate void CapNhatTenDangNhapEventHandler(object source, string TenDangNhap);
    public event CapNhatTenDangNhapEventHandler CapNhatTenDangNhap;
    protected virtual void OnCapNhatTenDangNhap()
    {
        if (CapNhatTenDangNhap != null) CapNhatTenDangNhap(this, txtEmail.Text);
    }
    public PageQuenMatKhau()
    {
        InitializeComponent();
    }

    private async void btnGui_Clicked(object sender, EventArgs e)
    {
        // Only null or empty text stops here; whitespace-only text passes and is sent trimmed to
        // empty.
        if(string.IsNullOrEmpty(txtEmail.Text))
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapEmailDaDangKy", "");
            return;
        }    
        string Data = JsonConvert.SerializeObject(new clsYeuCauMaXacNhanDoiMatKhau(txtEmail.Text.Trim(), App.NgonNgu)); ;
        clsKetQua kq = await mdlGlobals.ThucHienRequest(null, "YeuCauMaXacNhanDoiMatKhau", Data, "POST", false);
        if (kq.ThanhCong)
        {
            PageDatMatKhauMoi frm = new PageDatMatKhauMoi(txtEmail.Text.Trim());
            await this.Navigation.PushAsync(frm);
            // Runs only after the push completes, and passes the untrimmed text, unlike the page
            // constructor.
            OnCapNhatTenDangNhap();
        }
        else
        {
            await mdlGlobals.ThongBao(this, kq.ThongBao, "OK");
        }
    }
}
