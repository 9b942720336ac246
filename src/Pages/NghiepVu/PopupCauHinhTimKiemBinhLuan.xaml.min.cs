/*
 * Edits a comment-search settings object passed in by the caller. The constructor copies its
 * filter flags, delay and prefix texts into the controls. The apply button writes the flags and
 * delay back onto that same object, then closes the popup with true. Tapping a label flips the
 * checkbox next to it.
 */
using System;
using CommunityToolkit.Maui.Views;
using FacebookLivePrinter.Models;
using Microsoft.Maui.Controls;

namespace FacebookLivePrinter.Pages.NghiepVu;

public partial class PopupCauHinhTimKiemBinhLuan : Popup<bool>
{
	/// <summary>
	/// Held by reference, so apply changes the caller's own instance.
	/// </summary>
	public clsTimKiemBinhLuan CauHinh;

	public PopupCauHinhTimKiemBinhLuan(clsTimKiemBinhLuan cauHinh)
	{
		InitializeComponent();
		CauHinh = cauHinh;
		chkDaChot.IsChecked = CauHinh.LocBinhLuanChot;
		chkCoMa.IsChecked = CauHinh.LocBinhLuanCoMa;
		chkCoSDT.IsChecked = CauHinh.LocBinhLuanCoSDT;
		txtDelayTimKiem.Text = CauHinh.DelayTimKiem.ToString();
		chkBoDau.IsChecked = CauHinh.CoBoDau;

		lblTienToTimKiemMa.Text = CauHinh.TienToTimKiemMa;
		lblTienToTimKiemNick.Text = CauHinh.TienToTimKiemNick;
		lblTienToTimKiemSDT.Text = CauHinh.TienToTimKiemSDT;
		lblTienToTimKiemTen.Text = CauHinh.TienToTimKiemTen;
		lblTienToTimKiemUID.Text = CauHinh.TienToTimKiemUID;
	}

	private void lblDaChot_Clicked(object sender, TappedEventArgs e)
	{
		chkDaChot.IsChecked = !chkDaChot.IsChecked;
	}

	private void lblCoSDT_Clicked(object sender, TappedEventArgs e)
	{
		chkCoSDT.IsChecked = !chkCoSDT.IsChecked;
	}

	private void lblCoMaHang_Clicked(object sender, TappedEventArgs e)
	{
		chkCoMa.IsChecked = !chkCoMa.IsChecked;
	}

	private void lblBoDau_Clicked(object sender, TappedEventArgs e)
	{
		chkBoDau.IsChecked = !chkBoDau.IsChecked;
	}

	private async void btnApDung_Click(object sender, EventArgs e)
	{
		CauHinh.LocBinhLuanChot = chkDaChot.IsChecked;
		CauHinh.LocBinhLuanCoMa = chkCoMa.IsChecked;
		CauHinh.LocBinhLuanCoSDT = chkCoSDT.IsChecked;
		try
		{
			// Unparsable or negative text falls back to 300: "abc" and "-5" both give 300, while
			// "0" stays 0.
			CauHinh.DelayTimKiem = int.Parse(txtDelayTimKiem.Text);
			if (CauHinh.DelayTimKiem < 0)
			{
				CauHinh.DelayTimKiem = 300;
			}
		}
		catch
		{
			CauHinh.DelayTimKiem = 300;
		}
		CauHinh.CoBoDau = chkBoDau.IsChecked;
		// True tells the awaiting caller that the settings were applied.
		await CloseAsync(true);
	}
}
