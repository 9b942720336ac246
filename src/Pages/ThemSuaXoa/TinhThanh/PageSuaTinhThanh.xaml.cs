/*
 * A page that edits one clsTinhThanh record, filling its text boxes from the record when opened.
 * On save it checks the required fields and rejects a name or code already used by another entry
 * in App.lstTinhThanh. It then writes the values back into the record, saves it through
 * App.dt.SuaTinhThanh, raises SuaTinhThanh and closes. A menu item opens PageQuanLyQuanHuyen for
 * the record's id. The file also declares three plain data classes nested by id and list:
 * clsTinhThanhChuan holds clsQuanHuyenChuan items, which hold clsPhuongXaChuan items.
 */
using FacebookLivePrinter.Models;
using CommunityToolkit.Maui.Alerts;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TinhThanh;

public partial class PageSuaTinhThanh : ContentPage
{
    private clsTinhThanh TinhThanh { get; set; }
    /// <summary>
    /// Subscribers receive the edited record after it has been saved.
    /// </summary>
    public EventHandler<clsTinhThanh> SuaTinhThanh;
    public PageSuaTinhThanh(clsTinhThanh tinhThanh)
	{
        TinhThanh = tinhThanh;
        // capNhat must run after InitializeComponent, because the text boxes it fills are created
        // there.
        InitializeComponent();
		capNhat();
	}
	private void capNhat()
	{
        txtTenTinhThanh.Text = TinhThanh.Ten;
        txtTenTinhThanhNganGon.Text = TinhThanh.TenNganGon;
        txtMaTinhThanh.Text = TinhThanh.Ma;
        txtMaGHN.Text = TinhThanh.MaGHN;
        txtTenJT.Text = TinhThanh.TenJT;
    }

    /// <summary>
    /// Checks run in order, and the first failure shows a short toast and returns before any field
    /// of TinhThanh is changed.
    /// </summary>
    private async void btnSua_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(txtTenTinhThanh.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenTinhThanh"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            return;
        }
        if (string.IsNullOrEmpty(txtTenTinhThanhNganGon.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenTinhThanNganGon"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            return;
        }
        if (string.IsNullOrEmpty(txtMaTinhThanh.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapMaTinhThanh"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            return;
        }
        // Compares the trimmed name, case-sensitively, with every other entry, skipping the one
        // with this record's id so an unchanged name still passes. Example: while editing id 5
        // with name "A", an entry id 7 named "A" blocks the save, but id 5 alone does not.
        if (App.lstTinhThanh.Any(x => x.Ten == txtTenTinhThanh.Text.Trim() && x.id != TinhThanh.id))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["TinhThanhDaCo"].ToString(), 
                CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            return;
        }
        if (App.lstTinhThanh.Any(x => x.Ma == txtMaTinhThanh.Text.Trim() && x.id != TinhThanh.id))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["MaTinhThanhDaCo"].ToString(),
                CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            return;
        }
        // Only the name and code are trimmed; the other fields are stored as typed.
        TinhThanh.Ten = txtTenTinhThanh.Text.Trim();
        TinhThanh.TenNganGon = txtTenTinhThanhNganGon.Text;
        // Derived from the trimmed name, so it is rebuilt on every save.
        TinhThanh.TenKhongDau = mdlGlobals.BoDauTiengViet(TinhThanh.Ten) ;
        TinhThanh.Ma = txtMaTinhThanh.Text.Trim();
        TinhThanh.MaGHN = txtMaGHN.Text;
        TinhThanh.TenJT = txtTenJT.Text;
        // The record is saved before listeners are notified and before the page is popped.
        App.dt.SuaTinhThanh(TinhThanh);
        SuaTinhThanh.Invoke(this, TinhThanh);
        await Navigation.PopAsync();
    }

    private async void mnQuanLyQuanHuyen_Clicked(object sender, EventArgs e)
    {
        // Only the id is passed; the district page loads its own data.
        PageQuanLyQuanHuyen p = new PageQuanLyQuanHuyen(TinhThanh.id);
        await Navigation.PushAsync(p);
    }
}

/// <summary>
/// Plain data with no behaviour; IdQuanHuyen holds the Id of its parent clsQuanHuyenChuan.
/// </summary>
public class clsPhuongXaChuan
{
    public int Id { get; set; }
    public string TenPhuongXa { get; set; }
    public string TenPhuongXaDayDu { get; set; }
    public string TenPhuongXaRutGon { get; set; }
    public string TenPhuongXaRutGonKhongDau { get; set; }
    public string MaHanhChinh { get; set; }
    public string MaGiaoHangNhanh { get; set; }
    public int IdQuanHuyen { get; set; }
    public DateTime TaoLuc { get; set; }
    public DateTime? LanCuoiCapNhat { get; set; }
    public string TienTo { get; set; }
    public string GhiChu { get; set; }
    public string TenPhuongXaJT { get; set; }
    public bool IsHienThi { get; set; }
}

public class clsQuanHuyenChuan
{
    public int Id { get; set; }
    public string TenQuanHuyen { get; set; }
    public string TenQuanHuyenDayDu { get; set; }
    public string TenQuanHuyenRutGon { get; set; }
    public string TenQuanHuyenRutGonKhongDau { get; set; }
    public string MaHanhChinh { get; set; }
    public string MaGiaoHangNhanh { get; set; }
    /// <summary>
    /// Holds the Id of the parent clsTinhThanhChuan.
    /// </summary>
    public int IdTinhThanh { get; set; }
    public DateTime TaoLuc { get; set; }
    public DateTime? LanCuoiCapNhat { get; set; }
    public string TienTo { get; set; }
    public string GhiChu { get; set; }
    public bool IsHienThi { get; set; }
    public string TenQuanHuyenJT { get; set; }
    /// <summary>
    /// Child entries of this item, whose IdQuanHuyen values match its Id.
    /// </summary>
    public List<clsPhuongXaChuan> ListPhuongXa { get; set; }

}

public class clsTinhThanhChuan
{
    public int Id { get; set; }
    public string TenTinhThanhDayDu { get; set; }
    public string TenTinhThanh { get; set; }
    public string TenTinhThanhKhongDau { get; set; }
    public string MaHanhChinh { get; set; }
    public string MaGiaoHangNhanh { get; set; }
    public DateTime TaoLuc { get; set; }
    public DateTime? LanCuoiCapNhat { get; set; }
    public string TienTo { get; set; }
    public string GhiChu { get; set; }
    public bool IsHienThi { get; set; }
    public string TenTinhThanhJT { get; set; }
    /// <summary>
    /// Child entries of this item, whose IdTinhThanh values match its Id.
    /// </summary>
    public List<clsQuanHuyenChuan> ListQuanHuyen { get; set; }

    
}
