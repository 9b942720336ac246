using Camera.MAUI;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;
using System.Text.RegularExpressions;
using ZXingHelper = Camera.MAUI.ZXingHelper;

namespace FacebookLivePrinter.Pages.NghiepVu;

public partial class PageScanQRCode : ContentPage
{
    /// <summary>
    /// Set true when the page disappears or loses its handler, and reset in OnAppearing; each
    /// delayed or dispatched step re-reads it before touching the camera or navigation.
    /// </summary>
    private bool _isDisposed = false;
    /// <summary>
    /// True from the moment a detection is accepted until its dispatched UI work finishes, so
    /// detections arriving meanwhile return at once.
    /// </summary>
    private bool _isProcessingBarcode = false;
    private readonly object _lockObject = new object();
    private readonly Regex regexLinkFacebook = new Regex(@"https://Facebook\.com/@([^/?&]+)", RegexOptions.Compiled);

    /// <summary>
    /// A public delegate field rather than an event, invoked with the captured name.
    /// </summary>
    public EventHandler<string>? TimThayNick;

    public PageScanQRCode()
    {
        InitializeComponent();
        InitializeCamera();
    }

    private void InitializeCamera()
    {
        try
        {
            if (cameraView != null && !_isDisposed)
            {
                cameraView.BarcodeDetected += CameraView_BarcodeDetected;
                cameraView.BarCodeDecoder = new Camera.MAUI.ZXing.ZXingBarcodeDecoder();
                cameraView.BarCodeOptions = new BarcodeDecodeOptions
                {
                    AutoRotate = true,
                    PossibleFormats = { BarcodeFormat.QR_CODE },
                    ReadMultipleCodes = false,
                    TryHarder = true,
                    TryInverted = true
                };
                cameraView.BarCodeDetectionFrameRate = 10;
                cameraView.BarCodeDetectionMaxThreads = 3;
                cameraView.ControlBarcodeResultDuplicate = true;
                cameraView.BarCodeDetectionEnabled = true;
            }
        }
        catch (Exception)
        {
        }
    }

    private async void cameraView_CamerasLoaded(object? sender, EventArgs e)
    {
        try
        {
            if (_isDisposed || cameraView?.Cameras == null || cameraView.Cameras.Count == 0)
                return;

            // Uses the first listed camera whatever its position.
            cameraView.Camera = cameraView.Cameras.First();

            await Task.Delay(100);

            // Re-checks _isDisposed after the 100 ms wait because the page may have been left in
            // between.
            if (!_isDisposed && cameraView != null)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        if (!_isDisposed && cameraView != null)
                        {
                            await cameraView.StopCameraAsync();
                            await Task.Delay(50);
                            await cameraView.StartCameraAsync(default(Microsoft.Maui.Graphics.Size));
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }
        catch (Exception)
        {
        }
    }

    private void CameraView_BarcodeDetected(object? sender, ZXingHelper.BarcodeEventArgs args)
    {
        // Check-and-set under the lock so that two detections arriving on different threads cannot
        // both pass.
        lock (_lockObject)
        {
            if (_isProcessingBarcode || _isDisposed)
                return;
            _isProcessingBarcode = true;
        }

        try
        {
            if (args?.Result != null && args.Result.Length > 0 && !_isDisposed)
            {
                string strKetQua = args.Result[0].Text;

                // The flag is released in the finally of this dispatched block, so it stays set
                // until the UI work has actually run, not just been queued.
                Dispatcher.Dispatch(() =>
                {
                    try
                    {
                        if (!_isDisposed && barcodeResult != null)
                        {
                            // The raw decoded text is shown even when it is not a Facebook link.
                            barcodeResult.Text = strKetQua;

                            if (regexLinkFacebook.IsMatch(strKetQua))
                            {
                                var match = regexLinkFacebook.Match(strKetQua);
                                if (match.Success && match.Groups.Count > 1)
                                {
                                    string nick = match.Groups[1].Value;

                                    // Subscribers receive only the captured name, for example
                                    // "shop1", not the whole link.
                                    TimThayNick?.Invoke(this, nick);

                                    if (cameraView != null)
                                    {
                                        // Detection is turned off so that no second name is raised
                                        // while the pop is pending; OnAppearing turns it back on.
                                        cameraView.BarCodeDetectionEnabled = false;
                                    }

                                    // Waits 100 ms off the main thread, then pops on the main
                                    // thread, skipping the pop if the page has already gone.
                                    _ = Task.Run(async () =>
                                    {
                                        await Task.Delay(100);
                                        await MainThread.InvokeOnMainThreadAsync(async () =>
                                        {
                                            try
                                            {
                                                if (!_isDisposed)
                                                {
                                                    await Navigation.PopAsync();
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        });
                                    });
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        lock (_lockObject)
                        {
                            _isProcessingBarcode = false;
                        }
                    }
                });
            }
        }
        catch (Exception)
        {
            lock (_lockObject)
            {
                _isProcessingBarcode = false;
            }
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Cleared because the same instance may reappear after OnDisappearing or OnHandlerChanged
        // marked it disposed.
        _isDisposed = false;
        if (cameraView != null)
        {
            // Removes before adding so that the handler stays attached once, even though
            // InitializeCamera already attached it in the constructor.
            cameraView.BarcodeDetected -= CameraView_BarcodeDetected;
            cameraView.BarcodeDetected += CameraView_BarcodeDetected;
        }

        // Detection is re-enabled 200 ms later on the main thread, undoing the switch-off made
        // when a name was found or when the page disappeared.
        _ = Task.Run(async () =>
        {
            await Task.Delay(200);
            if (!_isDisposed && cameraView != null)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    try
                    {
                        if (!_isDisposed)
                        {
                            cameraView.BarCodeDetectionEnabled = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        });
    }

    protected override void OnDisappearing()
    {
        // Set first so that callbacks already queued see the page as gone before the camera is
        // touched.
        _isDisposed = true;

        try
        {
            if (cameraView != null)
            {
                cameraView.BarCodeDetectionEnabled = false;
                // Unsubscribed here and re-subscribed in OnAppearing when the instance reappears.
                cameraView.BarcodeDetected -= CameraView_BarcodeDetected;

                // StopCameraAsync is started without being awaited, so OnDisappearing returns
                // before the camera has stopped.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await cameraView.StopCameraAsync();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }
        catch (Exception)
        {
        }

        base.OnDisappearing();
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();

        // A null Handler means the page is detached from its native view; the page is marked
        // disposed and the event unhooked, but the camera is not stopped here.
        if (Handler == null)
        {
            _isDisposed = true;
            try
            {
                if (cameraView != null)
                {
                    cameraView.BarcodeDetected -= CameraView_BarcodeDetected;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
