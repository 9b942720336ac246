/*
 * Pulls a post identifier out of a shared post, video or reel link by trying a fixed list of
 * regular expressions and then falling back to any long run of digits. Short links cannot be
 * matched directly, so MoRongLink expands them first by sending requests and reading each
 * redirect's Location header itself, for up to five hops. TrichPostIDAsync ties these together: it
 * expands only when LaLinkRutGon flags the link as short, then extracts. No state is shared
 * between calls.
 */
namespace FacebookLivePrinter.Models
{
    public static class clsFacebookHelper
    {
        public static string TrichPostID(string url)
        {
            // Null, empty or whitespace input gives an empty string, never null.
            if (string.IsNullOrWhiteSpace(url)) return "";
            url = url.Trim();

            // Các format thường gặp
            string[] patterns =
            {
                "/posts/(pfbid[\\w]+)",
                "/videos/(\\d+)",
                "/reel/(\\d+)",
                "/posts/(\\d+)",
                "[?&]v=(\\d+)",
                "story_fbid=(pfbid[\\w]+)",
                "story_fbid=(\\d+)",
                "[?&]fbid=(pfbid[\\w]+)",
                "[?&]fbid=(\\d+)"
            };

            foreach (string p in patterns)
            {
                var any = System.Text.RegularExpressions.Regex.Match(url, p);
                if (any.Success)
                {
                    return any.Groups[1].Value;
                }
            }

            // Fallback: token số đầu tiên có từ 6 chữ số trở lên
            var longest = System.Text.RegularExpressions.Regex.Match(url, @"(\d{6,})");
            // Regex.Match returns the leftmost run of at least six digits, not the longest:
            // "a/12345/9876543" gives 9876543 because 12345 has only five digits, and a link with
            // no such run gives "".
            return longest.Success ? longest.Groups[1].Value : "";
        }

        /// <summary>
        /// Case-insensitive substring test that may match anywhere in the string, including the
        /// query; null or whitespace counts as not short.
        /// </summary>
        public static bool LaLinkRutGon(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return false;
            string l = url.ToLowerInvariant();
            return l.Contains("fb.watch") || l.Contains("/share/");
        }

        public static async Task<string> MoRongLink(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return url;
            url = url.Trim();

            // At most five requests; the loop also stops as soon as the current URL no longer
            // looks short, so it stops following redirects once it reaches a full link.
            for (int i = 0; i < 5; i++)
            {
                if (!LaLinkRutGon(url)) break;

                // A new handler and client are created and disposed on every hop.
                try
                {
                    // KHÔNG follow redirect tự động -> tự đọc header Location
                    using var handler = new System.Net.Http.HttpClientHandler
                    {
                        AllowAutoRedirect = false
                    };

                    using var client = new System.Net.Http.HttpClient(handler)
                    {
                        Timeout = TimeSpan.FromSeconds(20)
                    };

                    client.DefaultRequestHeaders.Add("User-Agent", "PostmanRuntime/7.32.3");

                    using var resp = await client.GetAsync(url);

                    // A response with no Location header is treated as the end of the chain, and
                    // the current URL is kept.
                    if (resp.Headers.Location != null)
                    {
                        // Location có thể là URL tương đối → ghép với URL gốc
                        Uri next = resp.Headers.Location;
                        url = next.IsAbsoluteUri
                            ? next.ToString()
                            : new Uri(new Uri(url), next).ToString();
                    }
                    else
                    {
                        break; // không còn redirect, dừng lại
                    }
                }
                catch
                {
                    // Any exception, including the 20-second timeout, ends expansion and returns
                    // the last URL reached rather than throwing.
                    break; // lỗi mạng → giữ nguyên url hiện tại
                }
            }

            return url;
        }

        /// <summary>
        /// Long links skip the network entirely and go straight to pattern matching.
        /// </summary>
        public static async Task<string> TrichPostIDAsync(string url)
        {
            if (LaLinkRutGon(url))
                url = await MoRongLink(url);

            return TrichPostID(url);
        }
    }
}
