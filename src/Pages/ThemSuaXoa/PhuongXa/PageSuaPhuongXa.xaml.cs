/*
 * Edits an existing ward record in place. The constructor fills the province picker and preselects
 * the record's province. The province handler then loads that province's districts into the shared
 * App.lstQuanHuyen and preselects the record's district. The two picker handlers keep idTinhThanh
 * and idQuanHuyen in step with the selections. btnSua_Clicked validates the fields and rejects
 * duplicate names or codes, copies the inputs onto the same object, saves through
 * App.dt.SuaPhuongXa, raises SuaPhuongXa and closes the page.
 */
using System.Linq;
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Models;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.PhuongXa;

[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageSuaPhuongXa : ContentPage
	{
        /// <summary>
        /// Raised after a successful save with the edited object, which is the same instance the
        /// caller passed in.
        /// </summary>
        public EventHandler<clsPhuongXa> SuaPhuongXa;
        private clsPhuongXa PhuongXa { get; set; }

        /// <summary>
        /// A value of 0 means nothing is selected, and btnSua_Clicked refuses to save while either
        /// id is 0.
        /// </summary>
        private int idTinhThanh;
        private int idQuanHuyen;

        public PageSuaPhuongXa(clsPhuongXa phuongXa)
        {
            InitializeComponent();
            this.PhuongXa = phuongXa;

            pickerTinhThanh.ItemsSource = App.lstTinhThanh;
            
            if (this.PhuongXa.QuanHuyen != null)
            {
                if (this.PhuongXa.QuanHuyen.TinhThanh != null)
                {
                    // If the district has no province, idTinhThanh stays 0 and saving is blocked
                    // until a province is picked.
                    idTinhThanh = this.PhuongXa.QuanHuyen.TinhThanh.id;
                }
                // The province is looked up by id so SelectedItem is an instance from the picker's
                // own ItemsSource. With no match, the result is null.
                pickerTinhThanh.SelectedItem = App.lstTinhThanh.Where(x => x.id == this.PhuongXa.QuanHuyen.TinhThanh?.id).FirstOrDefault();
            }

            // Seeded from the record so saving works even if the district picker is never touched.
            idQuanHuyen = this.PhuongXa.IdQuanHuyen;

            capNhat();
        }

        void capNhat()
        {
            txtTenPhuongXa.Text = PhuongXa.Ten;
            txtTenPhuongXaRutGon.Text = PhuongXa.TenNganGon;
            txtMaPhuongXa.Text = PhuongXa.Ma;
            txtMaGHN.Text = PhuongXa.MaGHN;
            txtTenJT.Text = PhuongXa.TenJT;
        }

        async void btnSua_Clicked(object sender, EventArgs e)
        {
            if (idTinhThanh == 0)
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonTinhThanh"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
                return;
            }
            if (idQuanHuyen == 0)
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongChonQuanHuyen"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
                return;
            }
            if (string.IsNullOrEmpty(txtTenPhuongXa.Text))
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenPhuongXa"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
                return;
            }
            if (string.IsNullOrEmpty(txtTenPhuongXaRutGon.Text))
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapTenPhuongXaRutGon"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
                return;
            }

            if (string.IsNullOrEmpty(txtMaPhuongXa.Text))
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["VuiLongNhapMaPhuongXa"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
                return;
            }

            // Exact, case-sensitive match on the trimmed name against the in-memory list,
            // excluding the record being edited.
            if (App.lstPhuongXa.Any(x => x.Ten == txtTenPhuongXa.Text.Trim() && x.id != PhuongXa.id))
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["PhuongXaDaCo"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
                return;
            }
            // The code is checked through the data layer rather than the in-memory list. Any hit
            // with a different id is a clash.
            if (App.dt.LayDanhSachPhuongXaTheoMa(txtMaPhuongXa.Text.Trim()).Any(x => x.id != PhuongXa.id))
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["MaPhuongXaDaCo"].ToString(), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
                return;
            }

            // Mutates the caller's object directly. The values are not rolled back if a later step
            // throws.
            PhuongXa.Ten = txtTenPhuongXa.Text.Trim();
            PhuongXa.TenNganGon = txtTenPhuongXaRutGon.Text.Trim();
            PhuongXa.Ma = txtMaPhuongXa.Text.Trim();
            // The accent-free name is rebuilt from the trimmed name, so it stays in step with Ten.
            PhuongXa.TenKhongDau = mdlGlobals.BoDauTiengViet(PhuongXa.Ten);
            PhuongXa.IdQuanHuyen = idQuanHuyen;
            // These two fields are optional and are stored untrimmed.
            PhuongXa.MaGHN = txtMaGHN.Text;
            PhuongXa.TenJT = txtTenJT.Text;

            App.dt.SuaPhuongXa(PhuongXa);
            SuaPhuongXa.Invoke(this, PhuongXa);
            await Navigation.PopAsync();
        }

        private void pickerTinhThanh_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (pickerTinhThanh.SelectedItem != null)
            {
                idTinhThanh = (pickerTinhThanh.SelectedItem as clsTinhThanh).id;
                // Overwrites the app-wide district list, so other code reading App.lstQuanHuyen
                // now sees this province's districts.
                App.lstQuanHuyen = App.dt.LayDanhSachQuanHuyenTheoTinhThanh(idTinhThanh).ToList();
                pickerQuanHuyen.ItemsSource = App.lstQuanHuyen;
                
                // Reselects the record's saved district. After switching to a province that
                // doesn't contain it, this yields null and no district is selected.
                pickerQuanHuyen.SelectedItem = App.lstQuanHuyen.Where(x => x.id == PhuongXa.IdQuanHuyen).FirstOrDefault();
            }
            else
            {
                idTinhThanh = 0;
            }
        }

        private void pickerQuanHuyen_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (pickerQuanHuyen.SelectedItem != null)
            {
                idQuanHuyen = (pickerQuanHuyen.SelectedItem as clsQuanHuyen).id;
            }
            else
            {
                idQuanHuyen = 0;
            }
        }
    }
