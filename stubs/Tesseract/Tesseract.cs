// Stands in for the Tesseract NuGet package, not served here: only the members png2text
// calls, handing the OCR on to libtesseract.so.5 through Tesseract's C API.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Tesseract
{
    public enum EngineMode { Default = 3 }

    public enum PageSegMode { Auto = 3 }

    public class TesseractEngine : IDisposable
    {
        const string Lib = "libtesseract.so.5";
        [DllImport(Lib)] static extern IntPtr TessBaseAPICreate();
        [DllImport(Lib)] static extern int TessBaseAPIInit2(IntPtr api, string datapath, string language, EngineMode oem);
        [DllImport(Lib)] static extern void TessBaseAPISetPageSegMode(IntPtr api, PageSegMode mode);
        [DllImport(Lib)] static extern void TessBaseAPISetImage(IntPtr api, byte[] data, int width, int height, int bytesPerPixel, int bytesPerLine);
        [DllImport(Lib)] static extern IntPtr TessBaseAPIGetUTF8Text(IntPtr api);
        [DllImport(Lib)] static extern void TessDeleteText(IntPtr text);
        [DllImport(Lib)] static extern void TessBaseAPIDelete(IntPtr api);

        readonly IntPtr api = TessBaseAPICreate();

        public TesseractEngine(string datapath, string language, EngineMode engineMode)
        {
            // A failed initialisation throws InvalidOperationException in this stub, whereas the
            // real package throws TesseractException.
            if (TessBaseAPIInit2(api, datapath, language, engineMode) != 0)
                throw new InvalidOperationException("Failed to initialise tesseract engine.");
        }

        public Page Process(Bitmap image, PageSegMode pageSegMode)
        {
            TessBaseAPISetPageSegMode(api, pageSegMode);
            var bits = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            var pixels = new byte[bits.Stride * bits.Height];
            Marshal.Copy(bits.Scan0, pixels, 0, pixels.Length);
            image.UnlockBits(bits);
            // GDI+ keeps each pixel as B,G,R; Tesseract reads R,G,B.
            for (int row = 0; row < pixels.Length; row += bits.Stride)
                for (int i = row; i < row + bits.Width * 3; i += 3)
                {
                    var blue = pixels[i];
                    pixels[i] = pixels[i + 2];
                    pixels[i + 2] = blue;
                }
            TessBaseAPISetImage(api, pixels, bits.Width, bits.Height, 3, bits.Stride);

            var text = TessBaseAPIGetUTF8Text(api);
            var page = new Page(Marshal.PtrToStringAnsi(text)); // Mono reads ANSI as UTF-8
            TessDeleteText(text);
            return page;
        }

        public void Dispose() => TessBaseAPIDelete(api);
    }

    /// <summary>
    /// Page is not IDisposable in this stub, unlike the real package, where each Page must be
    /// disposed before the same engine can process another image.
    /// </summary>
    public class Page
    {
        readonly string text;

        public Page(string text) { this.text = text; }

        public string GetText() => text;
    }
}
