/*
 * Registers a new account: the form fields are checked in order, and the first failure shows a
 * message and stops. The entries are then serialized to JSON and posted through
 * mdlGlobals.ThucHienRequest. On success the page raises CapNhatTenDangNhap with the entered name,
 * stores a message for the login page and pops itself; otherwise it shows the server's message.
 */
using System;
using FacebookLivePrinter.Models;
using Newtonsoft.Json;

namespace FacebookLivePrinter.Pages.TaiKhoan;

public partial class PageDangKy : ContentPage
{
    public delegate void CapNhatTenDangNhapEventHandler(object source, string TenDangNhap);

    public PageDangKy()
    {
        InitializeComponent();
    }

    public event CapNhatTenDangNhapEventHandler CapNhatTenDangNhap;

    /// <summary>
    /// Passes the name entry's untrimmed text, and does nothing when no handler is attached.
    /// </summary>
    protected virtual void OnCapNhatTenDangNhap()
    {
        if (CapNhatTenDangNhap != null)
            CapNhatTenDangNhap(this, txtTenDangNhap.Text);
    }

    private async void btnDangKy_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(txtTenDangNhap.Text))
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapTenDangNhap", "");
            return;
        }

        if (string.IsNullOrEmpty(txtEmail.Text))
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapEmail", "");
            return;
        }

        if (string.IsNullOrEmpty(txtMatKhau.Text))
        {
            await mdlGlobals.ThongBaoOK(this, "VuiLongNhapMatKhau", "");
            return;
        }

        // The comparison is exact and untrimmed, while the password sent below is trimmed.
        if (txtMatKhau.Text != txtNhacLaiMatKhau.Text)
        {
            await mdlGlobals.ThongBaoOK(this, "HaiMatKhauKhongKhop", "");
            return;
        }

        // Name, email and password are trimmed, but the display name and phone are sent as
        // entered.
        string dulieu = JsonConvert.SerializeObject(new clsDangKyThanhVienMobile
        {
            MaPhanMem = "com.nornetro.fbliveprinter",
            MatKhau = txtMatKhau.Text.Trim(),
            TenThat = txtTenHienThi.Text,
            TenDangNhap = txtTenDangNhap.Text.Trim(),
            Email = txtEmail.Text.Trim(),
            NgonNgu = App.NgonNgu,
            SoDienThoai = txtSoDienThoai.Text,
        });

        clsKetQua kq = await mdlGlobals.ThucHienRequest(null, "DangKyMobile", dulieu, "POST", false);

        if (kq.ThanhCong)
        {
            OnCapNhatTenDangNhap();
            mdlGlobals.ThongBaoPageDangNhap = mdlGlobals.DaNgonNgu["DangKyThanhCong"].ToString();

            await Navigation.PopAsync();
        }
        else
        {
            await mdlGlobals.ThongBao(this, kq.ThongBao, "OK");
        }
    }

    /// <summary>
    /// One flag drives both password entries, so they always switch masking together.
    /// </summary>
    private bool isPasswordVisible = false;

    private void btnTogglePassword_Clicked(object sender, EventArgs e)
    {
        isPasswordVisible = !isPasswordVisible;
        txtMatKhau.IsPassword = !isPasswordVisible;
        txtNhacLaiMatKhau.IsPassword = !isPasswordVisible; // đổi chung cho cả hai entry

        if (sender is Button btn)
            btn.Text = isPasswordVisible ? "●" : "☉";
    }

    private void btnDangKyTop_Clicked(object sender, EventArgs e)
    {
        // Reuses the main handler; the null arguments are never read there.
        btnDangKy_Clicked(null, null);
    }

    private void btnDangKyTrenWeb_Clicked(object sender, EventArgs e)
    {
        mdlGlobals.MoLink("https://nornetro.com/dang-ky");
    }
}
