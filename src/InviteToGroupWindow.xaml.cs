/*
 * Window that sends a group invitation to the mail address typed into it. A send, from the button
 * or the Return key, checks the network, disables the window and shows a processing window. It
 * then subscribes a one-shot handler to the controller's OnResponseReceived and runs
 * InviteUserToGroup on a background task. The handler removes itself, closes the processing
 * window, and either shows a success message and closes the window or shows the error message.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LumitesterSC
{
	//---------------------------------------------------------------------------
	// ユーザーへ招待メール送信画面。
	//---------------------------------------------------------------------------
	public partial class InviteToGroupWindow : Window
	{
		ProcessingWindow mProcessingWindow;

		//--- メンバ変数
		private GroupSettingController mController;

		//--- コンストラクタ
		public InviteToGroupWindow()
		{
			InitializeComponent();
			this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

			//コントローラー初期化
			this.mController = new GroupSettingController();
		}

		//--- 送信ボタン
		private void buttonSend_Click(object sender, RoutedEventArgs e)
		{
			InviteUser();
		}

		//--- 閉じるボタン
		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		//---------------------------------------------------------------------------
		// ユーザーへ招待メールを送信する
		//---------------------------------------------------------------------------
		private void InviteUser()
		{
			//--- 入力値
			string mailAddress = textBoxMailAddress.Text;

			//--- ネット接続チェック
			if (UtilNetwork.IsNetworkConnected() == false)
			{
				Common.ShowError(Common.GetResource("WD_ERR_05"));
				// 処理を終了
				return;
			}

			// 条件入力画面を非活性化
			this.Dispatcher.Invoke(new Action(() =>
			{
				Common.SetPageEnable(this, false);

				mProcessingWindow = null;
				mProcessingWindow = new ProcessingWindow();
				mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
			}));

			// The handler is declared as null first so the lambda can refer to itself and
			// unsubscribe; it is attached before the task starts, so the response cannot arrive
			// before anything is listening.
			Action<bool, string> handler = null;
			handler = (bool result, string errorMessage) =>
			{
				// 一度見取得関数から取り除く
				this.mController.OnResponseReceived -= handler;

				// The response may come from the background task, so the UI updates go through the
				// window's dispatcher.
				this.Dispatcher.Invoke(new Action(() =>
				{
					// The window is re-enabled only if a processing window was created, which
					// InviteUser always does before subscribing.
					if (mProcessingWindow != null)
					{
						#region 処理完了

						Common.SetPageEnable(this, true);

						mProcessingWindow.CloseWindow();

						#endregion
					}

					if (result == true)
					{
						//--- 正常に招待メール送信完了
						Common.ShowInformation(Common.GetResource("WD_CHK_11"));

						// ウィンドウを閉じる
						this.Close();

					}
					else
					{
						//--- 送信エラー
						//--- 履歴書き込み
						Common.Log("Failed:ReissuePassword");

						// エラーメッセージ表示
						Common.ShowError(errorMessage);
					}
				}));
			};

			mController.OnResponseReceived += handler;

			// The controller call runs off the UI thread; the window stays disabled until the
			// handler runs.
			Task.Run(() =>
			{
				mController.InviteUserToGroup(
					mailAddress
				);
			}
			);
		}

		//TextBoxのキーダウンのイベント
		private void textBoxMailAddress_KeyDown(object sender, KeyEventArgs e)
		{
			// Return sends only when the text is non-empty, whereas the send button calls
			// InviteUser even for an empty address.
			if (!string.IsNullOrEmpty(this.textBoxMailAddress.Text))
			{
				if ((e.Key == System.Windows.Input.Key.Return) || (e.Key == System.Windows.Input.Key.Return))
				{
					InviteUser();
				}
			}
		}
	}
}
