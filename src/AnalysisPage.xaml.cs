/*
 * Guards the analysis screen with a permission check and then hosts either a graph view or an
 * all-data view in its frame, carrying the search conditions from one view to the next. On load, a
 * non-administrator whose MeasurerKbn has bit 2 set must pass a password dialog; if the dialog's
 * result is false, the app returns to the measurement screen. Otherwise the page takes its
 * starting conditions from the ancestor MainPage and selects the Graph entry in the list box. Each
 * selection change first reads the conditions back from the child page that is showing, then
 * navigates to a new child page built from them.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LumitesterSC
{
	//---------------------------------------------------------------------------
	// データ解析ページ表示
	//---------------------------------------------------------------------------
	public partial class AnalysisPage : Page, AnalysisController.AnalysisControllerDelegate
	{
		//--- メンバ変数
		private NavigationService mNavigationService;
		private AnalysisController mAnalysisController;
		ProcessingWindow mProcessingWindow = null;
		//検索条件を格納
		AnalysisSearchCondition mConditions;
		ObservableCollection<string> mShowSearchCondition;

		//--- メンバクラス
		private enum mDisplayType
		{
			Graph,
			AllData
		}

		private const String ANALYSIS_GRAPH = "AnalysisGraphPage";
		private const String ANALYSIS_ALLDATA = "AnalysisAllDataPage";

		//--- コンストラクタ
		public AnalysisPage()
		{
			InitializeComponent();
			// Every child page is shown through this frame's navigation service, so the frame has
			// to exist when the constructor runs, which InitializeComponent ensures.
			this.mNavigationService = this.frame.NavigationService;
			this.mAnalysisController = new AnalysisController();
			this.mAnalysisController.Delegate = this;
		}

		//---------------------------------------------------------------------------
		// フレーム遷移完了
		//---------------------------------------------------------------------------
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// 計測者パスワードチェック
			if (IsMeasurerAuthority() == false)
			{
				RequestPasswordBox pswWindow = new RequestPasswordBox();
				try
				{
					pswWindow.ShowDialog();
				}
				catch (Exception ex)
				{
					// If ShowDialog throws, the error text is shown and PasswordRequestResult is
					// still checked below.
					Common.ShowError(ex.ToString());
				}

				//計測ページに戻る
				if (pswWindow.PasswordRequestResult == false)
				{
					Common.NavigateToMeasurement();
					return;
				}
			}

			MainPage parentPage = Common.FindAncestor<MainPage>(this);
			this.mConditions = parentPage.GetAnalysisSearchCondition();
			// When this changes the index, the list box raises SelectionChanged, which performs
			// the first navigation; the frame is still empty then, so the conditions just taken
			// from MainPage are used.
			this.listBoxDisplayType.SelectedIndex = (int)mDisplayType.Graph;
		}

		//---------------------------------------------------------------------------
		// 表示対象タイプ切替
		//---------------------------------------------------------------------------
		private void listBoxDisplayType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBox lb = (ListBox)sender;
			int dataType = lb.SelectedIndex;

			if (frame.Content != null)
			{
				String fileBase = "LumitesterSC.";
				// The content's string form, with the namespace prefix removed, is compared with
				// the page-name constants; content of any other type leaves the stored conditions
				// unchanged.
				String type = frame.Content.ToString();
				switch (type.Replace(fileBase, ""))
				{
					case ANALYSIS_GRAPH:
						this.mConditions = ((AnalysisGraphPage)frame.Content).GetAnalysisSearchCondition();
						this.mShowSearchCondition = ((AnalysisGraphPage)frame.Content).GetShowSearchCondition();
						break;
					case ANALYSIS_ALLDATA:
						this.mConditions = ((AnalysisAllDataPage)frame.Content).GetAnalysisSearchCondition();
						this.mShowSearchCondition = ((AnalysisAllDataPage)frame.Content).GetShowSearchCondition();
						break;
				}
			}

			// 遷移
			switch (dataType)
			{
				// A SelectedIndex of -1 matches no case, so nothing is navigated.
				case (int)mDisplayType.Graph:
					this.ShowGraphPage();
					break;
				case (int)mDisplayType.AllData:
					this.ShowAllData();
					break;
			}
		}

		public void Update()
		{
			this.frame.Refresh();
		}

		//---------------------------------------------------------------------------
		// Graphを表示する
		//---------------------------------------------------------------------------
		private void ShowGraphPage()
		{
			// A new child page is created on each switch, so only mConditions and
			// mShowSearchCondition carry over between views.
			AnalysisGraphPage graphPage = new AnalysisGraphPage(this.mConditions, this.mShowSearchCondition);
			this.mNavigationService.Navigate(graphPage);
		}

		//---------------------------------------------------------------------------
		// AllDataを表示する
		//---------------------------------------------------------------------------
		private void ShowAllData()
		{
			AnalysisAllDataPage allDataPage = new AnalysisAllDataPage(this.mConditions, this.mShowSearchCondition);
			this.mNavigationService.Navigate(allDataPage);
		}

		//管理者の権限確認
		private bool IsMeasurerAuthority()
		{
			MeasurerController measurerCtrl = new MeasurerController();
			if (measurerCtrl.IsNowAdministrator())
			{
				return true;
			}

			UserInformationController userInfoCtrl = new UserInformationController();
			// No password is needed when bit 2 is clear. For example, MeasurerKbn 5 gives 5 & 2 =
			// 0, so this returns true, while 3 gives 3 & 2 = 2, so a non-administrator is asked
			// for a password.
			if ((userInfoCtrl.GetLoginUserInformation().MeasurerKbn & 2) != 2)
			{
				return true;
			}
			return false;
		}

		public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
		{

		}
	}
}
