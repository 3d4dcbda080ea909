/*
 * Renames the logged-in user's ID while offline, writing only to the local database. On load the
 * page reads the logged-in user through SettingController, shows the ID and keeps it in
 * mPreviousID. The change button then rejects three cases: an unchanged ID, an ID that fails the
 * format check, or an ID already held by a non-deleted measurer other than the first list entry.
 * Only then does UpdateUserInformation write the record. On success the main page's in-memory
 * measurer list takes the new name, and mPreviousID moves to the new ID, so a second click with
 * the same text counts as unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
	/// <summary>
	/// オフライン時のユーザー情報変更設定ページ
	/// </summary>
	public partial class ChangeUserOfflinePage : Page
	{
        /// <summary>
        /// 設定機能コントローラー
        /// </summary>
        private SettingController mController;

        /// <summary>
        /// ユーザー情報
        /// </summary>
        private UserInformation mUserInfo;

        /// <summary>
        /// ユーザー情報コントローラー
        /// </summary>
        private UserInformationController mUserInformationController;

        /// <summary>
        /// 処理中ウィンドウ
        /// </summary>
        private ProcessingWindow mProcessingWindow;

        /// <summary>
        /// 変更前のユーザーＩＤ
        /// </summary>
        private String mPreviousID;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public ChangeUserOfflinePage()
        {
            this.InitializeComponent();
            this.mController = new SettingController();
            // Placeholder only: Page_Loaded replaces this object with the logged-in user, so
            // fields that UpdateUserInformation does not set (such as Department) come from that
            // user.
            this.mUserInfo = new UserInformation();
            this.mUserInformationController = new UserInformationController();
        }

        /// <summary>
        /// ロード時の処理
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void Page_Loaded(Object sender, RoutedEventArgs e)
        {
            // ユーザー情報の表示
            this.ShowUserInformation();
        }

        /// <summary>
        /// 変更ボタンクリック時処理
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void buttonChange_Click(Object sender, RoutedEventArgs e)
        {
            Boolean isInputError = false;

            // String.Equals is ordinal and case-sensitive, so "abc" against a stored "ABC" counts
            // as a change. An unchanged ID shows the same information message as a successful
            // update and returns without writing anything.
            if (this.textBoxUserID.Text.Equals(this.mPreviousID))
            {
                Common.ShowInformation(Common.GetResource("WD_INFO_03"), "");
                return;
            }

            // The format check runs before the duplicate scan, so a malformed ID never reaches the
            // measurer lookup.
            if (!UtilAppTextField.CheckUserID(this.textBoxUserID.Text))
            {
                isInputError = true;
            }

            if (isInputError)
            {
                Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_ERR_08"));
                return;
            }

            MeasurerController measurerController = new MeasurerController();

            var measurer = measurerController.GetMeasurer();

            // Index 0 and entries with a non-zero DeleteFlag are skipped. Example: with [first
            // "A", "B" deleted, "C"], entering "C" fails while "A" or "B" passes.
            for (int i = 0; i < measurer.Count; i++)
            {
                // 先頭のゲストユーザー、削除済みのユーザーは除外
                if (i != 0 && measurer[i].DeleteFlag == 0)
                {
                    if (this.textBoxUserID.Text.Equals(measurer[i].MeasurerName))
                    {
                        isInputError = true;
                        break;
                    }
                }
            }

            if (isInputError)
            {
                Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_ERR_16"));
                return;
            }

            // ユーザー情報の更新開始
            this.UpdateUserInformation();
        }

        /// <summary>
        /// ユーザー情報の更新開始
        /// </summary>
        private void UpdateUserInformation()
        {
            // Only the ID, a UTC timestamp string and DeleteFlag 0 are overwritten; every other
            // field keeps the value loaded in ShowUserInformation.
            this.mUserInfo.UserID = this.textBoxUserID.Text;
            this.mUserInfo.UpdateDate = UtilDate.GetGregorianUtcNowString(UtilDate.FORMAT_YYYYMMDDHHMMSSFFF);
            this.mUserInfo.DeleteFlag = 0;

            // 処理中ダイアログ（ユーザー情報更新）を表示
            this.Dispatcher.Invoke(new Action(() =>
            {
                // 操作を無効化
                Common.SetPageEnable(this, false);

                // Each update creates a new processing window. The reference is kept in a field so
                // the code after the database call can close it.
                this.mProcessingWindow = null;
                this.mProcessingWindow = new ProcessingWindow();
                this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_08"));
            }));
            
            // This call runs on the click handler's thread after the dispatcher block above has
            // already shown the dialog, so the page stays disabled for the whole write.
            Boolean result = this.mUserInformationController.UpdateLocalDBUserInformation(this.mUserInfo);

            // The page is re-enabled before the dialog closes, whether or not the write succeeded.
            if (this.mProcessingWindow != null)
            {
                Common.SetPageEnable(this, true);
                this.mProcessingWindow.CloseWindow();
            }

            if (result)
            {
                // 正常完了
                Common.ShowInformation(Common.GetResource("WD_INFO_03"), "");

                // 画面上の測定者を変更
                var measurer = Common.FindAncestor<MainPage>(this).mMeasurerList;
                // Only the first measurer entry takes the new user name, but the department is
                // copied to every entry in the loop below.
                measurer[0].MeasurerName = this.mUserInfo.UserID;
                measurer[0].Department = this.mUserInfo.Department;
                foreach(ViewMainMeasurer temp in measurer)
                {
                    temp.Department = this.mUserInfo.Department;
                }
                // Advancing mPreviousID makes the unchanged-ID check compare against the newly
                // saved name.
                this.mPreviousID = this.textBoxUserID.Text;
                return;
            }

            // 異常終了
            Common.ShowError(Common.GetResource("WD_ERR_18"));
        }

        /// <summary>
        /// ユーザー情報の表示
        /// </summary>
        private void ShowUserInformation()
        {
            // Replaces mUserInfo wholesale, so any earlier edits held in the object are discarded.
            this.mUserInfo = this.mController.GetLoginUserInformation();

            this.textBoxUserID.Text = this.mUserInfo.UserID;
            this.mPreviousID = this.mUserInfo.UserID;
        }
    }
}
