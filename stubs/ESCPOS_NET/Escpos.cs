// Stand-in for ESCPOS_NET (not served by NuGet here): builds ESC/POS command bytes and sends them
// to a network printer over TCP.
using System.Net.Sockets;
using System.Text;

namespace ESCPOS_NET
{
    public class ImmediateNetworkPrinterSettings
    {
        /// <summary>"host:port"</summary>
        public string ConnectionString { get; set; } = "";
        public string? PrinterName { get; set; }
    }

    public class ImmediateNetworkPrinter(ImmediateNetworkPrinterSettings settings)
    {
        public async Task WriteAsync(params byte[][] arrays)
        {
            var i = settings.ConnectionString.LastIndexOf(':');
            using var client = new TcpClient();
            await client.ConnectAsync(settings.ConnectionString[..i], int.Parse(settings.ConnectionString[(i + 1)..]));
            using var stream = client.GetStream();
            foreach (var bytes in arrays)
                await stream.WriteAsync(bytes);
            await stream.FlushAsync();
        }
    }
}

namespace ESCPOS_NET.Utilities
{
    public static class ByteSplicer
    {
        public static byte[] Combine(params byte[][] arrays) => arrays.SelectMany(a => a).ToArray();
    }
}

namespace ESCPOS_NET.Emitters
{
    public enum CodePage { PC437_USA_STANDARD_EUROPE_DEFAULT = 0, TCVN3_VIETNAMESE_1 = 30, TCVN3_VIETNAMESE_2 = 31, WPC1258_VIETNAMESE = 52 }

    [Flags]
    public enum PrintStyle { None = 0, FontB = 1, Bold = 8, DoubleHeight = 16, DoubleWidth = 32, Underline = 128 }

    /// <summary>Epson ESC/POS command set.</summary>
    public class EPSON
    {
        const byte ESC = 0x1B, GS = 0x1D, LF = 0x0A;

        public byte[] CenterAlign() => [ESC, (byte)'a', 1];
        public byte[] LeftAlign() => [ESC, (byte)'a', 0];
        public byte[] RightAlign() => [ESC, (byte)'a', 2];
        public byte[] CodePage(CodePage page) => [ESC, (byte)'t', (byte)page];
        public byte[] SetStyles(PrintStyle style) => [ESC, (byte)'!', (byte)style];
        public byte[] FullCut() => [GS, (byte)'V', 0];

        /// <summary>The text as single bytes (the printer's code page gives them meaning), then a line feed.</summary>
        public byte[] PrintLine(string line)
            => (line ?? "").Select(c => c < 256 ? (byte)c : (byte)'?').Append(LF).ToArray();
    }
}
