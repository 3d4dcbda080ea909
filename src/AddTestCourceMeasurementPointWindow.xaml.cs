/*
 * Runs a dialog that lets the logged-in user pick measurement points, filtered by point set and by
 * a search string, and hands the picks back to the caller. On load it disables the page behind a
 * processing window, fills the set list on a background task and selects the first entry, which
 * starts loading that set's points. Point loading and text filtering run on worker tasks and post
 * their results to the UI thread through the dispatcher, where DisplayMeasurementPoint rebuilds
 * the view model's collection. The processing window closes once the list view has generated its
 * item containers, or directly when a set returns no points. OK copies the selected rows into
 * mPointList, the close button empties it, and the caller reads it afterwards through
 * GetSelectedPointList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    /// <summary>
    /// AddTestCourceMeasurementPointWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AddTestCourceMeasurementPointWindow : Window
    {
        //--------------------------------------------
        // コンストラクタ

        public AddTestCourceMeasurementPointWindow()
        {
            InitializeComponent();

            // All collections are created here so that later handlers can use them without null
            // checks.
            mPointController = new MeasurementPointController();
            mViewModel = new VMTestCourse();
            mPointSetList = new List<ViewMeasurement>();
            mDisplayMeasurePointList = new List<MeasurementPoint>();
            mPointList = new List<MeasurementPoint>();
            mSelectedPointList = new List<MeasurementPoint>();
            mCurrentPointList = new HashSet<ViewPoint>();

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Status changes of the container generator are the signal that the rebuilt point list
            // has been rendered, which is when the processing window can be dismissed.
            listViewPointList.ItemContainerGenerator.StatusChanged += this.OnGeneratorStatusChanged;
        }

        //--------------------------------------------
        // イベント

        private void OnGeneratorStatusChanged(object sender, EventArgs e)
        {
            // The generator passes through other states while items are being rebuilt; only the
            // finished state counts.
            if (this.listViewPointList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Containers are generated again after every sort or filter, so the window
                    // reference is cleared after closing, and later status changes find it null
                    // and do nothing.
                    if (this.mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        this.mProcessingWindow.Close();
                        this.mProcessingWindow = null;
                    }
                });
            }
        }

        /// <summary>
        /// ウィンドウロード時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The list view binds to the view model, whose collection DisplayMeasurementPoint
            // refills.
            this.listViewPointList.DataContext = this.mViewModel;

            this.Dispatcher.Invoke(() =>
            {
                Common.SetPageEnable(this, false);
                this.mProcessingWindow = null;
                this.mProcessingWindow = new ProcessingWindow();
                // The page stays disabled until the first point list has been rendered or found
                // empty.
                this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_11", null));
            });

            // Returns at once; the set names load on a worker task, and selecting the first one
            // raises ListBoxPointSet_SelectionChanged, which loads the points.
            DisplaySetList();
        }

        /// <summary>
        /// OKボタンクリック時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected mPointList stays as it is, so the caller receives an empty
            // list.
            if (this.listViewPointList.SelectedIndex != LIST_NOT_SELECTED)
            {
                for (int i = 0; i < listViewPointList.SelectedItems.Count; i++)
                {
                    // Maps each selected item back to its position, which assumes the list view
                    // shows its items in the same order as MeasurementPointDataSourse.
                    int index = this.listViewPointList.Items.IndexOf(this.listViewPointList.SelectedItems[i]);
                    MeasurementPoint selectedMeasurementPoint = mViewModel.MeasurementPointDataSourse[index].MeasurementPoint;


                    // The original MeasurementPoint is returned rather than the ViewPoint wrapper.
                    this.mPointList.Add(selectedMeasurementPoint);
                }
            }
            this.Close();
        }

        /// <summary>
        /// 閉じるボタンクリック時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the list means a closed dialog is read by the caller as nothing selected.
            if (this.mPointList.Count > 0)
            {
                this.mPointList.Clear();
            }
            this.Close();
        }

        /// <summary>
        /// A lが押下された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageOrderAsc_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The ObservableCollection constructor enumerates the OrderBy result immediately, so
            // the sorted copy is complete before the source is cleared below; clearing first would
            // leave nothing to sort.
            var itemList = new ObservableCollection<ViewPoint>(this.mViewModel.MeasurementPointDataSourse.OrderBy(x => x.Point));
            if (this.mViewModel.MeasurementPointDataSourse.Count > 0)
            {
                this.mViewModel.MeasurementPointDataSourse.Clear();
            }

            // The view model gets a new collection instance rather than the old one refilled in
            // sorted order.
            this.mViewModel.MeasurementPointDataSourse = itemList;
        }

        /// <summary>
        /// Z lが押下された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageOrderDes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // As in the ascending sort, the sorted copy must be built before the source collection
            // is emptied.
            var itemList = new ObservableCollection<ViewPoint>(this.mViewModel.MeasurementPointDataSourse.OrderByDescending(x => x.Point));
            this.mViewModel.MeasurementPointDataSourse.Clear();
            if (this.mViewModel.MeasurementPointDataSourse.Count > 0)
            {
                this.mViewModel.MeasurementPointDataSourse.Clear();
            }

            this.mViewModel.MeasurementPointDataSourse = itemList;
        }

        /// <summary>
        /// ポイントセットリスト変更時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxPointSet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Control values are read here on the UI thread, because the worker task below must
            // not touch controls.
            var selectedSetIndex = this.listBoxPointSet.SelectedIndex;
            var searchString = this.textBlockSearch.Text;
            // Each selection gets a new number; a result whose number no longer matches the latest
            // one is dropped. Example: choosing set A gives 1 and set B gives 2; if A's query
            // finishes after B's, A sees 1 != 2 and discards its list.
            var requestId = ++this.mSetRequestId;

            Task.Factory.StartNew(() =>
            {
                // The database query runs on the worker so that the dialog stays responsive while
                // a large set loads.
                var displayList = this.GetMeasurementPointList(this.mPointSetList[selectedSetIndex].Set);

                if (displayList.Count > 0)
                {
                    List<MeasurementPoint> pointList;

                    this.Dispatcher.Invoke(() =>
                    {
                        // A newer selection has been made since this query started, so its result
                        // is ignored.
                        if (requestId != this.mSetRequestId)
                        {
                            return;
                        }
                        // The full set is kept so that later search input can filter it without
                        // querying again.
                        this.mDisplayMeasurePointList = displayList;

                        if (string.IsNullOrEmpty(searchString))
                        {
                            pointList = this.mDisplayMeasurePointList;
                        }
                        else
                        {
                            // The current search text is applied again so that a set change keeps
                            // the filter the user typed; the match is case-sensitive.
                            pointList = this.mDisplayMeasurePointList.Where(x => x.Point.Contains(searchString)).ToList();
                        }

                        this.DisplayMeasurementPoint(pointList);

                        //Point情報をがブルロールしたらPoint情報がもとに戻らないように
                        foreach (MeasurementPoint item in mSelectedPointList)
                        {
                            // Each remembered point is looked up again in the rebuilt rows so that
                            // its row is selected again after the list was redrawn.
                            foreach (ViewPoint vp in this.mViewModel.MeasurementPointDataSourse)
                            {
                                if (vp.MeasurementPoint.Equals(item))
                                {
                                    this.listViewPointList.SelectedItem = vp;
                                }
                            }
                        }
                    });
                }
                else
                {
                    // With no points the list view is not rebuilt, so no container generation ends
                    // the wait; the processing window is closed here instead.
                    this.Dispatcher.Invoke(() =>
                    {
                        if (requestId != this.mSetRequestId)
                        {
                            return;
                        }
                        this.mDisplayMeasurePointList = displayList;

                        if (this.mProcessingWindow != null)
                        {
                            Common.SetPageEnable(this, true);
                            this.mProcessingWindow.Close();
                            this.mProcessingWindow = null;
                        }
                    });
                }
            });
        }

        /// <summary>
        /// 　リスト選択時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListViewPointList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// 文字列が入力されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlockSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is taken on the UI thread before the worker starts.
            string searchString = this.textBlockSearch.Text;

            Task.Factory.StartNew(() =>
            {
                List<MeasurementPoint> pointList;

                if (string.IsNullOrEmpty(searchString))
                {
                    // An empty search shows every point of the current set.
                    pointList = this.mDisplayMeasurePointList;
                }
                else
                {
                    // Filters the points of the currently loaded set by a substring match on
                    // Point, producing a new list.
                    pointList = this.mDisplayMeasurePointList.Where(x => x.Point.Contains(searchString)).ToList();
                }

                this.Dispatcher.Invoke(() =>
                {
                    // Rebuilding the bound collection has to happen on the UI thread.
                    this.DisplayMeasurementPoint(pointList);
                });

            });

        }

        //--------------------------------------------
        // 公開メソッド

        /// <summary>
        /// 選択したポイント情報を取得
        /// </summary>
        /// <returns></returns>
        public MeasurementPoint GetSelectedPoint()
        {
            return this.mPoint;
        }

        /// <summary>
        /// Returns the internal list itself, filled by OK and emptied by the close button.
        /// </summary>
        public List<MeasurementPoint> GetSelectedPointList()
        {
            return this.mPointList;
        }

        //--------------------------------------------
        // 非公開メソッド

        /// <summary>
        /// ポイントセットリストを表示
        /// </summary>
        private void DisplaySetList()
        {
            UserInformationController userInformationController = new UserInformationController();
            UserInformation loginUserInformation = userInformationController.GetLoginUserInformation();
            // The user number is kept for every later point query, which filters on it.
            this.mLoginUserSeq = loginUserInformation.UserSeq;

            List<string> setNameList = new List<string>();
            // The first entry is the resource string for all points; GetMeasurementPointList
            // compares against the same string to drop the set filter.
            setNameList.Add(Common.GetResource("WD_NM_14", null));       // 全件

            Task.Factory.StartNew(() =>
            {
                // Reading the set names from the controller happens on the worker task.
                foreach (var pointSet in this.mPointController.GetSetNameList(this.mLoginUserSeq))
                {
                    setNameList.Add(pointSet);
                }

                // The wrapper objects and the ItemsSource assignment are made on the UI thread.
                this.Dispatcher.Invoke(() =>
                {
                    foreach (var pointSet in setNameList)
                    {
                        ViewMeasurement viewMeasurement = new ViewMeasurement();
                        viewMeasurement.Set = pointSet;

                        this.mPointSetList.Add(viewMeasurement);
                    }

                    this.listBoxPointSet.ItemsSource = this.mPointSetList;
                    // Selecting the first entry raises ListBoxPointSet_SelectionChanged, which
                    // loads all of the user's points.
                    this.listBoxPointSet.SelectedIndex = 0;
                });
            });
        }

        /// <summary>
        /// 測定ポイント情報を表示
        /// </summary>
        /// <param name="pointList">測定ポイントリスト</param>
        private void DisplayMeasurementPoint(List<MeasurementPoint> pointList)
        {
            // The bound collection is emptied first, so the list shows only the points passed in.
            if (this.mViewModel.MeasurementPointDataSourse.Count > 0)
            {
                this.mViewModel.MeasurementPointDataSourse.Clear();
            }

            if (pointList != null)
            {
                foreach (var measurementPoint in pointList)
                {
                    ViewPoint viewPoint = new ViewPoint();

                    // When no icon is returned, Photo keeps its default value.
                    BitmapImage iconImageSource = Icons.GetDisplayPointImage(measurementPoint.Photo);

                    if (iconImageSource != null)
                    {
                        viewPoint.Photo = iconImageSource;
                    }

                    viewPoint.Point = measurementPoint.Point;
                    viewPoint.RefValue1 = measurementPoint.RefValue1;
                    viewPoint.RefValue2 = measurementPoint.RefValue2;
                    // The source object is kept on the row so that OK can return it unchanged.
                    viewPoint.MeasurementPoint = measurementPoint;

                    this.mViewModel.MeasurementPointDataSourse.Add(viewPoint);
                }
            }
        }

        /// <summary>
        /// 測定ポイント情報を取得
        /// </summary>
        /// <param name="measureSet">测定组</param>
        /// <returns></returns>
        private List<MeasurementPoint> GetMeasurementPointList(string measureSet)
        {
            List<string> conditionsList = new List<string>();
            conditionsList.Add(SearchCondition.Equal("user_seq", this.mLoginUserSeq));
            // Only the logged-in user's rows with del_flg 0 are fetched.
            conditionsList.Add(SearchCondition.Equal("del_flg", 0));

            // For the all entry no measure_set condition is added, so every set of the user is
            // returned.
            if (!measureSet.Equals(Common.GetResource("WD_NM_14", null)))
            {
                conditionsList.Add(SearchCondition.Equal("measure_set", measureSet));
            }


            // The conditions are combined with AND into a single filter string.
            string conditions = SearchCondition.JoinWithAndCondition(conditionsList);
            // The rows are fetched, passed with the user number to GetMeasurementPointDataList,
            // and then given to the controller's sort before being returned.
            List<MeasurementPoint> measurementPointList = this.mPointController.GetMeasurementPointList(null, conditions);
            List<MeasurementPoint> measurementPointDataList = this.mPointController.GetMeasurementPointDataList(this.mLoginUserSeq, measurementPointList, null);
            List<MeasurementPoint> sortedMeasurementPointList = this.mPointController.SortByMeasureDateDesc(measurementPointDataList);

            return sortedMeasurementPointList;
        }

        #region "スクロールボタンの機能"
        /// <summary>
        /// 戻る矢印が押下された時の処理 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageScrollLeft_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Without a selected set the arrow does nothing.
            if (this.listBoxPointSet.SelectedIndex == LIST_NOT_SELECTED)
            {
                return;
            }

            // At the first set the arrow stops instead of wrapping around.
            if (this.listBoxPointSet.SelectedIndex != 0)
            {
                this.listBoxPointSet.SelectedIndex--;
                // Changing SelectedIndex raises the selection event, which reloads the points;
                // scrolling keeps the new entry visible.
                this.listBoxPointSet.ScrollIntoView(this.listBoxPointSet.Items[this.listBoxPointSet.SelectedIndex]);
            }
        }

        /// <summary>
        /// 進む矢印が押下された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageScrollRight_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.listBoxPointSet.SelectedIndex == LIST_NOT_SELECTED)
            {
                return;
            }

            // At the last set the arrow stops instead of wrapping around.
            if (this.listBoxPointSet.SelectedIndex < this.listBoxPointSet.Items.Count - 1)
            {
                this.listBoxPointSet.SelectedIndex++;
                this.listBoxPointSet.ScrollIntoView(this.listBoxPointSet.Items[this.listBoxPointSet.SelectedIndex]);
            }
        }
        #endregion



        //--------------------------------------------
        // メンバ変数

        // MeasurementPointController
        private MeasurementPointController mPointController;

        // ビューモデル
        private VMTestCourse mViewModel;

        //測定ポイント点測定一覧を保持するリスト
        private List<ViewMeasurement> mPointSetList;

        // 測定ポイント情報
        private List<MeasurementPoint> mDisplayMeasurePointList;

        /// <summary>
        /// ログインユーザーSEQ
        /// </summary>
        private int mLoginUserSeq;

        /// <summary>
        /// 選択した1件分の測定ポイント情報
        /// </summary>
        private MeasurementPoint mPoint;

        /// <summary>
        /// 選択した測定ポイント情報
        /// </summary>
        private List<MeasurementPoint> mPointList;

        /// <summary>
        /// 選択される前の測定ポイント情報
        /// </summary>
        private List<MeasurementPoint> mSelectedPointList;

        /// <summary>
        /// 選択された個数
        /// </summary>
        private int mSelectedNum;

        // 選択された測定ポイント情報
        private HashSet<ViewPoint> mCurrentPointList;

        private bool mIsTabChange;

        /// <summary>
        /// 一覧未選択
        /// </summary>
        private const int LIST_NOT_SELECTED = -1;

        /// <summary>
        /// テストコース内測定ポイント最大数
        /// </summary>
        private const int TEST_COURSE_POINT_MAX_NUM = 200;

        /// <summary>
        /// 処理中ウィンドウ
        /// </summary>
        private ProcessingWindow mProcessingWindow;

        // 最新のポイントセット読込要求番号
        private int mSetRequestId;
    }
}
