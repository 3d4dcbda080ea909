/*
 * Code-behind for the bulk settings page. The user picks a CSV file to import, runs the import or
 * an export through CsvFileProcessor, or clears the chosen file. A VMBlukSettings view model taken
 * from the DataContext holds the file path and name, the importer, the exporter and the saved
 * state. On load the page asks a BulkSettingsController to synchronize the database, and the
 * result comes back through OnDatabaseSynchronizeFinished because the constructor registers the
 * page as that controller's delegate. Each long step disables the page and shows a
 * ProcessingWindow kept in mProcessingWindow, which is closed when the step ends.
 * ConfirmDiscardChanges lets a caller ask whether leaving may drop an unsaved import selection.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BulkSettingsController = LumitesterSC.BulkSettingsController;

namespace LumitesterSC
{
	/// <summary>
	/// BulkSettingsPage.xaml の相互作用ロジック
	/// </summary>
	public partial class BulkSettingsPage : Page, BulkSettingsController.BulkSettingsControllerDelegate
	{
		/// <summary>
		/// Created in the constructor; its sync result returns to this page because the page is
		/// assigned as its Delegate.
		/// </summary>
		BulkSettingsController mBulkSettingsController;

		/// <summary>
		/// 処理中モーダル
		/// </summary>
		private ProcessingWindow mProcessingWindow;

		/// <summary>
		/// Joins ImportFilePath and ImportFileName into one path, for example C:\data and plan.csv
		/// become C:\data\plan.csv.
		/// </summary>
		private readonly string DIRECTORY_SEPARATOR = "\\";
		
		/// <summary>
		/// 一括設定画面用のViewModelを返却するメソッド
		/// </summary>
		private VMBlukSettings mViewModel
		{
			// Returns null when the DataContext is not a VMBlukSettings, which is why most
			// handlers check it before use.
			get { return this.DataContext as VMBlukSettings; }
		}

		/// <summary>
		/// Login user seq, read once at construction and copied onto the view model and onto its
		/// importer and exporter.
		/// </summary>
		private int mUserSeq;

		/// <summary>
		/// コンストラクター
		/// </summary>
		public BulkSettingsPage()
		{
			InitializeComponent();
			mBulkSettingsController = new BulkSettingsController();
			mBulkSettingsController.Delegate = this;
			this.mUserSeq = AppPreferences.GetLoginUserSeq();
			mViewModel.UserSeq = this.mUserSeq;
		}


		private void radioButton_Checked(object sender, RoutedEventArgs e)
		{
			// Each time a radio button is checked, the user seq is copied onto whichever importer
			// and exporter the view model currently exposes.
			if (mViewModel != null)
			{
				mViewModel.CurrentImporter.UserSeq = this.mUserSeq;
				mViewModel.CurrentExporter.UserSeq = this.mUserSeq;
			}
		}

		/// <summary>
		/// アップロードボタンを押す
		/// </summary>
		private void buttonUpload_Click(object sender, RoutedEventArgs e)
		{
			var ofd = new Microsoft.Win32.OpenFileDialog();
			ofd.Filter = "CSV(*.csv)|*.csv";
			// The dialog opens in the user's documents folder and lists only .csv files.
			ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			if (ofd.ShowDialog() == true)
			{
				try
				{
					string fullPath = ofd.FileName;

					// If reading the chosen file throws, the catch logs it and shows WD_ERR_18,
					// and the view model keeps its previous path and name.
					string text1 = File.ReadAllText(fullPath);
					
					if (mViewModel != null)
					{
						// The folder and the file name are stored separately and joined again with
						// DIRECTORY_SEPARATOR when the import runs.
						mViewModel.ImportFilePath = Path.GetDirectoryName(ofd.FileName);
						mViewModel.ImportFileName = Path.GetFileName(ofd.FileName);
						mViewModel.ClearImportCsvSaved();
					}
				}
				catch (Exception ex)
				{
					Common.Log(ex.ToString());
					Common.ShowError(Common.GetResource("WD_ERR_18"));
				}
			}
		}

		/// <summary>
		/// ダウンロードボタンを押す
		/// </summary>
		private async void buttonDownload_Click(object sender, RoutedEventArgs e)
		{
			if (mViewModel == null)
			{
				return;
			}

			// 処理中モーダルを表示
			this.Dispatcher.Invoke(new Action(() =>
			{
				// The page is disabled and the processing window shown before the export starts;
				// the finally block below undoes both, whatever the export does.
				Common.SetPageEnable(this, false);
				mProcessingWindow = null;
				mProcessingWindow = new ProcessingWindow();
				mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
			}));

			var isSuccess = false;
			var messageText = "";

			// On an exception messageText stays empty, so after the error dialog nothing more is
			// shown below.
			try
			{
				(isSuccess, messageText) = await CsvFileProcessor.ExecuteExportProcessAsync(mViewModel.DefaultExportFileName, mViewModel.CurrentExporter);
			}
			catch (Exception error)
			{
				Common.Log("書き込み失敗：" + error.ToString());
				Common.ShowError(Common.GetResource("WD_ERR_18"));
			}
			finally
			{ 
				this.Dispatcher.Invoke(new Action(() =>
				{
					if (mProcessingWindow != null)
					{
						mProcessingWindow.CloseWindow();
					}
					Common.SetPageEnable(this, true);
				}));
			}

			// An empty message shows nothing; otherwise isSuccess chooses between an information
			// dialog and an error dialog.
			if (!string.IsNullOrEmpty(messageText))
			{
				if (isSuccess)
				{
					Common.ShowInformation(messageText, "");
				}
				else
				{
					Common.ShowError(messageText);
				}
			}
		}

		/// <summary>
		/// 取消ボタンを押す
		/// </summary>
		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			// 入力情報をクリアする
			if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_25")))
			{
				// The file info is cleared only after the user confirms WD_CHK_25.
				if (mViewModel != null)
				{
					mViewModel.ClearImportFileInfo();
				}
			}
		}
		/// <summary>
		/// 登録ボタンを押す
		/// </summary>
		private async void buttonRegister_Click(object sender, RoutedEventArgs e)
		{
			if (mViewModel == null)
			{
				return;
			}

			// These checks run in order and each one stops the import: no file chosen, a wrong
			// extension (HasCsvFileExtension returns a non-empty message), the user declining
			// WD_CHK_26, or no importer.
			if (string.IsNullOrEmpty(mViewModel.ImportFilePath) || string.IsNullOrEmpty(mViewModel.ImportFileName))
			{
				MessageBox.Show(Common.GetResource("WD_ERR_59"));
				return;
			}

			var errMsg = CsvFileProcessor.HasCsvFileExtension(mViewModel.ImportFilePath + DIRECTORY_SEPARATOR + mViewModel.ImportFileName);
			if (!string.IsNullOrEmpty(errMsg))
			{
				MessageBox.Show(errMsg);
				return;
			}

			// 取り込み開始
			if (!Common.ShowInformationWithOption(Common.GetResource("WD_CHK_26")))
			{
				return;
			}

			if (mViewModel.CurrentImporter == null)
			{
				return;
			}

			// 処理中モーダルを表示
			this.Dispatcher.Invoke(new Action(() =>
			{
				Common.SetPageEnable(this, false);
				mProcessingWindow = null;
				mProcessingWindow = new ProcessingWindow();
				mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
			}));

			var isSuccess = false;
			var procMessageText = "";

			// An exception leaves procMessageText empty, and the failure branch below then
			// replaces it with WD_ERR_18.
			try
			{
				(isSuccess, procMessageText) = await CsvFileProcessor.ExecuteImportProcess(mViewModel.ImportFilePath + DIRECTORY_SEPARATOR + mViewModel.ImportFileName, mViewModel.CurrentImporter);
			}
			catch (Exception error)
			{ 
				isSuccess = false;
				Common.Log("書き込み失敗：" + error.ToString());
			}
			finally
			{
				this.Dispatcher.Invoke(new Action(() =>
				{
					if (mProcessingWindow != null)
					{
						mProcessingWindow.CloseWindow();
					}
					Common.SetPageEnable(this, true);
				}));
			}

			// On success the processor's message is replaced by WD_INFO_13 and the import is
			// marked saved.
			if (isSuccess)
			{
				procMessageText = Common.GetResource("WD_INFO_13");
				Common.ShowInformation(procMessageText, "");
				mViewModel.MarkImportCsvSaved();
			}
			else
			{
				if (string.IsNullOrEmpty(procMessageText))
				{
					procMessageText = Common.GetResource("WD_ERR_18");
				}
				Common.ShowError(procMessageText);
			}
		}

		/// <summary>
		/// Returns true without asking when leaving loses nothing: no view model, no file chosen,
		/// or IsSaveImportCsv set. Otherwise it returns the user's answer to WD_CHK_25.
		/// </summary>
		public bool ConfirmDiscardChanges()
		{
			if(mViewModel == null)
			{
				return true;
			}
			if (string.IsNullOrEmpty(mViewModel.ImportFileName))
			{
				return true;
			}
			if(mViewModel.IsSaveImportCsv)
            {
				return true;
            }
			return Common.ShowInformationWithOption(Common.GetResource("WD_CHK_25"));
		}

		/// <summary>
		/// ヘルプボタンを押す
		/// </summary>
		private void imageHelp_MouseUp(object sender, MouseButtonEventArgs e)
		{
			var dialog = new ImportExportHelpWindow();
			dialog.ShowDialog();
		}

		/// <summary>
		/// データベースを同期する
		/// </summary>
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// Loading disables the page and shows the processing window;
			// OnDatabaseSynchronizeFinished closes it when the sync reports back.
			if(mViewModel != null)
			{
				mViewModel.UserSeq = mUserSeq;
				this.Dispatcher.Invoke(new Action(() =>
				{
					Common.SetPageEnable(this, false);

					// モーダルウインドウ表示
					mProcessingWindow = null;
					mProcessingWindow = new ProcessingWindow();
					mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
				}));
				mBulkSettingsController.SynchronizeDBRequest();
			}
		}

		/// <summary>
		/// Dispatcher.Invoke runs the UI work on the page's thread, whichever thread delivers the
		/// callback; the error message is shown only when result is false.
		/// </summary>
		public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
		{
			this.Dispatcher.Invoke(new Action(() =>
			{
				if (mProcessingWindow != null)
				{
					mProcessingWindow.CloseWindow();
				}
				Common.SetPageEnable(this, true);
				if(!result)
				{
					Common.ShowError(errorMessage);
				}
			}));
		}
	}
}
