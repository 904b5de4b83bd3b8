using QRCoder;

namespace drarenix.Tools.Sync
{
    /// <summary>
    /// Renders a string as a QR code using the shared QRCoder library so every
    /// device/platform produces the same image. Returns PNG bytes — callers
    /// convert to their platform's image type (WinUI <c>BitmapImage</c>, MAUI
    /// <c>ImageSource</c>) so pmTools.Core stays platform-agnostic.
    /// </summary>
    public static class QrCodeRenderer
    {
        /// <summary>
        /// Encodes <paramref name="text"/> in a medium error-correction QR code and
        /// renders it as PNG bytes. <paramref name="pixelsPerModule"/> controls the
        /// final image size (each QR module becomes that many pixels).
        /// </summary>
        public static byte[] ToPngBytes(string text, int pixelsPerModule = 10)
        {
            var generator = new QRCodeGenerator();
            // Medium level lets the code still scan with some of it damaged or covered, at a
            // smaller data capacity than the higher levels.
            QRCodeData data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
            var pngCode = new PngByteQRCode(data);
            // The image grows with the code; a 25-module code at the default 10 becomes 250 pixels
            // per side, plus any quiet zone QRCoder adds.
            return pngCode.GetGraphic(pixelsPerModule);
        }
    }
}
