/*
 * A MAUI page collects a new customer's details, checks that a type and a name are set, saves the
 * record through App.dt and hands it to the opener through the ThemKhachHang event before popping
 * itself. The picker handlers keep the id fields in step with the current selections. Choosing a
 * province reloads the district list, and choosing a district reloads the ward list. Only the ward
 * id is written to the saved record.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.KhachHang;

public partial class PageThemKhachHang : ContentPage
{
    /// <summary>
    /// Raised once per successful save, carrying the same object that was passed to
    /// App.dt.ThemHoacSuaKhachHang.
    /// </summary>
    public EventHandler<clsKhachHang> ThemKhachHang;
    /// <summary>
    /// 0 means no customer type is chosen, and btnThem_Clicked refuses to save while it stays 0.
    /// </summary>
    int idLoaiKhachHang;
    int? idNhanKhachHang;
    int? idTinhThanh;
    int? idQuanHuyen;
	int? idPhuongXa;
    // Constructor
    public PageThemKhachHang()
	{
		InitializeComponent();

        // bind loại khách & set default
        pickerLoaiKhachHang.ItemsSource = App.lstLoaiKhachHang;
        // The first type flagged MacDinh is preselected. If none is flagged, idLoaiKhachHang stays
        // 0 and the user must pick one.
        var def = App.lstLoaiKhachHang.Where(x => x.MacDinh).FirstOrDefault();
        if (def != null)
        {
            pickerLoaiKhachHang.SelectedItem = def;
            idLoaiKhachHang = def.id;
        }

        // bind nhãn khách
        pickerNhanKhachHang.ItemsSource = App.lstNhanKhachHang;

        // bind số khách hàng
        lblSoKhachHang.Text = App.dt.SoKhachHangCuoi().ToString();

        // bind tỉnh thành
        pickerTinhThanh.ItemsSource = App.lstTinhThanh;

    }

    private async void btnThem_Clicked(object sender, EventArgs e)
    {
        // The checks run in order, type first and then name, so only the first failing one shows a
        // toast.
        if (idLoaiKhachHang == 0)
        {
            await Toast.Make(mdlGlobals.DaNgonNgu[nameof(NgonNgu.VuiLongChonLoaiKhachHang)].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            return;
        }
        // A null or empty name blocks saving. The name is trimmed only when it is stored below.
        if (string.IsNullOrEmpty(txtTenKhachHang.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu[nameof(NgonNgu.VuiLongNhapTenKhachHang)].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            return;
        }

        clsKhachHang khachHang = new clsKhachHang();
        khachHang.IdNhanKhachHang = idNhanKhachHang;
        khachHang.IdLoaiKhachHang = idLoaiKhachHang;
        khachHang.TenKhachHang = txtTenKhachHang.Text.Trim();
        khachHang.GhiChu = txtGhiChu.Text;
        khachHang.SoDienThoai = txtSoDienThoai.Text;
        khachHang.DiaChi = txtDiaChi.Text;
        // The number comes back from the label text set in the constructor, so
        // App.dt.SoKhachHangCuoi is not asked again at save time.
        khachHang.So = int.Parse( lblSoKhachHang.Text);
        khachHang.NgayTao = DateTime.Now;
        // The province and district ids only drive the next picker's list, so the ward id is the
        // only location saved.
        khachHang.IdPhuongXa = idPhuongXa;

        App.dt.ThemHoacSuaKhachHang(khachHang);

        ThemKhachHang.Invoke(this, khachHang);

        // Navigation is popped only after saving and notifying, so the opener already has the new
        // customer when this page closes.
        await Navigation.PopAsync();
    }

    private void pickerLoaiKhachHang_SelectedIndexChanged(object sender, EventArgs e)
    {
        if(pickerLoaiKhachHang.SelectedItem != null)
        {
            var item = (clsLoaiKhachHang)pickerLoaiKhachHang.SelectedItem;
            idLoaiKhachHang = item.id;
        }
        else
        {
            idLoaiKhachHang = 0;
        }
    }
    private void pickerNhanKhachHang_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (pickerNhanKhachHang.SelectedItem != null)
        {
            var item = (clsNhanKhachHang)pickerNhanKhachHang.SelectedItem;
            idNhanKhachHang = item.id;
        }
        else
        {
            idNhanKhachHang = null;
        }
    }
    private void btnBoChonNhan_Clicked(object sender, EventArgs e)
    {
        if (pickerNhanKhachHang.SelectedItem != null)
        {
            pickerNhanKhachHang.SelectedItem = null;
            idNhanKhachHang = null;
        }
    }
	private void pickerTinhThanh_SelectedIndexChanged(object sender, EventArgs e)
	{
		if(pickerTinhThanh.SelectedItem != null)
		{
			var item = (clsTinhThanh)pickerTinhThanh.SelectedItem;
			// The district list is replaced on every province change, so a district from another
			// province cannot stay listed.
			idTinhThanh = item.id;
			// load quận huyện theo tỉnh
			pickerQuanHuyen.ItemsSource = App.dt.LayDanhSachQuanHuyenTheoTinhThanh(idTinhThanh.Value);
		}
		else
		{
			idTinhThanh = null;
			pickerQuanHuyen.ItemsSource = null;
		}
    }
	private void pickerQuanHuyen_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (pickerQuanHuyen.SelectedItem != null)
		{
			var item = (clsQuanHuyen)pickerQuanHuyen.SelectedItem;
			idQuanHuyen = item.id;
			// load phường xã theo quận huyện
			pickerPhuongXa.ItemsSource = App.dt.LayDanhSachPhuongXaTheoQuanHuyen(idQuanHuyen.Value);
		}
		else
		{
			idQuanHuyen = null;
			pickerPhuongXa.ItemsSource = null;
		}
    }

    private void pickerPhuongXa_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (pickerPhuongXa.SelectedItem != null)
        {
            var item = (clsPhuongXa)pickerPhuongXa.SelectedItem;
            idPhuongXa = item.id;
        }
        else
        {
            idPhuongXa = null;
        }
    }

    private void btnBoChonPhuongXa_Clicked(object sender, EventArgs e)
	{
        // The selections are cleared from ward up to province, the reverse of the order in which
        // they are filled.
        pickerPhuongXa.SelectedItem = null;
        pickerQuanHuyen.SelectedItem = null;
        pickerTinhThanh.SelectedItem = null;
    }
    private void btnThemTop_Clicked(object sender, EventArgs e)
    {
      // This reuses the main save handler, which ignores its sender and event arguments, so
      // passing null is enough.
      btnThem_Clicked(null, null);
    }
}
