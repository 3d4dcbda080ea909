/*
 * Shows the list of test courses, lets the user add or edit courses, and sends marked courses to
 * the connected device. Every load or edit ends in a database sync through TestCourseController:
 * the page disables input, shows a processing window and waits for the controller's callbacks,
 * which close the window and re-enable input. When this page starts a sync it sets mIsPageLoaded
 * first, which tells OnDatabaseSynchronizeFinished to rebuild the list from the rows; otherwise it
 * only reports a registration. Callbacks do their UI work through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LumitesterSC
{
    /// <summary>
    /// <para>クラス名 ：TestCoursePage</para>
    /// <para>クラス概要 ：テストコース画面</para>
    /// <para>作成日 ：2014-07-28</para>
    /// </summary>
    public partial class TestCoursePage : Page, TestCourseController.TestCourseControllerDelegate
    {
        private const int LIST_NOT_SELECTED = -1;
        private const int LIST_FIRST_SELECTED = 0;
        private VMTestCourse mViewModel;
        private TestCourseController mTestCourseController;
        private int mPlanNum = 1;
        private ProcessingWindow mProcessingWindow;
        //DBの行データを保持しておくリスト
        private List<TestCourse> mDBDataSource;
        //DB最大保持数を超えないようにする値
        private int mTestCourseNum;
        /// <summary>
        /// True while a sync started by this page is pending, so the finish callback rebuilds the
        /// list; it is cleared after the rebuild.
        /// </summary>
        private bool mIsPageLoaded;
        private const int SEND_ON = 1;
        private const int DELETE_CHECK_OFF = 0;
        private const int DELETE_CHECK_ON = 1;
        /// <summary>
        /// Row index in the list view. It is -1 when nothing is selected, and then Border_MouseUp
        /// does nothing.
        /// </summary>
        private int mSelectedIndex;
        //保存上限数
        private const int TEST_COURSE_MAX_NUM = 100;
        private const int SEND_SMART_MAX_NUM = 20;
        private const int TEST_COURSE_POINT_MAX_NUM = 200;

        /// <summary>
        /// <para>メソッド名 ：TestCoursePage</para>
        /// <para>メソッド概要 ：コンストラクタ</para>
        /// <para>作成日 ：2014-07-28</para>
        /// </summary>
        public TestCoursePage()
        {
            InitializeComponent();
            //VMDevice生成
            mViewModel = new VMTestCourse();
            mDBDataSource = new List<TestCourse>();
            //DB生成
            mTestCourseController = new TestCourseController();
            // The page receives the controller's callbacks, so this must be set before any sync
            // request is made.
            mTestCourseController.Delegate = this;
        }

        /// <summary>
        /// <para>メソッド名 ：Page_Loaded</para>
        /// <para>メソッド概要 ：ページロード時</para>
        /// <para>作成日 ：2014-07-28</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // A measurer who is not the administrator gives the password when the plan menu is locked.
            if (!new MeasurerController().IsNowAdministrator() &&
                (new UserInformationController().GetLoginUserInformation().MeasurerKbn & (int)Constant.MeasurerKbn.PlanSetting) != 0)
            {
                // The bit test passes for any MeasurerKbn with the PlanSetting bit set, whatever
                // its other bits are.
                RequestPasswordBox passwordWindow = new RequestPasswordBox();
                try
                {
                    passwordWindow.ShowDialog();
                }
                catch (Exception ex)
                {
                    Common.ShowError(ex.ToString());
                }
                // PasswordRequestResult is read even if ShowDialog threw. A false value sends the
                // user to the measurement page without loading the list.
                if (!passwordWindow.PasswordRequestResult)
                {
                    Common.NavigateToMeasurement();
                    return;
                }
            }

            // Set before the sync request so that OnDatabaseSynchronizeFinished treats the reply
            // as a load and builds the list.
            mIsPageLoaded = true;
            // Invoke runs the block synchronously on the UI thread, so input is already disabled
            // and the processing window open before the sync request goes out.
            this.Dispatcher.Invoke(delegate
            {
                //ページ入力無効化
                Common.SetPageEnable(this, false);
                //プロセッシングウインドウ
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10", null));
            });

            //DB同期リクエスト
            mTestCourseController.SynchronizeDBRequest();




        }

        /// <summary>
        /// <para>メソッド名 ：ButtonPlanSetting_Click</para>
        /// <para>メソッド概要 ：設定ボタンクリックハンドラ</para>
        /// <para>作成日 ：2014-07-28</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonPlanSetting_Click(object sender, RoutedEventArgs e)
        {
            //テストコースが１件以上あるかチェック
            if (mDBDataSource.Count == 0) { return; }
            //全データ削除されていないかチェック
            if (mDBDataSource.All(x => x.DeleteFlag == DELETE_CHECK_ON)) { return; }
            //送信するデータがあるかチェック
            if (!mDBDataSource.Any(x => x.SendFlag == SEND_ON)) { return; }

            //デバイス接続チェック
            if (mTestCourseController.IsDeviceConnected())
            {
                // The checks above return silently. For example, two courses, one deleted and one
                // with SendFlag 0, stop at the third check with no message. Here the firmware
                // version decides whether the send is tried; a false result shows WD_ERR_33
                // instead.
                if (UtilCheckVersion.JudgeMeasureNoVersion(mTestCourseController.GetFwVersion()))
                {
                    //表示更新
                    this.Dispatcher.Invoke(delegate
                    {
                        //ページ入力無効化
                        Common.SetPageEnable(this, false);
                        //プロセッシングウインドウ
                        mProcessingWindow = null;
                        mProcessingWindow = new ProcessingWindow();
                        mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_02", null));
                    });

                    //接続確立の場合
                    if (!mTestCourseController.SendToDevice(
                        mDBDataSource.Where(x => x.DeleteFlag != DELETE_CHECK_ON && x.SendFlag == SEND_ON)
                            .ToList()))
                    {
                        //プロセッシングウインドウを閉じる
                        if (mProcessingWindow != null)
                        {
                            // Only rows that are not deleted and are marked for sending were
                            // passed. A false return closes the window and re-enables input here.
                            // On success the page stays disabled, and the controller callbacks
                            // below are what close the window and re-enable it.
                            mProcessingWindow.CloseWindow();
                        }
                        Common.ShowError(Common.GetResource("WD_ERR_32", null), "");
                        //ページ入力有効化
                        Common.SetPageEnable(this, true);
                        return;
                    }
                }
                else
                {
                    //プロセッシングウインドウを閉じる
                    if (mProcessingWindow != null)
                    {
                        // No window was opened on this path, so the check only covers one left
                        // over from an earlier operation.
                        mProcessingWindow.CloseWindow();
                    }
                    Common.ShowError(Common.GetResource("WD_ERR_33", null),"");
                    //ページ入力有効化
                    Common.SetPageEnable(this, true);
                    return;
                }
            }
            else
            {
                //[未接続]
                Common.ShowError(Common.GetResource("WD_ERR_04", null),null);
            }
        }

        /// <summary>
        /// <para>メソッド名 ：ImagePointAdd_MouseUp</para>
        /// <para>メソッド概要 ：テストコースアイコン押下ハンドラ</para>
        /// <para>作成日 ：2014-07-28</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImagePointAdd_MouseUp(object sender, MouseButtonEventArgs e)
        {
            //テストコース画像非表示
            SetVisibleNoPlanImage(false);
            // When courses already exist, the editor opens on the first one; a new course is
            // created only when the list is empty.
            int selectIndex = 0;
            //テストプランを新規作成
            if (mDBDataSource.Count > 0)
            {
                selectIndex = 0;
            }
            else
            {
                //ログインユーザ取得
                int userSeqNo = AppPreferences.GetLoginUserSeq();

                //現在の作成済みテストプランの名称を取得して通し番号を生成
                // 削除されたプランを避ける為
                mTestCourseNum = GetNewTestCourseNumber();

                //テストプラン作成
                mTestCourseNum++;
                // Example: undeleted names of header + "001" and header + "007" give 7 from
                // GetNewTestCourseNumber, then 8 after the increment, and the name header + "008".
                // The {0:000} format pads to three digits, so 1000 and above use four.
                TestCourse testCourse = new TestCourse();
                //テストコース
                string nameHeader = Common.GetResource("WD_h12_03", null);
                testCourse.Name = nameHeader + string.Format("{0:000}", mTestCourseNum);
                testCourse.UserSeqNo = userSeqNo;
                //デフォルトは送信あり
                testCourse.SendFlag = SEND_ON;
                testCourse.DeleteFlag = DELETE_CHECK_OFF;
                // The new course is held only in the in-memory list handed to the editor; the sync
                // after the editor closes reloads the list from the controller.
                mDBDataSource.Add(testCourse);
                selectIndex = 0;

            }
            EditTestCourseWindow editTestCourseWindow = new EditTestCourseWindow(mDBDataSource, selectIndex, false);
            try
            {
                // ShowDialog blocks until the editor closes, so the sync below starts only after
                // editing ends.
                editTestCourseWindow.ShowDialog();

                //データベース同期
                mIsPageLoaded = true;
                this.Dispatcher.Invoke(delegate
                {
                    //ページ入力無効化
                    Common.SetPageEnable(this, false);
                    //プロセッシングウインドウ
                    mProcessingWindow = null;
                    mProcessingWindow = new ProcessingWindow();
                    mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10", null));
                });

                //DB同期リクエスト
                mTestCourseController.SynchronizeDBRequest();
            }
            catch (Exception e1)
            {
                // Exceptions from the editor or the sync request are only logged, and nothing here
                // re-enables input.
                Common.Log(e1.ToString());
            }
        }

        /// <summary>
        /// <para>メソッド名 ：ListViewPlanSetting_SelectionChanged</para>
        /// <para>メソッド概要 ：リストビュー選択変更イベント</para>
        /// <para>作成日 ：2014-07-28</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListViewPlanSetting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This also fires when the rebuild sets SelectedIndex to -1, which resets
            // mSelectedIndex and leaves Border_MouseUp inactive until the user picks a row.
            mSelectedIndex = listViewPlanSetting.SelectedIndex;
            // Stops the routed SelectionChanged event from bubbling to enclosing controls.
            e.Handled = true;
        }

        /// <summary>
        /// <para>メソッド名 ：GetNewTestCourseNumber</para>
        /// <para>メソッド概要 ：新しいテストコース番号を取得</para>
        /// <para>作成日 ：2014-07-28</para>
        /// </summary>
        /// <returns>新しい番号</returns>
        private int GetNewTestCourseNumber()
        {
            // Highest number found so far; it stays 0 when no undeleted name carries the header
            // followed by a number.
            int nextNumber = 0;
            int getNumber = 0;
            string nameHeader = Common.GetResource("WD_h12_03", null);
            if (mDBDataSource.Count > 0)
            {
                foreach (var testCourse in mDBDataSource)
                {
                    //削除処理を行っていないデータを対象にする
                    if (testCourse.DeleteFlag == DELETE_CHECK_ON)
                    {
                        continue;
                    }

                    string delTmpStr = "";

                    // Contains matches the header anywhere in the name, and Replace below removes
                    // every occurrence, so the leftover text is what gets parsed.
                    if (testCourse.Name.Contains(nameHeader))
                    {
                        if (nameHeader == testCourse.Name)
                        {
                            // A name equal to the header has no number part and is skipped.
                            continue;
                        }
                        //テストコースの名称から数値を取得
                        delTmpStr = testCourse.Name.Replace(nameHeader, "");

                        try
                        {
                            //数値に変換
                            getNumber = UtilParse.TryParseInt(delTmpStr);
                            // Example: leftovers of "003", "012" and "5" leave nextNumber at 12.
                            if (nextNumber < getNumber)
                            {
                                nextNumber = getNumber;
                            }
                        }
                        catch
                        {
                            // If TryParseInt throws, 0 is returned at once and any maximum already
                            // found is dropped.
                            return 0;
                        }
                    }
                }
            }
            else
            {
                nextNumber = 0;
            }
            return nextNumber;
        }

        /// <summary>
        /// <para>メソッド名 ：Synchronize</para>
        /// <para>メソッド概要 ：DB同期</para>
        /// <para>作成日 ：2014-07-28</para>
        /// </summary>

        private void Synchronize()
        {
            // Closes any earlier processing window before opening a new one. IsEnabled is true
            // while the window is swapped and false afterwards, so the page stays disabled until
            // the finish callback.
            this.Dispatcher.Invoke(delegate
            {
                this.IsEnabled = true;
                if (mProcessingWindow != null)
                {
                    mProcessingWindow.CloseWindow();
                }
                //プロセッシングウインドウ
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10", null));
                this.IsEnabled = false;
            });
            // This path does not set mIsPageLoaded, so the finish callback shows the registered
            // message instead of rebuilding the list.
            mTestCourseController.SynchronizeDBRequest();
        }

        #region TestCourseController.TestCourseControllerDelegateの実装
        /// <summary>
        /// <para>メソッド名 ：OnCommunicationSuccess</para>
        /// <para>メソッド概要 ：通信成功</para>
        /// <para>作成日 ：2014-07-31</para>
        /// </summary>
        public void OnCommunicationSuccess()
        {
            // Invoke runs the body on the page's UI thread, whichever thread the controller calls
            // from.
            this.Dispatcher.Invoke(delegate
            {
                //プロセッシングウインドウを閉じる
                if (mProcessingWindow != null)
                {
                    mProcessingWindow.CloseWindow();
                }
                //ページ入力有効化
                Common.SetPageEnable(this, true);
            });
        }

        /// <summary>
        /// <para>メソッド名 ：OnCommunicationFailed</para>
        /// <para>メソッド概要 ：通信失敗</para>
        /// <para>作成日 ：2014-07-31</para>
        /// </summary>
        public void OnCommunicationFailed()
        {
            // Closes the window, shows the failure message and re-enables input, all on the UI
            // thread.
            this.Dispatcher.Invoke(delegate
            {
                //プロセッシングウインドウを閉じる
                if (mProcessingWindow != null)
                {
                    mProcessingWindow.CloseWindow();
                }
                //通信出来ませんでした。
                Common.ShowInformation(Common.GetResource("WD_COMM_STATE_03", null), "");
                //ページ入力有効化
                Common.SetPageEnable(this, true);
            });
        }
        /// <summary>
        /// <para>メソッド名 ：OnDisconnected</para>
        /// <para>メソッド概要 ：切断</para>
        /// <para>作成日 ：2014-08-01</para>
        /// </summary>
        public void OnDisconnected()
        {
            this.Dispatcher.Invoke(delegate
            {
                //プロセッシングウインドウを閉じる
                if (mProcessingWindow != null)
                {
                    mProcessingWindow.CloseWindow();
                }
                // Re-enables the page before the error box is shown, then refreshes the main
                // page's device image.
                this.IsEnabled = true;
                Common.ShowError(Common.GetResource("WD_COMM_STATE_05", null), "");
                MainPage mainPage = MainPage.SharedManager();
                mainPage.DisplayDeviceImage();
                //設定ページに戻す
                SettingPage settingPage = new SettingPage();
                // Clears the selection of the enclosing page's setting list, where there is one.
                var parent = Common.FindAncestor<Page>(Common.GetParent(this));
                // FindAncestor walks up from the page's parent. If there is no ancestor page or no
                // element named listViewSetting, the pattern test fails and nothing is changed;
                // otherwise -1 clears its selection.
                if (parent?.FindName("listViewSetting") is ListView listViewSetting)
                {
                    listViewSetting.SelectedIndex = -1;
                }


            });
        }

        /// <summary>
        /// <para>メソッド名 ：OnDatabaseSynchronizeFinished</para>
        /// <para>メソッド概要 ：DB同期完了レスポンス受信</para>
        /// <para>作成日 ：2014-07-28</para>
        /// </summary>
        /// <param name="result"></param>
        /// <param name="errorMessage"></param>

        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            this.Dispatcher.Invoke(delegate
            {

                //プロセッシングウインドウを閉じる
                if (mProcessingWindow != null)
                {
                    // The window is closed and input re-enabled for every result, before the error
                    // and list handling.
                    mProcessingWindow.CloseWindow();
                }
                //ページ入力有効化
                Common.SetPageEnable(this, true);

                //更新失敗の場合
                if (!result)
                {
                    //データベースとの同期中にエラーが発生しました。
                    Common.ShowError(errorMessage, null);
                    // A requested reload still shows the local list.
                    if (!mIsPageLoaded)
                    {
                        // After a failed sync that this page did not request, only the error is
                        // shown.
                        return;
                    }
                }

                //ページ最初の場合
                if (mIsPageLoaded)
                {
                    // Clearing first keeps rows from an earlier load from being listed twice.
                    if (mViewModel.TestCourseListDataSourse.Count > 0)
                    {
                        mViewModel.TestCourseListDataSourse.Clear();
                    }
                    // Rows with DeleteFlag 1 are dropped, so from here on mDBDataSource holds only
                    // undeleted courses, in the same order as the list view rows. Border_MouseUp
                    // depends on that order to map the selected row to a course.
                    mDBDataSource = mTestCourseController.GetTestCourseListAll().Where(x => x.DeleteFlag != 1).ToList();

                    if (mDBDataSource.Count > 0)
                    {
                        SetVisibleNoPlanImage(false);
                        for (int i = 0; i < mDBDataSource.Count; i++)
                        {
                            if (mDBDataSource[i].DeleteFlag != 1)
                            {
                                ViewTestCourse viewTestCourse = new ViewTestCourse();
                                viewTestCourse.TestCourseName = mDBDataSource[i].Name;
                                viewTestCourse.SmartDisplayTestCourseName = mDBDataSource[i].DisplayName;
                                //送信ありの場合
                                if (mDBDataSource[i].SendFlag == SEND_ON)
                                {
                                    // The device icon shows only for courses with SendFlag 1, the
                                    // ones ButtonPlanSetting_Click would send.
                                    viewTestCourse.VisibleLumitester = Visibility.Visible;
                                }
                                else
                                {
                                    viewTestCourse.VisibleLumitester = Visibility.Collapsed;
                                }


                                mViewModel.TestCourseListDataSourse.Add(viewTestCourse);
                            }

                        }
                    }
                    else
                    {
                        SetVisibleNoPlanImage(true);
                    }
                    // Binds after the collection is filled; SelectedIndex -1 leaves no row
                    // selected.
                    listViewPlanSetting.DataContext = mViewModel;
                    listViewPlanSetting.SelectedIndex = LIST_NOT_SELECTED;
                    // Cleared so that a later sync not started by this page takes the else branch.
                    mIsPageLoaded = false;
                }
                else
                {
                    //タイミングによって
                    if (mProcessingWindow != null)
                    {
                        //ページ入力不可解除
                        this.IsEnabled = true;
                        // Reached when mIsPageLoaded is false and a processing window object
                        // exists, as after Synchronize. It closes the window and reports the
                        // course as registered.
                        mProcessingWindow.CloseWindow();
                        //テストコースを登録しました。
                        Common.ShowInformation(Common.GetResource("WD_CHK_20", null), "");
                    }
                }

            });

        }
        #endregion
        /// <summary>
        /// Opens the editor on the selected row and resyncs afterwards; it does nothing while no
        /// row is selected.
        /// </summary>
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {

            if (mSelectedIndex != -1)
            {
                List<int> list = new List<int>();
                for (int i = 0; i < mDBDataSource.Count; i++)
                {
                    if (mDBDataSource[i].DeleteFlag != 1)
                    {
                        list.Add(i);
                    }
                }

                // Only rows with DeleteFlag 0 go to the editor. The view was built from the same
                // rows in the same order, so mSelectedIndex points at the matching course.
                EditTestCourseWindow editTestCourseWindow = new EditTestCourseWindow(mDBDataSource.FindAll(x => x.DeleteFlag == 0), mSelectedIndex, true);
                try
                {
                    editTestCourseWindow.ShowDialog();

                    //データベース同期
                    mIsPageLoaded = true;
                    // As in ImagePointAdd_MouseUp, mIsPageLoaded set to true makes the finish
                    // callback rebuild the list with the edits.
                    this.Dispatcher.Invoke(delegate
                    {
                        //ページ入力無効化
                        Common.SetPageEnable(this, false);
                        //プロセッシングウインドウ
                        mProcessingWindow = null;
                        mProcessingWindow = new ProcessingWindow();
                        mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10", null));
                    });

                    //DB同期リクエスト
                    mTestCourseController.SynchronizeDBRequest();
                }
                catch (Exception e1)
                {
                    // Errors are only logged, and the page may stay disabled if one follows the
                    // disabling step.
                    Common.Log(e1.ToString());
                }
            }
        }

        /// <summary>   
        /// <para>メソッド名 ：SetVisibleNoPlanImage</para> 
        /// <para>メソッド概要 ：テストコース画像表示設定</para> 
        /// <para>作成日 ：2014-03-07</para> 
        /// </summary>        
        /// <param name="isVisible"></param> 
        private void SetVisibleNoPlanImage(bool isVisible)
        {
            // Hidden, not Collapsed, so both controls keep their layout space; exactly one of the
            // two is visible at a time.
            if (isVisible)
            {
                imageNoPlan.Visibility = Visibility.Visible;
                listViewPlanSetting.Visibility = Visibility.Hidden;
            }
            else
            {
                imageNoPlan.Visibility = Visibility.Hidden;
                listViewPlanSetting.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// ページから離れてよいか確認する。
        /// The page holds no unsaved changes: edits are made in the modal EditTestCourseWindow,
        /// which saves or drops them before it closes, so leaving is always allowed.
        /// </summary>
        /// <returns>True</returns>
        public bool ConfirmDiscardChanges()
        {
            return true;
        }
    }
}
