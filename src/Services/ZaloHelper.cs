using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace FacebookLivePrinter.Services
{
    public static class ZaloHelper
    {
        /// <summary>
        /// Mở tin nhắn Zalo với số điện thoại được chỉ định
        /// </summary>
        /// <param name="phoneNumber">Số điện thoại (có thể có hoặc không có mã quốc gia)</param>
        /// <returns>True nếu mở thành công, False nếu không</returns>
        public static async Task<bool> MoZaloVoiSoDienThoai(string phoneNumber)
        {
            // Null, empty or blank input returns false before any launch is tried.
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                return false;
            }

            // Any failure, including one thrown while normalising, ends as false instead of
            // reaching the caller.
            try
            {
                // Chuẩn hóa số điện thoại (loại bỏ dấu cách, dấu gạch ngang, etc.)
                string soDienThoaiChuan = ChuanHoaSoDienThoai(phoneNumber);

                // Cách 1: Thử mở qua deep link Zalo
                if (await Thử_DeepLink_Zalo(soDienThoaiChuan))
                {
                    return true;
                }

                // Cách 2: Thử mở qua URL scheme
                if (await Thử_URLScheme_Zalo(soDienThoaiChuan))
                {
                    return true;
                }

                // Cách 3: Mở qua zalo.me (web fallback)
                if (await Thử_ZaloMe_TrenTrinhDuyet(soDienThoaiChuan))
                {
                    return true;
                }

                // Not reached in practice, because the web fallback returns true unless opening
                // the link throws.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Chuẩn hóa số điện thoại về định dạng Zalo có thể nhận diện
        /// - Loại bỏ ký tự đặc biệt
        /// - Thêm mã quốc gia +84 nếu cần
        /// </summary>
        private static string ChuanHoaSoDienThoai(string phoneNumber)
        {
            // Loại bỏ dấu cách, dấu gạch ngang và dấu ngoặc
            string soSachSe = phoneNumber
                .Replace(" ", "")
                .Replace("-", "")
                .Replace("(", "")
                .Replace(")", "");

            // Nếu bắt đầu bằng "+84", bỏ dấu +
            if (soSachSe.StartsWith("+84"))
            {
                // "+84 912 345 678" becomes "84912345678" once spaces are stripped.
                return soSachSe.Substring(1); // Bỏ dấu +
            }

            // Nếu bắt đầu bằng "84", giữ nguyên
            if (soSachSe.StartsWith("84") && soSachSe.Length >= 11)
            {
                return soSachSe;
            }

            // Nếu bắt đầu bằng "0", thay bằng "84"
            if (soSachSe.StartsWith("0"))
            {
                // The leading zero of a domestic number is swapped for the country code, so
                // "0912345678" becomes "84912345678".
                return "84" + soSachSe.Substring(1);
            }

            // Mặc định thêm "84"
            return "84" + soSachSe;
        }

        /// <summary>
        /// Cách 1: Mở ứng dụng Zalo qua deep link
        /// </summary>
        private static async Task<bool> Thử_DeepLink_Zalo(string phoneNumber)
        {
            try
            {
                // Cấu trúc: zalo://chat?phone=84xxxxxxxxx
                string urlScheme = $"zalo://chat?phone={phoneNumber}";

                // Only opens when the system reports a handler for the scheme, so a missing app
                // yields false instead of an error.
                if (await Launcher.Default.CanOpenAsync(urlScheme))
                {
                    await Launcher.Default.OpenAsync(urlScheme);
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Cách 2: Mở ứng dụng Zalo qua URL scheme khác
        /// </summary>
        private static async Task<bool> Thử_URLScheme_Zalo(string phoneNumber)
        {
            try
            {
                // Format: zalo://qr/p/{phoneNumber}/chat
                string zaloUrlScheme = $"zalo://qr/p/{phoneNumber}/chat";

                // Same check as the first way, using a different path format on the same scheme.
                if (await Launcher.Default.CanOpenAsync(zaloUrlScheme))
                {
                    await Launcher.Default.OpenAsync(zaloUrlScheme);
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Cách 3: Mở qua Zalo.me chính thức (Fallback cuối cùng)
        /// Nếu ứng dụng Zalo không được cài, redirect đến trang web Zalo.me
        /// Link chính thức từ tài liệu phát triển Zalo
        /// </summary>
        private static async Task<bool> Thử_ZaloMe_TrenTrinhDuyet(string phoneNumber)
        {
            try
            {
                // Cấu trúc: https://zalo.me/{phoneNumber}
                string url = $"https://zalo.me/{phoneNumber}";
                // An unparsable number makes the Uri constructor throw, which the catch turns into
                // false.
                var uri = new Uri(url);
                await Launcher.Default.OpenAsync(uri);
                // True means a launch was requested, not that a chat actually opened.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Kiểm tra xem Zalo có được cài đặt trên thiết bị hay không
        /// </summary>
        public static async Task<bool> KiemTraZaloDaCaiDat()
        {
            try
            {
                // Only checks that some handler for the bare scheme exists; any exception counts
                // as not installed.
                return await Launcher.Default.CanOpenAsync("zalo://");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Mở trang tải Zalo (zalo.me)
        /// </summary>
        public static async Task MoTrangTaiZalo()
        {
            try
            {
                // Failures are swallowed, so the caller gets no sign the page did not open.
                await Launcher.Default.OpenAsync(new Uri("https://zalo.me"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hiển thị dialog xác nhận hoặc tự động mở Zalo
        /// Trả về kết quả từ phương thức MoZaloVoiSoDienThoai()
        /// </summary>
        public static async Task<bool> MoZaloHoacHuongDanCaiDat(string phoneNumber)
        {
            // Thử mở Zalo với số điện thoại
            bool zaloMoThanhCong = await MoZaloVoiSoDienThoai(phoneNumber);

            // When the app is installed but every way failed, the user is told nothing.
            if (!zaloMoThanhCong)
            {
                bool zaloDaCaiDat = await KiemTraZaloDaCaiDat();

                if (!zaloDaCaiDat)
                {
                    // Uses the page of the first window; with no window or page, no prompt is
                    // shown.
                    var trangHienTai = Microsoft.Maui.Controls.Application.Current?.Windows?.FirstOrDefault()?.Page;
                    if (trangHienTai != null)
                    {
                        bool traTrangTai = await trangHienTai.DisplayAlertAsync(
                            "Chưa cài đặt Zalo",
                            "Bạn chưa cài đặt Zalo. Bạn có muốn tải ứng dụng Zalo không?",
                            "Có",
                            "Không");

                        if (traTrangTai)
                        {
                            await MoTrangTaiZalo();
                        }
                    }
                }
            }

            return zaloMoThanhCong;
        }
    }
}
