using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace CertificateCreator
{
    public static class BitmapConversion
    {
        public static BitmapSource ToWpfBitmap(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                // OnLoad reads the whole stream now, so it may be closed on return.
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }
    }
}
