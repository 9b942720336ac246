namespace FacebookLivePrinter.Pages;

// The controls that InitializeComponent (PageLivestream.GiaoDien.cs) builds, and the comment card it
// hands to the list (CreateCommentItemView, PageLivestream.MauBinhLuan.cs).
public partial class PageLivestream
{
    ToolbarItem mnChonLive = null!;
    ToolbarItem mnKieuChotDon = null!;
    ToolbarItem mnXemLog = null!;
    ToolbarItem mnConext = null!;
    Grid gridMain = null!;
    StackLayout pnlButton = null!;
    Label lblSoLuongDaChot = null!;
    Label lblSoLuong = null!;
    Entry txtTimKiem = null!;
    ImageButton btnXoaTimKiem = null!;
    ImageButton btnTimKiem = null!;
    ImageButton btnQuetQRCode = null!;
    ImageButton btnLoc = null!;
    ImageButton btnMenuItem = null!;
    ImageButton btnCuonXuong = null!;
    CollectionView lwBinhLuan = null!;

    /// <summary>A log line; hienThiLenTrinhDuyet also shows it on screen (the toast flag of AddLog).</summary>
    void AddLog(string strThongBao, Color color, int indent = 0, bool hienThiLenTrinhDuyet = false)
        => AddLog(strThongBao, color, FontAttributes.None, indent, hienThiLenTrinhDuyet);

    private sealed class BinhLuanItemTemplate
    {
        public PageLivestream root = null!;
        public object LoadDataTemplate() => root.CreateCommentItemView();
    }
}
