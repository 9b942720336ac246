/*
 * Builds forms in code. PageBieuMau stacks label-and-control rows in a scroll view and sends its
 * save button to the abstract Luu. PageCaiDatThongSo deserializes a settings object from JSON and
 * makes one row per writable property by reflection. On save, it converts the rows back, raises
 * the new JSON and closes the page.
 */
using System.Globalization;
using System.Reflection;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Behaviors;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using Newtonsoft.Json;

namespace FacebookLivePrinter.Pages;

/// <summary>
/// A form built in code: labelled rows one under the other and a save button at the bottom, as the
/// add and edit pages lay them out in XAML.
/// </summary>
public abstract class PageBieuMau : ContentPage
{
    protected readonly VerticalStackLayout pnlMain = new() { Padding = 10, Spacing = 5 };
    protected readonly Button btnLuu = new() { Text = NgonNgu.Luu };

    protected PageBieuMau(string tieuDe)
    {
        Title = tieuDe;
        Behaviors.Add(new StatusBarBehavior { StatusBarColor = (Color)Application.Current!.Resources["Primary"] });
        btnLuu.Clicked += async (s, e) => await Luu();
        Content = new ScrollView { Content = pnlMain };
        // The button is added on Appearing rather than in the constructor. That places it below
        // the rows that subclass constructors add after this base constructor returns. The
        // Contains check keeps later appearances from adding it again.
        Appearing += (s, e) => { if (!pnlMain.Contains(btnLuu)) pnlMain.Add(btnLuu); };
    }

    protected abstract Task Luu();

    protected T Dong<T>(string nhan, T view) where T : View
    {
        pnlMain.Add(new Label { Text = nhan, FontAttributes = FontAttributes.Bold });
        pnlMain.Add(view);
        return view;
    }

    protected Entry ONhap(string nhan, object giaTri, bool laSo = false)
        => Dong(nhan, new Entry { Text = Convert.ToString(giaTri, CultureInfo.CurrentCulture), Keyboard = laSo ? Keyboard.Numeric : Keyboard.Default });

    protected Switch OBat(string nhan, bool giaTri) => Dong(nhan, new Switch { IsToggled = giaTri });

    protected Picker OChon<T>(string nhan, IList<T> nguon, Func<T, bool> dangChon, string hienThi)
    {
        // The cast requires the source to also be a non-generic IList, as List<T> is. When no item
        // matches, FirstOrDefault gives null and nothing is selected.
        var picker = new Picker { ItemsSource = (System.Collections.IList)nguon, ItemDisplayBinding = new Binding(hienThi) };
        picker.SelectedItem = nguon.FirstOrDefault(dangChon);
        return Dong(nhan, picker);
    }

    /// <summary>
    /// Text that does not parse under the current culture, including empty text, becomes 0.
    /// </summary>
    protected static float So(Entry entry) => float.TryParse(entry.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out var so) ? so : 0;

    protected static Task BaoLoi(string khoa) => Toast.Make(mdlGlobals.DaNgonNgu[khoa].ToString()).Show();
}

/// <summary>
/// A carrier account's settings (the JSON of clsThongSoGHN, clsThongSoBest): one row a setting,
/// by the settings' names, as PageCaiDatThongSoJT lays out those of J&amp;T.
/// </summary>
public abstract class PageCaiDatThongSo<T> : PageBieuMau where T : new()
{
    public event EventHandler<string> ThongSoCapNhat;
    readonly T thongSo;
    readonly List<(PropertyInfo thuocTinh, View view)> cacDong = new();

    protected PageCaiDatThongSo(string tieuDe, string thongSoJson) : base(tieuDe)
    {
        // Empty JSON, or JSON that deserializes to null, yields a default object.
        thongSo = string.IsNullOrEmpty(thongSoJson) ? new T() : JsonConvert.DeserializeObject<T>(thongSoJson) ?? new T();
        foreach (var p in typeof(T).GetProperties().Where(p => p.CanWrite))
        {
            var giaTri = p.GetValue(thongSo);
            // Bool properties get a switch; all others get an entry, with a numeric keyboard for
            // anything but string and DateTime.
            View view = p.PropertyType == typeof(bool) ? OBat(p.Name, (bool)giaTri)
                : ONhap(p.Name, giaTri, p.PropertyType != typeof(string) && p.PropertyType != typeof(DateTime));
            cacDong.Add((p, view));
        }
    }

    protected override async Task Luu()
    {
        foreach (var (p, view) in cacDong)
        {
            object giaTri = view is Switch sw ? sw.IsToggled : ((Entry)view).Text;
            try
            {
                // Nullable types convert to their underlying type. A value that fails to parse
                // stops the save at that property: earlier properties stay set on the object, no
                // event is raised and the page stays open.
                if (p.PropertyType != typeof(bool) && p.PropertyType != typeof(string))
                    giaTri = Convert.ChangeType(giaTri, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType, CultureInfo.CurrentCulture);
                p.SetValue(thongSo, giaTri);
            }
            catch (FormatException)
            {
                await Toast.Make(mdlGlobals.DaNgonNgu["DuLieuSai"].ToString() + ": " + p.Name).Show();
                return;
            }
        }
        ThongSoCapNhat?.Invoke(this, JsonConvert.SerializeObject(thongSo));
        await Navigation.PopAsync();
    }
}
