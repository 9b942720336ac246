/*
 * A page for editing one print-format record, with a main section and a parallel group ("Nhom")
 * section. The constructor keeps the record and builds the controls, then capNhat and capNhatNhom
 * copy the record's values into them. The picker handlers store each chosen index in a label's
 * ClassId, which btnSua_Clicked later parses back into the record. If validation passes,
 * btnSua_Clicked saves the same object through App.dt.ThemHoacSuaDinhDangIn and closes the page.
 */
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.DinhDangIn;

public partial class PageSuaDinhDangIn : ContentPage
{
    /// <summary>
    /// The caller's instance is changed in place, so the caller sees every assignment made by
    /// btnSua_Clicked and the defaults written by capNhat and capNhatNhom.
    /// </summary>
    private clsDinhDangIn DinhDangIn { get; set; }

    public PageSuaDinhDangIn(clsDinhDangIn dinhDangIn)
    {
        DinhDangIn = dinhDangIn;
        // The named controls only exist after InitializeComponent, so it must run before capNhat
        // and capNhatNhom touch them.
        InitializeComponent();
        capNhat();
        capNhatNhom();
    }

    private void capNhat()
    {
        // App.InTheoAnh chooses between the image-print size box and the text-print size and
        // alignment panels; only one of the two sets is visible.
        pnlSizeChuInAnh.IsVisible = App.InTheoAnh;
        pnlSizeChuInChu.IsVisible = !App.InTheoAnh;
        pnlCanhChu.IsVisible = !App.InTheoAnh;
        lblSoThuTu.Text = mdlGlobals.DaNgonNgu["DongThuHaiCham"] + DinhDangIn.SoThuTu.ToString() + "/";
        lblMoTa.Text = DinhDangIn.MoTa;
        chkCoIn.IsChecked = DinhDangIn.CoIn;
        chkInDam.IsChecked = DinhDangIn.InDam;
        chkInNghien.IsChecked = DinhDangIn.InNghieng;
        chkGachChan.IsChecked = DinhDangIn.GachChan;
        // A SizeChu of -1 marks a row with no text formatting: only the CoIn checkbox stays
        // visible, and btnSua_Clicked skips these fields for the same value.
        if (DinhDangIn.SizeChu == -1)
        {
            pnlCanhChu.IsVisible = false;
            pnlSizeChuInAnh.IsVisible = false;
            pnlSizeChuInChu.IsVisible = false;
            lblInDam.IsVisible = false;
            lblInNghien.IsVisible = false;
            lblGachChan.IsVisible = false;
            chkGachChan.IsVisible = false;
            chkInDam.IsVisible = false;
            chkInNghien.IsVisible = false;
            return;
        }
        if (DinhDangIn.SizeChuInAnh == 0) //Tức là setting cũ chưa cập nhật size chữ khi in theo ảnh
        {
            // The default of 20 is written into the record itself, so it stays only if the user
            // saves.
            DinhDangIn.SizeChuInAnh = 20;
        }
        txtSizeChuInAnh.Text = DinhDangIn.SizeChuInAnh.ToString();
        string sCanh = "";
        // Alignment codes 0, 1 and 2 show Left, Center and Right; any other code leaves the text
        // empty.
        if (DinhDangIn.CanhChu == 0)
        {
            sCanh = "Left";
        }
        else if (DinhDangIn.CanhChu == 1)
        {
            sCanh = "Center";
        }
        else if (DinhDangIn.CanhChu == 2)
        {
            sCanh = "Right";
        }
        lblCanhChu.Text = mdlGlobals.DaNgonNgu["CanhChuHaiCham"] + sCanh;
        // ClassId keeps the numeric code, not the shown text; for example, CanhChu 1 gives the
        // text "Center" and the ClassId "1", which btnSua_Clicked parses back.
        lblCanhChu.ClassId = DinhDangIn.CanhChu.ToString();
        string sSize = "";
        // Size codes 0 to 4 map to names; for example, 2 shows "Large (x2 width)" and 4 shows
        // "Large (x2 width, x2 height)".
        if (DinhDangIn.SizeChu == 0)
        {
            sSize = "Small";
        }
        else if (DinhDangIn.SizeChu == 1)
        {
            sSize = "Medium";
        }
        else if (DinhDangIn.SizeChu == 2)
        {
            sSize = "Large (x2 width)";
        }
        else if (DinhDangIn.SizeChu == 3)
        {
            sSize = "Large (x2 height)";
        }
        else if (DinhDangIn.SizeChu == 4)
        {
            sSize = "Large (x2 width, x2 height)";
        }
        lblSizeChu.Text = mdlGlobals.DaNgonNgu["SizeChuHaiCham"] + sSize;
        lblSizeChu.ClassId = DinhDangIn.SizeChu.ToString();
    }

