/*
 * Collects a user's mail address, company, department, user ID, country or area and industry, and
 * either registers a new user or updates the one who is logged in. On load, the industry list is
 * fetched in the background, and its completion handler fills the combo boxes, creates mUser and
 * picks the page's mode: new registration, or update with the logged-in user's data shown. A
 * register click checks the form in groups, stopping at the first group that fails, then checks
 * the network and goes to UpdateUser, the password dialog or RegisterUser. Controller calls report
 * back through events; each handler removes itself, switches to the UI thread and closes the
 * processing window. After registration succeeds, a successful password certification asks the
 * enclosing NewRegisterPage to move on. mUser is shared by every handler and must be assigned by
 * the industry handler before a selection change or a click reads it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace LumitesterSC
{
    /// <summary>
    /// RegisterUserPage.xaml の相互作用ロジック
    /// </summary>
    public partial class RegisterUserPage : Page
    {
        /// <summary>
        /// 半角チェック用
        /// </summary>
        private Regex mHankaku = new Regex("[ -~]+");

        /// <summary>ユーザ情報</summary>
        private UserInformation mUser;

        /// <summary>ユーザ情報のコントローラ</summary>
        private UserInformationController mController;

        /// <summary>アカウント情報のコントローラ</summary>
        private AccountController mAccountController;

        /// <summary>設定画面のコントローラ</summary>
        private SettingController mSettingController;

        /// <summary>処理中ウィンドウ</summary>
        private ProcessingWindow mProcessingWindow;

        /// <summary>IDが変更できるかどうかを表すフラグ true:変更可能</summary>
        private bool mIsUpdate;

        /// <summary>パスワードが認証されているかどうかを表すフラグ true:認証成功</summary>
        private bool mIsCertifySuccess;

        /// <summary>業種リスト</summary>
        private List<Industry> mIndustryList;

        /// <summary>The department text that the user ID field last took over</summary>
        private string mDepartmentShownAsUserID = "";

        /// <summary>業種未選択のインデックス番号</summary>
        private const int INDUSTRY_NOT_SELECTED = 0;

        /// <summary>削除フラグ 未削除の場合</summary>
        private const int DELETE_CHECK_OFF = 0;

        /// <summary>削除フラグ 削除済みの場合</summary>
        private const int DELETE_CHECK_ON = 1;

        /// <summary>リスト未選択のインデックス番号</summary>
        private const int LIST_NOT_SELECTED = -1;

        /// <summary>ListViewの戻る時の遷移先インデックス番号</summary>
        private const int LIST_FIRST_SELECTED = 0;

        /// <summary>ログインページから遷移したかどうか</summary>
        private bool mIsNavigatedLoginPage;

        /// <summary>ページ読み込み時に処理するメソッド</summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The industry fetch also creates mUser and decides between new and update mode, so
            // the rest of the page depends on its handler having run.
            GetIndustryList();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isNavigatedLoginPage">ログイン画面から遷移した場合はtrue 
        /// それ以外はfalse</param>
        public RegisterUserPage(bool isNavigatedLoginPage)
        {
            InitializeComponent();
            mController = new UserInformationController();
            mAccountController = new AccountController();
            mSettingController = new SettingController();
            mIndustryList = new List<Industry>();
            mIsNavigatedLoginPage = isNavigatedLoginPage;
            // Register stays disabled until consent is given through the checkbox or the policy
            // window, and the area combo stays disabled until Japan is chosen or an existing user
            // in country 1 is shown.
            buttonRegister.IsEnabled = false;
            comboBoxArea.IsEnabled = false;
        }

        /// <summary>Opened by URI from the settings, not from the login page.</summary>
        public RegisterUserPage() : this(false)
        {
        }

        /// <summary>同意のチェックボックスをクリック時に実行する処理</summary>
        private void checkBoxUserPolicy_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so comparing it with true treats both unchecked and null as no
            // consent.
            if (checkBoxUserPolicy.IsChecked == true)
            {
                buttonRegister.IsEnabled = true;
            }
            else
            {
                buttonRegister.IsEnabled = false;
            }
        }

        /// <summary>登録ボタンをクリック時に実行する処理</summary>
        private void buttonRegister_Click(object sender, RoutedEventArgs e)
        {
            // One flag is reused across several groups of checks; each group that fails shows
            // WD_ERR_06 plus its own message and returns, so only the first failing group is
            // reported.
            bool isError = false;

            //業種の未選択チェック
            if (comboBoxIndustry.SelectedIndex == LIST_NOT_SELECTED)
            {
                isError = true;
            }

            if (isError)
            {
                Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine +
                    Common.GetResource("WD_PHT_10"));
                return;
            }

            //国/地域、都道府県のいずれかが選択されていない場合はエラーメッセージを表示する
            if (RegionArea.IsJapan((string)comboBoxCountry.SelectedValue))
            {
                // AreaKbn and CountryKbn are stored as SelectedIndex + 1, so 0 means nothing
                // chosen; for example, Japan with no prefecture picked leaves AreaKbn at 0 and
                // fails here.
                if (mUser.AreaKbn == 0)
                {
                    isError = true;
                }
            }
            else
            {
                if (mUser.CountryKbn == 0)
                {
                    isError = true;
                }
            }

            if (isError)
            {
                Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_ERR_09"));
                return;
            }

            //メールアドレスのチェック
            if (!UtilAppTextField.CheckMailAddress(textBoxMailAddress.Text))
            {
                // The field checks and the industry check all set the same flag, so any of them
                // produces the single combined message WD_ERR_08.
                isError = true;
            }

            //会社名のチェック
            if (!UtilAppTextField.CheckCompany(textBoxCompany.Text))
            {
                isError = true;
            }

            //部署のチェック
            if (!UtilAppTextField.CheckDepartment(textBoxDepartment.Text))
            {
                isError = true;
            }

            //ユーザIDのチェック
            if (!UtilAppTextField.CheckUserID(textBoxUserID.Text))
            {
                isError = true;
            }

            //業種選択のチェック
            if (comboBoxIndustry.SelectedIndex == -1)
            {
                isError = true;
            }

            if (isError)
            {
                Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_ERR_08"));
                return;
            }

            //指定のユーザIDの存在チェック
            if (mIsUpdate)
            {
                MeasurerController measurerController = new MeasurerController();
                List<Measurer> measurerList = measurerController.GetMeasurer();
                for (int i = 0; i < measurerList.Count; i++)
                {
                    // Only in update mode, entry 0 of the measurer list is skipped and entries
                    // with DeleteFlag 1 are ignored; any other measurer whose name equals the
                    // typed user ID blocks the save with WD_ERR_16.
                    if (i != 0 && measurerList[i].DeleteFlag == DELETE_CHECK_OFF &&
                        textBoxUserID.Text.Equals(measurerList[i].MeasurerName))
                    {
                        isError = true;
                        break;
                    }
                }
            }

            if (isError)
            {
                Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_ERR_16"));
                return;
            }

            //ネットワークポートの接続チェック
            bool isConnect = UtilNetwork.IsNetworkConnected();
            // Connectivity is checked only after every local check has passed, so form errors are
            // shown first even when offline.
            if (!isConnect)
            {
                Common.ShowError(Common.GetResource("WD_ERR_05"));
                return;
            }

            if (mIsUpdate)
            {
                UpdateUser();
            }
            else
            {
                // In new-user mode the button text becomes WD_BTN_20 only after RegisterUser
                // succeeds, so this comparison separates a repeat click from the first
                // registration.
                if (buttonRegister.Content.Equals(Common.GetResource("WD_BTN_20")))
                {
                    // A non-empty Password means the dialog already stored one in mUser, so the
                    // click becomes an update; an empty one means the user was registered but
                    // certification did not succeed, so the dialog is offered again.
                    bool isRegistered = !mUser.Password.Equals("");
                    if (isRegistered)
                    {
                        UpdateUser();
                    }
                    else
                    {
                        //パスワード登録認証
                        mIsCertifySuccess = PasswordCertify();
                        //認証成功時に次のページに遷移
                        if (mIsCertifySuccess)
                        {
                            NavigateToBusinessType();
                        }
                        else
                        {
                            // The inputs were locked after registration, so they are unlocked
                            // again here to let the user retry.
                            IsEnableUserInfoInput(true);
                            IsEnabled = true;
                        }
                    }
                }
                else
                {
                    // First press in new-user mode: the user does not exist yet on the server.
                    RegisterUser();
                }
            }
        }

        /// <summary>ご利用規約を押下時に実行する処理</summary>
        private void buttonUserPolicy_Click(object sender, RoutedEventArgs e)
        {
            NavigateToUserPolicy();
        }

        /// <summary>ユーザー情報を登録する</summary>
        private void RegisterUser()
        {
            // IndustryKbn is read from mIndustryList at the combo's index; this works because the
            // combo items were added in list order, and the earlier -1 check keeps the index in
            // range.
            mUser.MailAddress = textBoxMailAddress.Text;
            mUser.Company = textBoxCompany.Text;
            mUser.Department = textBoxDepartment.Text;
            mUser.UserID = textBoxUserID.Text;
            mUser.MeasurerKbn = 0;
            mUser.UpdateDate = UtilDate.GetGregorianUtcNowString();
            mUser.DeleteFlag = 0;
            mUser.IndustryKbn = mIndustryList[comboBoxIndustry.SelectedIndex].IndustryKbn;

            //処理中表示
            this.Dispatcher.Invoke(() =>
            {
                // Dispatcher.Invoke runs synchronously, so the page is disabled and the processing
                // window is visible before the request starts.
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_07"));
            });


            // The handler is declared as null first so the lambda can refer to itself and
            // unsubscribe on its first call; each request's handler therefore runs once.
            Action<bool, string, UserInformation> handler = null;
            handler = (result, errorMessage, userInformaiton) =>
            {
                mController.OnRegisterUserFinished -= handler;
                //処理中非表示
                Dispatcher.Invoke(new Action(() =>
                {
                    if (mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        mProcessingWindow.CloseWindow();
                    }
                    //成功時
                    if (result)
                    {
                        Common.ShowInformation(Common.GetResource("WD_INFO_06"));
                        //ユーザ情報を保存
                        mUser.UserSeq = userInformaiton.UserSeq;
                        mUser.AdminIcon = "ic_not_selected_measurer.png";

                        //ボタンの内容を変更
                        ChangeRegisterButtonContent();
                        IsEnableUserInfoInput(false);

                        //パスワード登録認証
                        mIsCertifySuccess = PasswordCertify();
                        //認証成功時に次のページに遷移
                        if (mIsCertifySuccess)
                        {
                            NavigateToBusinessType();
                        }
                        else
                        {
                            IsEnableUserInfoInput(true);
                            this.IsEnabled = true;
                        }
                    }
                    else
                    {
                        //失敗時
                        Common.ShowError(errorMessage);
                        this.IsEnabled = true;
                    }
                }));
            };
            mController.OnRegisterUserFinished += handler;
            // Unlike UpdateUser and GetIndustryList, this call is made directly rather than
            // through Task.Run.
            mController.RegisterUser(mUser);
        }

        /// <summary>パスワード認証</summary>
        private bool PasswordCertify()
        {
            // The same field copy as in RegisterUser, so the dialog receives the current form
            // values even on a retry.
            mUser.MailAddress = textBoxMailAddress.Text;
            mUser.Company = textBoxCompany.Text;
            mUser.Department = textBoxDepartment.Text;
            mUser.UserID = textBoxUserID.Text;
            mUser.MeasurerKbn = 0;
            mUser.UpdateDate = UtilDate.GetGregorianUtcNowString();
            mUser.DeleteFlag = 0;
            mUser.IndustryKbn = mIndustryList[comboBoxIndustry.SelectedIndex].IndustryKbn;

            //パスワード登録用ウィンドウ
            PasswordCertifyWindow passwordWindow = new PasswordCertifyWindow();
            //親ウィンドウのオブジェクトを渡す
            passwordWindow.UserInfo = mUser;

            try
            {
                // ShowDialog blocks until the window closes; an exception is only logged, and the
                // window's UserInfo and IsCertifySuccess are still read afterwards.
                passwordWindow.ShowDialog();
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
            }

            //親ウィンドウはパスワードを含むユーザ情報を参照する
            mUser = passwordWindow.UserInfo;
            return passwordWindow.IsCertifySuccess;
        }

        /// <summary>ユーザー情報を更新する</summary>
        private void UpdateUser()
        {
            // Unlike RegisterUser, MeasurerKbn is left as it is, so an existing user's value is
            // kept.
            mUser.MailAddress = textBoxMailAddress.Text;
            mUser.Company = textBoxCompany.Text;
            mUser.Department = textBoxDepartment.Text;
            mUser.UserID = textBoxUserID.Text;
            mUser.UpdateDate = UtilDate.GetGregorianUtcNowString();
            mUser.DeleteFlag = 0;
            mUser.IndustryKbn = mIndustryList[comboBoxIndustry.SelectedIndex].IndustryKbn;

            //処理中表示
            this.Dispatcher.Invoke(() =>
            {
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_08"));
            });

            Action<bool, string> handler = null;
            // The same self-removing pattern as in RegisterUser, here on
            // mSettingController.OnResponseReceived; success and failure are both only reported,
            // and the page stays where it is.
            handler = (result, errorMessage) =>
            {
                mSettingController.OnResponseReceived -= handler;
                //処理中非表示
                Dispatcher.Invoke(new Action(() =>
                {
                    if (mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        mProcessingWindow.CloseWindow();
                    }
                    if (result)
                    {
                        Common.ShowInformation(Common.GetResource("WD_INFO_03"));
                    }
                    else
                    {
                        Common.ShowError(errorMessage);
                    }
                }));
            };

            mSettingController.OnResponseReceived += handler;
            // The update runs on a thread-pool thread; its result arrives only through the handler
            // above.
            Task.Run(() =>
            {
                mSettingController.UpdateUserInformation(mUser);
            });
        }

        /// <summary>
        /// ListViewのインデックスを変更する
        /// </summary>
        private void ChangeParentListViewIndex()
        {
            // FindAncestor walks up the visual tree; if the page is not hosted inside a
            // NewRegisterPage, nothing happens and certification leaves the page in place.
            var newRegisterPage = Common.FindAncestor<NewRegisterPage>(this);
            if (newRegisterPage != null)
            {
                newRegisterPage.NavigateToNextPage();
            }
        }

        /// <summary>
        /// 親画面であるNewRegisterPage.xamlのListViewを活性にする
        /// </summary>
        private void ChangeParentListViewEnable()
        {
            var newRegisterPage = Common.FindAncestor<NewRegisterPage>(this);
            if (newRegisterPage != null)
            {
                // Sets the parent's ListView enabled directly by its field name.
                newRegisterPage.listViewNewRegister.IsEnabled = true;
            }
        }

        /// <summary>ユーザ情報の入力欄を使用可能にする</summary>
        /// <param name="isEnable">true...使用可能 false...使用不可</param>
        private void IsEnableUserInfoInput(bool isEnable)
        {
            gridUserInfo.IsEnabled = isEnable;
        }

        /// <summary>登録するボタンを使用可能にする</summary>
        /// <param name="isEnabled">true...使用可能 false...使用不可</param>
        private void EnabledRegister(bool isEnabled)
        {
            buttonRegister.IsEnabled = isEnabled;
        }

        /// <summary>同意チェックボックスにチェックを入れる</summary>
        /// <param name="isChecked">true...チェックを入れる false...チェックを外す</param>
        private void CheckPolicy(bool isChecked)
        {
            checkBoxUserPolicy.IsChecked = isChecked;
        }

        /// <summary>業種ページに遷移</summary>
        private void NavigateToBusinessType()
        {
            ChangeParentListViewIndex();
        }

        /// <summary>ご利用規約ウィンドウに遷移</summary>
        private void NavigateToUserPolicy()
        {
            //ご利用規約表示ウィンドウ
            UserPolicyWindow window = new UserPolicyWindow();

            try
            {
                // The window's IsChecked is read after it closes and drives both the checkbox and
                // the button, so closing without agreeing unticks consent and disables Register.
                window.ShowDialog();
            }
            catch (Exception eam)
            {
                Common.Log(eam.ToString());
            }

            //ご利用規約ウィンドウからの返り値を元に設定
            var checkedState = window.IsChecked;
            CheckPolicy(checkedState);
            EnabledRegister(checkedState);
        }

        /// <summary>業種リストを取得する</summary>
        private void GetIndustryList()
        {
            //処理中表示
            this.Dispatcher.Invoke(() =>
            {
                // The page stays disabled until the industry handler runs, so no selection or
                // click can reach mUser before it exists.
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_02"));
            });


            Action<bool, string, List<Industry>> handler = null;
            handler = (result, errorMessage, industryList) =>
            {
                mController.OnGetIndustryFinished -= handler;

                //処理中非表示
                Dispatcher.Invoke(new Action(() =>
                {
                    if (mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        mProcessingWindow.CloseWindow();
                    }
                    // Without an industry list the form cannot be filled in, so the error is shown
                    // and the main window returns to the login page.
                    if (!result)
                    {
                        Common.ShowError(errorMessage);
                        MainWindow mainWindow = Common.FindAncestor<MainWindow>(this);

                        if (mainWindow != null)
                        {
                            LoginPage loginPage = new LoginPage();
                            mainWindow.NavigateLoginPage();
                        }
                    }
                    else
                    {
                        //国/地域のレジストリをComboBoxへ設定 
                        var countryList = RegionArea.GetRegionList();
                        // The country list comes from RegionArea rather than the server, so it is
                        // set in the same step as the industries.
                        comboBoxCountry.ItemsSource = countryList;

                        //業種をComboBoxへ設定
                        this.mIndustryList = industryList;
                        // The combo holds only the IndustryType strings; mIndustryList keeps the
                        // full objects in the same order so an index maps back to an IndustryKbn.
                        foreach (var industry in industryList)
                        {
                            comboBoxIndustry.Items.Add(industry.IndustryType);
                        }

                        //ログイン画面以外から遷移した場合
                        if (!mIsNavigatedLoginPage)
                        {
                            // A stored login user seq of 0 means nobody is logged in: a blank
                            // user, new registration mode.
                            if (AppPreferences.GetLoginUserSeq() == 0)
                            {
                                mUser = new UserInformation();
                                mIsCertifySuccess = false;
                            }
                            else
                            {
                                // A logged-in user is loaded, counted as already certified,
                                // switched to update mode and shown in the form.
                                mUser = mController.GetLoginUserInformation();
                                mIsCertifySuccess = true;
                                mIsUpdate = true;
                                DisplayUserInformation();
                            }
                        }
                        else
                        {
                            //ログイン画面から遷移した場合は新規登録処理を行う
                            mUser = new UserInformation();
                            mIsCertifySuccess = false;
                        }
                    }
                }));
            };

            mController.OnGetIndustryFinished += handler;
            Task.Run(() =>
            {
                mController.GetIndusrtyList();
            });
        }

        /// <summary>国/地域選択変更時に実行する処理</summary>
        private void comboBoxCountry_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectCountry();
        }

        /// <summary>地域/都道府県変更変更時に実行する処理</summary>
        private void comboBoxArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectArea();
        }

        /// <summary>国/地域を選択した際の処理</summary>
        private void SelectCountry()
        {
            // The first country gives 1 and no selection (-1) gives 0, which the register click
            // treats as missing.
            mUser.CountryKbn = comboBoxCountry.SelectedIndex + 1;

            //国が日本の場合、都道府県のコンボボックスを活性化
            if (RegionArea.IsJapan((string)comboBoxCountry.SelectedValue))
            {
                comboBoxArea.IsEnabled = true;

                var areaList = RegionArea.GetAreaList();
                //地域/都道府県 コンボボックスに設定                
                comboBoxArea.ItemsSource = areaList;
            }
            else
            {
                // For a country other than Japan, the area is cleared to 0; setting SelectedIndex
                // to -1 may also trigger SelectArea, which writes -1 + 1 = 0 again.
                mUser.AreaKbn = 0;
                comboBoxArea.SelectedIndex = -1;
                comboBoxArea.IsEnabled = false;
            }
        }

        /// <summary>地域/都道府県を選択した際の処理</summary>
        private void SelectArea()
        {
            // One-based, like CountryKbn: for example, the third prefecture gives 3, and clearing
            // the selection gives 0.
            mUser.AreaKbn = comboBoxArea.SelectedIndex + 1;
        }

        /// <summary>ユーザ情報を表示</summary>
        private void DisplayUserInformation()
        {
            // An existing user sees the WD_BTN_20 label.
            ChangeRegisterButtonContent();

            // The area items are set first so the area index assigned at the end has entries to
            // select.
            var areaList = RegionArea.GetAreaList();
            comboBoxArea.ItemsSource = areaList;

            // The logged-in user is read again here, replacing the object the caller assigned.
            mUser = mController.GetLoginUserInformation();
            textBoxMailAddress.Text = mUser.MailAddress;
            textBoxCompany.Text = mUser.Company;
            textBoxDepartment.Text = mUser.Department;
            textBoxUserID.Text = mUser.UserID;

            // Assigning SelectedIndex raises SelectionChanged, so SelectCountry runs and rewrites
            // CountryKbn and, for Japan, the area combo; mUser must already hold the loaded user.
            comboBoxCountry.SelectedIndex = mUser.CountryKbn - 1;
            // The industry is matched by its kbn and selected by its type string, because the
            // combo holds strings; with no match the selection is cleared, and the register click
            // will then reject the form.
            var industry = mIndustryList.Find((x) => x.IndustryKbn == mUser.IndustryKbn);

            if (industry != null)
            {
                comboBoxIndustry.SelectedItem = industry.IndustryType;
            }
            else
            {
                comboBoxIndustry.SelectedIndex = -1;
            }

            // Only CountryKbn 1 restores the area selection; for example, AreaKbn 3 selects index
            // 2.
            if (mUser.CountryKbn == 1)
            {
                comboBoxArea.IsEnabled = true;
                comboBoxArea.SelectedIndex = mUser.AreaKbn - 1;
            }
        }

        /// <summary>
        /// Example: the ID and the tracked text both start empty; typing "S" copies "S" into the
        /// ID, and "Sa" replaces it with "Sa"; once the user edits the ID to "X", it no longer
        /// matches the tracked text and stops following.
        /// </summary>
        private void textBoxDepartment_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The user ID field follows the department until the user types an ID of their own.
            if (textBoxUserID.Text == mDepartmentShownAsUserID)
            {
                textBoxUserID.Text = textBoxDepartment.Text;
            }
            mDepartmentShownAsUserID = textBoxDepartment.Text;
        }

        /// <summary>ボタンの表示内容を更新する</summary>
        private void ChangeRegisterButtonContent()
        {
            // buttonRegister_Click compares the button's content with this same resource to tell
            // which mode it is in.
            buttonRegister.Content = Common.GetResource("WD_BTN_20");
        }

        private void textBoxCompany_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void SetPageEnable(bool isEnable)
        {
            this.IsEnabled = this.IsEnabled;
        }
    }
}
