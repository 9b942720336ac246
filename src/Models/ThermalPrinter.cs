using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FacebookLivePrinter.Models
{
    public class ThermalPrinter
    {
        // Semaphore để ngăn in đồng thời
        private static SemaphoreSlim _printerSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Chuyển đổi hình ảnh thành dữ liệu raster bits cho in
        /// </summary>
        public static byte[] ConvertBitmapToRasterData(SKBitmap bitmap, byte threshold = 128)
        {
            // Reads pixels one by one through GetPixel, so cost grows with width times height; a
            // 384x1000 image means 384,000 calls.
            int width = bitmap.Width;
            int height = bitmap.Height;
            // Rounds up so a partial last byte still holds the right-hand pixels: width 385 gives
            // 49 bytes per row, with 7 padding bits left at 0 (white).
            int bytesPerRow = (width + 7) / 8; // Mỗi byte chứa 8 pixel

            byte[] rasterData = new byte[bytesPerRow * height];

            // Chuyển đổi từng pixel thành bit
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    var color = bitmap.GetPixel(x, y);

                    // Tính giá trị grayscale
                    byte grayValue = (byte)(color.Red * 0.3 + color.Green * 0.59 + color.Blue * 0.11);

                    // Bit là 1 (đen) nếu giá trị pixel thấp hơn ngưỡng
                    if (grayValue < threshold)
                    {
                        // Rows are packed back to back with no gap, matching the byte count that
                        // RasterBitImageCommand is given for the same width and height.
                        int byteIndex = y * bytesPerRow + x / 8;
                        // Most significant bit first: pixel x=0 lands in bit 7 and pixel x=7 in
                        // bit 0 of the same byte.
                        int bitIndex = 7 - (x % 8);
                        rasterData[byteIndex] |= (byte)(1 << bitIndex);
                    }
                }
            }

            return rasterData;
        }

        /// <summary>
        /// Tạo dữ liệu lệnh in hình ảnh ESC/POS
        /// </summary>
        public static byte[] CreateImagePrintData(SKBitmap bitmap, byte threshold = 128)
        {
            // Builds one self-contained job: init, centre, raster header and data, three feeds,
            // then a full cut, in that order.
            using (MemoryStream stream = new MemoryStream())
            {
                // Initialize printer
                stream.Write(ESCPOSCommands.INIT, 0, ESCPOSCommands.INIT.Length);

                // Align center
                stream.Write(ESCPOSCommands.ALIGN_CENTER, 0, ESCPOSCommands.ALIGN_CENTER.Length);

                // Chuyển đổi hình ảnh thành dữ liệu raster bitmap
                byte[] rasterData = ConvertBitmapToRasterData(bitmap, threshold);
                // The header must describe the same bitmap the raster data came from, or the
                // printer reads the wrong number of bytes and prints the rest as garbage.
                byte[] rasterCommand = ESCPOSCommands.RasterBitImageCommand(bitmap.Width, bitmap.Height);

                // Gửi lệnh raster bit image và dữ liệu
                stream.Write(rasterCommand, 0, rasterCommand.Length);
                stream.Write(rasterData, 0, rasterData.Length);

                // Đẩy 3 dòng sau khi in để không bị mép cắt nội dung
                for (int i = 0; i < 3; i++)
                    stream.Write(ESCPOSCommands.LF, 0, ESCPOSCommands.LF.Length);

                // Cắt giấy
                stream.Write(ESCPOSCommands.CUT_FULL, 0, ESCPOSCommands.CUT_FULL.Length);

                return stream.ToArray();
            }
        }

        /// <summary>
        /// In dữ liệu ra máy in nhiệt (với cơ chế thử lại)
        /// </summary>
        public static async Task<bool> PrintAsync(byte[] printData, string ipAddress, int port, int retryCount = 3)
        {
            // A single static semaphore serialises every print in the process, even to different
            // printers, so a slow or unreachable printer holds up all other jobs.
            await _printerSemaphore.WaitAsync();

            try
            {
                Exception lastException = null;
                int attempt = 0;

                // With retryCount of 0 or less the loop never runs and the method returns false
                // without connecting.
                while (attempt < retryCount)
                {
                    try
                    {
                        // Back-off grows with the attempt number: 500 ms before the second try,
                        // 1000 ms before the third.
                        if (attempt > 0)
                        {
                            // Đợi trước khi thử lại
                            await Task.Delay(500 * attempt);
                            Console.WriteLine($"Thử lại lần {attempt + 1}...");
                        }

                        using (TcpClient client = new TcpClient())
                        {
                            // Kết nối với timeout
                            var connectTask = client.ConnectAsync(ipAddress, port);
                            // Connect gets 5 s. On timeout the abandoned connect task is left
                            // running and is dropped together with the client.
                            if (await Task.WhenAny(connectTask, Task.Delay(5000)) != connectTask)
                                throw new TimeoutException("Không thể kết nối đến máy in trong thời gian cho phép");

                            // Awaiting the finished task rethrows a connection failure here,
                            // inside the retry try block, so it counts as a failed attempt.
                            await connectTask; // Đảm bảo không có exception ẩn

                            // Only ever enlarges the socket buffer, so the whole job can sit in
                            // it.
                            client.SendBufferSize = Math.Max(client.SendBufferSize, printData.Length);

                            using (NetworkStream stream = client.GetStream())
                            {
                                // Configure stream timeouts
                                client.ReceiveTimeout = 10000;
                                client.SendTimeout = 10000;

                                // Gửi lệnh khởi tạo
                                await stream.WriteAsync(ESCPOSCommands.INIT, 0, ESCPOSCommands.INIT.Length);
                                // A second INIT is sent ahead of the job's own bytes, which
                                // usually begin with INIT as well; the 100 ms pause gives the
                                // printer time to reset first.
                                await Task.Delay(100); // Chờ máy in xử lý lệnh

                                // Gửi dữ liệu theo từng gói nhỏ để tránh quá tải máy in
                                const int packetSize = 1024; // Kích thước mỗi gói gửi đi

                                // Sends in 1024-byte slices; a 2500-byte job goes out as 1024,
                                // 1024 and 452.
                                for (int offset = 0; offset < printData.Length; offset += packetSize)
                                {
                                    int length = Math.Min(packetSize, printData.Length - offset);
                                    await stream.WriteAsync(printData, offset, length);
                                    await stream.FlushAsync();

                                    // Nghỉ giữa các gói để máy in xử lý
                                    if (length == packetSize)
                                        await Task.Delay(20);
                                }

                                // Chờ máy in hoàn thành in
                                await Task.Delay(500);
                            }

                            // Success means every byte was written to the socket; the printer
                            // itself is never asked whether it printed.
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        lastException = ex;
                        // Any exception, timeouts included, is caught here and the loop moves on
                        // to the next attempt.
                        Console.WriteLine($"Lỗi lần {attempt + 1}: {ex.Message}");
                        // Tiếp tục thử lại
                    }

                    attempt++;
                }

                // Nếu đã thử tất cả các lần mà vẫn lỗi thì ném lại lỗi cuối cùng
                if (lastException != null)
                    throw lastException;

                return false;
            }
            catch (Exception ex)
            {
                // Ghi log lỗi
                Console.WriteLine("Lỗi khi in: " + ex.Message);
                return false;
            }
            finally
            {
                // Released in finally so that a failed job cannot leave the semaphore held and
                // block every later print.
                _printerSemaphore.Release();
            }
        }

        /// <summary>
        /// Kiểm tra trạng thái máy in
        /// </summary>
        public static async Task<bool> CheckPrinterStatusAsync(string ipAddress, int port, int timeout = 3000)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // Thiết lập timeout kết nối
                    var connectTask = client.ConnectAsync(ipAddress, port);
                    if (await Task.WhenAny(connectTask, Task.Delay(timeout)) != connectTask)
                        return false;

                    try
                    {
                        await connectTask; // Đảm bảo không có exception ẩn

                        using (NetworkStream stream = client.GetStream())
                        {
                            // Gửi yêu cầu kiểm tra trạng thái
                            await stream.WriteAsync(ESCPOSCommands.STATUS_REQUEST, 0, ESCPOSCommands.STATUS_REQUEST.Length);

                            // Đặt timeout cho phản hồi
                            client.ReceiveTimeout = timeout;
                            byte[] response = new byte[1];

                            // Đọc phản hồi với timeout
                            var readTask = stream.ReadAsync(response, 0, 1);
                            // A printer that stays connected but never answers costs up to two
                            // timeouts: one for connect and one for read.
                            if (await Task.WhenAny(readTask, Task.Delay(timeout)) != readTask)
                                return false;

                            return true;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Chia bitmap thành nhiều phần nhỏ hơn để in
        /// </summary>
        public static List<SKBitmap> SplitBitmapIntoChunks(SKBitmap bitmap, int chunkHeight)
        {
            List<SKBitmap> chunks = new List<SKBitmap>();

            int width = bitmap.Width;
            int height = bitmap.Height;

            // Số lượng phần
            int chunkCount = (int)Math.Ceiling((double)height / chunkHeight);

            for (int i = 0; i < chunkCount; i++)
            {
                int currentChunkHeight = Math.Min(chunkHeight, height - i * chunkHeight);
                if (currentChunkHeight <= 0)
                    break;

                // Tạo bitmap mới cho phần này
                SKBitmap chunk = new SKBitmap(width, currentChunkHeight, false);

                // Copy phần hình ảnh
                using (SKCanvas canvas = new SKCanvas(chunk))
                {
                    canvas.Clear(SKColors.White);

                    // Copy từ vị trí i * chunkHeight trong bitmap gốc
                    SKRect sourceRect = new SKRect(0, i * chunkHeight, width, i * chunkHeight + currentChunkHeight);
                    SKRect destRect = new SKRect(0, 0, width, currentChunkHeight);

                    // The source and destination rectangles are the same size, so each strip is
                    // copied 1:1 with no scaling.
                    canvas.DrawBitmap(bitmap, sourceRect, destRect);
                }

                chunks.Add(chunk);
            }

            return chunks;
        }

        /// <summary>
        /// In hình ảnh từ UI với xử lý tối ưu
        /// </summary>
        public static async Task<bool> PrintFromUIAsync(SKBitmap bitmap, string ipAddress, int port, int maxWidth = 384, int maxChunkHeight = 256)
        {
            // Danh sách bitmap cần giải phóng sau khi in
            List<SKBitmap> bitmapsToDispose = new List<SKBitmap>();

            try
            {
                // 1. Kiểm tra máy in có sẵn sàng không
                if (!await CheckPrinterStatusAsync(ipAddress, port))
                {
                    Console.WriteLine("Máy in không sẵn sàng hoặc không kết nối được");
                    return false;
                }

                // 2. Resize bitmap nếu quá rộng
                SKBitmap resizedBitmap = bitmap;
                if (bitmap.Width > maxWidth)
                {
                    float ratio = (float)maxWidth / bitmap.Width;
                    // Keeps the aspect ratio and truncates: 800x1000 scaled to width 384 gives
                    // ratio 0.48 and height 480.
                    int newHeight = (int)(bitmap.Height * ratio);
                    resizedBitmap = bitmap.Resize(new SKImageInfo(maxWidth, newHeight), new SKSamplingOptions(SKFilterMode.Linear));
                    bitmapsToDispose.Add(resizedBitmap);
                }

                // 3. Hình ảnh dùng để in
                SKBitmap processedBitmap = resizedBitmap;
                // When no resize happened, processedBitmap is the caller's own bitmap, so it is
                // left for the caller to dispose; a resized copy is already in bitmapsToDispose.

                // 4. Chia nhỏ hình ảnh thành các phần
                var chunks = SplitBitmapIntoChunks(processedBitmap, maxChunkHeight);
                bitmapsToDispose.AddRange(chunks);

                // 5. In từng phần
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(ESCPOSCommands.INIT, 0, ESCPOSCommands.INIT.Length);
                    ms.Write(ESCPOSCommands.ALIGN_CENTER, 0, ESCPOSCommands.ALIGN_CENTER.Length);

                    // Each chunk gets its own raster header; the single LF between chunks may show
                    // as a thin blank band on the paper.
                    foreach (var chunk in chunks)
                    {
                        byte[] rasterData = ConvertBitmapToRasterData(chunk);
                        byte[] rasterCommand = ESCPOSCommands.RasterBitImageCommand(chunk.Width, chunk.Height);

                        ms.Write(rasterCommand, 0, rasterCommand.Length);
                        ms.Write(rasterData, 0, rasterData.Length);

                        // Thêm dòng trống nhỏ giữa các chunk để tách biệt nhưng không quá nhiều
                        ms.Write(ESCPOSCommands.LF, 0, ESCPOSCommands.LF.Length);
                    }

                    // Thêm dòng trống và cắt giấy
                    for (int i = 0; i < 3; i++)
                        ms.Write(ESCPOSCommands.LF, 0, ESCPOSCommands.LF.Length);

                    ms.Write(ESCPOSCommands.CUT_FULL, 0, ESCPOSCommands.CUT_FULL.Length);

                    // The job is sent as one buffer, so a failed attempt resends the whole job and
                    // never resumes part way.
                    return await PrintAsync(ms.ToArray(), ipAddress, port);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Lỗi khi in từ UI: {ex.Message}");
                return false;
            }
            finally
            {
                // Giải phóng bộ nhớ
                foreach (var bmp in bitmapsToDispose)
                {
                    bmp.Dispose();
                }
            }
        }

        /// <summary>
        /// Tạo ảnh với thuật toán dithering Floyd-Steinberg để cải thiện chất lượng hình ảnh
        /// </summary>
        public static SKBitmap ApplyDithering(SKBitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;

            // Tạo bitmap mới
            SKBitmap ditheredBitmap = new SKBitmap(width, height, false);

            // Mảng lưu lỗi cho từng kênh màu
            float[,] error1 = new float[width, height];
            float[,] error2 = new float[width, height];
            float[,] error3 = new float[width, height];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    var color = bitmap.GetPixel(x, y);

                    // Giá trị màu hiện tại cộng với lỗi
                    int red = (int)(Math.Min(255, Math.Max(0, color.Red + error1[x, y])));
                    int green = (int)(Math.Min(255, Math.Max(0, color.Green + error2[x, y])));
                    int blue = (int)(Math.Min(255, Math.Max(0, color.Blue + error3[x, y])));

                    // Tính grayscale
                    byte gray = (byte)(red * 0.3 + green * 0.59 + blue * 0.11);

                    // Quyết định điểm đen trắng
                    SKColor newColor = gray < 128 ? SKColors.Black : SKColors.White;

                    // Đặt màu ngay lập tức
                    ditheredBitmap.SetPixel(x, y, newColor);

                    // Tính lỗi
                    int errorR = red - newColor.Red;
                    int errorG = green - newColor.Green;
                    int errorB = blue - newColor.Blue;

                    // Phân phối lỗi cho các pixel lân cận (Floyd-Steinberg)
                    if (x + 1 < width)
                    {
                        // The weights 7, 3, 5 and 1 add up to 16, so all of the error is passed
                        // on. Weights that would land outside the image are dropped at the edges.
                        error1[x + 1, y] += errorR * 7 / 16.0f;
                        error2[x + 1, y] += errorG * 7 / 16.0f;
                        error3[x + 1, y] += errorB * 7 / 16.0f;
                    }

                    if (y + 1 < height)
                    {
                        if (x - 1 >= 0)
                        {
                            error1[x - 1, y + 1] += errorR * 3 / 16.0f;
                            error2[x - 1, y + 1] += errorG * 3 / 16.0f;
                            error3[x - 1, y + 1] += errorB * 3 / 16.0f;
                        }

                        error1[x, y + 1] += errorR * 5 / 16.0f;
                        error2[x, y + 1] += errorG * 5 / 16.0f;
                        error3[x, y + 1] += errorB * 5 / 16.0f;

                        if (x + 1 < width)
                        {
                            error1[x + 1, y + 1] += errorR * 1 / 16.0f;
                            error2[x + 1, y + 1] += errorG * 1 / 16.0f;
                            error3[x + 1, y + 1] += errorB * 1 / 16.0f;
                        }
                    }
                }
            }

            return ditheredBitmap;
        }

        /// <summary>
        /// Caller disposes the returned bitmap. Text is laid out inside width minus 20, leaving a
        /// 10-pixel margin on each side.
        /// </summary>
        public static SKBitmap CreateTextImage(string text, int width = 384, int fontSize = 20, bool isBold = false, bool isItalic = false)
        {
            var fontWeight = isBold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal;
            var fontSlant = isItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;

            // A null family name asks for the platform's default font with the chosen weight and
            // slant.
            var typeface = SKTypeface.FromFamilyName(
                null,
                fontWeight,
                SKFontStyleWidth.Normal,
                fontSlant
            );


            // Tạo font
            var font = new SKFont
            {
                Typeface = typeface,
                Size = fontSize,
                ScaleX = 1.0f,
                SkewX = 0,
                Edging = SKFontEdging.Antialias,
                Subpixel = true
            };

            using (var paint = new SKPaint())
            {
                paint.Color = SKColors.Black;
                paint.IsAntialias = true;

                // Đảm bảo text wrapping để không bị vượt quá chiều rộng
                string wrappedText = WrapTextToWidth(text, font, width - 20);
                // AppendLine writes Environment.NewLine; on a platform whose newline is CRLF, each
                // line would keep a trailing '\r' after this split.
                string[] lines = wrappedText.Split('\n');

                // Đo kích thước cần thiết
                int lineHeight = (int)font.Size + 5;
                int totalHeight = lineHeight * lines.Length + 20; // Thêm padding

                // Tạo bitmap
                SKBitmap bitmap = new SKBitmap(width, totalHeight, false);

                using (SKCanvas canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(SKColors.White);

                    float x = width / 2f; // Center position
                    float y = 10 + font.Size; // Starting y position

                    // Vẽ từng dòng
                    foreach (var line in lines)
                    {
                        using (var blob = SKTextBlob.Create(line, font))
                        {
                            // Đo kích thước của dòng
                            font.MeasureText(line, out SKRect bounds);
                            var lineWidth = bounds.Width;

                            // Center text
                            float offset = x - lineWidth / 2;

                            // Vẽ dòng
                            canvas.DrawText(line, offset, y, font, paint);
                            y += lineHeight;
                        }
                    }
                }

                return bitmap;
            }
        }

        /// <summary>
        /// Phân trang text thành các dòng có độ rộng giới hạn
        /// </summary>
        private static string WrapTextToWidth(string text, SKFont font, float maxWidth)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // Trường hợp text ngắn
            if (font.MeasureText(text) <= maxWidth)
                return text;

            // Splits only on single spaces. A word wider than maxWidth stays whole on its own line
            // and gets clipped when drawn. Newlines already in the text are not treated as breaks
            // here.
            string[] words = text.Split(' ');
            StringBuilder wrappedText = new StringBuilder();
            string currentLine = string.Empty;

            foreach (var word in words)
            {
                // Kiểm tra nếu thêm từ này vào dòng hiện tại có vượt quá giới hạn chiều rộng không
                string testLine = currentLine.Length > 0 ? currentLine + " " + word : word;

                if (font.MeasureText(testLine) <= maxWidth)
                {
                    currentLine = testLine;
                }
                else
                {
                    // Thêm dòng hiện tại vào kết quả và bắt đầu một dòng mới
                    if (wrappedText.Length > 0)
                        wrappedText.AppendLine();

                    wrappedText.Append(currentLine);
                    currentLine = word;
                }
            }

            // Thêm dòng cuối cùng nếu còn
            if (currentLine.Length > 0)
            {
                if (wrappedText.Length > 0)
                    wrappedText.AppendLine();

                wrappedText.Append(currentLine);
            }

            return wrappedText.ToString();
        }
    }
}
