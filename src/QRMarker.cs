using System.Windows.Media;
using ZXing;
using ZXing.QrCode;

namespace LumitesterSC
{
    /// <summary>
    /// 測定点のQRコード作成クラス
    /// </summary>
    internal class QRMarker
    {
        /// <summary>
        /// Width and height of the image in pixels; the Image controls scale it.
        /// </summary>
        private const int QR_SIZE = 200;

        /// <summary>
        /// Joins set and point in the code. Names cannot contain it: text input
        /// (TextBoxInputRestrictionHelper) and CSV import (ImportValidator) both reject ','.
        /// </summary>
        private const string SEPARATOR = ",";

        /// <summary>
        /// 測定点群と測定点からQRコードの画像を作成する
        /// </summary>
        /// <param name="set">測定点群</param>
        /// <param name="point">測定点</param>
        /// <returns>"set,point" as UTF-8 text in a QR code</returns>
        public ImageSource CreateQRSource(string set, string point)
        {
            ZXing.Presentation.BarcodeWriter writer = new ZXing.Presentation.BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions
                {
                    CharacterSet = "UTF-8",
                    Width = QR_SIZE,
                    Height = QR_SIZE
                }
            };
            return writer.Write(set + SEPARATOR + point);
        }
    }
}
