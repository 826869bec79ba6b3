/*
 * Shows one certificate from its encrypted string: the constructor decrypts and deserializes it to
 * fill the two descriptions, the date and the pin. It also draws a 512 by 512 QR code of the
 * still-encrypted string as the background of qrCodeImage.
 */
using System.Windows;
using System.Windows.Controls;
using CertificateFactory;
using Microsoft.Win32;
namespace CertificateCreator
{
#pragma warning disable CA1001 // Types that own disposable fields should be disposable
    public partial class CetificateControl : UserControl
#pragma warning restore CA1001 // Types that own disposable fields should be disposable
    {
        public CetificateControl(string encryptedCertificate)
        {
            InitializeComponent();
            ItemForCerificate decryptedJson = ItemForCerificate.Deserialize(Certificate.Decrypt(encryptedCertificate));
            Description1.Text = decryptedJson.Description1;
            Description2.Text = decryptedJson.Description2;
            Date.Content = decryptedJson.Date;
            Pin.Content = decryptedJson.Pin.ToString();

            var barcodeWriter = new ZXing.Windows.Compatibility.BarcodeWriter();
            barcodeWriter.Format = ZXing.BarcodeFormat.QR_CODE;
            barcodeWriter.Options = new ZXing.Common.EncodingOptions
            {
                Height = 512,
                Width = 512
            };
            using System.Drawing.Bitmap result = barcodeWriter.Write(encryptedCertificate);
            // The System.Drawing bitmap is turned into a WPF image source here, before the using
            // declaration disposes it when the constructor returns.
            qrCodeImage.Background = new System.Windows.Media.ImageBrush(BitmapConversion.ToWpfBitmap(result));
        }

    }
}