    /// <summary>
    /// Works the same way as capNhat, but reads the group fields into the controls whose names end
    /// in Nhom.
    /// </summary>
    private void capNhatNhom()
    {
        pnlSizeChuInAnhNhom.IsVisible = App.InTheoAnh;
        pnlSizeChuInChuNhom.IsVisible = !App.InTheoAnh;
        pnlCanhChuNhom.IsVisible = !App.InTheoAnh;

        chkCoInNhom.IsChecked = DinhDangIn.CoInNhom;
        chkInDamNhom.IsChecked = DinhDangIn.InDamNhom;
        chkInNghienNhom.IsChecked = DinhDangIn.InNghiengNhom;
        chkGachChanNhom.IsChecked = DinhDangIn.GachChanNhom;
        // The group section is hidden by SizeChuNhom, the same value btnSua_Clicked checks.
        if (DinhDangIn.SizeChuNhom == -1)
        {
            pnlCanhChuNhom.IsVisible = false;
            pnlSizeChuInAnhNhom.IsVisible = false;
            pnlSizeChuInChuNhom.IsVisible = false;
            lblInDamNhom.IsVisible = false;
            lblInNghienNhom.IsVisible = false;
            lblGachChanNhom.IsVisible = false;
            chkGachChanNhom.IsVisible = false;
            chkInDamNhom.IsVisible = false;
            chkInNghienNhom.IsVisible = false;
            return;
        }
        if (DinhDangIn.SizeChuInAnhNhom == 0) //Tức là setting cũ chưa cập nhật size chữ khi in theo ảnh
        {
            DinhDangIn.SizeChuInAnhNhom = 20;
        }
        txtSizeChuInAnhNhom.Text = DinhDangIn.SizeChuInAnhNhom.ToString();
        string sCanh = "";
        if (DinhDangIn.CanhChuNhom == 0)
        {
            sCanh = "Left";
        }
        else if (DinhDangIn.CanhChuNhom == 1)
        {
            sCanh = "Center";
        }
        else if (DinhDangIn.CanhChuNhom == 2)
        {
            sCanh = "Right";
        }
        lblCanhChuNhom.Text = mdlGlobals.DaNgonNgu["CanhChuHaiCham"] + sCanh;
        lblCanhChuNhom.ClassId = DinhDangIn.CanhChuNhom.ToString();
        string sSize = "";
        if (DinhDangIn.SizeChuNhom == 0)
        {
            sSize = "Small";
        }
        else if (DinhDangIn.SizeChuNhom == 1)
        {
            sSize = "Medium";
        }
        else if (DinhDangIn.SizeChuNhom == 2)
        {
            sSize = "Large (x2 width)";
        }
        else if (DinhDangIn.SizeChuNhom == 3)
        {
            sSize = "Large (x2 height)";
        }
        else if (DinhDangIn.SizeChuNhom == 4)
        {
            sSize = "Large (x2 width, x2 height)";
        }
        lblSizeChuNhom.Text = mdlGlobals.DaNgonNgu["SizeChuHaiCham"] + sSize;
        lblSizeChuNhom.ClassId = DinhDangIn.SizeChuNhom.ToString();
    }

