/*
 * Plain settable record of one log line: message text, display color and time.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace FacebookLivePrinter.Pages.NghiepVu.DayDon
{
    public class LogEntry
    {
        public string Message { get; set; }
        public Color TextColor { get; set; }
        /// <summary>
        /// Not filled in automatically; stays DateTime.MinValue until assigned.
        /// </summary>
        public DateTime Timestamp { get; set; }
    }
}
