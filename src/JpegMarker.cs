/*
 * Turns WPF elements into bitmaps, either to save a Grid as a JPEG the user places through a save
 * dialog or to produce an image for printing. TakeCapture renders the Grid at double pixel density
 * through TakeViewCapture(Grid) and encodes it before asking for a file name. The async overloads
 * temporarily set the element to printWidth, force layout with pauses, render at 1.5 times 96 DPI,
 * then restore the width and invalidate layout. They change element properties across awaits, so
 * they must be called on the element's UI thread.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading.Tasks;
using System;

namespace LumitesterSC
{
    class JpegMarker
    {
        public static bool TakeCapture(string filePath, string fileName, Grid View)
        {
            bool isSuccess = true;
            // Capture and encoding happen before the dialog, so they are done even when the user
            // cancels.
            RenderTargetBitmap bmp = TakeViewCapture(View);

            //Jpegn形式に変換
            var encorder = new JpegBitmapEncoder();
            encorder.Frames.Add(BitmapFrame.Create(bmp));
            
            //指定のディレクトリがない場合は生成
            if (!Directory.Exists(filePath))
            {
                System.IO.Directory.CreateDirectory(filePath);
            }

            //保存ダイアログを表示
            SaveFileDialog dialog = new SaveFileDialog();
            //保存ファイルの拡張子を設定
            dialog.Filter = "JPEG(*.jpg)|*.jpg";
            dialog.FileName = fileName;
            //保存先のディレクトリ
            dialog.InitialDirectory = filePath;

            if ((bool)dialog.ShowDialog())
            {
                //ファイル書き込み
                FileStream stream = null;
                try
                {
                    // FileMode.Create replaces an existing file of the same name.
                    stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write);
                    encorder.Save(stream);
                }
                catch (System.Exception e)
                {
                    Common.Log(e.ToString());
                    isSuccess = false;
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }

                    // The information message appears only when the encoder wrote the file without
                    // error.
                    if (isSuccess)
                    {
                        Common.ShowInformation(Common.GetResource("WD_INFO_07", null), "");
                    }
                }
            }
            else
            {
                //保存失敗
                Common.Log("保存失敗");
            }

            return isSuccess;
        }

        public static RenderTargetBitmap TakeViewCapture(Grid view)
        {
            // Forces a layout pass so ActualWidth and ActualHeight are current before the bitmap
            // is sized.
            view.UpdateLayout();

            int DPI = 96 * 2;
            // Twice the pixels at 192 DPI keeps the element's layout size while doubling detail: a
            // 400 x 300 element gives 800 x 600 pixels. The int cast comes before doubling, so
            // 400.7 becomes 400, then 800.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)view.ActualWidth * 2, (int)view.ActualHeight * 2, DPI, DPI, PixelFormats.Pbgra32);
            bmp.Render(view);

            return bmp;
        }

        public static async Task<RenderTargetBitmap> TakeViewCapture(FrameworkElement target, double printWidth)
        {
            // Restored at the end; it may be NaN when the width is automatic.
            var originalWidthProp = target.Width;

            // 一旦印刷幅の広さでMeasure/Arrangeし直す
            var contentSize = new Size(printWidth, target.ActualHeight);
            // The captured height stays the element's current ActualHeight; only the width changes
            // to printWidth.
            target.Measure(contentSize);
            target.Width = printWidth;
            // The pauses let pending layout and render passes run, and each await resumes on the
            // UI thread.
            await Task.Delay(500);

            //コンテンツサイズの半分を考慮して左上にズレないように配置
            target.Arrange(new Rect(new Point(0, 0), contentSize));

            // An empty call at ApplicationIdle priority blocks until the dispatcher has processed
            // higher-priority work such as layout and rendering.
            target.Dispatcher.Invoke(()=> { }, DispatcherPriority.ApplicationIdle);
            target.UpdateLayout();

            await Task.Delay(500);

            // この状態で印刷するための画像を作るのだが
            // 通常のControlの場合、右と下に半透明部分が付くため別の方法で画像を生成する

            // 別途DrawingContext経由で画像を生成
            var vb = new VisualBrush(target)
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                ViewboxUnits = BrushMappingMode.RelativeToBoundingBox,
                Viewbox = new Rect(0, 0, 1, 1)
            };

            // The unstretched, top-left-anchored VisualBrush paints the element at its own size
            // into this DrawingVisual, which is rendered instead of the element itself.
            var canvas = new DrawingVisual();
            using (DrawingContext dc = canvas.RenderOpen())
            {
                // 左上を起点とし、コンテンツサイズにあわせて生成する
                dc.DrawRectangle(vb, null, new Rect(new Point(0, 0), contentSize));
            }

            // さすがに原寸では片っ端しから潰れるので150%ぐらいにしとく
            double scale = 1.5;

            // DPI(96だけど)に合わせて画像拡大
            double dpi = 96 * scale;
            // For printWidth 700 and height 500, the bitmap is 1050 x 750 pixels at 144 DPI, which
            // is still 700 x 500 device-independent units.
            var printBmp = new RenderTargetBitmap((int)(contentSize.Width * scale),
                (int)(contentSize.Height * scale), dpi, dpi, PixelFormats.Pbgra32);

            printBmp.Render(canvas);

            // 現在ページ表示中は印刷幅が適応されていないので幅を再度設定
            target.Width = originalWidthProp;
            target.InvalidateMeasure();
            target.InvalidateArrange();

            // A top-level element has no parent; then only the element's own layout is
            // invalidated.
            UIElement element = target.Parent as UIElement;
            if (element != null)
            {
                element.InvalidateMeasure();
                element.UpdateLayout();
            }
            return printBmp;
        }

        public static async Task<RenderTargetBitmap> TakeLongViewCapture(FrameworkElement target, double printWidth, int delay = 0)
        {
            var originalWidthProp = target.Width;

            // 一旦Measureして高さ検証
            target.Measure(new Size(printWidth, double.PositiveInfinity));
            target.Width = printWidth;
            await Task.Delay(1000);

            // Measuring with infinite height makes DesiredSize report the full content height, so
            // tall content is captured whole instead of being cut to its visible height.
            var desireHeight = target.DesiredSize.Height;
            var contentSize = new Size(printWidth, desireHeight);

            //コンテンツサイズの半分を考慮して左上にズレないように配置
            target.Arrange(new Rect(new Point(0, 0), contentSize));

            target.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
            target.UpdateLayout();

            Common.Log(String.Format("delay:{0}", delay));
            // Caller-chosen extra wait, 0 by default.
            await Task.Delay(delay);

            // さすがに原寸では片っ端しから潰れるので150%ぐらいにしとく
            double scale = 1.5;

            // DPI(96だけど)に合わせて画像拡大
            double dpi = 96 * scale;
            var printBmp = new RenderTargetBitmap((int)(contentSize.Width * scale),
                (int)(contentSize.Height * scale), dpi, dpi, PixelFormats.Pbgra32);
            // Unlike TakeViewCapture, this renders the element directly rather than through a
            // VisualBrush.
            printBmp.Render(target);

            // 現在ページ表示中は印刷幅が適応されていないので幅を再度設定
            target.Width = originalWidthProp;
            target.InvalidateMeasure();
            target.InvalidateArrange();

            UIElement element = target.Parent as UIElement;
            if (element != null)
            {
                element.InvalidateMeasure();
                element.UpdateLayout();
            }
            return printBmp;
        }
    }
}
