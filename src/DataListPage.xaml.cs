/*
 * Hosts the analysis views in an inner frame and switches it between a graph page and an all-data
 * page. Each switch passes the current filter conditions and their display text along, so the new
 * page shows the same filters. On load, a user who fails the authority check must pass a password
 * dialog or is sent to the measurement screen. Otherwise the filters are taken from the enclosing
 * MainPage, and setting the list selection starts the first navigation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LumitesterSC
{
    public partial class DataListPage : Page, AnalysisController.AnalysisControllerDelegate
    {
        private NavigationService mNavigationService;
        private AnalysisController mAnalysisController;
        private ProcessingWindow mProcessingWindow;
        /// <summary>
        /// These filter conditions are handed to each new analysis page. They are first read from
        /// MainPage, and later from whichever page the frame is showing.
        /// </summary>
        private AnalysisSearchCondition mConditions; // 解析フォームの絞り込み条件
        private System.Collections.ObjectModel.ObservableCollection<string> mShowSearchCondition; // 解析フォームに表示する絞り込み条件

        private const string ANALYSIS_GRAPH = "AnalysisGraphPage";
        private const string ANALYSIS_ALLDATA = "AnalysisAllDataPage";

        /// <summary>
        /// The values match the list box item indexes: Graph is 0 and AllData is 1.
        /// </summary>
        private enum mDisplayType
        {
            Graph,
            AllData
        }

        public DataListPage()
        {
            InitializeComponent();

            // Pages are loaded into the embedded frame through its navigation service, which is
            // captured once here.
            mNavigationService = frame.NavigationService;
            mAnalysisController = new AnalysisController();
            mAnalysisController.Delegate = this;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // 測定者権限拒否のため、ログインO.K.するまで、遷移させない
            if (!IsMeasurerAuthority())
            {
                //　パスワード入力ダイアログの描画
                RequestPasswordBox passwordWindow = new RequestPasswordBox();

                try
                {
                    // If the dialog throws, the error is shown and the result check below still
                    // decides whether to continue.
                    passwordWindow.ShowDialog();
                }
                catch (System.Exception ex)
                {
                    Common.ShowError(ex.ToString());
                }

                // キャンセルボタンが押された場合は、遷移しない。
                if (!passwordWindow.PasswordRequestResult)
                {
                    // キャンセル時は「測定画面」に遷移
                    Common.NavigateToMeasurement();
                    return;
                }
            }

            // 絞り込み条件を引き継ぐ
            // MainPageから絞り込み条件を引き継ぐ。
            MainPage mainPage = Common.FindAncestor<MainPage>(this);
            // This must be read before the selection is set below, because the selection change
            // navigates using mConditions.
            mConditions = mainPage.GetAnalysisSearchCondition();

            // Changing the selection to index 1 (AllData) raises SelectionChanged, which opens the
            // all-data page. The frame is still empty at that point, so the MainPage conditions
            // are passed on unchanged.
            listBoxDisplayType.SelectedIndex = 1; // 選択肢を初期化
        }

        private void listBoxDisplayType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 表示するVIEWを切り換え
            ListBox listbox = ((ListBox)sender);
            var targetListIndex = listbox.SelectedIndex;

            // 通常遷移の時は mConditions設定しない
            // 解析フォーム表示切替時
            if (frame.Content != null)
            {
                // 絞り込み情報を遷移先の画面に引き継ぐ。
                // 解析フォームに遷移前と同じ内容を表示させるため、前回の画面から絞り込み情報の受け渡しを行う
                string nameSpaceWithDot = this.GetType().Namespace + ".";
                // The frame content's text, with this namespace and its dot stripped, is matched
                // against the page name constants. For example, the namespace plus
                // ".AnalysisGraphPage" becomes "AnalysisGraphPage", and the graph page's filters
                // are copied before the switch.
                var pageName_contain_nameSpace = frame.Content.ToString();

                switch (pageName_contain_nameSpace.Replace(nameSpaceWithDot, string.Empty))
                {
                    // グラフ画面
                    case ANALYSIS_GRAPH:
                        mConditions = ((AnalysisGraphPage)frame.Content).GetAnalysisSearchCondition();
                        mShowSearchCondition = ((AnalysisGraphPage)frame.Content).GetShowSearchCondition();
                        break;

                    // データ一覧画面
                    case ANALYSIS_ALLDATA:
                        mConditions = ((AnalysisAllDataPage)frame.Content).GetAnalysisSearchCondition();
                        mShowSearchCondition = ((AnalysisAllDataPage)frame.Content).GetShowSearchCondition();
                        break;
                }
            }

            // Any other index, such as -1 when nothing is selected, navigates nowhere.
            switch (targetListIndex)
            {
                // グラフの表示画面に変更
                case (int)mDisplayType.Graph:
                    ShowGraphPage();
                    break;

                // 従来の表示画面に変更
                case (int)mDisplayType.AllData:
                    ShowAllData();
                    break;
            }
        }

        /// <summary>
        /// 解析フォームの更新
        /// </summary>
        public void Update()
        {
            // Reloads the page currently shown in the frame.
            frame.Refresh();
        }

        /// <summary>
        /// グラフを表示する画面に遷移
        /// </summary>
        private void ShowGraphPage()
        {
            //　遷移元の検索条件を引き継ぐ
            var analysisGraphPage = new AnalysisGraphPage(mConditions, mShowSearchCondition);

            mNavigationService.Navigate(analysisGraphPage);
        }

        /// <summary>
        /// 全ての情報を表示する画面に移動
        /// </summary>
        private void ShowAllData()
        {
            //　遷移元の検索条件を引き継ぐ
            AnalysisAllDataPage analysisAllDataPage = new AnalysisAllDataPage(mConditions, mShowSearchCondition);
            mNavigationService.Navigate(analysisAllDataPage);
        }

        /// <summary>
        /// 測定権限チェック
        /// 管理者、または、測定者のいずれかが条件に当てはまっていればOK
        /// </summary>
        /// <returns>True：権限有り -false：制限有り</returns>
        private bool IsMeasurerAuthority()
        {
            // 管理者かチェック
            var measurerController = new MeasurerController();
            // An administrator passes without the user flag check.
            if (measurerController.IsNowAdministrator())
            {
                return true;
            }

            // 測定者区分の判定。
            var userController = new UserInformationController();
            // A user whose MeasurerKbn lacks the MeasureData bit gets true. One whose flags
            // include that bit, and who is not an administrator, gets false and is asked for a
            // password.
            if ((userController.GetLoginUserInformation().MeasurerKbn & (int)Constant.MeasurerKbn.MeasureData) != (int)Constant.MeasurerKbn.MeasureData)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// DB同期完了通知
        /// </summary>
        /// <param name="result"></param>
        /// <param name="errorMessage"></param>
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
        }
    }
}
