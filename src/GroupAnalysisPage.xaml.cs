/*
 * Builds a stacked row chart of judgement-result ratios for each member of the logged-in user's
 * group, over a date range chosen in two date pickers. On load, GetInitialiDisplayCondition seeds
 * both pickers from the newest matching measurement, then DisplayGroupAnalysisData draws the
 * chart. DrawBarChart clears the view model and asks GetChartData for one ratio list per member,
 * which GetResultRate builds. It then hands that dictionary to StackRowChartMaker for series,
 * labels and the first visible window, and shows or collapses the chart border. The mouse-wheel
 * handlers move the view model's From/To window through UtilGraph. The date-picker handlers keep
 * the "no date" checkbox and the cached picker text in step.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LumitesterSC
{
    /// <summary>
    /// Interaction logic for GroupAnalysisPage.xaml
    /// </summary>
    public partial class GroupAnalysisPage : Page
    {
        private GroupUserDatabaseManager mGroupUserDBManager;
        private UserInformationController mUserInformationController;
        private GroupAnalysisController mGroupAnalysisController;
        private AnalysisController mAnalysisController;
        /// <summary>
        /// Single view model for the page; its StackRowChart is bound to borderGraph on the first
        /// draw and is then reused by every later draw and wheel scroll.
        /// </summary>
        private VMGroupAnalysis mViewModel;
        private string mDatePickerStartDateString;
        /// <summary>
        /// Last text of datePickerEnd, written by its SelectedDateChanged handler and read back by
        /// DisplayGroupAnalysisData after the first draw.
        /// </summary>
        private string mDatePickerEndDateString;
        /// <summary>
        /// Number of members in the last drawn chart; the wheel handler compares it with
        /// mScrollUnit to decide whether scrolling is allowed.
        /// </summary>
        private int mDataNum;
        /// <summary>
        /// With 5 members or fewer the wheel is ignored; with 6 or more it moves the visible
        /// window.
        /// </summary>
        private int mScrollUnit = 5;

        public GroupAnalysisPage()
        {
            InitializeComponent();
            // Each page instance creates its own controllers and view model, so a newly navigated
            // page starts with empty chart data.
            mGroupUserDBManager = new GroupUserDatabaseManager();
            mUserInformationController = new UserInformationController();
            mGroupAnalysisController = new GroupAnalysisController();
            mAnalysisController = new AnalysisController();
            mViewModel = new VMGroupAnalysis();
        }
        /// <summary>
        /// ページが読み取った時に、初期表示を行う
        /// 以下の表示が初期表示とする
        /// 
        /// 1.表示対象期間部分
        ///     ・表示対象期間は測定データから
        ///     
        /// 2.表示ボタンで、表示される棒グラフ
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters: the pickers must hold the initial range before
            // DisplayGroupAnalysisData reads them through GetChartData.
            GetInitialiDisplayCondition();
            DisplayGroupAnalysisData();
        }
        public void GetInitialiDisplayCondition()
        {
            //グループに属する全ての測定データから最新結果のを確認する

            // 先にUser情報
            UserInformation userInformation = mUserInformationController.GetLoginUserInformation();

            // Filter string passed to GetMeasurementData, built by SearchCondition in one of the
            // two branches below.
            string mSearchCondition = "";

            // 次にグループで選択されているユーザー情報を取得する
            List<int> userSeqList = new List<int>();
            List<GroupUser> groupUsers = mGroupUserDBManager.GetGroupUsers(userInformation.UserSeq);
            // With no group members, the filter is the user's own undeleted rows: user_seq equal
            // to the login UserSeq AND del_flg equal to 0.
            if (groupUsers.Count == 0)
            {
                mSearchCondition = SearchCondition.JoinWithAndCondition(
                    new List<string>()
                    {
                        SearchCondition.Equal("user_seq"
                        , userInformation.UserSeq)
                        ,SearchCondition.Equal("del_flg",0)

                    });

                userSeqList.Add(userInformation.UserSeq);
            }
            else
            {
                List<string> searchCondition_UserSeq = new List<string>();

                // Keeps only members whose UserName equals the login UserID; each match adds one
                // user_seq equality term.
                for (int i = 0; i < groupUsers.Count; i++)
                {
                    if (groupUsers[i].UserName.Equals(userInformation.UserID))
                    {
                        searchCondition_UserSeq.Add(
                            SearchCondition.Equal("user_seq", groupUsers[i].UserSeq));
                        userSeqList.Add(groupUsers[i].UserSeq);
                    }
                }

                List<string> searchCondition_All = new List<string>();
                // A single term is used as it is, and two or more are OR-joined, so the user part
                // is always one item of searchCondition_All. If no member matched, no user_seq
                // term is added at all.
                if (searchCondition_UserSeq.Count != 0)
                {
                    if (searchCondition_UserSeq.Count == 1)
                    {
                        searchCondition_All.Add(searchCondition_UserSeq[0]);
                    }
                    else
                    {
                        string mSearchCondition_UserSeq = SearchCondition.JoinWitOrCondition(searchCondition_UserSeq);
                        searchCondition_All.Add(mSearchCondition_UserSeq);
                    }
                }

                // del_flg = 0 is always appended, so the list has at least one item. With only
                // that item the filter is just del_flg = 0; otherwise the items are AND-joined.
                // Example: two matching members give (user_seq A OR user_seq B) AND del_flg = 0.
                searchCondition_All.Add(SearchCondition.Equal("del_flg", 0));
                if (searchCondition_All.Count == 1)
                {
                    mSearchCondition = searchCondition_All[0];
                }
                else
                {
                    mSearchCondition = SearchCondition.JoinWithAndCondition(searchCondition_All);
                }
            }


            List<string> searchDateList = new List<string>();


            // 最新の測定データを持つデータを検索する
            List<MeasurementData> dataList = mAnalysisController.GetMeasurementData(mSearchCondition, false);
            // Only dataList[0] is used, and it is treated as the newest measurement; its
            // MeasureDate seeds the initial range.
            if (dataList.Count > 0)
            {
                searchDateList = new List<string>();
                if (dataList.Count > 0)
                {
                    searchDateList = GetInitialDisplayMeasureDate(
                    dataList[0].MeasureDate
                    );
                }
            }

            // 表示期間を指定する


            if (searchDateList.Count > 0)
            {
                // searchDateList holds either zero or two strings (see
                // GetInitialDisplayMeasureDate), so index 1 exists whenever Count is above zero.
                // Both values are converted from UTC to local text in FORMAT_YYYYMMDD form.
                datePickerStart.Text =
                    UtilDate.ConvertFromUtcToLocal(searchDateList[0], UtilDate.FORMAT_YYYYMMDD);
                datePickerEnd.Text =
                    UtilDate.ConvertFromUtcToLocal(searchDateList[1], UtilDate.FORMAT_YYYYMMDD);
            }
            else
            {
                // No measurements, or an initial-value date: both pickers fall back to today's
                // local date, giving a one-day range.
                datePickerStart.Text = UtilDate.GetGregorianLocalNowString(UtilDate.FORMAT_YYYYMMDD);
                datePickerEnd.Text = UtilDate.GetGregorianLocalNowString(UtilDate.FORMAT_YYYYMMDD);
            }
        }
        /// <summary>
        /// Returns start and end as two equal strings: the latest measure date reformatted to
        /// FORMAT_YYYYMMDDHHMMSS. The initial range therefore covers only the newest measurement's
        /// date. The list is empty when UtilDate.IsInitialDateTime reports the initial date-time
        /// value.
        /// </summary>
        public List<string> GetInitialDisplayMeasureDate(string latestMeasureDate)
        {
            List<string> dateStringList = new List<string>();
            if (!UtilDate.IsInitialDateTime(latestMeasureDate))
            {
                string measureDateString =
                    UtilDate.ConvertToFormatFromMMddHHmmssfff(
                        latestMeasureDate
                        , UtilDate.FORMAT_YYYYMMDDHHMMSS
                        );
                dateStringList.Add(measureDateString);
                string searchEndDateString = measureDateString;
                dateStringList.Add(searchEndDateString);
            }

            return dateStringList;
        }
        private void DisplayGroupAnalysisData()
        {
            // グループ名を取得
            string groupName = GetGroupName();
            // The group name comes from the login user's record, not from the group member list.
            textBlockGroupName.Text = groupName;

            // 選択された日付の範囲で棒グラフを描画する
            DrawBarChart(false);

            // 日付を日本表示に直す
            datePickerStart.Text =
                    UtilDate.ConvertFromUtcToLocal(mDatePickerEndDateString, UtilDate.FORMAT_YYYYMMDD);

            datePickerEnd.Text =
                    UtilDate.ConvertFromUtcToLocal(mDatePickerEndDateString, UtilDate.FORMAT_YYYYMMDD);
        }
        /// <summary>
        /// 検索条件が変更する時に、グラフを描く
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickChangeSearchConditionButton(object sender, RoutedEventArgs e)
        {
            // Passing true skips re-assigning borderGraph.DataContext, because the first draw on
            // load already bound it to the same StackRowChart object.
            DrawBarChart(true);
        }
        /// <summary>
        /// 指定期間チェックボックスにチエェックボタンを入れる時
        /// 日付を指定なしにする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCheckedNotDisplayDate(object sender, RoutedEventArgs e)
        {
            // クリエられていない場合、表示対象期間がクリエされる
            CheckBox checkBox = (CheckBox)sender;
            // Only the date checkbox clears the pickers. GetChartData later reads an empty picker
            // as no bound on that side. The SelectedDateChanged handlers uncheck the box only for
            // non-empty text, so this clearing leaves it checked.
            if (checkBox.Name == this.checkBoxDate.Name)
            {
                this.datePickerStart.Text = string.Empty;
                this.datePickerEnd.Text = string.Empty;
            }
        }
        /// <summary>
        /// グループ名を取得
        /// </summary>
        /// <returns>グループ名</returns>
        private string GetGroupName()
        {
            UserInformation userInformation = mUserInformationController.GetLoginUserInformation();
            return userInformation.GroupName;
        }

        /// <summary>
        /// 棒グラフを描くのデータを取得するメソッド
        /// 
        /// </summary>
        /// <returns></returns> ユーザー単位で結果数が取れたデータ
        private Dictionary<GroupUser, List<double>> GetChartData()
        {

            Dictionary<GroupUser, List<double>> groupListDict
                = new Dictionary<GroupUser, List<double>>();

            // 検索条件を作成する
            AnalysisSearchCondition condition = new AnalysisSearchCondition();

            // An empty start picker leaves StartMeasureDate unset, which opens the range at the
            // start. Otherwise the displayed local date is converted to the UTC DB form.
            if (!datePickerStart.Text.Equals(string.Empty))
            {
                condition.StartMeasureDate =
                    ConvertDBFormatMeasureDate(datePickerStart.Text);
            }

            // Same rule for the end side: an empty end picker leaves EndMeasureDate unset.
            if (!datePickerEnd.Text.Equals(string.Empty) && !string.IsNullOrEmpty(datePickerEnd.Text))
            {
                condition.EndMeasureDate =
                    ConvertDBFormatMeasureDate(datePickerEnd.Text);
            }

            // 判定結果比率を作成する
            groupListDict = GetResultRate(condition);
            return groupListDict;
        }
        /// <summary>
        /// グループメンバの判定結果の割合の開始時間から終了時間の間
        /// の測定データを判定結果を取得する
        /// </summary>
        /// <param name="condition">検索条件</param>
        /// <returns></returns>
        private Dictionary<GroupUser, List<double>> GetResultRate(AnalysisSearchCondition condition)
        {
            Dictionary<GroupUser, List<double>> dict = new Dictionary<GroupUser, List<double>>();

            // グループメンバ情報を取得
            List<GroupUser> groupUsers = mGroupAnalysisController.GetGroupUsers();
            // Reverse works in place on the list returned by GetGroupUsers. Members therefore
            // enter the dictionary, and reach the chart maker, in the reverse of that order.
            groupUsers.Reverse();
            // 判定結果の割合を計算
            for (int i = 0; i < groupUsers.Count; i++)
            {
                // グループメンバー単位の条件を設定する
                condition.GroupUserUserSeq = groupUsers[i].UserSeq;
                // The same condition object is reused and overwritten for each member. Only the
                // member fields and TrashChecked change, so the dates set by GetChartData apply to
                // every member.
                condition.GroupUserUserID = groupUsers[i].UserName;
                condition.TrashChecked = false;

                // グループメンバー単位の検索条件を作成します
                string mMeasurementDataSearchCondition = mAnalysisController.CreateGroupAnalysisSearchCondition(condition);

                Common.Log(mMeasurementDataSearchCondition);

                // グループメンバー単位の測定データを取得
                List<MeasurementData> groupMeasurementDataList
                    = mGroupAnalysisController.GetGroupUserData(mMeasurementDataSearchCondition);

                // A member whose data list is null gets no entry, so the dictionary can hold fewer
                // members than the group.
                if (groupMeasurementDataList != null)
                {
                    // ユーザーの判定結果の比率をList<double>に入れる
                    // 比率は小数で表示する
                    List<double> list
                        = mGroupAnalysisController.GetResultRate(groupMeasurementDataList);

                    // Dictionary.Add throws ArgumentException if the same GroupUser key is added
                    // twice.
                    dict.Add(groupUsers[i], list);
                }
            }

            return dict;
        }
        /// <summary>
        /// グループメンバの測定結果取得で手に入れたデータを使ったり
        /// 測定結果数が０以上のであったら、積み重ないグラフを描く
        /// 期間指定の場合、検索ボタンが押されて、検索条件を確認して、描く
        /// </summary>
        private void DrawBarChart(bool isDataContext)
        {

            // ビューモデルにあったデータを全部削除する
            if (mViewModel.StackRowChart.StackRowCollection.Count > 0)
            {
                // チャートを描くのデータと表示対象のLabelを削除する 横軸目盛り
                mViewModel.StackRowChart.StackRowCollection.Clear();
            }

            // Both collections are emptied before new data is fetched. If no member returns data,
            // the chart is collapsed with nothing left in it.
            if (mViewModel.StackRowChart.StackRowLabel.Count > 0)
            {
                // チャートを描くのデータと表示対象のLabelを削除する 本の数
                mViewModel.StackRowChart.StackRowLabel.Clear();
            }

            Dictionary<GroupUser, List<double>> groupListDict = GetChartData();

            // 棒グラフの項目の数は｢日付開始時間〜終了時間｣を含む測定データの日付の数
            // ０だったら、表示しない
            if (groupListDict.Values.Count > 0)
            {
                // チャートを描くのデータをビューモデルに入れる
                mViewModel.StackRowChart.StackRowCollection =
                    StackRowChartMaker.CreateSeriesCollection(
                    groupListDict
                    );

                // 表示対象のLabelを作ってビューモデルに入れる
                mViewModel.StackRowChart.StackRowLabel =
                    StackRowChartMaker.CreateStackLabelList(
                        groupListDict
                    );

                // 測定データの本数を設定
                mDataNum = groupListDict.Count;

                // 判定結果の比率list配列の最大長さを取得して
                // 表示できる本数を取得して
                // ビューモデルのFromToにぶち込む
                double[] bounds = StackRowChartMaker.GetScrollArea(groupListDict);

                // bounds[0] and bounds[1] become the visible From/To window, which the wheel
                // handlers shift later.
                mViewModel.StackRowChart.From = bounds[0];
                mViewModel.StackRowChart.To = bounds[1];

                // チャートにデータをぶち込む。
                if (!isDataContext)
                {
                    // Binding happens only on the first draw (isDataContext false); later draws
                    // update the bound object's properties in place.
                    this.borderGraph.DataContext = mViewModel.StackRowChart;
                }

                // 棒グラフを描いて、Labelを表示する
                SetDisplayStackRowChart(true);
            }
            else
            {
                // チャートを非表示する
                SetDisplayStackRowChart(false);
            }
        }
        /// <summary>
        /// 表示用日付をDB用にコンバートする
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string ConvertDBFormatMeasureDate(string value)
        {
            // DBにもっていく文字列表現を変換する
            // 入力-表示開始時間
            // ローカル時間->UTC時間
            value = UtilDate.ConvertFromInputLocalTimeToUTCTime(value);
            // After the local-to-UTC conversion, every '/' in the result becomes '-' to match the
            // DB form.
            return value.Replace('/', '-');
        }
        /// <summary>
        /// StackRowChartの表示非表示をセットする。
        /// 
        /// </summary>
        /// <param name="isDisplay"></param>
        private void SetDisplayStackRowChart(bool isDisplay)
        {
            if (isDisplay)
            {
                this.borderGraph.Visibility = Visibility.Visible;
            }
            else
            {
                borderGraph.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// プリントボタン
        /// プレビュー画面を表示する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickedPrintButton(object sender, MouseButtonEventArgs e)
        {
            // gridJPEG is the element handed to the preview window; ShowDialog blocks this page
            // until the preview closes.
            Grid grid = gridJPEG as Grid;

            // プレビューを開く
            PrintPreviewWindow window = new PrintPreviewWindow(grid);
            window.ShowDialog();
        }
        /// <summary>
        /// マウスのスクロール
        /// 場合によって決まったデータの表示範囲を調整します
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cartesianChart_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // mScrollUnitより、小さい場合スクロールはさせない
            if (mDataNum > mScrollUnit)
            {
                // A positive Delta (wheel rolled away from the user) moves the window up; zero or
                // a negative Delta moves it down.
                if (e.Delta > 0)
                {
                    UpRowChartDisplayArea();
                }
                else
                {
                    DownRowChartDisplayArea();
                }
            }
        }
        /// <summary>
        /// 表示エリアを下にスクロールする。
        /// </summary>
        private void DownRowChartDisplayArea()
        {
            // Reads the current window, lets UtilGraph compute the shifted one and writes both
            // ends back to the view model, which the bound chart reads.
            double from = this.mViewModel.StackRowChart.From;
            double to = this.mViewModel.StackRowChart.To;

            double[] fromTo = UtilGraph.DownRowChartDisplayArea(
                from,
                to
             );

            this.mViewModel.StackRowChart.From = fromTo[0];
            this.mViewModel.StackRowChart.To = fromTo[1];
        }
        /// <summary>
        /// 表示エリアを上にスクロールする。
        /// </summary>
        private void UpRowChartDisplayArea()
        {
            double from = this.mViewModel.StackRowChart.From;
            double to = this.mViewModel.StackRowChart.To;
            // The label count, one per chart row, is passed to UtilGraph along with the window;
            // the downward move takes no row count.
            int rowNum = mViewModel.StackRowChart.StackRowLabel.Count;
            double[] fromTo = UtilGraph.UpRowChartDisplayArea(
                from,
                to,
                rowNum
             );

            this.mViewModel.StackRowChart.From = fromTo[0];
            this.mViewModel.StackRowChart.To = fromTo[1];
        }
        /// <summary>
        /// DateTimePickerStartが変更される時に
        /// 指定なしのチェックボックスがはずれる処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void datePickerStart_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a non-empty date unchecks the "no date" box, while an empty text (as set by
            // OnCheckedNotDisplayDate) leaves it checked.
            if (this.checkBoxDate.IsChecked.Value && !this.datePickerStart.Text.Equals(String.Empty))
            {
                this.checkBoxDate.IsChecked = false;
            }
            // The cached value is the picker's local display text at the time of the change.
            mDatePickerStartDateString = this.datePickerStart.Text;
        }
        /// <summary>
        /// DateTimePickerEndが変更される時に
        /// 指定なしのチェックボックスがはずれる処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void datePickerEnd_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same rule for the end picker; its text is cached for DisplayGroupAnalysisData.
            if (this.checkBoxDate.IsChecked.Value && !this.datePickerEnd.Text.Equals(String.Empty))
            {
                this.checkBoxDate.IsChecked = false;
            }
            mDatePickerEndDateString = this.datePickerEnd.Text;
        }
    }
}
