/*
 * Help page whose buttons open the app information, manual, product page, version, license terms
 * and license information. It also holds a hidden resend action: ten clicks on the title by a
 * non-guest user open a date dialog. The last-update records of the login user, and those of each
 * user in the login user's groups, are then rewritten to that date in UTC, and a database
 * synchronization is requested through MeasurementDataController. The page is disabled and a
 * processing window opened before the reset. The controller's callback
 * OnDatabaseSynchronizeFinished re-enables the page and closes that window, and so does the
 * exception handler, which also shows a generic error.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LumitesterSC.View.PopupWindow;

namespace LumitesterSC
{
	//---------------------------------------------------------------------------
	// ヘルプページ
	//---------------------------------------------------------------------------
	public partial class HelpPage : Page, MeasurementDataController.MeasurementDataControllerDelegate
	{
		//--- メンバ変数
		private MeasurementDataController mDataController;
		private UserInformationDatabaseManager mUserDBManager;
		private GroupUserDatabaseManager mGroupUserDBManager;
		private LastUpdateDatabaseManager mLastUpdateDBManager;
		/// <summary>
		/// Counts title clicks toward CLICK_COUNT_MAX; it is reset to 0 when the trigger fires, so
		/// it never goes above 10.
		/// </summary>
		private int mHelpClickCount = 0;
		private const int CLICK_COUNT_MAX = 10;
		ProcessingWindow mProcessingWindow = null;

		//--- コンストラクタ
		public HelpPage()
		{
			InitializeComponent();

			// コントローラ初期化
			this.mDataController = new MeasurementDataController();
			this.mDataController.Delegate = this;
			this.mUserDBManager = new UserInformationDatabaseManager();
			this.mGroupUserDBManager = new GroupUserDatabaseManager();
			this.mLastUpdateDBManager = new LastUpdateDatabaseManager();
		}

		//---------------------------------------------------------------------------
		//アプリ情報ダイヤログを表示
		//---------------------------------------------------------------------------
		private void buttonAppInfo_Click(object sender, RoutedEventArgs e)
		{
			LandingWindow winLanding = new LandingWindow();
			try
			{
				winLanding.ShowDialog();
			}
			catch (Exception ex)
			{
				Common.Log(ex.ToString());
			}
		}

		//--- 取説
		private void buttonManual_Click(object sender, RoutedEventArgs e)
		{
			Instruction instruction = new Instruction();
			instruction.showInstruction();
		}

		//--- プロダクトページ
		private void buttonProductPage_Click(object sender, RoutedEventArgs e)
		{
			// The localized resource value is handed to Process.Start, which lets the shell open
			// it.
			System.Diagnostics.Process.Start(Common.GetResource("WD_h10_08"));
		}

		//---------------------------------------------------------------------------
		// バージョン情報ダイヤログを表示
		//---------------------------------------------------------------------------
		private void buttonAppVersion_Click(object sender, RoutedEventArgs e)
		{
			// The version shown is the file version of the assembly that contains App.
			var versionInfo =
				System.Diagnostics.FileVersionInfo.GetVersionInfo(
				typeof(App).Assembly.Location);
			string appVersion = versionInfo.FileVersion;
			Common.ShowInformation(Common.GetResource("WD_h10_05")
				+ Environment.NewLine
				+ appVersion.ToString());
		}

		//---------------------------------------------------------------------------
		//ライセンス条項ダイヤログを表示
		//---------------------------------------------------------------------------
		private void buttonAppPolicy_Click(object sender, RoutedEventArgs e)
		{
			UserPolicyWindow winUserPolicy = new UserPolicyWindow();
			// With both OK and NG hidden, the policy window here is for viewing only.
			winUserPolicy.buttonNG.Visibility = Visibility.Collapsed;
			winUserPolicy.buttonOK.Visibility = Visibility.Collapsed;
			try
			{
				winUserPolicy.ShowDialog();
			}
			catch (Exception ex)
			{
				Common.Log(ex.ToString());
			}
		}

		//---------------------------------------------------------------------------
		//ライセンス情報ダイヤログを表示
		//---------------------------------------------------------------------------
		private void buttonAppCopyright_Click(object sender, RoutedEventArgs e)
		{
			LicenseWindow winLicense = new LicenseWindow();
			try
			{
				winLicense.ShowDialog();
			}
			catch (Exception ex)
			{
				Common.Log(ex.ToString());
			}
		}

        private void LabelTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			// Guest users never add to the click count, so for them the resend action cannot
			// start.
			if(AppPreferences.IsGuestUser() == true) {
				return;
			}
			mHelpClickCount++;
			System.Console.WriteLine("mHelpClickCount=" + mHelpClickCount);
			try {
				// 10回クリックで再送処理開始
				if (CLICK_COUNT_MAX == mHelpClickCount)
				{
					// The count is reset before the dialog, so a cancelled dialog still needs
					// another ten clicks to reopen.
					mHelpClickCount = 0;

					// 最終更新をリセットしますか？
					ResendWindow resendWindow = new ResendWindow();
					try
					{
						resendWindow.ShowDialog();
					}
					catch (Exception ex)
					{
						Common.Log(ex.ToString());
					}

					// キャンセルクリック
					if (resendWindow.mSendDate == null)
					{
						// A null date means the dialog was cancelled; returning here happens
						// before the page is disabled, so there is nothing to restore.
						return;
					}
					// Adding a midnight time makes the reset point the start of the chosen local
					// day; for date text D this gives "D 00:00:00.000", which the next line
					// converts to UTC.
					string sendDate = resendWindow.mSendDate + " 00:00:00.000";
					// UTC時刻に変換
					sendDate = UtilDate.ConvertFromInputLocalTimeToUTCTimeFFF(sendDate);

					// 条件入力画面を非活性化
					this.Dispatcher.Invoke(new Action(() =>
					{
						// The page is disabled and the processing window shown on the UI thread
						// before the database work; both are undone either in
						// OnDatabaseSynchronizeFinished or in the catch block.
						Common.SetPageEnable(this, false);

						mProcessingWindow = null;
						mProcessingWindow = new ProcessingWindow();
						mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
					}));

					// ログインユーザーの情報を取得
					int loginUserSeq = mUserDBManager.GetLoginUserInformation().UserSeq;

					// 個人向けの最終更新情報をリセット
					string[] resendTableList = mLastUpdateDBManager.getResendTableNameList();
					// Only tables that already have a last-update record for this user are
					// rewritten; no missing rows are created. The login user's number is used as
					// both owner and target.
					foreach (string tableName in resendTableList)
					{
						// ローカルデータベースに最終更新情報が存在している場合はリセット
						if (mLastUpdateDBManager.GetLastUpdate(loginUserSeq, loginUserSeq, tableName) != null)
						{
							// 最終更新情報を更新
							if (!mLastUpdateDBManager.SaveLastUpdate(loginUserSeq, loginUserSeq, tableName, "", sendDate))
							{
								// A failed save jumps to the catch block; records saved before the
								// failure stay rewritten.
								throw new Exception();
							}
							Common.Log("最終更新テーブル更新 userSeq=" + loginUserSeq + " tableName=" + tableName);
						}
					}

					//--- グループリセット処理
					{
						// ログインユーザーが所属しているグループユーザー情報を取得する
						List<GroupUser> groupUserList = mGroupUserDBManager.GetGroupUsers(loginUserSeq);
						// ログインユーザーが所属しているグループ内のユーザーの最終更新情報をすべて取得して存在する場合はリセット
						foreach (GroupUser groupUser in groupUserList)
						{
							// For group members the owner stays the login user and the target is
							// the member's number, so each member's records are rewritten within
							// the login user's local data.
							int userSeq = groupUser.UserSeq;
							string[] groupUserResendTableList = mLastUpdateDBManager.getGroupUserResendTableNameList();
							foreach (string tableName in groupUserResendTableList)
							{
								// ローカルデータベースに最終更新情報が存在している場合はリセット
								if (mLastUpdateDBManager.GetLastUpdate(loginUserSeq, userSeq, tableName) != null)
								{
									// 最終更新情報を更新
									if (!mLastUpdateDBManager.SaveLastUpdate(loginUserSeq, userSeq, tableName, "", sendDate))
									{
										throw new Exception();
									}
									Common.Log("最終更新テーブル更新 userSeq=" + userSeq + " tableName=" + tableName);
								}
							}
						}
					}
					// The synchronization result comes back through OnDatabaseSynchronizeFinished,
					// which restores the page.
					mDataController.SynchronizeDBRequest();
				}
			} catch(Exception ex)
            {
				// Any exception during the reset re-enables the page, closes the processing window
				// if one was opened, and shows the generic error resource instead of the exception
				// text.
				System.Console.WriteLine(ex.ToString());
				this.Dispatcher.Invoke(new Action(() =>
				{
					Common.SetPageEnable(this, true);
					if (mProcessingWindow != null)
					{
						mProcessingWindow.CloseWindow();
					}
					Common.ShowError(Common.GetResource("WD_ERR_18"));
				}));
			}
        }

        //--- データベース同期完了
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
		{
			// The UI work is run through the page's dispatcher; the page is re-enabled before the
			// result is checked, whether the synchronization succeeded or not.
			this.Dispatcher.Invoke(new Action(() =>
			{
				Common.SetPageEnable(this, true);
				if (mProcessingWindow != null)
				{
					mProcessingWindow.CloseWindow();
				}

				// Only a failure shows a message; success closes the processing window without any
				// notice.
				if (!result)
				{
					Common.ShowError(errorMessage);
					Common.SetPageEnable(this, true);
					return;
				}
			}));
		}
	}
}
