/*
 * Stores and loads image files under per-user folders in the local application data directory.
 * There is one path format per image kind (measurement-point icons, notices, logos), and the user
 * sequence number replaces {0}. For example, userSeq 12 gives
 * …\LumitesterData\12\MeasurementPoint\Photo\; the trailing backslash lets file names be appended
 * directly. Images come in as Base64 strings or WPF BitmapSources and are written as JPEG files.
 * They are read back as frozen BitmapImages, directly or downscaled to a long-side limit, or as
 * Base64 text. Several methods log exceptions through Common.Log and return "" or null instead of
 * throwing.
 */
using System;
using System.IO;
using System.Xml.XPath;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows;

namespace LumitesterSC
{
    class UtilPhoto
    {
        // 計測地点アイコン画像
        private static string POINT_ICON_SUB_FOLDER_FORMAT = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            + @"\LumitesterSC\LumitesterData\{0}\MeasurementPoint\Photo\";
        // お知らせ画像
        private static string NOTICE_SUB_FOLDER_FORMAT = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            + @"\LumitesterSC\LumitesterData\{0}\Notice\Photo\";
        // DB用
        private static string DATABASE_PATH_FORMAT = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            + @"\LumitesterSC\LumitesterData\{0}\DB\MeasurementPoint\Photo\";
        // ロゴ画像
        private static string LOGO_SUB_FOLDER_FORMAT = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            + @"\LumitesterSC\LumitesterData\{0}\Logo\Photo\";

        /// <summary>
        /// Fixed name, so saving a new logo overwrites the previous one for that user.
        /// </summary>
        public static string LOGO_FILE_NAME = "logo_pht.jpg";

        /// <summary>
        /// 名称空間
        /// </summary>
        public enum NS_ENUM
        {
            /// <summary>
            /// These numeric values are what callers pass as the int photoType; 1 selects the
            /// measurement-point folder.
            /// </summary>
            MEASUREMENT_POINT = 1,
            NOTICE = 2,
            LOGO = 3,
        }
        /// <summary>
        /// Only MEASUREMENT_POINT and NOTICE are handled here; logos are saved through
        /// SaveLogoPhotoToFolder. The folder is created even when photoValue is null, in which case
        /// nothing is written.
        /// </summary>
        public static void SavePointIconPhotoToFolder(int userSeq, int photoType, String fileName, String photoValue)
        {
            // 画像を保存するフォルダパスフォーマットの設定
            String formatPath = "";
            switch (photoType)
            {
                case (int)UtilPhoto.NS_ENUM.MEASUREMENT_POINT:
                    formatPath = POINT_ICON_SUB_FOLDER_FORMAT;
                    break;
                case (int)UtilPhoto.NS_ENUM.NOTICE:
                    formatPath = NOTICE_SUB_FOLDER_FORMAT;
                    break;
            }

            // 画像を保存するフォルダをユーザ毎に作成
            String path = String.Format(formatPath, userSeq);

            if (!Directory.Exists(path))
            {
                // フォルダが存在しない場合作成
                Directory.CreateDirectory(path);
            }

            // ファイル名
            String photoFilePath = path;
            photoFilePath += fileName;

            // 画像の保存
            if (photoValue != null)
            {
                // Decoding sits outside the try, so a malformed Base64 string throws to the
                // caller; only failures while writing the file are logged.
                Image img = ConvertBase64StringToImage(photoValue);
                try
                {
                    img.Save(photoFilePath);
                }
                catch (Exception ex)
                {
                    Common.Log(ex.ToString());
                }
                finally
                {
                    // Disposed in finally, so the GDI+ bitmap is released whether or not the save
                    // succeeded.
                    img.Dispose();
                }
            }
        }

