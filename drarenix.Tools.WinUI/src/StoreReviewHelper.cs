/*
 * Asks the Microsoft Store to show its rate-and-review dialog, owned by a given WinUI window, and
 * reports whether the user completed it. The caller only ever gets a boolean, because any failure
 * is logged at debug level and returned as false.
 */
using Microsoft.UI.Xaml;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Services.Store;
using WinRT.Interop;

namespace drarenix.Tools
{
    public static class StoreReviewHelper
    {
        public static async Task<bool> RequestRateAndReviewAsync(Window window)
        {
            // A null window throws here, before the try block, so this error reaches the caller
            // instead of becoming false.
            ArgumentNullException.ThrowIfNull(window, nameof(window));

            try
            {
                // Only Store-signed packages ask for a review; sideloaded or dev builds return false
                // without calling the Store. Package.Current throws in an unpackaged app (caught below).
                if (Package.Current.SignatureKind != PackageSignatureKind.Store)
                {
                    Logger.Log("[StoreReview] Skipping RequestRateAndReviewAppAsync: package is not Store-signed.", LogLevel.DEBUG);
                    return false;
                }

                var storeContext = StoreContext.GetDefault();

                // In a desktop app the StoreContext needs an owner window handle, or its dialog
                // cannot be shown.
                var hwnd = WindowNative.GetWindowHandle(window);
                InitializeWithWindow.Initialize(storeContext, hwnd);

                var result = await storeContext.RequestRateAndReviewAppAsync();
                // Any status other than Succeeded, such as CanceledByUser or NetworkError, counts
                // as false.
                return result.Status == StoreRateAndReviewStatus.Succeeded;
            }
            catch (Exception ex)
            {
                Logger.Log("[StoreReview] RequestRateAndReviewAppAsync failed: " + ex.Message, LogLevel.DEBUG);
                return false;
            }
        }
    }
}
