/*
 * Loads a clsTimKiemNick's delay, accent flag and three prefixes into the controls, and on apply
 * writes only the delay and flag back into that same object before closing with true.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.NghiepVu
{
    public partial class PopupCauHinhTimKiemNick : Popup<bool>
    {
        public clsTimKiemNick CauHinh;
        public PopupCauHinhTimKiemNick(clsTimKiemNick cauHinh)
        {
            InitializeComponent();
            CauHinh = cauHinh;
            txtDelayTimKiem.Text = CauHinh.DelayTimKiem.ToString();
            chkBoDau!.IsChecked = CauHinh.CoBoDau;
            lblTienToTimKiemNick!.Text = CauHinh.TienToTimKiemNick;
            lblTienToTimKiemTen!.Text = CauHinh.TienToTimKiemTen;
            lblTienToTimKiemUID!.Text = CauHinh.TienToTimKiemUID;
        }

        private async void btnApDung_Click(object sender, EventArgs e)
        {
            try
            {
                // Empty, non-numeric or overflowing text throws and falls to 1000 in the catch,
                // and negatives also become 1000, but 0 is kept: "-5" gives 1000, "0" gives 0.
                CauHinh.DelayTimKiem = int.Parse(txtDelayTimKiem.Text);
                if (CauHinh.DelayTimKiem < 0)
                {
                    CauHinh.DelayTimKiem = 1000;
                }
            }
            catch
            {
                CauHinh.DelayTimKiem = 1000;
            }
            CauHinh.CoBoDau = (bool)chkBoDau!.IsChecked;
            await CloseAsync(true);
        }

        private void lblBoDau_Clicked(object sender, TappedEventArgs e)
        {
            // Tapping the label flips the checkbox, so the label works as part of its tap target.
            chkBoDau.IsChecked = !chkBoDau.IsChecked;
        }
    }
}
