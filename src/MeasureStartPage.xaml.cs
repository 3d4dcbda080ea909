/*
 * Starts a measurement when the page loads, and reacts to callbacks from the SettingController,
 * registering itself as that controller's delegate. Page_Loaded builds a MeasuringPage for the
 * point and checks that the device is connected. If it is not, it shows an error and closes the
 * window; otherwise it requests the start, passing IsReMeasure. Most callbacks run their work on
 * the UI thread through Dispatcher.Invoke. A finished start sequence moves the enclosing
 * MeasurementWindow to the measuring step or closes it, and countdowns update the measuring page's
 * label. Cancel, disconnect and device errors open or close the ErrorWindow kept in a field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LumitesterSC
{
    /// <summary>
    /// MeasureStartPage.xaml の相互作用ロジック
    /// </summary>
    public partial class MeasureStartPage : Page, SettingController.SettingControllerDelegate
    {
        private SettingController mSettingController;
        private MeasuringPage mMeasuringPage;
        private ErrorWindow mErrorWindow;
        /// <summary>
        /// Page_Loaded copies this into the new MeasuringPage, so it must be set before the page
        /// loads.
        /// </summary>
        private MeasurementPoint mPoint;
        /// <summary>
        /// Passed to ReqMeasureStart in Page_Loaded, so like Point it has to be set before loading.
        /// </summary>
        private bool mIsReMeasure = false; // 再測定フラグ

        /// <summary>
        /// 測定ポイントのセッター/ゲッター
        /// </summary>
        public MeasurementPoint Point
        {
            get { return mPoint; }
            set { mPoint = value; }
        }

        /// <summary>
        /// 再測定かどうか
        /// </summary>
        public bool IsReMeasure
        {
            get { return mIsReMeasure; }
            set { mIsReMeasure = value; }
        }

        public MeasureStartPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ページに移動時に処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // 測定中ページのインスタンスを作成
            mMeasuringPage = new MeasuringPage();
            // 測定ポイントを設定
            mMeasuringPage.Point = mPoint;

            // ResetDelegate is called here and again after the connection check, and only then is
            // this page set as the delegate.
            mSettingController = SettingController.SharedManager();
            // DELEGATEをリセット
            mSettingController.ResetDelegate();

            // 本体が接続されているかをチェック
            if (!(mSettingController.IsDeviceConnecting()))
            {
                // On the no-device path the method returns before assigning mDelegate or calling
                // ReqMeasureStart, so no measurement is requested.
                Common.ShowError(Common.GetResource("WD_ERR_04", null), null);
                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    window.Close();
                }
                return;
            }

            // DELEGATEをRESET
            mSettingController.ResetDelegate();
            // DELEGATEを定義
            mSettingController.mDelegate = this;

            // 測定開始
            mSettingController.ReqMeasureStart(mIsReMeasure);
        }

        /// <summary>
        /// 接続済みエラー表示を消す
        /// </summary>
        public void CloseLumitesterError()
        {
            // Dispatcher.Invoke runs the body on the UI thread, so this can be called from a
            // non-UI thread.
            this.Dispatcher.Invoke(() => {
                // エラー表示があれば閉じる
                if (mErrorWindow != null)
                {
                    mErrorWindow.Close();
                    mErrorWindow = null;
                }
            });
        }

        /// <summary>
        /// 接続済みエラー処理
        /// </summary>
        /// <param name="errorcode">エラーコード</param>
        public void DisplayLumitesterError(int errorcode)
        {
            this.Dispatcher.Invoke(() => {
                // The field is replaced before IsErrorDisplay is checked, so it holds this new
                // instance even when the method returns without showing it.
                mErrorWindow = new ErrorWindow();

                // すでにエラー画面が出ている場合は、何もせず戻る
                if (!mErrorWindow.IsErrorDisplay(errorcode))
                {
                    return;
                }

                // After the window is shown the delegate is reset, so this page stops receiving
                // controller callbacks once an error is displayed.
                Window thisPage = Window.GetWindow(this);
                // エラー画面に表示する情報を取得する
                mErrorWindow.initLumitesterErrView(errorcode, thisPage);

                // エラー画面を表示する
                mErrorWindow.ShowWindow();

                // DELEGATEをリセット
                mSettingController.ResetDelegate();
            });
        }
        /// <summary>
        /// This and the other empty members below exist to satisfy SettingControllerDelegate, and
        /// this page takes no action on those callbacks.
        /// </summary>
        public void OnChangePasswordFinished(bool result, string errorMessage)
        {
        }
        public void OnDataSynchronizationDataReceived(MeasurementData pastData)
        {
        }

        public void OnDataSynchronizationErrorFinished()
        {
        }

        public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount)
        {
        }

        public void OnDeleteUserFinished(bool result, string apiErrorCode)
        {
        }

        /// <summary>
        /// 切断された場合
        /// </summary>
        public void OnDisconnected()
        {
            // lumitesterエラー情報を閉じる
            if (mErrorWindow != null)
            {
                // Unlike the other handlers, this one runs without Dispatcher.Invoke and leaves
                // mErrorWindow set after closing it.
                mErrorWindow.Close();
            }
            MeasurementWindow window = Common.FindAncestor<MeasurementWindow>(this);
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// 測定中止命令
        /// </summary>
        public void OnMeasureCanceled()
        {
            this.Dispatcher.Invoke(() => {
                // エラー表示があれば閉じる
                Common.ShowInformation(Common.GetResource("WD_NOTIFY_04", null), "");
                if (mErrorWindow != null)
                {
                    mErrorWindow.Close();
                    mErrorWindow = null;
                }

                MeasurementWindow window = Common.FindAncestor<MeasurementWindow>(this);
                if (window != null)
                {
                    window.Close();
                }
            });
        }

        /// <summary>
        /// 測定シーケンスの終了通知
        /// </summary>
        /// <param name="result">0：成功、その他はエラー　</param>
        public void OnMeasureStartSeqFinished(int result, int measureCountdown)
        {
            // Example: result 0 moves the window to MeasurementStep.MEASURING, while any other
            // value, such as 3, only closes the window. measureCountdown is not used here.
            if (result== 0)
            {
                //測定中画面へ移動
                this.Dispatcher.Invoke(() => {
                    MeasurementWindow window = Common.FindAncestor<MeasurementWindow>(this);
                    if (window != null)
                    {
                        window.OnNavigateToNextPage((int)MeasurementWindow.MeasurementStep.MEASURING);
                    }
                });
            }
            // 失敗した場合(エラー)はDisplayLumitesterError()関数にてエラーページを表示
            else
            {
                //画面を閉じる
                this.Dispatcher.Invoke(() => {
                    MeasurementWindow window = Common.FindAncestor<MeasurementWindow>(this);
                    if (window != null)
                    {
                        window.Close();
                    }
                });
            }
        }

        public void OnReissuePasswordFinished(bool result, string errorMessage)
        {
        }

        /// <summary>
        /// カウントダウン通知
        /// </summary>
        /// <param name="countdown"></param>
        public void OnSetCountdown(int countdown)
        {
            //countdown値をMeasuringPageのLabelコントロールに反映
            this.Dispatcher.Invoke(() => {
                if (mMeasuringPage != null)
                {
                    // mMeasuringPage is created in Page_Loaded, so a countdown arriving before
                    // that is dropped.
                    mMeasuringPage.labelCountDown.Content = countdown;
                }
            });
        }
        public void OnUpdateUserFinished(bool result, string errorMessage)
        {
        }

        public void ShowResultView(MeasurementData measurementData)
        {
        }

        public void OnPastDataCountSeqFinished(bool result, int pastDataCount)
        {
        }
    }
}