        // 画像情報取得 
        public static BitmapImage GetImageSource(int photoType, int userSeq, String fileName)
        {
            // Returns null when the file does not exist. The file is opened read-only with
            // FileShare.ReadWrite, and both the stream and the Bitmap are disposed once the image
            // has been copied into a BitmapImage, so the file stays unlocked.
            BitmapImage bitmapImage = null;

            // 画像を取得するフォルダフォーマット
            String formatPath = "";
            switch (photoType)
            {
                case (int)UtilPhoto.NS_ENUM.MEASUREMENT_POINT:
                    formatPath = POINT_ICON_SUB_FOLDER_FORMAT;
                    break;
                case (int)UtilPhoto.NS_ENUM.NOTICE:
                    formatPath = NOTICE_SUB_FOLDER_FORMAT;
                    break;
                case (int)UtilPhoto.NS_ENUM.LOGO:
                    formatPath = LOGO_SUB_FOLDER_FORMAT;
                    break;
            }

            // ファイル名
            String photoFilePath = String.Format(formatPath, userSeq);
            photoFilePath += fileName;

            if (IsExistFile(photoFilePath))
            {
                // 画像ファイルを読み込み
                using (var fs = new System.IO.FileStream(photoFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    using (var bmp = new System.Drawing.Bitmap(fs))
                    {
                        bitmapImage = ConvertToBitmapImage(bmp);
                    }
                }
            }

            return bitmapImage;
        }

        public static BitmapImage ConvertToBitmapImage(Bitmap bitmap)
        {
            // BitmapをMemoryStreamに保存
            using (var memoryStream = new MemoryStream())
            {
                // Re-encodes as PNG in memory so WPF can decode pixels that came from
                // System.Drawing.
                bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                // Rewinds after writing; otherwise the decoder would start reading at the end of
                // the stream and find no data.
                memoryStream.Position = 0;

                // MemoryStreamからBitmapImageを生成
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                // OnLoad makes EndInit read all pixels at once, which lets the MemoryStream be
                // disposed when the using block ends.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad; // メモリリーク防止
                bitmapImage.EndInit();
                bitmapImage.Freeze(); // スレッド間共有可能に
                return bitmapImage;
            }
        }

        // 計測地点アイコン画像取得
        public static BitmapImage GetBitmapFromImageFile(String photo)
        {
            // Looks up the logged-in user to choose that user's icon folder, then loads the file
            // by name; 1 is NS_ENUM.MEASUREMENT_POINT.
            UserInformationController controller = new UserInformationController();
            UserInformation userInfo = controller.GetLoginUserInformation();

            BitmapImage bitmapImage = new BitmapImage();

            return UtilPhoto.GetImageSource(1, userInfo.UserSeq, photo);
        }

        // 計測地点アイコン画像を保存
        // users/利用者ID/MeasurementPoint/Photo
        // 戻り値：画像を保存したファイル名
        public static String SavePointIconPhotoToFolder(int userSeq, BitmapImage bitmap)
        {
            // Returns only the file name, not the path, or "" on any failure, so callers must
            // treat an empty result as failure.
            String photoFileName = "";
            try
            {
                // ファイル名の設定（日時）
                String currentDateTime = UtilDate.GetGregorianLocalNowString(UtilDate.FORMAT_YYYYMMDDHHMMSS_WITHOUT_HYPHEN);

                /// 仕様変更で画像名を不正で重複しないような施策をとる。
                photoFileName += "mes_pht_";
                // The GUID keeps names unique even when two photos are saved within the same
                // timestamp, giving names like mes_pht_<guid>_<timestamp>.jpg.
                Guid guid = Guid.NewGuid();
                photoFileName += guid.ToString() + "_";
                photoFileName += currentDateTime;
                /// 拡張子を付与
                photoFileName += ".jpg";

                // 画像を保存するフォルダをユーザ毎に作成
                String folderPath = String.Format(POINT_ICON_SUB_FOLDER_FORMAT, userSeq);

                if (!Directory.Exists(folderPath))
                {
                    // フォルダが存在しない場合作成
                    Directory.CreateDirectory(folderPath);
                }

                // ファイル名
                String photoFilePath = folderPath + photoFileName;

                //JPEG形式でBitmapEncoderを作成
                var encorder = new JpegBitmapEncoder();
                encorder.Frames.Add(BitmapFrame.Create(bitmap));

                // FileMode.Create overwrites an existing file of the same name.
                using (var outputStream = new FileStream(photoFilePath, FileMode.Create))
                {
                    encorder.Save(outputStream);
                }
            }
            catch (Exception exp)
            {
                Common.Log(exp.ToString());
                return "";
            }

            return photoFileName;
        }

        // 計測地点アイコン画像
        // 指定のuserSeqの下にある画像ファイルをBase64文字列で取得する
        public static String GetPointIconPhotoString(int userSeq, String fileName)
        {
            // Creates the folder when it is missing, but ReadAllBytes runs outside the try, so a
            // missing file throws to the caller rather than returning "".
            String path = String.Format(POINT_ICON_SUB_FOLDER_FORMAT, userSeq);

            if (!Directory.Exists(path))
            {
                // フォルダが存在しない場合作成
                Directory.CreateDirectory(path);
            }

            byte[] resultByteArray = File.ReadAllBytes(path + fileName);

            try
            {
                return Convert.ToBase64String(resultByteArray);
            }
            catch (Exception exp)
            {
                Common.Log(exp.ToString());
            }
            return "";
        }

        /// ロゴ画像
        /// 画像フォルダ保存
        public static String SaveLogoPhotoToFolder(int userSeq, BitmapImage bitmap)
        {
            // Unlike the icon save, this returns the full file path; it returns string.Empty on
            // failure. The JPEG is written at the default quality of SaveAsJpeg.
            try
            {
                String path = String.Format(LOGO_SUB_FOLDER_FORMAT, userSeq);

                if (!Directory.Exists(path))
                {
                    // フォルダが存在しない場合作成
                    Directory.CreateDirectory(path);
                }

                // ファイル名
                String filePath = path + LOGO_FILE_NAME;

                SaveAsJpeg(bitmap, filePath);

                return filePath;
            }
            catch (Exception exp)
            {
                Common.Log(exp.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// リサイズしたBitmapImageを返却
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="longSideLimit">縦か横の長い辺で制限するか</param>
        /// <returns></returns>
        public static BitmapImage GetResizeBitmapImage( String filePath, int longSideLimit = 500)
        {
            // Loads a file scaled so its longer side is at most longSideLimit, flattened onto
            // white. It returns null both for a missing file and for any failure. For example,
            // with the default 500: 2000×1000 decodes to 500×250, 1000×2000 to 250×500, and
            // 400×300 stays unchanged.
            try
            {
                // 指定したファイルが存在しなければnull
                if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                {
                    return null;
                }

                // 元画像の解像度を取得
                BitmapFrame originalFrame;
                // Reads only the first frame with OnLoad inside the using block, so the size is
                // known and the file is closed before the second load.
                using (var originalStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    originalFrame = BitmapDecoder.Create(
                        originalStream,
                        BitmapCreateOptions.None,
                        BitmapCacheOption.OnLoad
                    ).Frames[0];
                }

                int originalWidth = originalFrame.PixelWidth;
                int originalHeight = originalFrame.PixelHeight;

                // 画像の取得（BitmapImageで読み込むので、余計なメモリは食わない）
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                // new Uri needs an absolute path; a relative one throws, and the catch below turns
                // that into null.
                bmp.UriSource = new Uri(filePath);

                // 横長は横の長さを制限して読み込む
                // 縦長は縦の長さを制限して読み込む
                if (originalWidth > longSideLimit || originalHeight > longSideLimit)
                {
                    // Equal sides take the width branch, so 800×800 becomes 500×500. Setting only
                    // one decode dimension lets the decoder keep the aspect ratio.
                    if (originalWidth >= originalHeight)
                    {
                        bmp.DecodePixelWidth = longSideLimit;
                    }
                    else
                    {
                        bmp.DecodePixelHeight = longSideLimit;
                    }
                }

                bmp.EndInit();
                // Frozen before drawing, which also allows its use from other threads.
                bmp.Freeze(); // スレッド間共有可能に

                // 圧縮後の解像度を取得
                int pixelWidthAfterCompress = bmp.PixelWidth;
                int pixelHeightAfterCompress = bmp.PixelHeight;

                // 新しい解像度で、背景白と縮小元の画像をRenderTargetBitmapで描画
                var drawVisual = new DrawingVisual();
                using (var drawContext = drawVisual.RenderOpen())
                {
                    // 背景白塗りつぶし
                    drawContext.DrawRectangle(
                        System.Windows.Media.Brushes.White,
                        null,
                        new Rect(0, 0, pixelWidthAfterCompress, pixelHeightAfterCompress));

                    drawContext.DrawImage(
                        bmp,
                        new Rect(0, 0, pixelWidthAfterCompress, pixelHeightAfterCompress));
                }
                // At 96 DPI one device-independent unit equals one pixel, so the Rect sizes above
                // match the target bitmap exactly.
                var resizeBmp = new RenderTargetBitmap(
                    pixelWidthAfterCompress,
                    pixelHeightAfterCompress,
                    96,
                    96,
                    PixelFormats.Pbgra32);
                resizeBmp.Render(drawVisual);

                // RenderTargetBitmapからBitmapImageに変換するのに、エンコードとデコードが必要
                var result = new BitmapImage();

                // Encodes to PNG and decodes again, because RenderTargetBitmap cannot be turned
                // into a BitmapImage directly. OnLoad lets the MemoryStream be disposed right
                // after EndInit.
                var encorder = new PngBitmapEncoder();
                encorder.Frames.Add(BitmapFrame.Create(resizeBmp));
                using (var stream = new System.IO.MemoryStream())
                {
                    encorder.Save(stream);
                    stream.Seek(0, System.IO.SeekOrigin.Begin);

                    result.BeginInit();
                    result.CacheOption = BitmapCacheOption.OnLoad;
                    result.StreamSource = stream;
                    result.EndInit();
                }

                result.Freeze(); // スレッド間共有可能に

                return result;
            }
            catch (Exception exp)
            {
                Common.Log(exp.ToString());
                return null;
            }
        }

        /// ファイル存在確認
        private static Boolean IsExistFile(String fileName)
        {
            if (File.Exists(fileName))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// Base64文字列をSystem.Drawing.Imageにコンバート
        private static System.Drawing.Image ConvertBase64StringToImage(string base64String)
        {
            // An invalid Base64 string throws FormatException here, and this method does not catch
            // it.
            byte[] bytes = Convert.FromBase64String(base64String);
            System.Drawing.Image image = null;
            using (var memoryStream = new System.IO.MemoryStream(bytes))
            {
                using (var tempImage = System.Drawing.Image.FromStream(memoryStream))
                {
                    // Copies into a new Bitmap because an image made by Image.FromStream needs its
                    // stream to stay open. The copy is independent, so both stream and temporary
                    // image can be disposed; the caller owns and must dispose the result.
                    image = new System.Drawing.Bitmap(tempImage);
                }
            }
            return image;
        }

        /// 任意の品質でJPGにファイル保存する
        private static void
        SaveAsJpeg(BitmapSource bitmapSource, String filePath, int quality = 75)
        {
            // quality sets the JPEG QualityLevel, in the range 1 to 100, with 75 as the default.
            // FileMode.Create overwrites any existing file at filePath.
            var encoder = new JpegBitmapEncoder()
            {
                QualityLevel = quality
            };
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }
    }
}
