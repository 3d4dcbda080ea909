/*
 * Confirms and deletes the logged-in user's account through a SettingController owned by this
 * window. The delete button checks the network, reads the login user from the controller and
 * disables the window behind a ProcessingWindow. It then subscribes a one-shot handler to
 * OnResponseReceived before calling DeleteAccount. That handler closes the processing window,
 * unsubscribes itself, shows any error message, stores the outcome in IsDeleteSucccess and closes
 * the window. The SettingControllerDelegate members are all empty, so the result reaches this
 * window only through the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// DeleteAccountWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DeleteAccountWindow : Window, SettingController.SettingControllerDelegate
    {
        // SettingController
        private SettingController mController;
        //　プロセシング（くるくる）
        private ProcessingWindow mProcessingWindow;

        //削除成功のフラグ
        private Boolean mIsDeleteSucccess;

        #region public
        //削除成功場合のTrue
        public Boolean IsDeleteSucccess {
           // Stays false until a delete response arrives. A closed window with false therefore
           // means it was cancelled, there was no network, or the delete failed.
           get { return mIsDeleteSucccess; }
           set { mIsDeleteSucccess = value; }
        }

        /// <summary>
        /// DeleteAccountWindowの初期化を行う
        /// </summary>
        public DeleteAccountWindow() {
            // Each window creates its own SettingController and registers itself as its delegate,
            // though the delete result itself is delivered through the OnResponseReceived event.
            InitializeComponent();

            //Windowの表示位置の開始位置これは決められた場所に表示
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // SettingControllerの初期化
            mController = new SettingController();
            // SettingControllerのデリゲート登録
            mController.mDelegate = this;
        }

        #endregion

        #region イベントUI
        /// <summary>
        /// buttonCloseのクリック確認。
        /// </summary>
        /// <param name="sender">イベント発生する要素</param>
        /// <param name="e">イベント状態参照</param>
        private void buttonClose_Click(object sender, RoutedEventArgs e) {
            //close
            Close();
        }
        /// <summary>
        /// buttonDeleteのクリック確認。
        /// </summary>
        /// <param name="sender">イベント発生する要素</param>
        /// <param name="e">イベント状態参照</param>
        private void buttonDelete_Click(object sender, RoutedEventArgs e) {
            //アカウント削除
            DeleteAccount();
        }
        /// <summary>
        /// buttonCancelのクリック確認。
        /// </summary>
        /// <param name="sender">イベント発生する要素</param>
        /// <param name="e">イベント状態参照</param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e) {
            //close
            Close();
        }
        #endregion

        #region private

        //アカウント削除のミストメソッド
        private void DeleteAccount() {
            //ネットワークが接続していない場合の処理
            if (UtilNetwork.IsNetworkConnected() == false) {
                // Without a network the request is never sent, and the window stays open with
                // IsDeleteSucccess unchanged.
                Common.ShowError(Common.GetResource("WD_ERR_05"));
                return;
            }

            // ユーザー情報の取得。
            UserInformation userInformation = this.mController.GetLoginUserInformation();

            //画面の操作の無効
            Dispatcher.Invoke(new Action(() => {
                // Window操作の無効
                this.IsEnabled = false;
                // ProcessingWindowのインスタンス作成
                mProcessingWindow = null;
                // ProcessingWindowのインスタンス化
                mProcessingWindow = new ProcessingWindow();
                // ProcessingWindowの表示
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
            }));

            // ユーザー削除完了処理
            Action<bool, string> handler = null;
            // handler is declared before it is assigned so the lambda can refer to itself and
            // remove itself from OnResponseReceived, which makes it run for one response only. It
            // is added before the request is sent, so it is already in place when the response is
            // raised.
            handler = (result, errorMessage) => {
                // プロセシングウィンドウウ
                if (mProcessingWindow != null) {
                    // Window操作の許可
                    this.IsEnabled = true;
                    // ProcessingWindowのクローズ
                    mProcessingWindow.CloseWindow();
                }

                // ハンドラーのクローズ
                mController.OnResponseReceived -= handler;

                // ユーザー削除の結果処理
                Dispatcher.Invoke(new Action(() => {
                    // 一般失敗
                    if (result == false) {
                        // エラー表示
                        Common.ShowError(errorMessage);
                    }

                    //成功フラグの設定
                    mIsDeleteSucccess = result;
                    // ウィンドウを閉じる。
                    Close();
                }));
            };
            // ユーザー削除完了ハンドラーの追加
            mController.OnResponseReceived += handler;

            // ユーザー削除 要求
            mController.DeleteAccount(userInformation);
        }
        #endregion

        #region delegate
        //不要メソッド
        public void OnMeasureStartSeqFinished(int result, int measureCountdown) {
        }
        //不要メソッド
        public void OnSetCountdown(int countdown) {
        }
        //不要メソッド
        public void ShowResultView(MeasurementData measurementData) {
        }
        //不要メソッド
        public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount) {
        }

        /// <summary>
        /// Empty, because this window does not use past data.
        /// </summary>
        public void OnDataSynchronizationDataReceived(MeasurementData pastData) {
        }

        //不要メソッド
        public void OnDataSynchronizationErrorFinished() {
        }

        //パスワード変更の終了時
        public void OnChangePasswordFinished(bool result, string errorMessage) {
        }

        //ユーザー更新の終了時
        public void OnUpdateUserFinished(bool result, string errorMessage) {
        }

        //パスワード再発行の終了時
        public void OnReissuePasswordFinished(bool result, string errorMessage) {
        }

        // ユーザー削除の終了時
        public void OnDeleteUserFinished(bool result, string apiErrorCode) {
        }

        //Lumitesterとの接続が解除された場合に呼び出し
        public void OnDisconnected() {
        }
        //不要メソッド
        public void DisplayLumitesterError(int errorcode) {
        }
        //不要メソッド
        public void CloseLumitesterError() {
        }
        //不要メソッド
        public void OnMeasureCanceled() {
        }

        /// <summary>
        /// Empty, like the other delegate members; the interface requires it.
        /// </summary>
        public void OnPastDataCountSeqFinished(bool result, int pastDataCount) {
        }
        #endregion
    }
}
