/*
 * Shows the signed-in user's measurement points as a list, with a detail pane, an empty-data
 * notice, filtering, sorting, CSV export, printing and JPEG saving. On load, and again after each
 * filter change, the point list is fetched on a background task and then copied into the view
 * model's DataSource on the UI thread by DisplayData. A processing window blocks the page while
 * this runs. It is closed when the list view reports its item containers are generated, when the
 * fetched list is empty, or when the filter query throws. mDisplayMeasurePointList and
 * mViewModel.DataSource are kept in the same order, so one selected index is used to read both.
 * Dialogs for measuring, editing and syncing end by refreshing a host frame, which reloads this
 * page and starts the cycle again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    /// <summary>
    /// 測定リストビューの実装クラス
    /// </summary>
    public partial class MeasurementListViewPage : Page
    {
        #region フィールド

        /// <summary>
        /// Point set whose points are listed; it must be set before the page loads, because
        /// GetMeasurementPointList calls Equals on it, and it is also passed to the filter query.
        /// </summary>
        public string PointSet { get { return mPointSet; } set { mPointSet = value; } }
        /// <summary> 測定点グループ、可変 </summary>
        private string mPointSet;

        /// <summary> データ制御 </summary>
        private MeasurementDataController mDataController;
        /// <summary> 測定点制御 </summary>
        private MeasurementPointController mPointController;
        /// <summary> 測定点情報 </summary>
        private MeasurementPointInformationPage mMeasurementPointInformationPage;
        /// <summary> 一覧表示管理、View-ViewModelをやりとりするクラス </summary>
        private VMMeasurementListView mViewModel;

        /// <summary> 測定点セット名リスト、複数人屋では使われない </summary>
        private ObservableCollection<string> mSetNameList;
        /// <summary> 測定点リスト、可変 </summary>
        private List<MeasurementPoint> mDisplayMeasurePointList;
        /// <summary> 空データ一覧 </summary>
        private List<MeasurementData> mEmptyDataList;

        /// <summary> ログインユーザseq </summary>
        private int mLoginUserSeq;
        /// <summary> 選択された index </summary>
        private int mSelect;

        /// <summary> 処理中ウィンドウ  </summary>
        private ProcessingWindow mProcessingWindow;
        /// <summary> 数値チェック、半角のみ </summary>
        private Regex mRegex = new Regex("^[0-9]*$");

        // 定数
        private const int DELETE_CHECK_OFF = 0;
        /// <summary>
        /// Declared next to DELETE_CHECK_OFF for the del_flg column; only the OFF value is used in
        /// this class's search conditions.
        /// </summary>
        private const int DELETE_CHECK_ON = 1;
        /// <summary>
        /// Same value WPF Selector.SelectedIndex reports when nothing is selected, so it is
        /// compared directly against SelectedIndex.
        /// </summary>
        private const int LIST_NOT_SELECTED = -1;
        private const int LIST_FIRST_SELECTED = 0;

        /// <summary> アイコン画像パス、ステータス×３ </summary>
        private List<string> StatusIconList = new List<string>() { "/Assets/ic-ok@3x.png", "/Assets/ic-ng@3x.png", "/Assets/ic-caution@3x.png" };
        // アイコンURI
        private const string mIconUri = "/Assets/";
        // 並び順タイプ
        private const int ORDER_TYPE_ASC = 1;
        /// <summary>
        /// Values passed by the three sort-order image handlers to OnChangeOrder; each one selects
        /// a controller sort and a matching icon path.
        /// </summary>
        private const int ORDER_TYPE_DEC = 2;
        private const int ORDER_TYPE_DATE = 0;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MeasurementListViewPage()
        {
            // The controllers, lists and view model are created once per page instance and are
            // reused across reloads; Page_Loaded only repopulates them.
            InitializeComponent();
            mDataController = new MeasurementDataController();
            mPointController = new MeasurementPointController();
            mDisplayMeasurePointList = new List<MeasurementPoint>();
            mSetNameList = new ObservableCollection<string>();
            mEmptyDataList = new List<MeasurementData>();
            mViewModel = new VMMeasurementListView();
            // システム情報
            HideEmptyDataStr();
            // The login user seq is read once here, and every query in this page filters by it, so
            // a page instance stays tied to the user who was signed in when it was built.
            mLoginUserSeq = AppPreferences.GetLoginUserSeq();
            // Lets the processing window stay open until the list view has actually generated its
            // rows, rather than closing as soon as the data is bound.
            listViewMeasurement.ItemContainerGenerator.StatusChanged += new EventHandler(OnGeneratorStatusChanged);
            // The bottom-right action buttons and the JPEG grid start hidden and are shown only
            // once a row is selected.
            SetRightBottomButtonVisible(false);
        }

        /// <summary>
        /// 次のステータスを処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGeneratorStatusChanged(object sender, EventArgs e)
        {
            // リストビューのコンテナ生成が完了した場合
            if (listViewMeasurement.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                // Closing is guarded by the null check, so the window is closed at most once;
                // setting the field to null marks that no processing window is open anymore.
                this.Dispatcher.Invoke(() =>
                {
                    // 処理中ウィンドウを閉じる
                    if (mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        mProcessingWindow.Close();
                        mProcessingWindow = null;
                    }
                });
            }
        }

        #endregion

        #region バーチャルリストビュー イベントメソッド

        /// <summary>
        /// 画面の初期化時に実行されるメソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached first: the page loads again after each refresh, and attaches it again below.
            comboBoxSelectItem.SelectionChanged -= new SelectionChangedEventHandler(comboBoxSelectItem_SelectionChanged);
            // The index is reset while the handler is detached, so going back to the first filter
            // entry does not start DisplayFilterMeasurement in addition to the full load below.
            comboBoxSelectItem.SelectedIndex = 0;
            // Binding the list view to the shared view model here lets DisplayData refill
            // DataSource later without rebinding.
            listViewMeasurement.DataContext = mViewModel;
            this.Dispatcher.Invoke(() =>
            {
                // The page is disabled before the processing window opens;
                // OnGeneratorStatusChanged, DisplayData or the filter error path enable it again
                // when the window closes.
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.Owner = Window.GetWindow(this);
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_11"));
            });

            // 最新の測定点情報を取得して表示
            DisplayMeasurementTop();
            comboBoxSelectItem.SelectionChanged += new SelectionChangedEventHandler(comboBoxSelectItem_SelectionChanged);
            // 先頭にスクロールバーを移動
            ScrollViewer scrollview = Common.FindChildren<ScrollViewer>(listViewMeasurement);
            if (scrollview != null)
            {
                scrollview.ScrollToTop();
            }
        }

        /// <summary>
        /// ListViewItemをロードした際に実行される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListViewItem_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// リストビューの選択変更をしたときに実行される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listViewMeasurement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selection changes in nested selectors inside
            // the row templates also arrive here; only the list view's own changes are handled.
            if (e.OriginalSource != listViewMeasurement)
                return;

            int selectedIndex = ((ListView)sender).SelectedIndex;
            // mSelect keeps the latest index, including -1; a cleared selection returns early and
            // leaves the buttons and detail pane as they were.
            mSelect = selectedIndex;
            if (selectedIndex == LIST_NOT_SELECTED)
            {
                return;
            }
            SetRightBottomButtonVisible(true);
            gridJPEG.Visibility = System.Windows.Visibility.Visible;
            // 測定点情報を設定
            SetMeasurementPointInformation(selectedIndex);
        }

        /// <summary>
        /// Builds a fresh detail page for the selected row and shows it in the frame, but only when
        /// that row holds measurement data. The row is read from mViewModel.DataSource and the
        /// point from mDisplayMeasurePointList at the same index, which works because DisplayData
        /// fills DataSource by walking that list in order.
        /// </summary>
        private void SetMeasurementPointInformation(int selectedIndex)
        {
            if (selectedIndex == LIST_NOT_SELECTED)
            {
                return;
            }
            mMeasurementPointInformationPage = new MeasurementPointInformationPage();
            // The detail page is used here only for viewing, so its next and re-measure buttons
            // are collapsed; measuring is started from this page's own buttons.
            mMeasurementPointInformationPage.VisibleNextButton = Visibility.Collapsed;
            mMeasurementPointInformationPage.VisibleReMeasureButton = Visibility.Collapsed;

            // 測定点の情報
            MeasurementData latestData = mViewModel.DataSource[selectedIndex].Data;
            double[] chartSource = mViewModel.DataSource[selectedIndex].ChartSource;

            // 測定点が空、未測定
            if (latestData == null)
            {
                return;
            }

            // The Count check stops an empty point list from being indexed when the view model
            // still holds rows.
            if (mDisplayMeasurePointList.Count > 0)
            {
                mMeasurementPointInformationPage.Point = mDisplayMeasurePointList[selectedIndex];
                frame.Navigate(mMeasurementPointInformationPage);
            }
        }

        /// <summary>
        /// 吹き出しの矢印をタップしたら実行される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imageShevronRight_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ShowSyncPage();
        }

        /// <summary>
        /// 空データの文字列をタップしたら実行される、タッチパネルの対応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridEmptyData_TouchDown(object sender, TouchEventArgs e)
        {
            ShowSyncPage();
        }

        /// <summary>
        /// CSV出力のアイコンをタップしたら実行される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void imageCSVDounload_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Export runs only when points are listed; with an empty list the user gets an error
            // instead of an empty file.
            if (mDisplayMeasurePointList.Count > 0)
            {
                // CSV 出力
                try
                {
                    // The {0} in the name pattern is left for the exporter to fill in, and the
                    // point list is written using the MeasurementPointMapping column map.
                    var ret = await CsvFileProcessor.ExecuteExportAsync(
                        "mes_point_csv_{0}", 
                        mDisplayMeasurePointList, 
                        typeof(MeasurementPointMapping));

                    // A false result ends the handler without a message, so the success notice
                    // appears only after a completed export.
                    if (!ret) return;

                    Common.ShowInformation(Common.GetResource("WD_INFO_08"), "");
                }
                catch (Exception ex)
                {
                    Common.Log("書き込み失敗："+ex.ToString());
                    Common.ShowError(Common.GetResource("WD_ERR_18"));
                }
            }
            else
            {
                Common.ShowError(Common.GetResource("WD_ERR_30"));
            }
        }

        /// <summary>
        /// 表示を変更する
        /// </summary>
        /// <param name="orderType"></param>
        private void OnChangeOrder(int orderType)
        {
            // 並び順のアイコンのパスを返す
            string icoPath = "";
            // 測定点リストが空なら終了 
            if (mDisplayMeasurePointList.Count == 0)
            {
                return;
            }
            // 並び替え後のデータ保存用
            List<MeasurementPoint> newMeasurementPointList = new List<MeasurementPoint>();
            try
            {
                // An orderType outside the three constants matches no case, which leaves the new
                // list empty and the icon path blank.
                switch (orderType)
                {
                    case ORDER_TYPE_ASC:
                        // リストを区間コードでソート
                        newMeasurementPointList = mPointController
                            .SortByMeasurementPoint(mDisplayMeasurePointList, true);
                        // ドロップダウンボタンのステータスアイコンを新しく上書き
                        icoPath = "/Assets/ic_sort_toggle_atoz.png";
                        break;

                    case ORDER_TYPE_DEC:
                        newMeasurementPointList = mPointController
                            .SortByMeasurementPoint(mDisplayMeasurePointList, false);
                        icoPath = "/Assets/ic_sort_toggle_ztoa.png";
                        break;

                    case ORDER_TYPE_DATE:
                        newMeasurementPointList = mPointController
                            .SortByMeasureDateDesc(mDisplayMeasurePointList);
                        icoPath = "/Assets/ic_sort_toggle_time.png";
                        break;
                }
            }
            // 並び替え失敗
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }
            // ドロップダウンボタンのアイコンを更新する
            Image img = (Image)this.buttonOrderDes.Template.FindName("imageOrder", this.buttonOrderDes);
            // The sort icon sits inside buttonOrderDes's control template, so it is looked up by
            // name there; the lookup returns null if the template has not been applied, and the
            // icon is then skipped.
            if (img != null)
            {
                img.Source = Common.GetBitmapImage(icoPath);
            }
            // 並び順表示用ポップアップを閉じる
            this.popUp.IsOpen = false;
            // 新しい並び順の表示リストで更新
            mDisplayMeasurePointList = newMeasurementPointList;
            // 表示用ビューモデルに適用する
            DisplayData();
        }

        /// <summary>
        /// 並び順指定表示：昇順時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageOrderAsc_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnChangeOrder(ORDER_TYPE_ASC);
        }

        /// <summary>
        /// 並び順指定表示：降順時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageOrderDes_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnChangeOrder(ORDER_TYPE_DEC);
        }

        /// <summary>
        /// 並び順指定表示：測定日時の時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageOrderDate_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnChangeOrder(ORDER_TYPE_DATE);
        }

        /// <summary>
        /// 右下の測定開始ボタンをタップした時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonStartMeasurement_Click(object sender, RoutedEventArgs e)
        {
            ShowMeasureWindow(false);
        }

        /// <summary>
        /// 右下のJPEG保存ボタンをタップした時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonJPEG_Click(object sender, RoutedEventArgs e)
        {
            mDataController.SaveJpeg(gridJPEG);
        }

        /// <summary>
        /// 左上の測定点セット名編集アイコンを押したら実行される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imagePointSetEdit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // 管理者以外のユーザーがパスワードの入力なしで押せないように対応した
            if (!IsMeasurerAuthority())
            { 
                // Users who fail the authority check must pass this password dialog; a dialog
                // exception is shown to the user, and the edit page opens only when
                // PasswordRequestResult is true.
                RequestPasswordBox inputPassWindow = new RequestPasswordBox();
                try
                {
                    inputPassWindow.ShowDialog();
                }
                catch (Exception ex)
                {
                    Common.ShowError(ex.ToString());
                }

                // This is read after a dialog that threw as well, so the result at that point
                // decides whether editing opens.
                if (!inputPassWindow.PasswordRequestResult)
                {
                    return;
                }
            }
            
            ShowEditPage();
        }

        /// <summary>
        /// 右下の再測定ボタンが押された時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonRemeasure_Click(object sender, RoutedEventArgs e)
        {
            ShowMeasureWindow(true);
        }

        /// <summary>
        /// コンボボックスの表示要素が変更されたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxSelectItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //　再表示させる
            List<string> orderCBItems = new List<string>();
            orderCBItems.Add(Common.GetResource("WD_NM_14"));
            orderCBItems.Add(Common.GetResource("WD_NM_18"));
            orderCBItems.Add(Common.GetResource("WD_NM_19"));
            orderCBItems.Add(Common.GetResource("WD_NM_20"));
            // Same routed-event filtering as the list view handler: only the combo box's own
            // selection changes trigger a reload.
            if (e.OriginalSource != comboBoxSelectItem)
            { return; }
            int selectedIndex = ((ComboBox)sender).SelectedIndex;
            if (selectedIndex == LIST_NOT_SELECTED)
            {
                return;
            }
            // The combo index is passed unchanged as the filter index;
            // UtilMeasurement.GetResultFromIndex turns it into the result value used by the query.
            DisplayFilterMeasurement(selectedIndex);
        }

        #endregion

        /// <summary>
        /// 複数人屋で使うかもしれない
        /// </summary>
        public void UpdateRequest()
        {
            DisplayMeasurementTop();
        }

        /// <summary>
        /// 測定データ（保存済み、再測定）分のリスト更新
        /// </summary>
        public void UpdateDisplayData()
        {
            // メインページの測定ページを入れ替えて表示している
            MainPage mainPage = Common.FindAncestor<MainPage>(this);
             // Refreshing the main frame reloads this page, so Page_Loaded runs again and fetches
             // a fresh list instead of updating rows in place.
             Frame frameMain = (Frame)mainPage.frameMain;
             frameMain.Refresh();
        }

        /// <summary>
        /// 測定点データを上から表示する
        /// </summary>
        private void DisplayMeasurementTop()
        {
            // 空データを取得
            mEmptyDataList = mDataController.GetPointEmptyData();
            // A null or empty list hides the notice and disables its grid, so the tap-to-sync
            // handler cannot fire with nothing to import. After this, the point list is fetched
            // and bound on a background task, so the UI thread stays free while the processing
            // window is shown.
            if (mEmptyDataList != null && mEmptyDataList.Count != 0)
            {
                // 空データあり
                ShowEmptyDataStr();
                gridEmptyData.IsEnabled = true;
            }
            else
            {
                // 空データなし
                HideEmptyDataStr();
                gridEmptyData.IsEnabled = false;
            }
            // 表示するデータの取得
            Task.Factory.StartNew(() =>
            {
                // 画面に表示している測定点のリスト
                mDisplayMeasurePointList = GetMeasurementPointList(mPointSet);
                // バーチャルリストビューにデータバインド
                DisplayData();
            });
        }

        /// <summary>
        /// 測定点リスト取得 引数を元に DBから取ってくる
        /// </summary>
        /// <param name="measureSet"></param>
        /// <returns></returns>
        private List<MeasurementPoint> GetMeasurementPointList(string measureSet)
        {
            // 削除フラグオフの測定データを抽出
            List<string> deleteSearchCondition = new List<string>();
            deleteSearchCondition.Add(SearchCondition.Equal("user_seq", mLoginUserSeq));
            deleteSearchCondition.Add(SearchCondition.Equal("del_flg", DELETE_CHECK_OFF));
            // 表示セットがALLでないなら同一セット名の測定点に絞る
            if (!measureSet.Equals(Common.GetResource("WD_NM_14"))) { deleteSearchCondition.Add(SearchCondition.Equal("measure_set", measureSet)); }
            // The conditions are user_seq equal to the login user, del_flg equal to 0 and, unless
            // the set is the all-sets entry (resource WD_NM_14), measure_set equal to the set; all
            // are joined with AND.
            string condition = SearchCondition.JoinWithAndCondition(deleteSearchCondition);
            // The points are fetched first, then enriched with their measurement data for the same
            // user, then sorted newest first, which is why the list initially matches the date
            // sort order.
            List<MeasurementPoint> originPointList = mPointController.GetMeasurementPointList(null, condition);
            // 測定点一覧に最新測定データ情報を追加で取得
            List<MeasurementPoint> newPointList = mPointController
                .GetMeasurementPointDataList(mLoginUserSeq, originPointList, null);
            // 測定日時で降順ソート
            return mPointController.SortByMeasureDateDesc(newPointList);
        }

        /// <summary>
        /// ビューモデルにデータバインディングする
        /// </summary>
        private void DisplayData()
        {
            // DisplayData is called from background tasks, so all DataSource changes run through
            // Dispatcher.Invoke on the UI thread; the calling task waits until the rows are added.
            this.Dispatcher.Invoke(() =>
            {
                // 表示テーブルをクリア
                if (mViewModel.DataSource.Count > 0)
                {
                    mViewModel.DataSource.Clear();
                }

                // 測定点が0件の場合、スキップする
                if (mDisplayMeasurePointList != null)
                {
                    // With no points no rows are generated, so the container-generated event would
                    // not close the processing window; it is closed here instead.
                    if (mDisplayMeasurePointList.Count > 0)
                    {
                        // 測定点一覧
                        foreach (MeasurementPoint item in mDisplayMeasurePointList)
                        {
                            // 1測定点分（列単位）の表示情報格納先
                            ViewMeasurementList pointObject = new ViewMeasurementList();
                            // Judge ステータス
                            if (String.IsNullOrEmpty(item.LatestMeasurementData.Result))
                            {
                                // An empty result string leaves the status image null, so
                                // unmeasured points show no judgement icon.
                                pointObject.Result = null;
                            }
                            else
                            {
                                // GetResourseからステータスのイメージに
                                pointObject.Result = UtilMeasurement.GetResultPhoto(item.LatestMeasurementData.Result);
                            }
                            // MeasureData 測定点情報（測定データ）
                            pointObject.Data = item.LatestMeasurementData;
                            // The photo is set only when an image could be made, so the row keeps
                            // its default Photo otherwise.
                            BitmapImage photo = Icons.GetDisplayPointImage(item.Photo);
                            if (photo != null)
                            {
                                // Photo 代表画像
                                pointObject.Photo = photo;
                            }

                            // 測定点情報
                            pointObject.Point = item.Point;

                            // チャート用 時系列各0 新が最後
                            pointObject.ChartSource = UtilMeasurement.GetChartSourceWithReverse(item.MeasurementDataList);

                            // 測定値 日時と平均値
                            if (!UtilDate.IsInitialDateTime(item.LatestMeasurementData.MeasureDate))
                            {
                                // まだ一度も測定してないときは キャストエラー
                                // 最終測定日時
                                string date = UtilDate.ConvertToLocalTimeFromUtcTime(item.LatestMeasurementData.MeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS);
                                // Date and value are filled only when MeasureDate is not the
                                // initial DateTime; a point never measured shows blank date and
                                // value. The stored time is UTC and is turned into local time in
                                // the fixed yyyyMMddHHmmss-style format.
                                pointObject.MeasureDate = date;
                                // 最終測定値
                                pointObject.Value = UtilMeasurement.GetViewRLU(item.LatestMeasurementData.Value);
                            }
                            // 参照値
                            pointObject.RefVal1 = item.RefValue1;
                            pointObject.RefVal2 = item.RefValue2;
                            // QRコード
                            QRMarker qrMarker = new QRMarker();
                            // The QR code is built from the point's set name and point name, so
                            // every row carries its own code for printing.
                            pointObject.QRSource = qrMarker.CreateQRSource(item.Set, item.Point);
                            // 表示テーブルに格納
                            mViewModel.DataSource.Add(pointObject);
                        }
                    }
                    else
                    {
                        // 0件の場合は処理中ウィンドウを閉じる
                        if (mProcessingWindow != null)
                        {
                            // Same close sequence as OnGeneratorStatusChanged: enable the page,
                            // close the window, then clear the field.
                            Common.SetPageEnable(this, true);
                            mProcessingWindow.Close();
                            mProcessingWindow = null;
                        }
                    }
                }


            });
        }

        /// <summary>
        /// 測定結果でフィルタリングし検索する
        /// </summary>
        /// <param name="index"></param>
        private void DisplayFilterMeasurement(int index)
        {
            // The bottom-right buttons are hidden because the selection will point at a row of the
            // old list until the user picks again.
            SetRightBottomButtonVisible(false);

            // 処理中ウィンドウ
            this.Dispatcher.Invoke(() =>
            {
                Common.SetPageEnable(this, false);
                // Any window already referenced is dropped, not closed, before a new one is made;
                // the new window is owned by the host window so it stays on top of it.
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.Owner = Window.GetWindow(this);
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_11"));
            });

            // Indexから判断(result)
            string result = UtilMeasurement.GetResultFromIndex(index);
            // 表示データの取得
            Task.Factory.StartNew(() =>
            {
                // A query exception leaves the list as it was after Clear and closes the
                // processing window, so the page does not stay disabled.
                try
                {
                    // 画面に表示している測定点のリスト
                    mDisplayMeasurePointList.Clear();
                    // The filter query takes the user, the result derived from the combo index and
                    // the current point set, and returns the list to display in place of the one
                    // just cleared.
                    mDisplayMeasurePointList = mPointController.GetPointListForMeasurementTop(mLoginUserSeq, result, mPointSet);
                    // バーチャルリストビューにデータバインド
                    DisplayData();
                }
                catch (Exception ex)
                {
                    Common.Log(ex.ToString());
                    // The catch block runs on the background task, so closing the window and
                    // enabling the page are marshalled back to the UI thread.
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
        /// 測定データ取り込み画面に遷移
        /// </summary>
        private void ShowSyncPage()
        {

            // 取込み時にコンボボックスの選択を保存するように変更 
            int measurer = Common.FindAncestor<MainPage>(this).comboBoxMeasurer.SelectedIndex;
            // The measurer combo and point set list selections are passed to the sync window, so
            // they can be kept when the pages are rebuilt after the import.
            int set = Common.FindAncestor<MeasurementPage>(this).listBoxPointSet.SelectedIndex;

            // false and the current empty-data list are passed to the sync window; the list is the
            // one loaded by the last DisplayMeasurementTop call.
            SyncWithDeviceWindow syncPage = new SyncWithDeviceWindow(false, mEmptyDataList);
            // 取込み時にコンボボックスの選択を保存するように変更
            syncPage.MeasurerIndex = measurer;
            syncPage.SetIndex = set;

            // The title is set on the dialog's label before it is shown, from resource WD_h7_18.
            syncPage.labelTitle.Content = Common.GetResource("WD_h7_18");
            try
            {
                // The main frame is refreshed after the dialog closes, whether it completed or
                // threw, so imported data appears on the reloaded page.
                syncPage.ShowDialog();
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }
            // メインページの表示を更新する
            Common.FindAncestor<MainPage>(this).frameMain.Refresh();
        }

        /// <summary>
        /// 測定画面に遷移
        /// </summary>
        /// <param name="isReMeasure"></param>
        private void ShowMeasureWindow(bool isReMeasure)
        {
            // Uses the list view's current selection, and the index reads mDisplayMeasurePointList
            // directly, relying on the list and the rows being in the same order.
            int selectedIndex = listViewMeasurement.SelectedIndex;
            if (selectedIndex == LIST_NOT_SELECTED)
            {
                return;
            }

            // The per-user preference chooses between the two measurement window title modes, 1
            // when it is set and 2 otherwise.
            bool isChange = AppPreferences.NeedShowMeasureStep(AppPreferences.GetLoginUserSeq());
            MeasurementWindow inputWindow = new MeasurementWindow();
            inputWindow.Point = mDisplayMeasurePointList[selectedIndex];
            inputWindow.IsReMeasure = isReMeasure;
            // isChange only chooses the window title mode; the point and the re-measure flag are
            // set the same way in both cases.
            if (isChange == true)
            {
                inputWindow.SetTitle(1);
            }
            else
            {
                inputWindow.SetTitle(2);
            }

            try
            {
                inputWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }

            // 測定終了の場合は画面のリフレッシュ
            if (inputWindow.GetIsMeasureFinished())
            {
                // 右下ボタンを隠す
                SetRightBottomButtonVisible(false);

                // Only a finished measurement refreshes the measurement page's frame; cancelling
                // leaves the list and selection as they were.
                MeasurementPage measurementPage = Common.FindAncestor<MeasurementPage>(this);
                if (measurementPage != null)
                {
                    measurementPage.frameMainPage.Refresh();
                }   
            }

        }

        /// <summary>
        /// 空データ警告メッセージを表示する
        /// </summary>
        private void ShowEmptyDataStr()
        {
            string emptyDataMsg = "";
            string overThousand = "999+";
            // 1000かそれ以上だったら超過を含んだ文字列になる
            if (mEmptyDataList.Count < 1000)
            {
                // The badge shows the exact count below 1000 and a capped label from 1000 up; for
                // example 42 empty records show 42, and 1500 show 999+.
                emptyDataMsg = mEmptyDataList.Count.ToString();
            }
            else
            {
                emptyDataMsg = overThousand;
            }
            // 棒線と吹き出しを表示
            gridEmptyData.Visibility = Visibility.Visible;
            textBlockEmptyNum.Text = emptyDataMsg;
        }

        /// <summary>
        /// 空データ警告メッセージを非表示する
        /// </summary>
        private void HideEmptyDataStr()
        {
            // 棒線と吹き出しを非表示
            gridEmptyData.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 管理者または一般ユーザー（測定可能）かどうかを判定する
        /// （測定者権限の判定ルールを集約するため、MeasurementListViewPageにメソッド定義）
        /// </summary>
        /// <returns>可/不可（true/false）</returns>
        private bool IsMeasurerAuthority()
        {
            // 管理者権限かどうか
            var measurerController = new MeasurerController();
            // Administrators pass at once without the user information being read.
            if (measurerController.IsNowAdministrator())
            {
                return true;
            }

            // 一般ユーザーのとき測定権限を持っているかどうか
            var userInformationController = new UserInformationController();
            // MeasurerKbn is tested by its lowest bit: when that bit is clear the method returns
            // true, and when it is set it returns false. For example, 2 & 1 is 0, which gives
            // true, and 3 & 1 is 1, which gives false.
            var measurerKbn = userInformationController.GetLoginUserInformation().MeasurerKbn;
            // 同時測定権限を持っていればfalseを返す
            if ((measurerKbn & 1) != 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 測定点または測定点セットの編集画面を表示する
        /// </summary>
        private void ShowEditPage()
        {
            // 編集ウィンドウを表示する
            var editUI = new EditMeasurementPointWindow();
            // A dialog exception is only logged, and the list is reloaded in either case, so edits
            // saved before a failure still show.
            try
            {
                editUI.ShowDialog();
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }

            // データ更新時に一覧表示を更新する
            UpdateDisplayData();
        }

        /// <summary>
        /// ページがレンダリングされたら実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires on every layout pass, so the handler is removed before it is
            // added, which keeps exactly one subscription on the host frame.
            MeasurementPage measurementPage = Common.FindAncestor<MeasurementPage>(this);
            if (measurementPage != null)
            {
                measurementPage.frameMainPage.ContentRendered -= FrameMainPage_ContentRendered;
                measurementPage.frameMainPage.ContentRendered += FrameMainPage_ContentRendered;

            }
        }

        /// <summary>
        /// After the host frame renders, the first row is selected, which runs
        /// listViewMeasurement_SelectionChanged and so shows the buttons and the first point's
        /// detail.
        /// </summary>
        private void FrameMainPage_ContentRendered(object sender, EventArgs e)
        {
            // Setting index 0 on an empty list selects nothing; the change handler then sees -1
            // and returns.
            listViewMeasurement.SelectedIndex = LIST_FIRST_SELECTED;
        }

        /// <summary>
        /// 右下のボタンを非表示、または表示させる
        /// </summary>
        /// <param name="isVisible"></param>
        private void SetRightBottomButtonVisible(bool isVisible)
        {
            // Visible and Hidden are used rather than Collapsed, so the buttons keep their layout
            // space and the bottom bar does not shift when a row is selected.
            if (isVisible)
            {
                gridJPEG.Visibility = Visibility.Visible;
                buttonPrint.Visibility = Visibility.Visible;
                buttonJPEG.Visibility = Visibility.Visible;
                buttonStartMeasurement.Visibility = Visibility.Visible;
                buttonRemeasure.Visibility = Visibility.Visible;
            }
            else
            {
                gridJPEG.Visibility = Visibility.Hidden;
                buttonPrint.Visibility = Visibility.Hidden;
                buttonJPEG.Visibility = Visibility.Hidden;
                buttonStartMeasurement.Visibility = Visibility.Hidden;
                buttonRemeasure.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 印刷ボタンが押された時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imagePrintLeft_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Printing is skipped with an error message when no rows are displayed.
            if (mViewModel.DataSource.Count > 0)
            {
                PrintController printController = new PrintController();
                // The whole displayed DataSource is printed in its current sort and filter order;
                // 100d is passed on to the print controller unchanged.
                printController.PrintMeasurementList<ViewMeasurementList>(mViewModel.DataSource, 100d);
            }
            else
            {
                Common.ShowError(Common.GetResource("WD_NM_19"));
            }
        }

        private void buttonPrintRight_Click(object sender, RoutedEventArgs e)
        {
            // The detail page is found among this page's visual children, so printing does nothing
            // until a row's detail is shown in the frame.
            MeasurementPointInformationPage measurementPointInformationPage = Common.FindChildren<MeasurementPointInformationPage>(this);
            if (measurementPointInformationPage != null)
            {
                PrintController printController = new PrintController();
                // The point comes from the field set in SetMeasurementPointInformation, while the
                // chart values and labels come from the detail page instance found in the visual
                // tree.
                printController.PrintMeasurementPointDetail(mMeasurementPointInformationPage.Point, measurementPointInformationPage.LineChartSource, measurementPointInformationPage.LineChartLabels);
            }
        }

        private void listViewMeasurement_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
