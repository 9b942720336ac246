namespace FacebookLivePrinter.Pages.ThemSuaXoa.DonHang
{
    public class TrangThaiDayDonItem
    {
        public string Ten { get; set; }
        /// <summary>
        /// Null means no sent-state filter applies; true is sent, false is not sent.
        /// </summary>
        public bool? DaDay { get; set; } // nullable để không bị "luôn kiểm tra null" / "always true"
        public TrangThaiDayDonItem(string ten, bool? daDay)
        {
            Ten = ten;
            DaDay = daDay;
        }
        /// <summary>
        /// The list shows ToString, so the label shown is Ten.
        /// </summary>
        public override string ToString() => Ten;
    }
}
