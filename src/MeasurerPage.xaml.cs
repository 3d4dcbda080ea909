/*
 * Page that hosts the measurer settings. On load, unless the permission check passes, a password
 * dialog must succeed; if its result is false, the app returns to the measurement screen.
 * Otherwise the frame navigates to a SetMeasurerPage in editing mode, and UpdateRequest passes
 * calls on to that child.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LumitesterSC
{
	//---------------------------------------------------------------------------
	// 計測者設定ページ表示
	//---------------------------------------------------------------------------
	public partial class MeasurerPage : Page
	{
		//--- メンバ変数
		private NavigationService mNavigationService;

		//--- コンストラクタ
		public MeasurerPage()
		{
			InitializeComponent();
			this.mNavigationService = this.frame.NavigationService;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			//管理権限パスワード確認
			if (IsMeasurerAuthority() == false)
			{
				RequestPasswordBox pswWindow = new RequestPasswordBox();
				try
				{
					pswWindow.ShowDialog();
				}
				catch (Exception ex)
				{
					Common.ShowError(ex.ToString());
				}
				if (pswWindow.PasswordRequestResult == false)
				{
					Common.NavigateToMeasurement();
					return;
				}
			}

			// 計測者設定画面表示
			SetMeasurerPage setMeasurerPage = new SetMeasurerPage();
			// Editing mode is set before navigating so the child page starts in its editing state.
			setMeasurerPage.IsEditing = true;

			mNavigationService.Navigate(setMeasurerPage);
		}

		public void UpdateRequest()
		{
			// The frame content is cast directly, so this only works once the SetMeasurerPage from
			// Page_Loaded is showing.
			SetMeasurerPage measurerPage =
				(SetMeasurerPage)frame.Content;
			measurerPage.UpdateRequest();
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
			// This check uses bit 16 instead of bit 2: MeasurerKbn 18 gives 18 & 16 = 16, so a
			// non-administrator is asked for a password, while 2 gives 0 and passes.
			if ((userInfoCtrl.GetLoginUserInformation().MeasurerKbn & 16) != 16)
			{
				return true;
			}
			return false;
		}
	}
}
