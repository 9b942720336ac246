/*
 * Shows a live camera preview and decodes one-dimensional barcodes from it. A numeric result is
 * handed to subscribers of MaVachDaQuet. The constructor wires the detection event and decoder
 * settings before any camera exists. cameraView_CamerasLoaded then picks a camera and restarts the
 * preview. Each detection is handled on the main thread: the first result is shown, and only text
 * that int.TryParse accepts is raised before the page pops itself. Leaving the page stops the
 * camera.
 */
using Camera.MAUI;
using FacebookLivePrinter.Models;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Pages.NghiepVu;

public partial class PageScanBarCode : ContentPage
{
    /// <summary>
    /// Raised only with text that fits an int, so a 13-digit EAN_13 value fails the parse because
    /// it exceeds 2147483647.
    /// </summary>
    public event EventHandler<string>? MaVachDaQuet;

    public PageScanBarCode()
    {
        InitializeComponent();
        
        cameraView.BarcodeDetected += CameraView_BarcodeDetected; 
        cameraView.BarCodeDecoder = new Camera.MAUI.ZXing.ZXingBarcodeDecoder();
        cameraView.BarCodeOptions = new BarcodeDecodeOptions
        {
            AutoRotate = true,
            PossibleFormats = { BarcodeFormat.CODE_39, BarcodeFormat.CODE_93, BarcodeFormat.CODE_128, BarcodeFormat.EAN_8, BarcodeFormat.EAN_13, BarcodeFormat.UPC_A, BarcodeFormat.UPC_E, BarcodeFormat.ITF },
            ReadMultipleCodes = false,
            TryHarder = true,
            TryInverted = true
        };
        cameraView.BarCodeDetectionFrameRate = 15;
        cameraView.BarCodeDetectionMaxThreads = 5;
        cameraView.ControlBarcodeResultDuplicate = true;
        cameraView.BarCodeDetectionEnabled = true;
    }

    private void cameraView_CamerasLoaded(object sender, EventArgs e)
    {
        if (cameraView.Cameras.Count > 0)
        {
            // Prefers the back camera and falls back to the first listed one when none reports
            // CameraPosition.Back.
            var sauCamera = cameraView.Cameras.FirstOrDefault(c => c.Position == CameraPosition.Back);
            if (sauCamera != null)
            {
                cameraView.Camera = sauCamera;
            }
            else
            {
                cameraView.Camera = cameraView.Cameras.First();
            }

            // Stops and then starts the preview so that the camera just assigned is the one that
            // streams; both awaits run in this order on the main thread.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await cameraView.StopCameraAsync();
                await cameraView.StartCameraAsync(default(Microsoft.Maui.Graphics.Size));
            });
        }
        else
        {
            barcodeResult.Text = "Không tìm thấy camera!";
        }
    }

    private void CameraView_BarcodeDetected(object sender, Camera.MAUI.ZXingHelper.BarcodeEventArgs args)
    {
        // Marshals to the main thread because the label, alerts and Navigation are UI objects.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (args != null && args.Result != null && args.Result.Length > 0)
            {
                // Only the first result is read, matching ReadMultipleCodes = false.
                string strKetQua = args.Result[0].Text;
                barcodeResult.Text = "Đã quét: " + strKetQua;

                try
                {
                    if (int.TryParse(strKetQua, out int _))
                    {
                        // Subscribers are notified before PopAsync, while this page is still on
                        // the navigation stack.
                        MaVachDaQuet?.Invoke(this, strKetQua);
                        PlayScanSuccessSound();
                        Navigation.PopAsync();
                    }
                    else
                    {
                        DisplayAlertAsync("Thông báo", "Mã vạch không hợp lệ. Cần phải là số.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    DisplayAlertAsync("Lỗi", "Đã xảy ra lỗi: " + ex.Message, "OK");
                }
            }
        });
    }

    private void PlayScanSuccessSound()
    {
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await cameraView.StopCameraAsync();
        });
    }
}
