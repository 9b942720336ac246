/*
 * A popup for picking a date and time, defaulting to one month ago or to a given moment, returns
 * the choice through a task. Confirm completes it with the combined value and cancel with null;
 * only the first tap closes the popup.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;

namespace FacebookLivePrinter.Pages.ThemSuaXoa.TinhThanh
{
    public partial class PopupChonThoiGian : Popup
    {
        /// <summary>
        /// Completed exactly once by confirm or cancel; the caller awaits its Task. A second
        /// tap before the popup closes finds it already completed and is ignored.
        /// </summary>
        private readonly TaskCompletionSource<DateTime?> _tcs = new TaskCompletionSource<DateTime?>();

        public PopupChonThoiGian()
        {
            InitializeComponent();

            datePicker.Date = DateTime.Now.AddMonths(-1).Date;
            timePicker.Time = DateTime.Now.AddMonths(-1).TimeOfDay;

            datePicker.MinimumDate = new DateTime(2000, 1, 1);
            // Future dates can't be picked, and this upper bound is fixed when the popup is built.
            datePicker.MaximumDate = DateTime.Now;
        }

        public PopupChonThoiGian(DateTime defaultDateTime) : this()
        {
            // Replaces the month-ago defaults set by the chained constructor, while its date range
            // still applies.
            datePicker.Date = defaultDateTime.Date;
            timePicker.Time = defaultDateTime.TimeOfDay;
        }

        private async void OnConfirmClicked(object sender, EventArgs e)
        {
            // A null date falls back to today and a null time to midnight; for example, no date
            // with 14:30 gives today at 14:30.
            var dateTime = (datePicker.Date ?? DateTime.Today).Add(timePicker.Time ?? TimeSpan.Zero);
            if (!_tcs.TrySetResult(dateTime)) return;
            await CloseAsync();
        }

        private async void OnCancelClicked(object sender, EventArgs e)
        {
            if (!_tcs.TrySetResult(null)) return;
            await CloseAsync();
        }

        /// <summary>
        /// The returned task finishes when either button is first tapped.
        /// </summary>
        public Task<DateTime?> GetSelectedDateTimeAsync() => _tcs.Task;
    }
}
