/*
 * Lets the user edit an existing item category. The constructor fills both entry fields and a
 * count label from the given object. The save handler validates the input, then writes the change
 * through App.dt and refreshes the entry in App.lstLoaiMatHang. It then raises SuaLoaiMatHang and
 * pops the page.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.LoaiMatHang
{
    public partial class PageSuaLoaiMatHang : ContentPage
    {
        clsLoaiMatHang LoaiMatHang { get; set; }

        public event EventHandler<clsLoaiMatHang> SuaLoaiMatHang;
        public PageSuaLoaiMatHang(clsLoaiMatHang loaiMatHang)
        {
            InitializeComponent();
            LoaiMatHang = loaiMatHang;

            txtMaLoai.Text = LoaiMatHang.MaLoai;
            txtTenLoai.Text = LoaiMatHang.TenLoai;
            lblSoLuongMatHang.Text = $"Loại mặt hàng này có {LoaiMatHang.SoLuongMatHang} mặt hàng";
        }

        async void btnSua_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtMaLoai.Text))
            {
                await Toast.Make("Vui lòng nhập mã loại mặt hàng!", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
                return;
            }        
            if (string.IsNullOrEmpty(txtTenLoai.Text))
            {
                await Toast.Make("Vui lòng nhập tên loại mặt hàng!", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
                return;
            }
            // Uniqueness is checked trimmed and case-insensitively, skipping the record being
            // edited by id, so saving unchanged values passes; for example, code " ab " clashes
            // with another record's "AB".
            if (App.dt.LayDanhSachLoaiMatHang().Any(x => x.MaLoai.Trim().Equals(txtMaLoai.Text.Trim(), StringComparison.OrdinalIgnoreCase) && x.id != LoaiMatHang.id))
            {
                await Toast.Make("Mã loại mặt hàng đã tồn tại!", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
                return;
            }
            if (App.dt.LayDanhSachLoaiMatHang().Any(x => x.TenLoai.Trim().Equals(txtTenLoai.Text.Trim(), StringComparison.OrdinalIgnoreCase) && x.id != LoaiMatHang.id))
            {
                await Toast.Make("Tên loại mặt hàng đã tồn tại!", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
                return;
            }

            // The object is changed in place only after every check passes, so a rejected save
            // leaves it as it was.
            LoaiMatHang.MaLoai = txtMaLoai.Text.Trim();
            LoaiMatHang.TenLoai = txtTenLoai.Text.Trim();

            App.dt.ThemHoacSuaLoaiMatHang(LoaiMatHang);
            // IndexOf returns -1 when the object is not found in the shared list, and the list is
            // then left unchanged.
            int index = App.lstLoaiMatHang.IndexOf(LoaiMatHang);
            if (index >= 0)
            {
                App.lstLoaiMatHang[index] = LoaiMatHang;
            }

            // Subscribers receive the already-updated object, and having no subscriber is
            // harmless.
            SuaLoaiMatHang?.Invoke(this, LoaiMatHang);

            
            await Toast.Make("Đã cập nhật loại mặt hàng thành công!", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            await Navigation.PopAsync();
        }
    }
}
