/*
 * Edits one existing customer record: the constructor copies the customer's fields into the entry
 * boxes and pickers, and rebuilds the province, district and ward selection from the stored ward
 * id. The picker handlers keep the nullable id fields in step with the pickers. Choosing a
 * province reloads the district list, and choosing a district reloads the ward list; each handler
 * reselects the stored id if one is held. Saving validates the type and name, writes the fields
 * back onto the same customer object, persists it through App.dt, raises SuaKhachHang and pops the
 * page.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.Messaging;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Pages.ThemSuaXoa.KhachHang.TimKiemDiaPhuong;
using FacebookLivePrinter.Services;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.KhachHang;

public partial class PageSuaKhachHang : ContentPage
{
	/// <summary>
	/// Raised after a successful save, carrying the same customer object the page was built with,
	/// now holding the edited values.
	/// </summary>
	public EventHandler<Models.clsKhachHang> SuaKhachHang;
    Models.clsKhachHang KhachHang { get; set; }
    /// <summary>
    /// Zero means no customer type is chosen, and the save handler refuses to save in that state.
    /// </summary>
    int idLoaiKhachHang;
	int? idNhanKhachHang=null;
    
	/// <summary>
	/// These three ids are set before any picker is assigned, so the cascading handlers can
	/// reselect each level after they reload the list below it.
	/// </summary>
	int? idTinhThanh = null;
	int? idQuanHuyen = null;
	int? idPhuongXa = null;
	/// <summary>
	/// Both lists are null until the province or district handler has run once, because only those
	/// handlers fill them.
	/// </summary>
	List<clsQuanHuyen> lstQuanHuyen;
	List<Models.clsPhuongXa> lstPhuongXa;

    public PageSuaKhachHang(Models.clsKhachHang khachHang)
	{
		InitializeComponent();
		this.KhachHang= khachHang;
        this.txtTenKhachHang.Text = this.KhachHang.TenKhachHang ;
        this.txtDiaChi.Text = this.KhachHang.DiaChi ;
        this.txtGhiChu.Text = this.KhachHang.GhiChu ;
        this.txtSoDienThoai.Text = this.KhachHang.SoDienThoai ;		
		pickerLoaiKhachHang.ItemsSource = App.lstLoaiKhachHang;
        // If the stored type id is not in the list, the picker stays empty and idLoaiKhachHang
        // stays 0, so saving shows the choose-type toast.
        var itemLoai = App.lstLoaiKhachHang.Where(x => x.id == khachHang.IdLoaiKhachHang).FirstOrDefault();
        if (itemLoai != null)
        {
			pickerLoaiKhachHang.SelectedItem = itemLoai;
            idLoaiKhachHang = itemLoai.id;
        }

        //Nhãn
        pickerNhanKhachHang.ItemsSource = App.lstNhanKhachHang;
        if (this.KhachHang.IdNhanKhachHang.HasValue)
        {
            var item = App.lstNhanKhachHang.Where(x => x.id == KhachHang.IdNhanKhachHang).FirstOrDefault();
            if (item != null)
            {
				pickerNhanKhachHang.SelectedItem = item;
                idNhanKhachHang = item.id; 
            }
        }
        lblSoKhachHang.Text = this.KhachHang.So.ToString();
      

        //Dia chi
        pickerTinhThanh.ItemsSource= App.lstTinhThanh;
        if (this.KhachHang.IdPhuongXa.HasValue)
        {
            var itemPx = App.dt.LayPhuongXa(this.KhachHang.IdPhuongXa.Value);
            if (itemPx != null)
            {
                idPhuongXa = itemPx.id;
                var itemQh=App.dt.LayQuanHuyen(itemPx.IdQuanHuyen);
                if (itemQh != null)
                {
                    idQuanHuyen = itemQh.id;
                    var itemTt = App.dt.LayTinhThanh(itemQh.IdTinhThanh);
                    if (itemTt != null)
                    {
                        idTinhThanh = itemTt.id;
                        this.pickerTinhThanh.SelectedItem = App.lstTinhThanh.Where(x => x.id == idTinhThanh).FirstOrDefault();
                       
                    }
                }
            }
        }
        // The Facebook section is shown only when the customer is linked to a nick.
        if (this.KhachHang.IdNick.HasValue)
        {
            frmNickFacebook.IsVisible=true;
            txtTenFacebook.Text = this.KhachHang.TenFacebook;
            txtNickFacebook.Text = this.KhachHang.TenNick;
            txtIdFacebook.Text = this.KhachHang.IDFacebook;
        }
        else
        {
            frmNickFacebook.IsVisible = false;
        }
    }
   

    private async void btnThem_Clicked(object sender, EventArgs e)
    {
        if (idLoaiKhachHang == 0)
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonLoaiKhachHang"].ToString()).Show();
            return;
        }
        if (string.IsNullOrEmpty(this.txtTenKhachHang.Text))
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenKhachHang"].ToString()).Show();
            return;
        }
        //Lưu
        this.KhachHang.IdNhanKhachHang = idNhanKhachHang;
        this.KhachHang.IdLoaiKhachHang = idLoaiKhachHang;
        this.KhachHang.TenKhachHang = this.txtTenKhachHang.Text.Trim();
        this.KhachHang.GhiChu = this.txtGhiChu.Text;
        this.KhachHang.SoDienThoai = this.txtSoDienThoai.Text;
        this.KhachHang.DiaChi = this.txtDiaChi.Text;
        // A null ward id clears the stored ward, which happens when the user has unselected it.
        this.KhachHang.IdPhuongXa = this.idPhuongXa;        
        // The record is persisted first, then listeners are notified, then the page closes.
        App.dt.ThemHoacSuaKhachHang(this.KhachHang);
        SuaKhachHang?.Invoke(this, this.KhachHang);
        await Navigation.PopAsync();
    }

    private void pickerLoaiKhachHang_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (this.pickerLoaiKhachHang.SelectedItem != null)
        {
            // Only loaded items come from App.lstLoaiKhachHang, so the cast matches the picker's
            // source type.
            Models.clsLoaiKhachHang item = (Models.clsLoaiKhachHang)this.pickerLoaiKhachHang.SelectedItem;
            this.idLoaiKhachHang = item.id;
        }
        else
            this.idLoaiKhachHang = 0;
    }

    private void pickerNhanKhachHang_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (this.pickerNhanKhachHang.SelectedItem != null)
        {
            Models.clsNhanKhachHang item = (Models.clsNhanKhachHang)this.pickerNhanKhachHang.SelectedItem;
            this.idNhanKhachHang = item.id;
           
        }
        else
            this.idNhanKhachHang = null;
    }

    /// <summary>
    /// Clearing the selection also fires the selection handler, which sets the label id to null as
    /// well.
    /// </summary>
    private void btnBoChonNhan_Clicked(object sender, EventArgs e)
    {
        if (this.pickerNhanKhachHang.SelectedItem!= null)
        {
			pickerNhanKhachHang.SelectedItem = null;
            idNhanKhachHang = null;
		}
    }

    private void pickerTinhThanh_SelectedIndexChanged(object sender, EventArgs e)
    {
		if (this.pickerTinhThanh.SelectedItem != null)
		{
            this.idTinhThanh = ((Models.clsTinhThanh)this.pickerTinhThanh.SelectedItem).id;
            lstQuanHuyen = App.dt.LayDanhSachQuanHuyenTheoTinhThanh(idTinhThanh.Value);
            pickerQuanHuyen.ItemsSource=lstQuanHuyen;
            // If the stored district is not in the newly chosen province, FirstOrDefault returns
            // null and nothing is reselected.
            if (idQuanHuyen.HasValue)
            {
                this.pickerQuanHuyen.SelectedItem = lstQuanHuyen.Where(x => x.id == idQuanHuyen).FirstOrDefault();
            }
		}
		else
		{
			// Clearing the district list leaves the ward picker's list as it is. It is emptied
			// only through the district handler.
			idTinhThanh = null;
            pickerQuanHuyen.ItemsSource = null;
        }
	}

    private void pickerQuanHuyen_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (this.pickerQuanHuyen.SelectedItem != null)
        {
            this.idQuanHuyen = ((Models.clsQuanHuyen)this.pickerQuanHuyen.SelectedItem).id;
            lstPhuongXa = App.dt.LayDanhSachPhuongXaTheoQuanHuyen(idQuanHuyen.Value);
            pickerPhuongXa.ItemsSource = lstPhuongXa;
            // This reselects the remembered ward after the list is reloaded. That is how the
            // constructor and the address search restore the full chain.
            if (idPhuongXa.HasValue)
            {
                this.pickerPhuongXa.SelectedItem = lstPhuongXa.Where(x => x.id == idPhuongXa).FirstOrDefault();
            }
        }
        else
        {
            idQuanHuyen = null;
            pickerPhuongXa.ItemsSource = null;
        }
    }

    private void pickerPhuongXa_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (this.pickerPhuongXa.SelectedItem != null)
        {
			Models.clsPhuongXa item = (Models.clsPhuongXa)this.pickerPhuongXa.SelectedItem;
            this.idPhuongXa = item.id;
		}
		else
            this.idPhuongXa = null;
    }
    
    private void btnBoChonPhuongXa_Clicked(object sender, EventArgs e)
    {
        // The selection handler reacts to this and sets idPhuongXa to null, so the next save
        // clears the ward.
        pickerPhuongXa.SelectedItem=null;
    }


    private void btnXemFacebook_Clicked(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(KhachHang.IDFacebook))
        {
            // The message is sent through the shared weak-reference messenger, and whichever
            // recipient has registered for it handles the opening.
            WeakReferenceMessenger.Default.Send(new OpenFacebookProfileMessage(KhachHang.TenNick));
        }
    }

    private async void btnUpdateFacebook_Clicked(object sender, EventArgs e)
    {
        await mdlGlobals.ThongBao(this,mdlGlobals.DaNgonNgu["TinhNangChoCapNhat"].ToString(), "OK");
    }   

    private async void btnChiaSeThongTin_Clicked(object sender, EventArgs e)
    {
        // Share
        await Share.Default.RequestAsync(new ShareTextRequest
        {
            Text = this.KhachHang.ThongTinKhachHang,
            Title = AppInfo.Current.Name,
        });
    }

    private void btnSuaTop_Clicked(object sender, EventArgs e)
    {
        // This reuses the same validation and save path. The sender and arguments are not read
        // there, so passing null is harmless.
        btnThem_Clicked(null, null);
    }

    private async void btnGoiDienThoai_Clicked(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(this.txtSoDienThoai.Text))
        {
            try
            {
                // Any exception from the platform dialer is caught and shown as a toast, together
                // with its message.
                IPhoneDialer dialer = PhoneDialer.Default;
                dialer.Open(this.txtSoDienThoai.Text);
            }
            catch (Exception ex)
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["GapLoiHaiCham"].ToString() + " " + ex.Message).Show();
            }
        }
        else
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["SoDienThoaiKhongDuocDeTrong"].ToString()).Show();
            return;
        }
    }

    private async void btnChonNhanhDiaPhuong_Clicked(object sender, EventArgs e)
    {
        PageTimKiemDiaPhuong page = new PageTimKiemDiaPhuong(this.txtDiaChi.Text);
        // The search page calls this with the chosen ward and typed address. Either value may be
        // empty, and each one is applied on its own.
        page.TimKiemXong += (clsPhuongXa PhuongXa, string DiaChiCuThe) =>
        {
            if (!string.IsNullOrEmpty(DiaChiCuThe))
            {
                this.txtDiaChi.Text = DiaChiCuThe;
            }
            if (PhuongXa != null)
            {
                clsQuanHuyen qh = App.dt.LayQuanHuyen(PhuongXa.IdQuanHuyen);
                clsTinhThanh tt = App.dt.LayTinhThanh(qh.IdTinhThanh);
                // The ids are set before the pickers so each cascading handler reselects the
                // matching child level.
                this.idTinhThanh = tt.id;
                this.idQuanHuyen = qh.id;
                this.idPhuongXa = PhuongXa.id;               

                this.pickerTinhThanh.SelectedItem = App.lstTinhThanh.Where(x => x.id == tt.id).FirstOrDefault();
                this.pickerQuanHuyen.SelectedItem = lstQuanHuyen.Where(x => x.id == qh.id).FirstOrDefault();
                this.pickerPhuongXa.SelectedItem =  lstPhuongXa.Where(x => x.id == PhuongXa.id).FirstOrDefault();
            }
        };
        await Navigation.PushAsync(page);
    }

    private void btnNoiDiaChi_Clicked(object sender, EventArgs e)
    {
        if (this.pickerPhuongXa.SelectedItem != null)
        {
            Models.clsPhuongXa item = (Models.clsPhuongXa)this.pickerPhuongXa.SelectedItem;
            if (!string.IsNullOrEmpty(this.txtDiaChi.Text))
            {
               // For example, "12 Le Loi" followed by a ward named "Ward 1, District 1" becomes
               // "12 Le Loi , Ward 1, District 1".
               this.txtDiaChi.Text = this.txtDiaChi.Text + " , " + item.TenDayDu;
            }
            else
            {
               this.txtDiaChi.Text = item.TenDayDu;
            }
        }
    }

    private async void btnMoZalo_Clicked(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(txtSoDienThoai.Text))
        {
            try
            {
                // Failures while opening Zalo are reported as a toast rather than crashing the
                // page.
                await ZaloHelper.MoZaloVoiSoDienThoai(txtSoDienThoai.Text);
            }
            catch (Exception ex)
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["GapLoiHaiCham"].ToString() + " " + ex.Message).Show();
            }
        }
        else
        {
            await Toast.Make(mdlGlobals.DaNgonNgu["SoDienThoaiKhongDuocDeTrong"].ToString()).Show();
        }
    }

    private async void btnDanhSachComment_Clicked(object sender, EventArgs e)
    {
        // When the customer has no nick, GetValueOrDefault passes 0. The page is opened only if a
        // nick object comes back.
        Models.clsNick item=App.dt.LayNick(this.KhachHang.IdNick.GetValueOrDefault());
        if (item != null)
        {
            var page = new ThemSuaXoa.Nick.PageDanhSachBinhLuan(item);
            await Navigation.PushAsync(page);
        }
    }
}
