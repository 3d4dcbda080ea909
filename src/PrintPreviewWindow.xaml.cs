/*
 * Builds a print preview in a document viewer in one of three modes chosen by constructor: chart
 * grids plus an optional tag grid captured to bitmaps, a single graph grid captured, or
 * measurement data turned into table rows. Each constructor waits for Loaded, then opens a
 * processing dialog whose ContentRendered runs the capture and UpdatePreview. UpdatePreview builds
 * a header control at content width and asks PrintController for a FixedDocument from the images
 * if any, else from the analysis rows. When that header control raises Loaded the dialog closes,
 * and its next size change starts one rebuild with a fresh control. The view model in DataContext
 * carries all state shared between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    /// <summary>
    /// 印刷プレビューウィンドウ
    /// </summary>
    public partial class PrintPreviewWindow : Window
    {
        #region フィールド
        /// <summary>
        /// Evaluated on every access; null when DataContext is not a VMPrintPreview, and each
        /// constructor then returns without wiring Loaded, so nothing is ever shown.
        /// </summary>
        private VMPrintPreview mViewModel => this.DataContext as VMPrintPreview;
        private PrintController mPrintController = new PrintController();
        /// <summary>
        /// Fetched once per window and passed to every capture so the bitmaps match the page width.
        /// </summary>
        private double mPageWidth;
        /// <summary>
        /// Non-null while a processing dialog is open; ShowProcessingDialog ignores requests while
        /// it is set, and CloseProcessingDialog clears it.
        /// </summary>
        private ProcessingWindow mProcessingWindow = null;
        #endregion
        #region 初期化
        /// <summary>
        /// Tag-list mode: stores both tag arrays on the view model, then captures the pie,
        /// histogram and bar grids, plus the tag grid when either array has an entry.
        /// </summary>
        public PrintPreviewWindow(string[] tagList, string[] excludedTagList, Grid pieChartGrid, Grid histogramGrid, Grid barChartGrid)
        {
            this.InitializeComponent();
            this.mPageWidth = this.mPrintController.GetPazeWidth();

            if (this.mViewModel == null)
            {
                return;
            }

            try
            {
                this.mViewModel.TagList = tagList;
                this.mViewModel.ExcludedTagList = excludedTagList;
                // Capture waits for Loaded, and the work itself runs only after the processing
                // dialog has rendered.
                this.Loaded += (s, e) =>
                {
                    ShowProcessingDialog(async () =>
                    {
                        // Captures must finish before UpdatePreview reads PrintImages.
                        await this.cratePrintImages(pieChartGrid, histogramGrid, barChartGrid);
                        UpdatePreview();
                    });
                };
            }
            catch (Exception ex)
            {
                // Only exceptions from the assignments and subscription are caught here; the
                // Loaded handler runs later, outside this try.
                Common.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Single-graph mode: one capture becomes the only print image, flagged false for
        /// IsMultiPage.
        /// </summary>
        public PrintPreviewWindow(Grid graphGrid)
        {
            this.InitializeComponent();
            this.mPageWidth = this.mPrintController.GetPazeWidth();

            if (this.mViewModel == null)
            {
                return;
            }
            this.Loaded += (s, e) =>
            {
                ShowProcessingDialog(async () =>
                {
                    RenderTargetBitmap chart = await JpegMarker.TakeViewCapture(graphGrid, mPageWidth);
                    mViewModel.PrintImages = new List<(BitmapSource Source, bool IsMultiPage)> { (chart, false) };
                    UpdatePreview();
                });
            };
        }

        /// <summary>
        /// Table mode: no images, so the preview is built from the measurement data.
        /// </summary>
        public PrintPreviewWindow(List<MeasurementData> dataSource, int columnVisibilityFlags)
        {
            this.InitializeComponent();
            this.mPageWidth = this.mPrintController.GetPazeWidth();

            if (this.mViewModel == null)
            {
                return;
            }
            this.mViewModel.AllRawData = dataSource;
            this.mViewModel.ColumnVisibilityFlags = columnVisibilityFlags;
            // Null PrintImages sends UpdatePreview down the analysis-data branch instead of the
            // image branch.
            this.mViewModel.PrintImages = null;

            this.Loaded += (s, e) =>
            {
                ShowProcessingDialog(() =>
                {
                    UpdatePreview();
                });
            };
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Headerコンテナの読み込み完了時のイベント
        /// </summary>
        private void UcHeader_Loaded(object sender, RoutedEventArgs e)
        {
            // Closing here also clears mProcessingWindow, so the ShowProcessingDialog call from a
            // later size change is not ignored.
            CloseProcessingDialog();
            PrintGraphControl ucHeader = (PrintGraphControl)sender; ;
            // Unsubscribed so a repeated Loaded cannot add SizeChanged twice.
            ucHeader.Loaded -= this.UcHeader_Loaded;
            ucHeader.SizeChanged += this.UcHeader_SizeChanged;
        }

        /// <summary>
        /// Headerコンテナのサイズ変更時のイベント
        /// </summary>
        private void UcHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ((PrintGraphControl)sender).SizeChanged -= this.UcHeader_SizeChanged;
            // The handler was removed first, so this control starts at most one rebuild; the
            // rebuild creates a new control that gets its own Loaded hook in UpdatePreview.
            ShowProcessingDialog(() => { UpdatePreview(); });
        }

        /// <summary>
        /// 印刷データ作成関数
        /// </summary>
        /// <param name="pieChartGrid"></param>
        /// <param name="histogramGrid"></param>
        /// <param name="barChartGrid"></param>
        /// <returns></returns>
        private async Task cratePrintImages(Grid pieChartGrid, Grid histogramGrid, Grid barChartGrid)
        {
            mViewModel.PrintImages = new List<(BitmapSource Source, bool IsMultiPage)>();
            // Named barDelay; the int cast applies before the division, so an ActualHeight of
            // 601.7 gives 601 / 2 = 300, passed as the extra argument of TakeLongViewCapture.
            int barDelay = (int)barChartGrid.ActualHeight / 2;

            // Count() on a null array throws ArgumentNullException, so this mode needs both arrays
            // non-null; the tag image is added only when either has an entry.
            if (mViewModel.TagList.Count() > 0 || mViewModel.ExcludedTagList.Count() > 0)
            {
                // VMをDataContextに取りつけたPrintGraphControlのTagGridを対象にする
                RenderTargetBitmap tag = await JpegMarker.TakeLongViewCapture(new PrintGraphControl() { DataContext = mViewModel, ShowHeader = false, ShowTagGrid = true, Background = Brushes.SlateGray }.TagGrid, mPageWidth);
                RenderTargetBitmap pie = await JpegMarker.TakeViewCapture(pieChartGrid, mPageWidth);
                RenderTargetBitmap hist = await JpegMarker.TakeViewCapture(histogramGrid, mPageWidth);
                RenderTargetBitmap bar = await JpegMarker.TakeLongViewCapture(barChartGrid, mPageWidth, barDelay);

                // The order of Add sets page order: tags, pie, histogram, bar.
                mViewModel.PrintImages.Add((tag, true));
                mViewModel.PrintImages.Add((pie, false));
                mViewModel.PrintImages.Add((hist, false));
                mViewModel.PrintImages.Add((bar, true));
            }
            else
            {
                RenderTargetBitmap pie = await JpegMarker.TakeViewCapture(pieChartGrid, mPageWidth);
                RenderTargetBitmap hist = await JpegMarker.TakeViewCapture(histogramGrid, mPageWidth);
                RenderTargetBitmap bar = await JpegMarker.TakeLongViewCapture(barChartGrid, mPageWidth, barDelay);

                mViewModel.PrintImages.Add((pie, false));
                mViewModel.PrintImages.Add((hist, false));
                mViewModel.PrintImages.Add((bar, true));
            }
        }

        /// <summary>
        /// プレビュー画面更新
        /// </summary>
        private void UpdatePreview()
        {
            if (this.mViewModel == null)
            {
                return;
            }

            try
            {
                // Cleared first so the viewer drops the old document; if building fails it stays
                // empty.
                this.docViewer.Document = null;
                // ドキュメント作成
                PrintGraphControl uc = new PrintGraphControl() { DataContext = mViewModel, ShowHeader = true, ShowTagGrid = false, Width = this.mPrintController.GetContentWidth(this.mPageWidth) };
                FixedDocument doc = null;
                // Images take priority; analysis rows are used only when there are none, and with
                // neither doc stays null and the viewer shows nothing.
                if (mViewModel.PrintImages != null && mViewModel.PrintImages.Any())
                {
                    doc = mPrintController.CreateFixedDocumentFromImages(uc, mViewModel.PrintImages);
                }
                else if (mViewModel.AllRawData != null)
                {
                    // 表示データを作成する
                    CreateShowData();
                    doc = mPrintController.CreateFixedDocumentForAnalysisData(uc, mViewModel.AnalysisRawData, 45, mViewModel.ColumnVisibilityFlags);
                }

                this.docViewer.Document = doc;

                // Hooked after the document is assigned; UcHeader_Loaded then closes the dialog
                // and arms one rebuild on resize.
                uc.Loaded += this.UcHeader_Loaded;
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
                // Closed here because the Loaded hook that would close it was never attached.
                CloseProcessingDialog();
                Common.ShowError(Common.GetResource("WD_ERR_18"));
            }
        }

        /// <summary>
        /// 印刷データ作成
        /// </summary>
        private void CreateShowData()
        {
            // Rebuilt from scratch on each call, so repeated previews do not duplicate rows.
            mViewModel.AnalysisRawData = new List<ViewAnalysisAllData>();

            //計測データ
            AnalysisController _controller = new AnalysisController();
            // One display row per measurement, in AllRawData order, with value, date, department,
            // result and tags converted through helper calls.
            foreach (MeasurementData measurementData in mViewModel.AllRawData)
            {
                ViewAnalysisAllData viewData = new ViewAnalysisAllData
                {
                    Point = measurementData.Point,
                    Set = measurementData.Set,
                    Value = UtilMeasurement.GetViewRLU(measurementData.Value),
                    RefValue1 = measurementData.RefValue1,
                    RefValue2 = measurementData.RefValue2,
                    MeasureDate = UtilDate.ConvertToLocalTimeFromUtcTime(measurementData.MeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS),
                    Measurer = measurementData.Measurer,
                    Department = _controller.GetMeasureDataUserID(measurementData.UserSeq),
                    ResultIcon = _controller.GetResultPhoto(measurementData.Result),
                    Result = _controller.GetResultString(measurementData.Result),
                    RowId = measurementData.RowID,
                    SerialNo = measurementData.SerialNo,
                    Plan = measurementData.CourseName,
                    Tag = _controller.GetTagList(measurementData.SubInformation)
                };

                mViewModel.AnalysisRawData.Add(viewData);
            }
        }

        private void ShowProcessingDialog(Action action)
        {
            // A second request while a dialog is open is dropped together with its action.
            if (this.mProcessingWindow == null)
            {
                // The window stays disabled while the work runs and is re-enabled in
                // CloseProcessingDialog.
                Common.SetPageEnable(this, false);
                this.mProcessingWindow = new ProcessingWindow
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                // Work starts on ContentRendered so the dialog is drawn before it begins.
                this.mProcessingWindow.ContentRendered += (s, ev) =>
                {
                    // For the async lambdas passed by the constructors, this returns at the first
                    // await and the rest continues later.
                    action.Invoke();
                };
                this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
            }
        }

        private void CloseProcessingDialog()
        {
            // Does nothing when no dialog is open; both UpdatePreview's error path and
            // UcHeader_Loaded call it.
            if (this.mProcessingWindow != null)
            {
                Common.SetPageEnable(this, true);
                this.mProcessingWindow.CloseWindow();
                this.mProcessingWindow = null;
            }
        }
        #endregion
    }
}
