/*
 * Collects the details needed to enable cloud use for the current local user (mail address,
 * company, department, user ID, country or area, industry) and then registers that user with the
 * server. On load, the industry list is fetched on a background task, and the page fills its combo
 * boxes from the controller's completion event before showing the logged-in user's data.
 * Registration runs as a chain of callbacks: first-time registration, then password certification,
 * then a second update send, then logout. Each step is recorded through
 * CloudEnablementPhaseController. If a phase record is left over from an interrupted run, that run
 * is either resumed or deleted on the server before starting again. The shared mUserInfo is filled
 * by the selection handlers and RegisterUser and is replaced by PasswordCertify, and
 * mProcessingWindow is replaced at every step that shows a dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LumitesterSC
{
    /// <summary>
    /// クラウド有効化ページ
    /// </summary>
    public partial class CloudEnablementPage : Page
    {
        /// <summary>
        /// 設定機能コントローラー
        /// </summary>
        private SettingController mSettingController;

        /// <summary>
        /// ユーザー情報コントローラー
        /// </summary>
        private UserInformationController mController;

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
        /// 業界情報リスト
        /// </summary>
        private List<Industry> mIndustryList;

        /// <summary>
        /// The department text that the user ID field last took over
        /// </summary>
        private string mDepartmentShownAsUserID = "";

        /// <summary>
        /// クラウド有効化フェーズコントローラー
        /// </summary>
        private CloudEnablementPhaseController mCloudEnablementPhaseController;

        /// <summary>
        /// 論理削除フラグ オフ
        /// </summary>
        private const int DELETE_CHECK_OFF = 0;

        /// <summary>
        /// 論理削除フラグ オン
        /// </summary>
        private const int DELETE_CHECK_ON = 1;

        /// <summary>
        /// リスト初期値：未選択
        /// </summary>
        private const int LIST_NOT_SELECTED = -1;

        /// <summary>
        /// リスト初期値：1番目が選択済み
        /// </summary>
        private const int LIST_FIRST_SELECTED = 0;

        /// <summary>
        /// 未選択の業界区分の値
        /// </summary>
        private const int INDUSTRY_NOT_SELECTED = 0;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public CloudEnablementPage()
        {
            // InitializeComponent must run first, because the named controls such as comboBoxArea
            // do not exist until it has run.
            this.InitializeComponent();
            // Two separate UserInformationController instances are kept.
            // mUserInformationController carries only the industry-list event, while mController
            // serves user lookups, restore, and the account-delete event, so each subscription
            // stays on its own instance.
            this.mController = new UserInformationController();
            this.mUserInfo = new UserInformation();
            this.mUserInformationController = new UserInformationController();
            this.mIndustryList = new List<Industry>();
            this.mCloudEnablementPhaseController = new CloudEnablementPhaseController();
            this.mSettingController = new SettingController();

            // The area combo stays disabled until SelectCountry sees Japan or ShowUserInformation
            // finds CountryKbn 1.
            this.comboBoxArea.IsEnabled = false;
        }

        /// <summary>
        /// ロード時の処理
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void Page_Loaded(Object sender, RoutedEventArgs e)
        {
            // 業界情報リスト取得・設定
            this.GetIndustryList();
        }

        /// <summary>
        /// 登録ボタンクリック時処理
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void buttonRegister_Click(Object sender, RoutedEventArgs e)
        {
            // Validation runs in stages, and each stage shows WD_ERR_06 plus its own message and
            // returns. Only the first failing stage is reported.
            Boolean isInputError = false;

            // Index -1 means no industry is chosen. Rejecting it here also keeps the index used on
            // mIndustryList in RegisterUser non-negative.
            if (this.comboBoxIndustry.SelectedIndex == LIST_NOT_SELECTED)
            {
                isInputError = true;
            }

            if (isInputError)
            {
                Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_PHT_10"));
                return;
            }

            // Japan needs an area and every other country needs a country. Both values are
            // SelectedIndex + 1, so 0 means nothing is selected; for example, area index 2 is
            // stored as AreaKbn 3.
            if (RegionArea.IsJapan((String)this.comboBoxCountry.SelectedValue))
            {
                if (this.mUserInfo.AreaKbn == 0)
                {
                    isInputError = true;
                }
            }
            else
            {
                if (this.mUserInfo.CountryKbn == 0)
                {
                    isInputError = true;
                }
            }

            if (isInputError)
            {
                Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_ERR_09"));
                return;
            }

            // All four text checks run before the flag is tested, so one message covers any mix of
            // failures.
            if (!UtilAppTextField.CheckMailAddress(this.textBoxMailAddress.Text))
            {
                isInputError = true;
            }
            if (!UtilAppTextField.CheckCompany(this.textBoxCompany.Text))
            {
                isInputError = true;
            }
            if (!UtilAppTextField.CheckDepartment(this.textBoxDepartment.Text))
            {
                isInputError = true;
            }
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

            List<Measurer> measurer = measurerController.GetMeasurer();

            // Entry 0 is skipped as the guest user and entries with a non-zero DeleteFlag are
            // ignored. The name comparison is ordinal and case-sensitive.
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

            // ネットワーク接続確認
            if (!UtilNetwork.IsNetworkConnected())
            {
                // ネットワークに接続されていない場合はメッセージを表示
                Common.ShowError(Common.GetResource("WD_ERR_05"));
                return;
            }

            // RegisterUser is also re-entered from IncompleteCloudEnablement after a stale server
            // user is deleted. The checks above do not run on that path.
            RegisterUser();
        }

        /// <summary>
        /// ユーザー登録開始
        /// </summary>
        private void RegisterUser()
        {
            // The form values are copied before the phase record is read, so the resume path in
            // CompleteCloudEnablement already holds them. CountryKbn and AreaKbn were set earlier
            // by the selection handlers.
            this.mUserInfo.MailAddress = this.textBoxMailAddress.Text;
            this.mUserInfo.Company = this.textBoxCompany.Text;
            this.mUserInfo.Department = this.textBoxDepartment.Text;
            this.mUserInfo.UserID = this.textBoxUserID.Text;
            this.mUserInfo.MeasurerKbn = 0;
            this.mUserInfo.UpdateDate = UtilDate.GetGregorianUtcNowString();
            this.mUserInfo.DeleteFlag = DELETE_CHECK_OFF;
            // The list index equals the combo index because both are filled in the same order from
            // one industryList in GetIndustryList.
            this.mUserInfo.IndustryKbn = this.mIndustryList[this.comboBoxIndustry.SelectedIndex].IndustryKbn;
            this.mUserInfo.AdminIcon = "ic_not_selected_measurer.png";
            this.mUserInfo.CloudEnabledFlg = 1;

            UserInformationController userInformationController = new UserInformationController();
            SettingController settingController = new SettingController();

            // A null result means no earlier enablement was interrupted, and only then is a fresh
            // registration started.
            CloudEnablementPhaseData phaseData = this.mCloudEnablementPhaseController.LoadCloudEnablementPhase();

            // 操作を無効化
            Common.SetPageEnable(this, false);

            if (phaseData == null)
            {
                //// ユーザー情報テーブルのゲストユーザー上書き
                userInformationController.UpdateLocalDBUserInformation(this.mUserInfo);

                // 測定者情報テーブルの作成
                SavedMeasurer measurerInfo = new SavedMeasurer();
                // The new measurer row takes the user ID as its name and is attached to the guest
                // user sequence.
                SavedMeasurerController measurerController = new SavedMeasurerController();
                measurerInfo.MeasurerName = this.mUserInfo.UserID;
                measurerInfo.UserSeq = Common.GUEST_USER;
                measurerController.SaveMeasurer(measurerInfo);

                //// 測定者一覧テーブルに作成した測定者情報を格納
                // 測定者一覧の更新
                MainPage mainPage = Common.FindAncestor<MainPage>(this);
                // The measurer list is refreshed only when a MainPage ancestor exists. A failure
                // there is logged and does not stop registration.
                if (mainPage != null)
                {
                    try
                    {
                        mainPage.UpdateMeasurerList();
                    }
                    catch (Exception exception)
                    {
                        Common.Log(exception.ToString());
                    }
                }

                // 処理中ダイアログ（ユーザー情報登録）を表示
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // 操作を無効化
                    Common.SetPageEnable(this, false);

                    // A new processing window is created for this step, and its reference is
                    // handed to ExecuteRegisterUser below.
                    this.mProcessingWindow = null;
                    this.mProcessingWindow = new ProcessingWindow();
                    this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_07"));
                }));

                // The success callback stores the server's UserSeq, records the registered phase,
                // and then asks for the password. If certification passes, it records the
                // certified phase and makes the second send. If not, it only re-enables the page.
                // The error callback shows the message and re-enables the page.
                this.mCloudEnablementPhaseController.ExecuteRegisterUser(this.mUserInfo,
                    this.mProcessingWindow,
                    (UserInformation userInformation) =>
                {
                    // 正常完了
                    Common.ShowInformation(Common.GetResource("WD_INFO_06"), "");
                    // The server-assigned UserSeq must be stored before the registered phase is
                    // written, because that record (mail plus seq) is what a later run resumes
                    // from.
                    this.mUserInfo.UserSeq = userInformation.UserSeq;

                    this.mCloudEnablementPhaseController.UpdateToRegisteredPhase(this.mUserInfo.MailAddress,
                        this.mUserInfo.UserSeq);

                    // PasswordCertify replaces mUserInfo with the dialog's copy, so the Password
                    // passed on the next line comes from the dialog.
                    if (this.PasswordCertify() == true)
                    {
                        this.mCloudEnablementPhaseController.UpdateToCertifiedPhase(this.mUserInfo.MailAddress,
                            this.mUserInfo.UserSeq,
                            this.mUserInfo.Password);
                        this.mCloudEnablementPhaseController.UpdateUserSeq(this.mUserInfo);

                        // ユーザー情報API送信
                        RequestApiUpdateUser();
                    }
                    else
                    {
                        // The registered phase record is left in place here, unless the dialog's
                        // close action already cleaned it up.
                        Common.SetPageEnable(this, true);
                    }
                }, (String errorMessage) =>
                {
                    // 異常終了
                    Common.ShowError(errorMessage);

                    // 操作を有効化
                    Common.SetPageEnable(this, true);

                });
            }
            else
            {
                // A record already exists, so it must be resumed or removed before this
                // registration can continue.
                this.IncompleteCloudEnablement(phaseData);
            }
        }

        /// <summary>
        /// 中途状態のクラウド有効化に対し、判定を行う
        /// </summary>
        /// <param name="phaseData">クラウド有効化フェーズ記録情報</param>
        private void IncompleteCloudEnablement(CloudEnablementPhaseData phaseData)
        {
            // If the mail address matches, the stored UserSeq is reused and server registration is
            // skipped. If it differs, the earlier server user is deleted using the stored seq and
            // password, and registration starts over.
            if (string.Equals(phaseData.MailAddress, this.textBoxMailAddress.Text))
            {
                this.CompleteCloudEnablement(phaseData.UserSeq);
                return;
            }

            // On a successful delete, the phase file is deleted before this callback runs. If the
            // delete fails, an error is shown and RegisterUser is not called again.
            this.RequestApiDeleteUser(phaseData, () =>
            {
                this.RegisterUser();
            });
        }

        /// <summary>
        /// 中途状態のクラウド有効化を再開し、完了させる
        /// </summary>
        /// <param name="userSeq">ユーザー識別番号</param>
        private void CompleteCloudEnablement(int userSeq)
        {
            CloudEnablementPhaseData phaseData = this.mCloudEnablementPhaseController.LoadCloudEnablementPhase();
            // The server is not asked to register again, so the seq from the phase record stands
            // in for the one the success callback would have given.
            this.mUserInfo.UserSeq = userSeq;

            if (this.PasswordCertify() == true)
            {
                this.mCloudEnablementPhaseController.UpdateToCertifiedPhase(this.mUserInfo.MailAddress,
                    this.mUserInfo.UserSeq,
                    this.mUserInfo.Password);
                this.mCloudEnablementPhaseController.UpdateUserSeq(this.mUserInfo);

                RequestApiUpdateUser();
            }
            else
            {
                // The page is re-enabled so the user can retry. The phase record is not advanced.
                Common.SetPageEnable(this, true);
            }
        }

        /// <summary>
        /// ユーザー情報の二次送信を依頼する
        /// </summary>
        private void RequestApiUpdateUser()
        {
            // 処理中ダイアログ（本登録ユーザー情報更新）を表示
            this.Dispatcher.Invoke(new Action(() =>
            {
                // 操作を無効化
                Common.SetPageEnable(this, false);

                // A fresh processing window is created for the update step and passed to
                // ExecuteUserInfoUpdate.
                this.mProcessingWindow = null;
                this.mProcessingWindow = new ProcessingWindow();
                this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_08"));
            }));

            // ユーザー利用状態を有効状態（値0）に変更する
            this.mUserInfo.CloudStatus = 0;

            // On success, the completed phase is written and the user is logged out. On failure,
            // local data for the seq is restored from its temporary copy, the database is switched
            // back to the guest user, and the phase stays at certified.
            this.mCloudEnablementPhaseController.ExecuteUserInfoUpdate(this.mUserInfo,
                this.mProcessingWindow,
                () =>
            {
                // 操作を有効化
                Common.SetPageEnable(this, true);

                this.mCloudEnablementPhaseController.UpdateToCompletedPhase(this.mUserInfo.MailAddress,
                    this.mUserInfo.UserSeq,
                    this.mUserInfo.Password);
                // Logout is called last, because it disposes the main page and navigates away from
                // this one.
                this.logout();
            },
            (String errorMessage) =>
            {
                this.mController.RestoreFromTmp(this.mUserInfo.UserSeq);

                Database.ChangeUser(Common.GUEST_USER);

                // 操作を有効化
                Common.SetPageEnable(this, true);

                // 異常終了
                Common.ShowError(errorMessage);
            });
        }

        /// <summary>
        /// ログアウトする
        /// </summary>
        private void logout()
        {
            // ログアウト
            //// 情報ダイアログ（X041）を表示する
            Common.ShowInformation(Common.GetResource("WD_INFO_14"), "");
            // The shared main page's USB timer is stopped and the page is disposed before the
            // login state is cleared.
            MainPage mainPage = MainPage.SharedManager();

            mainPage.StopUsbConnetTimer();
            mainPage.Dispose();

            // ログイン状態を解除する
            this.mSettingController.Logout();

            // フレームからスタックされたページを全て削除
            if (Window.GetWindow(this) is Window mainWindow
                && mainWindow.FindName("MainFrame") is Frame mainFrame)
            {
                // The back stack is emptied so the user cannot navigate back into the logged-out
                // session. This only happens when the window and its MainFrame are found.
                Common.RemoveAllBackStack(mainFrame.NavigationService);

                // ログインページに遷移する
                mainFrame.Navigate(new LoginPage());
            }
        }

        /// <summary>
        /// ログイン中のユーザー情報の表示
        /// </summary>
        private void ShowUserInformation()
        {
            // The page's user info is replaced by the logged-in user's data. Setting the combo
            // indexes below fires the selection handlers, which write CountryKbn and AreaKbn back
            // as index + 1.
            this.mUserInfo = this.mController.GetLoginUserInformation();

            this.textBoxMailAddress.Text = this.mUserInfo.MailAddress;
            this.textBoxCompany.Text = this.mUserInfo.Company;
            this.textBoxDepartment.Text = this.mUserInfo.Department;
            // Department is set just before this line and may have copied itself into the user ID
            // (see textBoxDepartment_TextChanged). This assignment then puts the stored ID in
            // place.
            this.textBoxUserID.Text = this.mUserInfo.UserID;

            // CountryKbn 1 maps to index 0, and CountryKbn 0 maps to -1 (no selection).
            this.comboBoxCountry.SelectedIndex = this.mUserInfo.CountryKbn - 1;
            // This checks the combo's current index, not IndustryKbn. If the combo sits on its
            // first entry, it is cleared. Otherwise, the entry whose IndustryKbn matches is
            // selected by its display text, and the selection is left unchanged when none matches.
            if (this.comboBoxIndustry.SelectedIndex == INDUSTRY_NOT_SELECTED)
            {
                this.comboBoxIndustry.SelectedIndex = LIST_NOT_SELECTED;
            }
            else
            {
                Industry find = this.mIndustryList.Find(x => x.IndustryKbn == this.mUserInfo.IndustryKbn);
                if (find != null)
                {
                    this.comboBoxIndustry.SelectedItem = find.IndustryType;
                }
            }

            // With CountryKbn 1, the area combo is enabled and AreaKbn is mapped to its index; for
            // example, AreaKbn 3 becomes index 2 and AreaKbn 0 becomes -1.
            if (this.mUserInfo.CountryKbn == 1)
            {
                this.comboBoxArea.IsEnabled = true;
                this.comboBoxArea.SelectedIndex = this.mUserInfo.AreaKbn - 1;
            }
        }

        /// <summary>
        /// 地域情報の国・地域コンボボックスのアイテム選択時処理
        /// </summary>
        private void SelectCountry()
        {
            // A cleared combo (index -1) stores 0, which buttonRegister_Click treats as not
            // selected.
            this.mUserInfo.CountryKbn = this.comboBoxCountry.SelectedIndex + 1;

            if (RegionArea.IsJapan((String)this.comboBoxCountry.SelectedValue))
            {
                this.comboBoxArea.IsEnabled = true;

                // For Japan, the area combo is enabled and its item source is set again from the
                // area list.
                List<String> areaList = RegionArea.GetAreaList();
                this.comboBoxArea.ItemsSource = areaList;
            }
            else
            {
                // Outside Japan, the area value is reset to 0 first. Setting the index to -1 then
                // fires SelectArea, which also writes 0.
                this.mUserInfo.AreaKbn = 0;
                this.comboBoxArea.SelectedIndex = -1;
                this.comboBoxArea.IsEnabled = false;
            }
        }

        /// <summary>
        /// 地域情報の地方コンボボックスのアイテム選択時処理
        /// </summary>
        private void SelectArea()
        {
            // Index -1 stores 0 (unselected), and index 0 stores 1.
            this.mUserInfo.AreaKbn = this.comboBoxArea.SelectedIndex + 1;
        }

        /// <summary>
        /// 業界情報リスト取得・設定
        /// </summary>
        private void GetIndustryList()
        {
            // 処理中ダイアログ（業界情報取得中）を表示
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The page stays disabled until the industry response closes this window.
                Common.SetPageEnable(this, false);

                this.mProcessingWindow = null;
                this.mProcessingWindow = new ProcessingWindow();
                this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_02"));
            }));

            // The handler is declared as null first so the lambda can refer to itself when it
            // unsubscribes.
            Action<bool, String, List<Industry>> OnFinished = null;

            // The handler can run off the UI thread, because the request is started with Task.Run,
            // so all control access is marshalled through Dispatcher.Invoke.
            OnFinished = (result, errorMessage, industryList) =>
            {
                // 通信がタイムアウトしたさいに二重登録しないよう、
                // イベントから削除
                this.mUserInformationController.OnGetIndustryFinished -= OnFinished;

                this.Dispatcher.Invoke(new Action(() =>
                {
                    // 処理中ダイアログを閉じる
                    if (this.mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        this.mProcessingWindow.CloseWindow();
                    }

                    // 失敗時
                    if (!result)
                    {
                        // On failure, the combos are left empty and the settings menu selection is
                        // cleared through the parent SettingPage, when there is one.
                        Common.ShowError(errorMessage);

                        SettingPage settingPage = Common.FindAncestor<SettingPage>(this);
                        if (settingPage != null)
                        {
                            // システム設定メニューの選択
                            settingPage.listViewSetting.SelectedIndex = -1;
                        }

                        return;
                    }

                    // 国リスト
                    var regionList = RegionArea.GetRegionList();

                    // 国項目リストの設定
                    this.comboBoxCountry.ItemsSource = regionList;

                    // 地方リスト
                    var areaList = RegionArea.GetAreaList();

                    // 地方項目リストの設定
                    this.comboBoxArea.ItemsSource = areaList;

                    // 業界情報リストの設定
                    this.mIndustryList = industryList;

                    // 業界項目リストの設定
                    foreach (Industry industry in industryList)
                    {
                        // mIndustryList is assigned before this loop, and ShowUserInformation runs
                        // only after it, because selecting the industry needs both the list and
                        // the combo items.
                        this.comboBoxIndustry.Items.Add(industry.IndustryType);
                    }

                    // ユーザー情報の表示
                    this.ShowUserInformation();
                }));
            };

            // 業界情報取得API処理からの応答イベントを登録
            this.mUserInformationController.OnGetIndustryFinished += OnFinished;

            // 業界情報取得API処理送信タスクの開始
            Task.Run(() =>
            {
                // The request runs on a thread-pool task. Its result arrives only through
                // OnGetIndustryFinished.
                this.mUserInformationController.GetIndusrtyList();
            });
        }

        /// <summary>
        /// パスワード認証
        /// </summary>
        /// <returns>認証の結果</returns>
        private Boolean PasswordCertify()
        {
            PasswordCertifyCloudEnablementWindow window = new PasswordCertifyCloudEnablementWindow();
            window.UserInfo = this.mUserInfo;

            // 閉じるボタンの処理内容
            window.CloseAction = () =>
            {
                // Closing the dialog instead of certifying removes the partial enablement through
                // CleanupCloudEnablement before the window closes.
                Common.ShowInformation(Common.GetResource("WD_CHK_31"), "");

                // クラウド有効化のクリーンアップ
                this.CleanupCloudEnablement();

                window.Close();
            };

            // ShowDialog blocks until the dialog closes, so the password and result read
            // afterwards are final. An exception from the dialog is only logged.
            try
            {
                // クラウド有効化パスワード認証ダイアログを表示
                window.ShowDialog();

                // 本登録済みユーザー情報を更新
                this.mUserInfo.Password = window.UserInfo.Password;
            }
            catch (Exception exception)
            {
                Common.Log(exception.ToString());
            }
            // The dialog's user info becomes the page's state whether or not the dialog threw.
            this.mUserInfo = window.UserInfo;

            // The return value is taken from the dialog's IsCertifySuccess.
            return window.IsCertifySuccess;
        }

        /// <summary>
        /// クラウド有効化記録情報の削除
        /// </summary>
        private void CleanupCloudEnablement()
        {
            CloudEnablementPhaseData phaseData = this.mCloudEnablementPhaseController.LoadCloudEnablementPhase();

            // With no password recorded, only the local phase file is removed. With a password,
            // the server user is deleted as well, and the phase file is removed only after that
            // delete succeeds.
            if (string.IsNullOrEmpty(phaseData.Password))
            {
                // AppData配下のファイル削除
                this.mCloudEnablementPhaseController.DeleteCloudEnablementPhaseFile();
            }
            else
            {
                this.RequestApiDeleteUser(phaseData);
            }
        }

        /// <summary>
        /// 作業完了前のユーザーを削除する
        /// </summary>
        /// <param name="phaseData">クラウド有効化フェーズ記録情報</param>
        /// <param name="onPostEvent">API完了時処理</param>
        private void RequestApiDeleteUser(CloudEnablementPhaseData phaseData, Action onPostEvent = null)
        {
            // 処理中ダイアログ（ユーザー削除）を表示
            this.Dispatcher.Invoke(new Action(() =>
            {
                // 操作を無効化
                Common.SetPageEnable(this, false);

                this.mProcessingWindow = null;
                this.mProcessingWindow = new ProcessingWindow();
                this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_07"));
            }));

            // The delete request starts from the guest user's data and overrides the target seq,
            // its password, and the delete flag.
            UserInformation userInfo = this.mController.GetGuestUserInformation();
            userInfo.UserSeq = phaseData.UserSeq; // 削除対象ユーザー
            userInfo.Password = phaseData.Password;
            userInfo.DeleteFlag = DELETE_CHECK_ON;
            // 管理者アイコンのファイル名はデフォルトを使用（API使用のため格納テーブルとは異なる）
            userInfo.AdminIcon = "ic_not_selected_measurer.png";

            // 【UIスレッド】アカウント削除API発行
            this.Dispatcher.BeginInvoke((Delegate)new Action(() =>
            {
                // 【UIスレッド】アカウント削除API処理からの応答イベントを登録
                Action<Boolean, String> onHandlerReceived = null;
                // BeginInvoke queues the subscription and the call on the UI thread. The handler
                // unsubscribes itself first, so a late or repeated response does not run it twice.
                onHandlerReceived = (handlerResult, handlerMessage) =>
                {
                    // 通信がタイムアウトしたさいに二重登録しないよう、
                    // イベントから削除
                    this.mController.OnResponseReceived -= onHandlerReceived;

                    // 処理中ダイアログを閉じる
                    if (this.mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        this.mProcessingWindow.CloseWindow();
                    }

                    // On success, the temporary folder for the seq and the phase file are removed
                    // and the database returns to the guest user, all before onPostEvent runs. On
                    // failure, the error is shown, onPostEvent is skipped, and the phase file is
                    // kept.
                    if (handlerResult)
                    {
                        this.mController.DeleteTmpFolder(phaseData.UserSeq);

                        // AppData配下のファイル削除
                        this.mCloudEnablementPhaseController.DeleteCloudEnablementPhaseFile();

                        Database.ChangeUser(Common.GUEST_USER);

                        // API完了時処理が登録されていれば実行
                        onPostEvent?.Invoke();
                    }
                    else
                    {
                        Common.ShowError(handlerMessage);
                    }
                };

                this.mController.OnResponseReceived += onHandlerReceived;

                this.mController.DeleteAccountCloudEnable(userInfo);
            }));
        }

        /// <summary>
        /// 国・地域入力コンボボックスの選択変更時処理
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void comboBoxCountry_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SelectCountry();
        }

        /// <summary>
        /// 地方入力コンボボックスのアイテム選択時処理
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void comboBoxArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SelectArea();
        }

        /// <summary>
        /// 国・地域入力コンボボックスのキー押下時処理
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void comboBoxCountry_KeyUp(object sender, KeyEventArgs e)
        {
            // A Backspace key-up on the country combo is marked handled so it does not route any
            // further.
            if (e.Key == Key.Back)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 部署入力テキストボックスの変更時処理
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void textBoxDepartment_TextChanged(Object sender, TextChangedEventArgs e)
        {
            // The user ID field follows the department until the user types an ID of their own.
            if (this.textBoxUserID.Text == this.mDepartmentShownAsUserID)
            {
                // The user ID mirrors the department only while it still equals the last mirrored
                // text. For example, starting from "" and typing "S" and then "Sa" makes the ID
                // "S" and then "Sa". Once the ID is edited to "X", it no longer matches and stops
                // following.
                this.textBoxUserID.Text = this.textBoxDepartment.Text;
            }
            // The tracked value is updated on every change, so the next comparison is made against
            // the current department text.
            this.mDepartmentShownAsUserID = this.textBoxDepartment.Text;
        }
    }
}
