/*
 * Finishes a password reset for the email given by the caller. The code and the password pair are
 * checked locally first, then posted as JSON with the app language. On success a translated
 * message goes into a shared field and the shell navigates two levels back; on failure the
 * server's message is shown.
 */
using FacebookLivePrinter.Models;
using Newtonsoft.Json;

namespace FacebookLivePrinter.Pages.TaiKhoan;

public partial class PageDatMatKhauMoi : ContentPage
{
    string Email { get; set; }

    public PageDatMatKhauMoi(string email)
    {
        Email = email;
        InitializeComponent();
    }

    private async void btnDatlai_Clicked(object sender, EventArgs e)
    {
        // Each failed check shows a message and returns before any request is sent.
        if (string.IsNullOrEmpty(txtMaXacNhan.Text))
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapMaXacNhan", "");
            return;
        }
        if (string.IsNullOrEmpty(txtMatKhau.Text))
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapMatKhau", "");
            return;
        }

        if (txtMatKhau.Text != txtNhacLaiMatKhau.Text)
        {
            await mdlGlobals.ThongBaoOK(this, "HaiMatKhauKhongKhop", "");
            return;
        }

        // Trimming happens only here, so passwords that differ only by surrounding spaces already
        // failed the comparison above.
        string _Parameter = JsonConvert.SerializeObject(new clsDatMatKhauMoi
        {
            MatKhauMoi = txtMatKhau.Text.Trim(),
            NgonNgu = App.NgonNgu,
            MaXacNhan = txtMaXacNhan.Text.Trim(),
            Email = Email
        });

        clsKetQua _KetQua = await mdlGlobals.ThucHienRequest(null, "DatMatKhauMoiMobile", _Parameter, "POST", false);
        if (_KetQua.ThanhCong)
        {
            // The message is stored rather than shown, so a later page can display it after
            // "../.." removes this page.
            mdlGlobals.ThongBaoPageDangNhap = mdlGlobals.DaNgonNgu["DoiMatKhauThanhCong"].ToString();
            await Shell.Current.GoToAsync("../..");
        }
        else
        {
            await mdlGlobals.ThongBao(this, _KetQua.ThongBao, "OK");
        }
    }
}