    private async void btnSua_Clicked(object sender, EventArgs e)
    {
        // CoIn is saved even when SizeChu is -1, because it is the only control visible in that
        // case.
        DinhDangIn.CoIn = chkCoIn.IsChecked;
        if (DinhDangIn.SizeChu != -1)
        {
            DinhDangIn.InDam = chkInDam.IsChecked;
            DinhDangIn.InNghieng = chkInNghien.IsChecked;
            DinhDangIn.GachChan = chkGachChan.IsChecked;
            // The ClassId holds the loaded code unless a picker handler has replaced it with a new
            // index.
            DinhDangIn.SizeChu = int.Parse(lblSizeChu.ClassId);
            DinhDangIn.CanhChu = int.Parse(lblCanhChu.ClassId);
            // int.Parse throws on empty, non-numeric or out-of-range text. The error is shown and
            // the method returns without saving, but fields already assigned above stay changed on
            // the record.
            try
            {
                DinhDangIn.SizeChuInAnh = int.Parse(txtSizeChuInAnh.Text);
            }
            catch (Exception ex)
            {
                await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
                return;
            }
            // A value of 0 or less is rejected with a short toast, and nothing is saved.
            if (DinhDangIn.SizeChuInAnh < 1)
            {
                var cai = Toast.Make(mdlGlobals.DaNgonNgu["CoChuPhaiLonHon0"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short);
                await cai.Show();
                return;
            }
        }
        // The group section runs the same steps and checks on the Nhom fields, after the main
        // section has passed.
        DinhDangIn.CoInNhom = chkCoInNhom.IsChecked;
        if (DinhDangIn.SizeChuNhom != -1)
        {
            DinhDangIn.InDamNhom = chkInDamNhom.IsChecked;
            DinhDangIn.InNghiengNhom = chkInNghienNhom.IsChecked;
            DinhDangIn.GachChanNhom = chkGachChanNhom.IsChecked;
            DinhDangIn.SizeChuNhom = int.Parse(lblSizeChuNhom.ClassId);
            DinhDangIn.CanhChuNhom = int.Parse(lblCanhChuNhom.ClassId);
            try
            {
                DinhDangIn.SizeChuInAnhNhom = int.Parse(txtSizeChuInAnhNhom.Text);
            }
            catch (Exception ex)
            {
                await mdlGlobals.ThongBaoOK(this, "GapLoiHaiCham", ex.Message);
                return;
            }
            if (DinhDangIn.SizeChuInAnhNhom < 1)
            {
                var cai = Toast.Make(mdlGlobals.DaNgonNgu["CoChuPhaiLonHon0"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short);
                await cai.Show();
                return;
            }
        }
        // Saving is reached only when every section that was checked has passed.
        App.dt.ThemHoacSuaDinhDangIn(DinhDangIn);
        // The page is popped only after the save call returns.
        await Navigation.PopAsync();
    }

    private void pickerSizeChu_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The picker index becomes the size code directly, so the picker's items must follow the 0
        // to 4 order used in capNhat. An index of -1 (no selection) would be saved as SizeChu -1.
        lblSizeChu.ClassId = pickerSizeChu.SelectedIndex.ToString();
    }

    private void pickerCanhChu_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Likewise, the alignment picker's items must follow the 0 Left, 1 Center, 2 Right order.
        lblCanhChu.ClassId = pickerCanhChu.SelectedIndex.ToString();
    }

    private void chkChinhInNhom_Toggled(object sender, ToggledEventArgs e)
    {
        // Only the group panel's visibility changes; btnSua_Clicked still reads and saves the
        // group controls while they are hidden.
        pnlInNhom.IsVisible = chkChinhInNhom.IsToggled;
    }

    private void pickerCanhChuNhom_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Stores the group alignment code for btnSua_Clicked to parse into CanhChuNhom.
        lblCanhChuNhom.ClassId = pickerCanhChuNhom.SelectedIndex.ToString();
    }

    private void pickerSizeChuNhom_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Stores the group size code for btnSua_Clicked to parse into SizeChuNhom.
        lblSizeChuNhom.ClassId = pickerSizeChuNhom.SelectedIndex.ToString();
    }
}
