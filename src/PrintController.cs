/*
 * Builds WPF FixedDocument print layouts from measurement data and bitmaps, and shows the list,
 * card and point-detail layouts in a modal DocumentViewer window. Page and area sizes come from
 * the default printer's imageable area, or from the default ticket's media size when the
 * capabilities cannot be read; a false orientation flag swaps width and height. The list and card
 * printers split the collection into page-sized chunks, and each chunk gets its own control inside
 * a fresh print-area Grid that becomes one page. CreateFixedDocumentFromImages lays out bitmaps
 * with cursor fields (document, page, canvas, Y) that AddNewPage resets, so the image helpers only
 * work after that method has initialised them. CreateFixedDocumentForAnalysisData paginates table
 * rows, puts the header on the first page only, and cuts each row's tags to fit the last column.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    internal class PrintController
    {
        /// <summary>
        /// Target of the canvas-based image layout; AddNewPage appends to it, so it must be
        /// assigned before the first AddNewPage call.
        /// </summary>
        private FixedDocument mFixedDocument;
        private double mPageWidth;
        private double mPageHeight;
        private double mContentWidth;
        /// <summary>
        /// Vertical cursor on the current page in device-independent units; it restarts at
        /// SPACING_VALUE on every new page and advances by each element's height plus
        /// SPACING_VALUE.
        /// </summary>
        private double mCurrentY;
        private FixedPage mCurrentPage;
        private Canvas mCurrentCanvas;
        private const int MARGIN_VALUE = 10;

        public PrintController()
        {

        }

        public void PrintMeasurementCard<T>(ObservableCollection<T> dataSource, double itemHeight, double itemWidth)
        {
            FixedDocument printDoc = new FixedDocument();
            var data = dataSource.ConvertToList();

            Grid printArea = CreatePrintArea(false);
            // Capacity is full rows times full columns; e.g. a 1103-wide, 774-high area with
            // 250x180 items gives 4 rows, 4 columns and 16 items per page.
            double row = System.Math.Floor(printArea.Height / itemHeight);
            double column = System.Math.Floor(printArea.Width / itemWidth);
            double itemCount = System.Math.Ceiling(row * column);
            // The collection is chunked only when it holds more items than one page; otherwise the
            // whole collection goes on a single page.
            if (dataSource.Count > itemCount)
            {
                //1ページあたりのアイテム数
                double upperLimit = itemCount;
                var chunkes = dataSource.Chunks((int)upperLimit);
                foreach (var chunk in chunkes)
                {
                    PrintMeasurementCardControl control = new PrintMeasurementCardControl();
                    printArea = new Grid();
                    // Every chunk needs its own Grid because a WPF element can have only one
                    // parent, and each page must own its area.
                    printArea = CreatePrintArea(false);
                    control.listBoxMeasurement.ItemsSource = chunk;
                    control.listBoxMeasurement.VerticalAlignment = VerticalAlignment.Stretch;
                    control.listBoxMeasurement.HorizontalAlignment = HorizontalAlignment.Center;
                    printArea.Children.Add(control);
                    // GetFixedDocument appends a page and returns the same instance, so
                    // reassigning printDoc keeps one growing document.
                    printDoc = GetFixedDocument(printArea, printDoc, false);
                }
            }
            else
            {
                PrintMeasurementCardControl control = new PrintMeasurementCardControl();
                control.listBoxMeasurement.ItemsSource = dataSource;
                control.listBoxMeasurement.VerticalAlignment = VerticalAlignment.Stretch;
                control.listBoxMeasurement.HorizontalAlignment = HorizontalAlignment.Center;
                printArea.Children.Add(control);
                printDoc = GetFixedDocument(printArea, printDoc, false);
            }
            ShowWindow(printDoc);
        }

        public void PrintMeasurementList<T>(ObservableCollection<T> dataSource,double itemHeight)
        {
            FixedDocument printDoc = new FixedDocument();

            //印刷用キャンバスの取得
            Grid printArea = CreatePrintArea(true);
            // Pagination is decided by total row height; e.g. a 1103-high area with 30-unit rows
            // holds floor(1103/30) = 36 rows, so 50 items (1500 units) become chunks of 36 and 14.
            if (printArea.Height < (itemHeight * dataSource.Count))
            {
                //1ページあたりのアイテム数
                double upperLimit = System.Math.Floor(printArea.Height / itemHeight);
                var chunkes = dataSource.Chunks((int)upperLimit);
                foreach(var chunk in chunkes)
                {
                    PrintMeasurementListControl control = new PrintMeasurementListControl();
                    printArea = new Grid();
                    printArea = CreatePrintArea(true);
                    control.listViewMeasurement.ItemsSource = chunk;
                    printArea.Children.Add(control);
                    printDoc = GetFixedDocument(printArea, printDoc, true);
                }
            }
            else
            {
                PrintMeasurementListControl control = new PrintMeasurementListControl();
                control.listViewMeasurement.VerticalAlignment = VerticalAlignment.Stretch;
                control.listViewMeasurement.HorizontalAlignment = HorizontalAlignment.Stretch;
                control.listViewMeasurement.ItemsSource = dataSource;
                printArea.Children.Add(control);
                printDoc = GetFixedDocument(printArea, printDoc, true);
            }
            ShowWindow(printDoc);
        }

        /// <summary>
        /// Always a single portrait page holding one information control fed with the point, chart
        /// values and labels.
        /// </summary>
        public void PrintMeasurementPointDetail(MeasurementPoint dataSource,double[] chartSource,List<string> labelSource)
        {
            FixedDocument printDoc = new FixedDocument();
            Grid printArea = CreatePrintArea(true);
            PrintMeasurementPointInformationControl control = new PrintMeasurementPointInformationControl();
            control.Point = dataSource;
            control.LineChartSource = chartSource;
            control.LineChartLabels = labelSource;
            printArea.Children.Add(control);
            printDoc = GetFixedDocument(printArea, printDoc, true);
            ShowWindow(printDoc);
        }

        /// <summary>
        /// Portrait page width; each call queries the printer again through GetPageSize.
        /// </summary>
        public double GetPazeWidth()
        {
            return GetPageSize(true).X;
        }

        /// <summary>
        /// Page width less SPACING_VALUE on each side; e.g. 794 gives 774.
        /// </summary>
        public double GetContentWidth(double pageWidth)
        {
            return pageWidth - (SPACING_VALUE * 2);
        }

        private void ShowWindow(FixedDocument fixedDocument)
        {
            // PrintPreviewWindow cannot show a given document: each of its constructors builds its
            // own on Loaded and replaces the viewer's. A plain window holds the viewer instead.
            Window printWindow = new Window() { Content = new DocumentViewer() { Document = fixedDocument } };
            printWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            try
            {
                // ShowDialog blocks until the window closes; any exception is logged and not
                // rethrown, so callers always return normally.
                printWindow.ShowDialog();
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
            }
        }

        /// <summary>
        /// The grid must not already have a parent; the page and its PageContent both take the
        /// printer page size.
        /// </summary>
        private FixedDocument GetFixedDocument(Grid grid, FixedDocument document, bool isVertical)
        {

            Point pageWidthHeight = GetPageSize(isVertical);
            FixedPage page = new FixedPage();
            page.Width = pageWidthHeight.X;
            page.Height = pageWidthHeight.Y;
            page.Children.Add(grid);

            PageContent content = new PageContent();
            content.Width = pageWidthHeight.X;
            content.Height = pageWidthHeight.Y;
            content.Child = page;

            document.Pages.Add(content);

            return document;
        }

        /// <summary>
        /// Portrait adds origin and extent per axis; landscape swaps the extents, so height =
        /// OriginHeight + ExtentWidth and width = OriginWidth + ExtentHeight. E.g. OriginWidth 12
        /// and ExtentWidth 770 give a portrait width of 782.
        /// </summary>
        private Point GetPageSize(bool isVertical)
        {
            Point pageWidthHeight = new Point();
            var pi = GetPrintArea();
            if (pi != null)
            {
                if (isVertical)
                {
                    pageWidthHeight.Y = pi.OriginHeight + pi.ExtentHeight;
                    pageWidthHeight.X = pi.OriginWidth + pi.ExtentWidth;
                }
                else
                {
                    pageWidthHeight.Y = pi.OriginHeight + pi.ExtentWidth;
                    pageWidthHeight.X = pi.OriginWidth + pi.ExtentHeight;
                }
            }
            else
            {
                // Fallback used when the capabilities query returned null: the default ticket's
                // media size, swapped for landscape.
                var point = GetPoint();
                if (isVertical)
                {
                    pageWidthHeight.X = point.X;
                    pageWidthHeight.Y = point.Y;
                }
                else
                {
                    pageWidthHeight.X = point.Y;
                    pageWidthHeight.Y = point.X;
                }
            }
            return pageWidthHeight;
        }

        /// <summary>
        /// Sizes follow the same rules as GetPageSize, so a print area and its page always agree on
        /// orientation.
        /// </summary>
        private Grid CreatePrintArea(bool isVertical)
        {
            Grid printArea = new Grid();
            var pi = GetPrintArea();
            if (pi != null)
            {
                if (isVertical)
                {
                    printArea.Height = pi.OriginHeight + pi.ExtentHeight;
                    printArea.Width = pi.OriginWidth + pi.ExtentWidth;
                }
                else
                {
                    printArea.Height = pi.OriginHeight + pi.ExtentWidth;
                    printArea.Width = pi.OriginWidth + pi.ExtentHeight;
                }
            }
            else
            {
                var point = GetPoint();
                if (isVertical)
                {
                    printArea.Height = point.Y;
                    printArea.Width = point.X;
                }
                else
                {
                    printArea.Height = point.X;
                    printArea.Width = point.Y;
                }
            }
            printArea.VerticalAlignment = VerticalAlignment.Stretch;
            printArea.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Takes off the 10-unit margin on each side that is set below, so area plus margins
            // equals the page; e.g. a 794x1123 page gives a 774x1103 grid.
            printArea.Height -= 20;
            printArea.Width -= 20;
            printArea.Margin = new Thickness(10);
            return printArea;
        }

        /// <summary>
        /// Both media dimensions are nullable; the casts need the ticket to report them.
        /// </summary>
        private Point GetPoint()
        {
            var server = new LocalPrintServer();
            var queue = server.DefaultPrintQueue;
            var writer = PrintQueue.CreateXpsDocumentWriter(queue);
            var printTicket = queue.DefaultPrintTicket;
            printTicket.PageOrientation = PageOrientation.Portrait;
            return new Point()
            {
                X = (Double)printTicket.PageMediaSize.Width,
                Y = (Double)printTicket.PageMediaSize.Height,
            };
        }

        /// <summary>
        /// Reads the imageable area of the queue held by a new PrintDialog; any exception is logged
        /// and null is returned, which sends both size helpers to GetPoint.
        /// </summary>
        private PageImageableArea GetPrintArea()
        {
            PrintDialog pd = new PrintDialog();
            pd.PrintTicket.PageOrientation = PageOrientation.Landscape;
            PageImageableArea pi = null;
            try
            {
                pi = pd.PrintQueue.GetPrintCapabilities().PageImageableArea;
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
                return null;
            }
            return pi;
        }

        private const double SPACING_VALUE = 10.0;
        /// <summary>
        /// Bit values matched by index to the data grid columns and to columnStars; a column shows
        /// when its bit is set in flags. 16 is not in the list, so that bit selects no column.
        /// </summary>
        private readonly int[] ColumnVisibilityFlags = new[]
        {
            1 , 2, 4,8, 32,64,128, 256,512,1024,2048,4096
        };

        /// <summary>
        /// Flow layout on canvases: the header goes at the top of page one, every image is scaled
        /// to the content width, splittable images are sliced across pages, and whole images move
        /// to a new page when they do not fit.
        /// </summary>
        public FixedDocument CreateFixedDocumentFromImages(PrintGraphControl header, List<(BitmapSource Image, bool IsSplittable)> printImages)
        {
            mFixedDocument = new FixedDocument();
            var pageSize = GetPageSize(true);
            mPageWidth = pageSize.X;
            mPageHeight = pageSize.Y;
            mContentWidth = mPageWidth - (SPACING_VALUE * 2);

            // 不可分割な要素が収まるかを判定するために現在の「空き領域」を逐次管理する
            mCurrentY = SPACING_VALUE;
            mCurrentPage = null;
            mCurrentCanvas = null;

            //　1. ヘッダー（Gridコントロール）の処理
            AddNewPage();
            double headerHeight = header.GetMeasuredHeight(mContentWidth);
            Canvas.SetTop(header, mCurrentY);
            mCurrentCanvas.Children.Add(header);
            mCurrentY += headerHeight + SPACING_VALUE; // ヘッダーの下は必ず隙間を開ける

            // 2. 各画像（ビットマップ）の処理
            foreach (var item in printImages)
            {
                if (item.IsSplittable)
                {
                    ProcessSplittableImage(item.Image);
                }
                else
                {
                    ProcessAtomicImage(item.Image);
                }
            }

            return mFixedDocument;
        }

        /// <summary>
        /// Returns the document without showing it; every page is a landscape-flag print area, with
        /// the header stacked above the table on the first page.
        /// </summary>
        public FixedDocument CreateFixedDocumentForAnalysisData(PrintGraphControl header, List<ViewAnalysisAllData> dataSource, double itemHeight, int flags)
        {
            // 1. 初期化と全体キャンバスの設定
            FixedDocument doc = new FixedDocument();
            Grid fixedArea = CreatePrintArea(false);
            double totalWidth = fixedArea.Width;
            double totalHeight = fixedArea.Height;

            header.Width = totalWidth;
            // The header height already includes the gap below it, matching the spacer rectangle
            // added on page one.
            double headerHeight = header.GetMeasuredHeight(totalWidth) + SPACING_VALUE;
            double footerReserve = 50.0;

            // 1ページあたりの行数（1ページ目はヘッダー分を除く）
            double firstPageRows = System.Math.Floor((totalHeight - headerHeight - footerReserve) / itemHeight);
            double otherPageRows = System.Math.Floor((totalHeight - footerReserve) / itemHeight);

            // Keeps at least one row on page one when the header fills the area; later pages have
            // no such floor.
            if (firstPageRows <= 0) firstPageRows = 1;

            double dataGridNetWidth = totalWidth - 20;
            double totalStarCount = 0;
            double[] columnStars;
            // Orientation is judged from the actual area shape, since the printer's extents decide
            // whether the swapped sizes come out wide or tall.
            if (totalWidth > totalHeight)
            {
                // 横向き：下限撤廃。文字が見えやすい理想比率。
                columnStars = new double[] { 1.5, 1.25, 0.75, 0.75, 0.5, 0.5, 1.25, 1.0, 1.25, 1.0, 1.0, 4.00};
            }
            else
            {
                // 縦向き：広範囲データ用（既存要件）
                columnStars = new double[] { 1.50, 1.00, 0.75, 0.75, 0.6, 0.6, 1.00, 1.00, 1.25, 0.75, 1.00, 1.50 };
            }

            // Only visible columns count toward the total, so star shares are shares of the
            // visible width.
            for (int i = 0; i < ColumnVisibilityFlags.Length; i++)
            {
                int flag = ColumnVisibilityFlags[i];
                if ((flags & flag) != 0)
                {
                    totalStarCount += columnStars[i];
                }
            }

            // E.g. landscape with all twelve bits set: the stars sum to 14.75 and a 1083 net width
            // gives 1083 × 4 / 14.75 ≈ 293.7 for tags.
            double tagWidth = dataGridNetWidth * (columnStars.Last() / totalStarCount);
            Common.Log($"tagWidth:{tagWidth} dataGridNetWidth:{dataGridNetWidth} columnStars.Last():{columnStars.Last()} totalStarCount:{totalStarCount}");
            // Floor so that tag trimming always has at least 50 units to work with.
            if(tagWidth < 50)
            {
                tagWidth = 50;
            }
            int currentIndex = 0;
            int pageNumber = 0;
            while (currentIndex < dataSource.Count)
            {
                bool isFirstPage = (pageNumber == 0);

                int rowsPerPage = (int)(isFirstPage ? firstPageRows : otherPageRows);

                List<ViewAnalysisAllData> pageItems = dataSource.Skip(currentIndex)
                                  .Take(rowsPerPage)
                                  .ToList();

                // When otherPageRows is 0, Take returns nothing and currentIndex would never
                // advance; breaking here ends the loop.
                if (!pageItems.Any()) break;

                StackPanel printPanel = new StackPanel { Width = totalWidth };
                if (isFirstPage)
                {
                    // The header is added only once, since it can have only one parent.
                    printPanel.Children.Add(header);
                    printPanel.Children.Add(new System.Windows.Shapes.Rectangle { Height = SPACING_VALUE });
                }

                //一覧部分
                PrintAnalysisAllDataControl dataGrid = new PrintAnalysisAllDataControl();
                // SetDisplayableTags replaces each item's Tag list in place, so the caller's
                // objects are changed too.
                dataGrid.dataGridAllData.ItemsSource = SetDisplayableTags(tagWidth, pageItems);

                // 列の表示/非表示/Star設定
                for (int colIndex = 0; colIndex < ColumnVisibilityFlags.Length; colIndex++)
                {
                    int flag = ColumnVisibilityFlags[colIndex];

                    // 1. 表示設定
                    dataGrid.dataGridAllData.Columns[colIndex].Visibility =
                        (flags & flag) != 0 ? Visibility.Visible : Visibility.Collapsed;

                    // 2. Star設定
                    dataGrid.dataGridAllData.Columns[colIndex].Width =
                        new DataGridLength(columnStars[colIndex], DataGridLengthUnitType.Star);
                }

                dataGrid.Width = totalWidth;
                dataGrid.MaxWidth = totalWidth;
                dataGrid.dataGridAllData.Width = totalWidth;
                // Forces layout at the full area size before the page is built, so the star widths
                // resolve against totalWidth.
                dataGrid.Measure(new Size(totalWidth, totalHeight));
                dataGrid.Arrange(new Rect(0, 0, totalWidth, totalHeight));
                dataGrid.UpdateLayout();
                printPanel.Children.Add(dataGrid);

                Grid pageGrid = CreatePrintArea(false);
                pageGrid.Children.Add(printPanel);
                doc = GetFixedDocument(pageGrid, doc, false);

                // Advances by the rows actually taken, which is fewer than rowsPerPage on the last
                // page.
                currentIndex += pageItems.Count;
                pageNumber++;
            }

            return doc;
        }

        /// <summary>
        /// Starts a page at the current page size, adds a canvas offset by SPACING_VALUE from the
        /// left, appends the page to mFixedDocument and moves the cursor back to the top margin.
        /// </summary>
        private void AddNewPage()
        {
            mCurrentPage = new FixedPage { Width = mPageWidth, Height = mPageHeight };
            mCurrentCanvas = new Canvas();
            FixedPage.SetLeft(mCurrentCanvas, SPACING_VALUE);
            mCurrentPage.Children.Add(mCurrentCanvas);

            PageContent pageContent = new PageContent();
            ((IAddChild)pageContent).AddChild(mCurrentPage);
            mFixedDocument.Pages.Add(pageContent);

            mCurrentY = SPACING_VALUE; // ページ上部の余白を確保
        }

        private void ProcessAtomicImage(BitmapSource source)
        {
            if (source == null) return;
            // Height after scaling to the content width; e.g. a 1000x500 source at a width of 774
            // becomes 387 high.
            double originalHeight = source.Height * (mContentWidth / source.Width);

            // 現在のページに収まらなければ、改ページしてから配置
            if (mCurrentY + originalHeight > (mPageHeight - SPACING_VALUE))
            {
                AddNewPage();
            }

            Image image = new Image
            {
                Source = source,
                Width = mContentWidth
            };
            Canvas.SetTop(image, mCurrentY);
            mCurrentCanvas.Children.Add(image);

            mCurrentY += originalHeight + SPACING_VALUE; // 次の要素のためのスペースを確保
        }

        private void ProcessSplittableImage(BitmapSource source)
        {
            if (source == null) return;

            double printScale = mContentWidth / source.Width;
            double originalHeight = source.Height * printScale;
            double remainingHeight = originalHeight;
            double currentSourceY = 0; // ソース画像の切り出し位置

            // Each pass places one slice and then either starts a new page or moves the cursor
            // past the final slice.
            while (remainingHeight > 0)
            {
                // 現在のページの残り領域
                double availableSpace = (mPageHeight - SPACING_VALUE) - mCurrentY;

                // 領域が小さすぎる場合は改ページ
                if (availableSpace < 50)
                {
                    // With under 50 units left, a fresh page is used; its space is the page height
                    // minus top and bottom spacing, the same value the formula above gives once
                    // mCurrentY is SPACING_VALUE.
                    AddNewPage();
                    availableSpace = (mPageHeight - (SPACING_VALUE * 2));
                }

                // 今回のページに配置する高さ（印刷上の高さ）
                double drawHeight = System.Math.Min(remainingHeight, availableSpace);

                // 切り出しRect（ソース画像依存の座標計算）
                double outputScale = source.PixelHeight / originalHeight;

                // 切り出し対象(ソース画像依存の座標計算)
                Int32Rect cropRect = new Int32Rect(
                    0,
                    (int)(currentSourceY * outputScale),
                    source.PixelWidth,
                    (int)(drawHeight * outputScale)
                );
                // Crops use the full pixel width, so each slice scales to the content width as the
                // whole image would.
                CroppedBitmap cropped = new CroppedBitmap(source, cropRect);

                Image splitImage = new Image
                {
                    Source = cropped,
                    Width = mContentWidth,
                    Stretch = Stretch.Uniform
                };
                Canvas.SetTop(splitImage, mCurrentY);
                mCurrentCanvas.Children.Add(splitImage);

                // 次の投入位置へ移動
                remainingHeight -= drawHeight;
                currentSourceY += drawHeight;

                // 画像が続く場合は改ページ
                if (remainingHeight > 0)
                {
                    // A continuing image always starts its next slice on a new page at the top
                    // margin.
                    AddNewPage();
                }
                else
                {
                    mCurrentY += drawHeight + SPACING_VALUE; // 最後の要素の後のスペース
                }
            }
        }

        /// <summary>
        /// Walks each row's tags, estimating widths; a tag is kept while used width + its width +
        /// 30 fits. At the first tag that does not fit, ELLIPSIS_TAG is added and the rest are
        /// dropped. E.g. with 293.7 available, tags of width 55, 115 and 65 fit (used 235), and a
        /// 35-wide tag needs 300, so it becomes the ellipsis.
        /// </summary>
        private List<ViewAnalysisAllData> SetDisplayableTags(double availableWidth, List<ViewAnalysisAllData> datas)
        {
            foreach (var data in datas)
            {
                Common.Log($"{data.Set} {data.Point} {data.MeasureDate} availableWidth:{availableWidth}");
                var displayableTags = new List<string>();
                double usedWidth = 0;

                foreach (var tag in data.Tag)
                {
                    double tagWidth = EstimateTagWidth(tag);
                    Common.Log($"tag:{tag} 計算結果:{usedWidth + tagWidth + 30} bool:{usedWidth + tagWidth + 30 <= availableWidth}");
                    if (usedWidth + tagWidth + 30 <= availableWidth)
                    {
                        displayableTags.Add(tag);
                        usedWidth += tagWidth;
                    }
                    else
                    {
                        displayableTags.Add(Common.ELLIPSIS_TAG);
                        break;
                    }
                }

                data.Tag = displayableTags;
            }
            return datas;
        }

        /// <summary>
        /// Rough width of 10 units per character plus 25 for padding; e.g. a 3-character tag is 55.
        /// </summary>
        private double EstimateTagWidth(string text)
        {
            return (text.Length * SPACING_VALUE) + 25;
        }
    }
}
