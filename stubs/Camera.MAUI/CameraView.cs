// Stand-in for Camera.MAUI and Camera.MAUI.ZXing (not served by NuGet here). The camera is a device
// and is not rebuilt: the view lists one back camera, and a frame handed to it with ProcessFrame is
// decoded by the served ZXing.Net and reported through BarcodeDetected.
using ZXing;
using ZXing.Common;

namespace Camera.MAUI
{
    public enum CameraPosition { Unknow, Back, Front }
    public enum CameraResult { Success, AccessError, NoCameraSelected, NotInitiated }

    public enum BarcodeFormat
    {
        AZTEC, CODABAR, CODE_39, CODE_93, CODE_128, DATA_MATRIX, EAN_8, EAN_13, ITF, MAXICODE, PDF_417,
        QR_CODE, RSS_14, RSS_EXPANDED, UPC_A, UPC_E, UPC_EAN_EXTENSION, MSI, PLESSEY, IMB, PHARMA_CODE
    }

    public class CameraInfo
    {
        public string Name { get; set; } = "";
        public string DeviceId { get; set; } = "";
        public CameraPosition Position { get; set; }
    }

    public class BarcodeDecodeOptions
    {
        public bool AutoRotate { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; } = new();
        public bool ReadMultipleCodes { get; set; }
        public bool TryHarder { get; set; }
        public bool TryInverted { get; set; }
    }

    public interface IBarcodeDecoder
    {
        Result[]? Decode(byte[] rgb24, int width, int height, BarcodeDecodeOptions options);
    }

    public class CameraView : ContentView
    {
        public event EventHandler? CamerasLoaded;
        public event ZXingHelper.BarcodeResultHandler? BarcodeDetected;

        public List<CameraInfo> Cameras { get; } = new();
        public CameraInfo? Camera { get; set; }
        public IBarcodeDecoder? BarCodeDecoder { get; set; }
        public BarcodeDecodeOptions BarCodeOptions { get; set; } = new();
        /// <summary>
        /// The frame rate and thread settings are kept but never read here; frames are decoded only
        /// when ProcessFrame is called.
        /// </summary>
        public int BarCodeDetectionFrameRate { get; set; } = 10;
        public int BarCodeDetectionMaxThreads { get; set; } = 1;
        public bool ControlBarcodeResultDuplicate { get; set; }
        public bool BarCodeDetectionEnabled { get; set; }
        public bool IsRunning { get; private set; }
        string? lastText;

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Unlike Camera.MAUI, which lists the device's cameras, this stub always lists a
            // single back camera, added once when the view first gets a parent.
            if (Parent is null || Cameras.Count > 0) return;
            Cameras.Add(new CameraInfo { Name = "Back camera", DeviceId = "0", Position = CameraPosition.Back });
            Dispatcher.Dispatch(() => CamerasLoaded?.Invoke(this, EventArgs.Empty));
        }

        public Task<CameraResult> StartCameraAsync(Size resolution = default)
        {
            // No camera hardware is opened: starting only sets IsRunning, and any call with a
            // camera selected reports Success.
            if (Camera is null) return Task.FromResult(CameraResult.NoCameraSelected);
            IsRunning = true;
            return Task.FromResult(CameraResult.Success);
        }

        public Task<CameraResult> StopCameraAsync()
        {
            IsRunning = false;
            return Task.FromResult(CameraResult.Success);
        }

        /// <summary>A frame from the camera (24-bit RGB): decoded when detection is on.</summary>
        public void ProcessFrame(byte[] rgb24, int width, int height)
        {
            if (!IsRunning || !BarCodeDetectionEnabled || BarCodeDecoder is null) return;
            var results = BarCodeDecoder.Decode(rgb24, width, height, BarCodeOptions);
            if (results is not { Length: > 0 }) return;
            if (ControlBarcodeResultDuplicate && results[0].Text == lastText) return;
            lastText = results[0].Text;
            BarcodeDetected?.Invoke(this, new ZXingHelper.BarcodeEventArgs { Result = results });
        }
    }

    public static class ZXingHelper
    {
        public delegate void BarcodeResultHandler(object sender, BarcodeEventArgs args);

        public class BarcodeEventArgs : EventArgs
        {
            public Result[] Result { get; init; } = [];
        }
    }
}

namespace Camera.MAUI.ZXing
{
    using global::ZXing;

    public class ZXingBarcodeDecoder : IBarcodeDecoder
    {
        public Result[]? Decode(byte[] rgb24, int width, int height, BarcodeDecodeOptions options)
        {
            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = options.AutoRotate,
                Options = new DecodingOptions
                {
                    TryHarder = options.TryHarder,
                    TryInverted = options.TryInverted,
                    PossibleFormats = options.PossibleFormats.Select(f => Enum.Parse<global::ZXing.BarcodeFormat>(f.ToString())).ToList(),
                },
            };
            var source = new RGBLuminanceSource(rgb24, width, height, RGBLuminanceSource.BitmapFormat.RGB24);
            if (options.ReadMultipleCodes) return reader.DecodeMultiple(source);
            var one = reader.Decode(source);
            return one is null ? null : [one];
        }
    }
}
