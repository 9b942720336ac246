/*
 * Lets the user edit one order adjustment line that was passed in. The constructor loads the
 * line's order and its chosen adjustment type from App.dt, then fills the picker and the fields.
 * Picking a type updates the sign label, and typing an amount shows a formatted preview. Saving
 * validates the input, writes the values onto the passed object and asks App.dt to update it. The
 * page closes only when that update succeeds.
 */
using FacebookLivePrinter.Models;
using CommunityToolkit.Maui.Alerts;
using FacebookLivePrinter.Resources.Languages;
using Microsoft.Maui.Controls;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.ChiTietTangGiamDonHang
{
    public partial class PageSuaChiTietTangGiam : ContentPage
    {
        clsChiTietTangGiamDonHang chiTietTangGiam;
        clsTangGiamDonHang tangGiamDaChon;
        clsDonHang donHang;
        List<clsTangGiamDonHang> danhSachTangGiam;

        public PageSuaChiTietTangGiam(clsChiTietTangGiamDonHang chiTietTangGiam)
        {
            InitializeComponent();

            this.chiTietTangGiam = chiTietTangGiam;
            donHang = App.dt.LayDonHang(chiTietTangGiam.IdDonHang);
            tangGiamDaChon = App.dt.LayTangGiamDonHang(chiTietTangGiam.IdTangGiamDonHang);

            // The loaded type must be set before this call, because the picker preselection
            // compares against its id.
            LoadDanhSachTangGiam();
            HienThiThongTin();
        }

        void LoadDanhSachTangGiam()
        {
            danhSachTangGiam = App.dt.LayDanhSachTangGiamDonHang();
            pckTangGiam.ItemsSource = danhSachTangGiam;
            pckTangGiam.ItemDisplayBinding = new Binding(nameof(clsTangGiamDonHang.TenKhoangTangGiam));

            if (tangGiamDaChon != null)
            {
                // Matches by id, not by reference, because the list holds separately loaded
                // objects. If no id matches, the picker stays unselected.
                for (int i = 0; i < danhSachTangGiam.Count; i++)
                {
                    if (danhSachTangGiam[i].id == tangGiamDaChon.id)
                    {
                        pckTangGiam.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// When the order is not found, the order and customer labels keep whatever text they
        /// already had.
        /// </summary>
        void HienThiThongTin()
        {
            if (donHang != null)
            {
                var khachHang = App.dt.LayKhachHang(donHang.IdKhachHang);
                lblSoDonHang.Text = $"Đơn hàng #{donHang.SoDonHang}";
                lblKhachHang.Text = "Khách hàng: " + (khachHang?.TenKhachHang ?? "Không xác định");
            }

            if (tangGiamDaChon != null)
            {
                lblLoaiTangGiam.Text = tangGiamDaChon.IsCongTien ? "Cộng tiền" : "Trừ tiền";
                lblLoaiTangGiam.TextColor = tangGiamDaChon.IsCongTien ? Colors.Green : Colors.Red;
            }

            // N0 adds group separators and drops decimals. For example, 15000 shows as "15,000"
            // under an en-US culture, and the TryParse calls below still read that back as 15000.
            txtSoTien.Text = chiTietTangGiam.SoTien.ToString("N0");
            txtThuTu.Text = chiTietTangGiam.ThuTu.ToString();
            txtGhiChu.Text = chiTietTangGiam.GhiChu;
            lblNgayTao.Text = chiTietTangGiam.NgayTao.ToString("dd/MM/yyyy HH:mm");
        }

        private void pckTangGiam_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is picked, so indexing the list would fail.
            if (pckTangGiam.SelectedIndex == -1) return;

            tangGiamDaChon = danhSachTangGiam[pckTangGiam.SelectedIndex];
            lblLoaiTangGiam.Text = tangGiamDaChon.IsCongTien ? "Cộng tiền" : "Trừ tiền";
            lblLoaiTangGiam.TextColor = tangGiamDaChon.IsCongTien ? Colors.Green : Colors.Red;
        }

        private void txtSoTien_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Single.TryParse(txtSoTien.Text, out float soTien))
            {
                lblSoTien.Text = soTien.ToString("N0") + " đ";
            }
            else
            {
                lblSoTien.Text = string.Empty;
            }
        }

        private async void btnSua_Clicked(object sender, EventArgs e)
        {
            if (tangGiamDaChon == null)
            {
                await Toast.Make("Vui lòng chọn khoản tăng giảm").Show();
                return;
            }

            float soTien = 0;
            // Zero and negative amounts are rejected. The direction of the adjustment comes from
            // IsCongTien, not from the sign of the amount.
            if (!Single.TryParse(txtSoTien.Text, out soTien) || soTien <= 0)
            {
                await Toast.Make("Số tiền không hợp lệ").Show();
                return;
            }

            int thuTu = 0;
            // Zero is allowed as an order value; only negatives are rejected.
            if (!int.TryParse(txtThuTu.Text, out thuTu) || thuTu < 0)
            {
                await Toast.Make("Thứ tự không hợp lệ").Show();
                return;
            }

            // These values go onto the caller's object before the update, so they remain changed
            // even when the update returns false.
            chiTietTangGiam.IdTangGiamDonHang = tangGiamDaChon.id;
            chiTietTangGiam.SoTien = soTien;
            chiTietTangGiam.ThuTu = thuTu;
            chiTietTangGiam.GhiChu = txtGhiChu.Text;

            if (App.dt.CapNhatChiTietTangGiamDonHang(chiTietTangGiam))
            {
                await Toast.Make("Đã cập nhật khoản tăng giảm").Show();
                await Navigation.PopAsync();
            }
            else
            {
                await Toast.Make("Không thể cập nhật khoản tăng giảm").Show();
            }
        }

        private void btnSuaTop_Clicked(object sender, EventArgs e)
        {
            // The async handler is not awaited here. This method returns at the handler's first
            // await, while validation and saving continue on their own.
            btnSua_Clicked(sender, e);
        }
    }
}
