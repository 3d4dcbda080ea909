/*
 * Shows the logged-in user's measurement points as cards, each with its latest result, a chart of
 * up to the last five values, reference values and a photo. The status filter combo box, the
 * measure buttons and a card click all lead to DisplayFilterMeasurement. It loads the point list
 * on a worker task into mDisplayMeasurePointList, then DisplayData rebuilds the view model's card
 * collection on the UI thread. A ProcessingWindow is shown while this runs and the page is
 * disabled. The window is closed by ListBoxItem_Loaded once every card has loaded, by DisplayData
 * when the list is empty, or when loading throws. Sorting, printing and CSV export all work from
 * that same shared point list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LiveCharts;
using LiveCharts.Helpers;
using System.Windows.Media.Imaging;
using CsvHelper;
using CsvHelper.Configuration;
using System.Windows.Threading;

namespace LumitesterSC
{
    /// <summary>
    /// MeasurementCardViewPage
    /// Card view display page
    /// </summary>
    public partial class MeasurementCardViewPage : Page
    {
        #region private const
        /// <summary>
        /// Number of most recent values drawn in each card's chart, passed as the count to
        /// CreateNewDataSource.
        /// </summary>
        private const int DISPLAY_POINT_NUM = 5;
        #endregion

        #region private member
        private MeasurementDataController mDataController; // data controller
        private MeasurementPointController mPointController; // point controller
        private VMMeasurementCardView mViewModel; // view model
        /// <summary>
        /// Backing list for the cards; a card's index in listBoxMeasurement is its index here,
        /// because DisplayData adds one card per entry in order. It is replaced wholesale by the
        /// worker task and by OnChangeOrder.
        /// </summary>
        private List<MeasurementPoint> mDisplayMeasurePointList; //Card view displayed ponit list
        /// <summary>
        /// Filter passed to GetPointListForMeasurementTop. It is read inside the worker task, so it
        /// must be set before a load starts.
        /// </summary>
        private string mPointSet; // Target measuring point set
        private int mLoginUserSeq; // login user seq
        /// <summary>
        /// Shown while cards are reloaded. It doubles as the flag that tells ListBoxItem_Loaded and
        /// DisplayData whether the page must be re-enabled.
        /// </summary>
        private ProcessingWindow mProcessingWindow; // processing window
        /// <summary>
        /// Counts ListBoxItem_Loaded calls since the last reset. It goes back to 0 when it reaches
        /// the number of displayed points minus one.
        /// </summary>
        private int mRenderCount; // render count
        private const int DELETE_CHECK_OFF = 0; //del_flg：Off
        private const int DELETE_CHECK_ON = 1; //del_flg：ON
        private const int LIST_NOT_SELECTED = -1; // list not selected
        private const int LIST_FIRST_SELECTED = 0; // first index of list
        /// <summary>
        /// The three order values are passed to OnChangeOrder by the asc, dec and date image
        /// handlers.
        /// </summary>
        private const int ORDER_TYPE_ASC = 1; // asc->
        private const int ORDER_TYPE_DEC = 2; // dec->
        private const int ORDER_TYPE_DATE = 0; // date sort
        #endregion

        #region public member
        /// <summary>
        /// Set by the hosting code to choose which measurement point set is listed.
        /// </summary>
        public string PointSet
        {
            get { return mPointSet; }
            set { mPointSet = value; }
        }
        #endregion

        #region constructor
        /// <summary>
        /// Page contractor
        /// </summary>
        public MeasurementCardViewPage()
        {
            InitializeComponent();

            mDataController = new MeasurementDataController();
            mPointController = new MeasurementPointController();
            mViewModel = new VMMeasurementCardView();
            mDisplayMeasurePointList = new List<MeasurementPoint>();
            // Read once here and used only by GetMeasurementPointList; the load, measure and click
            // paths read the login user again each time.
            mLoginUserSeq = AppPreferences.GetLoginUserSeq();
        }
        #endregion

        #region event
        /// <summary>
        /// Generator status change event
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event Args</param>
        private void OnGeneratorStatusChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Done event when the Page is loaded
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event Args</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The binding must be in place before the first load, so that cards added to
            // mViewModel.DataSource appear in the list.
            this.listBoxMeasurement.DataContext = mViewModel;
            DisplayMeasurementCard();
        }
        /// <summary>
        /// Processing when ListBoxItem is Loaded
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event Args</param>
        private void ListBoxItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Counts each loaded card. With 3 points, the first and second loads raise
            // mRenderCount to 1 and 2. The third sees 2 == 3 - 1, so it re-enables the page,
            // closes the processing window and resets the count for the next reload.
            Dispatcher.Invoke(() =>
            {
                if (mRenderCount == mDisplayMeasurePointList.Count - 1)
                {
                    // when all listboxItem are loaded
                    // enable the page again
                    if (mProcessingWindow != null)
                    {
                        // Closed only when a processing window is open. Reloads from OnChangeOrder
                        // open none, but they still cycle the counter back to 0.
                        Common.SetPageEnable(this,true);
                        mProcessingWindow.Close();
                        mProcessingWindow = null;
                    }
                    mRenderCount = 0;
                }
                else
                {
                    mRenderCount++;
                }
            });
        }

        /// <summary>
        /// Event processing of Measurement Start button
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameter</param>
        private void buttonMeasure_Click(object sender, RoutedEventArgs e)
        {
            // The card of the button becomes the selected one.
            this.listBoxMeasurement.SelectedItem = ((FrameworkElement)sender).DataContext;
            // The selected item must be set first, because startMeasure reads SelectedIndex to
            // find the point.
            this.startMeasure(false);
        }

        /// <summary>
        /// Event processing of Rmeasurement start button
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameter</param>
        private void buttonReMeasure_Click(object sender, RoutedEventArgs e)
        {
            this.listBoxMeasurement.SelectedItem = ((FrameworkElement)sender).DataContext;
            this.startMeasure(true);
        }

        /// <summary>
        /// Start measurement of the selected point
        /// </summary>
        /// <param name="isReMeasure">Whether it is a re-measurement</param>
        private void startMeasure(bool isReMeasure)
        {
            // The index is also the position in mDisplayMeasurePointList, so a selection made
            // through the card's button picks the matching point.
            int index = this.listBoxMeasurement.SelectedIndex;
            if (index == LIST_NOT_SELECTED)
            {
                // Unselected
                return;
            }

            // The login user's step setting chooses title mode 1 or 2 for the dialog.
            bool shouFlow = AppPreferences.NeedShowMeasureStep(AppPreferences.GetLoginUserSeq());
            MeasurementWindow measureWindow = new MeasurementWindow();
            measureWindow.Point = mDisplayMeasurePointList[index];
            measureWindow.IsReMeasure = isReMeasure;
            if (shouFlow)
            {
                measureWindow.SetTitle(1);
            }
            else
            {
                measureWindow.SetTitle(2);
            }
            try
            {
                // A failure while showing the dialog is only logged. GetIsMeasureFinished is still
                // checked afterwards.
                measureWindow.ShowDialog();
            }
            catch(Exception ex)
            {
                Common.Log(ex.ToString());
            }

            // The list is reloaded only when the dialog reports a finished measurement, so the new
            // result reaches its card.
            if (measureWindow.GetIsMeasureFinished())
            {
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // The page is disabled and a processing window is shown. ListBoxItem_Loaded or
                    // DisplayData closes it once the reload finishes.
                    Common.SetPageEnable(this, false);
                    mProcessingWindow = null;
                    mProcessingWindow = new ProcessingWindow();
                    mProcessingWindow.Owner = Window.GetWindow(this);
                    mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_11"));
                }));

                // Reloads with filter index 0, the first combo box entry, so the newly measured
                // point is not hidden by the current filter.
                DisplayFilterMeasurement(LIST_FIRST_SELECTED, true);

                // move to scroll top
                ScrollViewer scroll = Common.FindChildren<ScrollViewer>(this.listBoxMeasurement);
                if (scroll != null)
                {
                    scroll.ScrollToTop();
                }
                // Resets the combo box to index 0 to match the reload just started, without firing
                // a second load.
                SubscribeComboBoxState();
            }
        }

        /// <summary>
        /// Mouse Up event at ListBox
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event Args</param>
        private void listBoxMeasurement_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The click opens the dialog for whichever card is selected after the mouse up.
            int index = ((ListBox)sender).SelectedIndex;
            if (index == LIST_NOT_SELECTED)
            {
                // Unselected
                return;
            }
            MeasurementWindow window = new MeasurementWindow();
            window.Point = mDisplayMeasurePointList[index];
            // A point with a latest result opens in title mode 0. A point without one opens in
            // mode 1 or 2 from the user's step setting, the same as startMeasure.
            if (mDisplayMeasurePointList[index].LatestMeasurementData.Result != null)
            {
                window.SetTitle(0);
            }
            else
            {
                bool shouFlow = AppPreferences.NeedShowMeasureStep(AppPreferences.GetLoginUserSeq());
                window.Point = mDisplayMeasurePointList[index];
                if (shouFlow)
                {
                    window.SetTitle(1);
                }
                else
                {
                    window.SetTitle(2);
                }
            }
            try
            {
                window.ShowDialog();
            }
            catch(Exception ex)
            {
                Common.Log(ex.ToString());
            }

            // After a finished measurement, this follows the same reload sequence as startMeasure:
            // processing window, reload with the first filter, scroll to top, and reset the combo
            // box silently.
            if (window.GetIsMeasureFinished())
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Common.SetPageEnable(this, false);
                    mProcessingWindow = null;
                    mProcessingWindow = new ProcessingWindow();
                    mProcessingWindow.Owner = Window.GetWindow(this);
                    mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_11"));
                }));

                DisplayFilterMeasurement(LIST_FIRST_SELECTED, true);

                // move to scroll top
                ScrollViewer scroll = Common.FindChildren<ScrollViewer>(this.listBoxMeasurement);
                if (scroll != null)
                {
                    scroll.ScrollToTop();
                }
                SubscribeComboBoxState();
            }
        }
        #endregion

        #region private mthod
        /// <summary>
        /// Card view display event
        /// </summary>
        private void DisplayMeasurementCard()
        {
            // set default filter point
            comboBoxStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// Get a list of measurement points
        /// </summary>
        /// <param name="measureSet">A list of measurement point sets</param>
        private List<MeasurementPoint> GetMeasurementPointList(string measureSet)
        {
            // Create conditions
            List<string> conditionList = new List<string>();
            // Extract point sets with the same listlogged_in user seq
            conditionList.Add(SearchCondition.Equal("user_seq", mLoginUserSeq));
            // Extract del_flg is 0
            conditionList.Add(SearchCondition.Equal("del_flg", DELETE_CHECK_OFF));

            // The resource string for the "all" entry means no set filter; any other value limits
            // the points to that measure_set.
            if (!measureSet.Equals(Common.GetResource("WD_NM_14")))
            {
                // If it is not "all", conditions are added
                conditionList.Add(SearchCondition.Equal("measure_set", measureSet));
            }

            // Create SQL conditions
            string condition = SearchCondition.JoinWithAndCondition(conditionList);

            // Get a list of measurement points
            List<MeasurementPoint> searchMeasurePointList
                             = mPointController.GetMeasurementPointList(null, condition);

            // Get latest measurement data and set it to the target measurement point listagainst measurement points
            List<MeasurementPoint> measurePointList
                            = mPointController.GetMeasurementPointDataList(mLoginUserSeq, searchMeasurePointList, null);

            // Sort the list by new arrival order
            return mPointController.SortByMeasureDateDesc(measurePointList);
        }

        /// <summary>
        /// card data display
        /// </summary>
        private void DisplayData()
        {
            // Marshals to the UI thread, because DisplayFilterMeasurement calls this from a worker
            // task and the collection is bound to the list box.
            Dispatcher.Invoke(new Action(() =>
            {
                // clear
                if (mViewModel.DataSource.Count > 0)
                {
                    // Clearing first means each call rebuilds every card from the current
                    // mDisplayMeasurePointList.
                    mViewModel.DataSource.Clear();
                }

                if (mDisplayMeasurePointList != null)
                {
                    if (mDisplayMeasurePointList.Count > 0)
                    {
                        // have data
                        foreach (MeasurementPoint point in mDisplayMeasurePointList)
                        {
                            // create card view
                            ViewMeasurementCard view = new ViewMeasurementCard();
                            view.Point = point.Point;
                            // Every card starts with the re-measure button hidden. Only a card
                            // with a result can turn it visible below.
                            view.VisibilityReMeasure = Visibility.Hidden;

                            // An empty or null result means the point has no measurement. Its card
                            // gets blank text, no reference values and a fixed 0 to 1 axis.
                            if (string.IsNullOrEmpty(point.LatestMeasurementData.Result))
                            {
                                // no measurement data
                                view.Result = null;
                                view.MeasureDate = "";
                                view.Value = "";
                                view.VisibilityRefValue = Visibility.Collapsed;
                                view.MaxValue = 1d;
                                view.MinValue = 0d;
                            }
                            else
                            {
                                // result
                                view.Result = UtilMeasurement.GetResultPhoto(point.LatestMeasurementData.Result);
                                // These lines assume LatestMeasurementData is filled for every
                                // point, which the result check above also requires.
                                view.Data = point.LatestMeasurementData;
                                // Measurement value
                                view.Value = UtilMeasurement.GetViewRLU(point.LatestMeasurementData.Value);
                                // Measurement result string
                                view.ResultString = UtilMeasurement.GetResultText(point.LatestMeasurementData.Result);
                                // Result colour
                                view.ResultForeground = UtilColor.GetResultStrForeground(point.LatestMeasurementData.Result);
                                // chart
                                double[] chartSource = CreateNewDataSource(DISPLAY_POINT_NUM, point.MeasurementDataList);
                                view.ChartSource = chartSource.AsChartValues();
                                // reference value exist
                                view.VisibilityRefValue = Visibility.Visible;
                                view.RefValue1 = point.LatestMeasurementData.RefValue1;
                                view.RefValue2 = point.LatestMeasurementData.RefValue2;
                                // axis range settings
                                view.MaxValue = UtilMeasurement.GetAxisYMaxValue(point.RefValue1, point.RefValue2, chartSource);
                                view.MinValue = UtilMeasurement.GetAxisXMinValue(point.RefValue1, point.RefValue2, chartSource);
                                // When the reference values and chart values give one number, for
                                // example all 100, the max becomes 100.00001 so the axis range is
                                // not zero width.
                                if (view.MaxValue == view.MinValue)
                                {
                                    view.MaxValue += 0.00001f;
                                }
                                // measure time
                                string measureDate = UtilDate.ConvertToLocalTimeFromUtcTime(point.LatestMeasurementData.MeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS);
                                view.MeasureDate = measureDate;
                                MeasurementDataController dataController = new MeasurementDataController();
                                // IsRemeasure decides from the latest data whether the card offers
                                // the re-measure button.
                                if(dataController.IsRemeasure(point.LatestMeasurementData))
                                {
                                    view.VisibilityReMeasure = Visibility.Visible;
                                }
                                else
                                {
                                    view.VisibilityReMeasure = Visibility.Hidden;
                                }
                            }

                            // photo
                            BitmapImage img = Icons.GetDisplayPointImage(point.Photo);
                            // A card keeps its default photo when no display image is found for
                            // the point.
                            if (img != null)
                            {
                                view.Photo = img;
                            }
                            mViewModel.DataSource.Add(view);
                        }
                    }
                    else
                    {
                        // With no points, no card is added and no ListBoxItem_Loaded fires, so the
                        // processing window is closed here instead.
                        if (mProcessingWindow != null)
                        {
                            Common.SetPageEnable(this, true);
                            mProcessingWindow.Close();
                            mProcessingWindow = null;
                        }
                    }

                }
            }));

        }

        /// <summary>
        ///  Subscribe ComboBox
        /// </summary>
        private void SubscribeComboBoxState()
        {
            // Removing the handler before changing SelectedIndex keeps this change from starting
            // another load. The handler is added back so user selections work again.
            this.comboBoxStatus.SelectionChanged -= new SelectionChangedEventHandler(comboBoxStatus_SelectionChanged);
            this.comboBoxStatus.SelectedIndex = LIST_FIRST_SELECTED;
            this.comboBoxStatus.SelectionChanged += new SelectionChangedEventHandler(comboBoxStatus_SelectionChanged);
        }

        /// <summary>
        ///  New data source creation for chart display
        /// </summary>
        /// <param name="count">number of creations</param>
        /// <param name="dataList">data list</param>
        /// <returns></returns>
        private double[] CreateNewDataSource(int count, List<MeasurementData> dataList)
        {
            // reverse order
            double[] source = UtilMeasurement.GetChartSourceWithReverse(dataList);
            // A null source is passed through to the caller unchanged.
            if (source == null)
            {
                return null;
            }

            // Data less than the specified number
            if (count >= source.Length)
            {
                // When fewer values exist than requested, all are kept. With 3 values and count 5,
                // count becomes 3 and the copy starts at 0.
                count = source.Length;
            }

            // new array
            double[] newSource = new double[count];

            // Start index
            int srcPos = source.Length - count;

            // Create
            Array.Copy(source, srcPos, newSource, 0, count);

            return newSource;
        }

        /// <summary>
        /// Processing when the ComboBox selection changes
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameter</param>
        private void comboBoxStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Move to UI thread
            Dispatcher.Invoke(new Action(() =>
            {
                // The page is disabled and the processing window shown before the index check, so
                // that it is visible while the worker task loads.
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.Owner = Window.GetWindow(this);
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_11"));
            }));

            int index = ((ComboBox)sender).SelectedIndex;
            if (index == LIST_NOT_SELECTED)
            {
                // Unselected
                return;
            }

            // The combo box index is mapped to a result filter in DisplayFilterMeasurement.
            DisplayFilterMeasurement(index, true);
        }

        /// <summary>
        /// Conditional measurement results display
        /// </summary>
        /// <param name="index">Index selected from Filter</param>
        /// <param name="isContext">Whether it is evaluated from context</param>
        private void DisplayFilterMeasurement(int index, bool isContext)
        {
            // The user and result filter are read on the UI thread before the task starts;
            // mPointSet is read inside the task.
            int userSeq = AppPreferences.GetLoginUserSeq();
            string result = UtilMeasurement.GetResultFromIndex(index);
            // The query runs off the UI thread. DisplayData marshals the card update back through
            // the Dispatcher.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // This assignment from the worker thread replaces the list that card clicks,
                    // sorting and export read.
                    mDisplayMeasurePointList = mPointController.GetPointListForMeasurementTop(userSeq, result, mPointSet);
                    DisplayData();
                }
                catch (Exception ex)
                {
                    Common.Log(ex.ToString());
                    // On failure, the processing window is closed and the page re-enabled here,
                    // since no cards will load to do it.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (mProcessingWindow != null)
                        {
                            Common.SetPageEnable(this, true);
                            mProcessingWindow.Close();
                            mProcessingWindow = null;
                        }
                    }));
                }
            });
        }

        /// <summary>
        /// Print event
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event Args</param>
        private void imagePrint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // print
            var printController = new PrintController();
            // These fixed width and height values go with the current card view models to the
            // print controller.
            int pageWidth = 130;
            int pageHeight = 247;
            printController.PrintMeasurementCard(mViewModel.DataSource, pageWidth,pageHeight);
        }

        /// <summary>
        /// download event
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event Args</param>
        private async void imagDounload_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Export runs only when cards are shown; otherwise an error message is displayed.
            if (mDisplayMeasurePointList.Count > 0)
            {
                try
                {
                    // The name pattern and mapping type are handed to the CSV processor. A false
                    // result ends the handler without the success message.
                    if (!await CsvFileProcessor.ExecuteExportAsync("mes_point_csv_{0}", mDisplayMeasurePointList, typeof(MeasurementPointMapping)))
                    {
                        return;
                    }

                    Common.ShowInformation(Common.GetResource("WD_INFO_08"), "");
                }
                catch (Exception ex)
                {
                    // A failure during export is logged and reported with an error message instead
                    // of propagating from the async void handler.
                    Common.Log("書き込み失敗：" + ex.ToString());
                    Common.ShowError(Common.GetResource("WD_ERR_18"));
                }
            }
            else
            {
                Common.ShowError(Common.GetResource("WD_ERR_30"));
            }
        }

        /// <summary>
        /// sort point list
        /// </summary>
        /// <param name="orderType">asc/dec/date</param>
        private void OnChangeOrder(int orderType)
        {
            string resource = "";
            // With no points there is nothing to sort; the popup and order icon are left as they
            // are.
            if (mDisplayMeasurePointList.Count == 0)
            {
                return;
            }

            List<MeasurementPoint> sortPointList = new List<MeasurementPoint>();
            try
            {
                // sort point list by order
                switch (orderType)
                {
                    case ORDER_TYPE_ASC:
                        // measurement point sort
                        sortPointList = mPointController.SortByMeasurementPoint(mDisplayMeasurePointList, true);
                        resource = "/Assets/ic_sort_toggle_atoz.png";
                        break;
                    case ORDER_TYPE_DEC:
                        // measurement point sort
                        sortPointList = mPointController.SortByMeasurementPoint(mDisplayMeasurePointList, false);
                        resource = "/Assets/ic_sort_toggle_ztoa.png";
                        break;
                    case ORDER_TYPE_DATE:
                        // date sort
                        sortPointList = mPointController.SortByMeasureDateDesc(mDisplayMeasurePointList);
                        resource = "/Assets/ic_sort_toggle_time.png";
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }

            // toggle
            Image toggleImage = (Image)buttonOrderDes.Template.FindName("imageOrder", buttonOrderDes);
            if (toggleImage != null)
            {
                toggleImage.Source = Common.GetBitmapImage(resource);
            }

            // close pop
            popUp.IsOpen = false;

            // sort
            this.mDisplayMeasurePointList = sortPointList;

            // display
            DisplayData();
        }

        /// <summary>
        /// asc imageButton
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event Args</param>
        private void ImageOrderAsc_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // sort asc
            OnChangeOrder(ORDER_TYPE_ASC);
        }

        /// <summary>
        /// dec imageButton
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event Args</param>
        private void ImageOrderDes_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // sort dec
            OnChangeOrder(ORDER_TYPE_DEC);
        }

        /// <summary>
        /// date imageButton
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event Args</param>
        private void ImageOrderDate_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // sort date
            OnChangeOrder(ORDER_TYPE_DATE);
        }
        #endregion
    }
}
