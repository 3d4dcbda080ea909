/*
 * Lets a user view, add, rename, re-icon and delete measurers through a list box bound to
 * mViewModel, whose rows wrap the same Measurer objects held in mMeasurerList. The first measurer
 * from the controller is shown as the administrator, with the mAdminName suffix and no trash icon.
 * In editing mode the page requests a synchronization and builds the list when
 * OnDatabaseSynchronizeFinished arrives; otherwise it builds the list at once. Saving runs
 * UpdateDB, then SaveMeasurer, then SynchronizeDBRequest. The finish callback then either
 * refreshes the list and the main page's measurers, or moves on to the next registration page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LumitesterSC;
using System.Threading.Tasks;

namespace LumitesterSC
{
    /// <summary>
    /// 本測定者登録
    /// </summary>
    public partial class SetMeasurerPage : Page,
        MeasurerController.MeasurerControllerDelegate
    {
        /// <summary>
        /// Values that mSeqNo is compared against: the first finished synchronization in editing
        /// mode is handled as PAGE_LOADED (0), and every later one as MEASURER_UPDATED (1).
        /// </summary>
        private enum PageStatus
        {
            PAGE_LOADED,
            MEASURER_UPDATED
        }

        /// <summary>
        /// 削除対象のタグ
        /// </summary>
        private const int DeleteFlg = 1;

        /// <summary>
        /// DELETE_CHECK_ON equals DeleteFlg, so rows flagged by DeleteMeasurer are hidden by
        /// CreateDataSource and skip the name checks in UpdateDB.
        /// </summary>
        private const int DELETE_CHECK_OFF = 0;
        private const int DELETE_CHECK_ON = 1;
        private const int LIST_NOT_SELECTED = -1;
        /// <summary>
        /// Index 0 is the administrator row, which DeleteMeasurer refuses to remove.
        /// </summary>
        private const int LIST_FIRST_SELECTED = 0;

        /// <summary>
        /// 未選択の測定者アイコン名
        /// </summary>
        private const string NOT_SELECTED_MEASURER = "ic_not_selected_measurer.png";
        /// <summary>
        /// 測定者リスト
        /// </summary>
        private List<Measurer> mMeasurerList;
        /// <summary>
        /// 測定者情報の取得と更新
        /// </summary>
        private MeasurerController mController;

        /// <summary>
        /// Write-only switch for the visibility of the next/save button.
        /// </summary>
        public System.Windows.Visibility ButtonVisible
        {
            set
            {
                buttonNext.Visibility = value;
            }
        }

        // ViewModel
        private VMSetMeasurer mViewModel;

        // ユーザー登録SEQ
        private int mUserSeq;

        // 管理者名の後ろに付ける表示
        private string mAdminName = "(" + Common.GetResource("WD_r5_02", null) + ")";
        // 処理中表示
        private ProcessingWindow mProcessingWindow;

        /// <summary>
        /// Starts at 0 (PAGE_LOADED) and is raised once, after the first list display in editing
        /// mode; it then stays at MEASURER_UPDATED.
        /// </summary>
        private int mSeqNo;

        private ApiManager mApiManager;

        /// <summary>
        /// Should be set before the page loads, because Page_Loaded reads it to pick the button
        /// text and to decide whether to synchronize first; it also decides what happens after a
        /// save finishes.
        /// </summary>
        public bool IsEditing
        {
            get { return mIsEditing; }
            set { mIsEditing = value; }
        }

        /// <summary>
        /// ページ生成時に呼び出される
        /// </summary>
        public SetMeasurerPage()
        {
            InitializeComponent();

            mViewModel = new VMSetMeasurer();
            mMeasurerList = new List<Measurer>();

            // ユーザー更新コントローラを作成する
            // データの照会と更新を行う
            mController = new MeasurerController();
            // The controller reports synchronization results back to this page through
            // OnDatabaseSynchronizeFinished.
            mController.Delegate = this;

            // New measurers created by AddNewMeasurer are tied to this login user sequence.
            mUserSeq = AppPreferences.GetLoginUserSeq();
        }

        /// <summary>
        /// ページ画面ロード時に呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            string resourceString = "";
            if (mIsEditing)
            {
                // 保存ボタン
                resourceString = Common.GetResource("WD_SEL_03", null);
                buttonNext.Content = resourceString;
            }
            else
            {
                // 次へボタン
                resourceString = Common.GetResource("WD_BTN_02", null);
                buttonNext.Content = resourceString;
            }
            if (mIsEditing)
            {
                // UI 入力を禁止して処理中だと表示
                Dispatcher.Invoke(() =>
                {
                    // 処理中ビューを表示
                    Common.SetPageEnable(this, false);

                    mProcessingWindow = null;
                    mProcessingWindow = new ProcessingWindow();
                    string processingStr = Common.GetResource("WD_COMM_STATE_10", null);
                    mProcessingWindow.ShowWindow(processingStr);
                });
                // The list is built only when the synchronization callback arrives, so the page
                // stays disabled behind the processing window until then.
                mController.SynchronizeDBRequest();
            }
            else
            {
                // In new-registration mode the current data is shown without synchronizing first.
                DisplayMeasurerList();
            }
        }

        /// <summary>
        /// 写真や画像を追加する領域をクリックしたら、写真や画像を追加する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CardMeasurerControl_IconClicked(object sender, MouseButtonEventArgs e)
        {
            ChangeMeasurerIcon();
        }

        /// <summary>
        /// 削除タグをクリックしたら、Measurerを削除する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CardMeasurerControl_TrashTapped(object sender, MouseButtonEventArgs e)
        {
            DeleteMeasurer();
        }

        /// <summary>
        /// ＋アイコンをクリックしたら、新しい入力欄が追加される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imageAdd_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AddNewMeasurer();
        }

        /// <summary>
        /// 次へ（保存）ボタンをクリックしたら、入力欄内のMeasurerをDBに登録する
        /// DB登録が完了したら、Lumicube設定画面（5-1 付帯設定）画面に遷移する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            buttonNext.IsEnabled = false;

            // The button is disabled for one second on a background task and re-enabled through
            // the dispatcher, which damps repeated clicks; UpdateDB runs immediately and does not
            // wait for the delay.
            Task.Run(async () =>
            {
                await Task.Delay(1000);

                Dispatcher.Invoke(() =>
                {
                    buttonNext.IsEnabled = true;
                });
            });

            UpdateDB();
        }

        /// <summary>
        /// ListBoxとボタンGridの見えない部分をスクロールして
        /// ボタンGrid部をView内に表示させる。
        /// ListBox位置復帰用実装
        /// </summary>
        private void ResetPotision()
        {
            double moveney;
            double listBoxHeight;
            double gridHeight;

            listBoxHeight = listBoxMeasurer.ActualHeight;
            gridHeight = gridAddButton.ActualHeight;
            // Scrolling to the sum of the list height and the button grid height targets the
            // bottom of the content, which brings the add button into view after a row is
            // appended.
            moveney = listBoxHeight + gridHeight;
            scrollViewer.ScrollToVerticalOffset(moveney);
        }

        /// <summary>
        /// リストボックスにDBから取得した測定者名を登録する
        /// </summary>
        private void DisplayMeasurerList()
        {
            CreateDataSource();
            // The DataContext is set after the source is filled, so the list box binds to the
            // rebuilt rows.
            listBoxMeasurer.DataContext = mViewModel;
        }

        /// <summary>
        /// 本測定者一覧を取得し、mViewModelを作り直す
        /// </summary>
        private void CreateDataSource()
        {
            // viewModelをクリアする
            if (mViewModel.ViewDataSource.Count > 0)
            {
                mViewModel.ViewDataSource.Clear();
            }

            // mMeasurerList is replaced by the controller's result, which includes entries flagged
            // as deleted; only the view rows filter those out.
            mMeasurerList = mController.GetMeasurer();
            if (mMeasurerList.Count > 0)
            {
                // 管理者名を追加した文字列
                string name = mMeasurerList[0].MeasurerName;
                // UpdateDB strips this suffix off again before saving, so the suffix never reaches
                // the stored name.
                name += mAdminName;

                // 管理者アイコン名
                string adminIcon = mMeasurerList[0].MeasurerIcon;

                // 測定者設定画面表示文字列用データベース件数
                for (int i = 0; i < mMeasurerList.Count; i++)
                {
                    ViewMeasurer data = new ViewMeasurer();

                    // 現在のdbデータを取得して
                    if (mMeasurerList[i].DeleteFlag != DeleteFlg)
                    {
                        // The administrator is position 0 of the controller's list; if that entry
                        // carries the delete flag, it is skipped and no row is shown as
                        // administrator.
                        if (i == 0)
                        {
                            // 最初の要素だけは、管理者で上書きする
                            data.Measurer = mMeasurerList[i];
                            // 管理者名を追加した文字列
                            data.MeasurerName = name;
                            // 管理者アイコンは消さないようにする
                            data.TrashVisible = Visibility.Collapsed;
                            // The hidden trash icon and the index-0 check in DeleteMeasurer both
                            // keep this row from being deleted.
                            data.IsEnabled = false;

                            // 管理者アイコンを設定する
                            if (string.IsNullOrEmpty(adminIcon))
                            {
                                // 白グレーの標準アイコンを表示する
                                data.MeasurerIconBitmap = Icons.GetInitSelectedMeasurerIcon();
                            }
                            else
                            {
                                // DBにある管理者アイコン画像を表示する
                                data.MeasurerIconBitmap = Icons.GetUserPhoto(adminIcon);
                            }
                        }
                        else
                        {
                            // データの登録
                            data.Measurer = mMeasurerList[i];
                            data.MeasurerName = mMeasurerList[i].MeasurerName;
                            data.TrashVisible = Visibility.Visible;
                            // 削除タグを表示し、編集可能にする
                            data.IsEnabled = true;

                            // An empty icon name falls back to the standard icon; any other name
                            // is loaded as a stored photo.
                            if (string.IsNullOrEmpty(mMeasurerList[i].MeasurerIcon))
                            {
                                // 白グレーの標準アイコンを表示する
                                data.MeasurerIconBitmap = Icons.GetInitSelectedMeasurerIcon();
                            }
                            else
                            {
                                // DBにある測定者アイコン画像を表示する
                                data.MeasurerIconBitmap = Icons.GetUserPhoto(mMeasurerList[i].MeasurerIcon);
                            }
                        }

                        // 測定者名とボタンと写真や画像を追加する部分を作って、リストに追加する
                        mViewModel.ViewDataSource.Add(data);
                    }
                }
            }
            else
            {
                // With no stored measurers at all, a single blank entry is added so the list is
                // never empty.
                AddNewMeasurer();
            }
        }

        /// <summary>
        /// DB同期が完了したら呼び出される
        /// </summary>
        /// <param name="result"></param>
        /// <param name="errorMessage"></param>
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            // Dispatcher.Invoke runs this handling on the page's UI thread, whatever thread the
            // controller calls back on, because it touches controls and the view model.
            Dispatcher.Invoke(() =>
            {
                // UI 処理表示を解除
                if (mProcessingWindow != null)
                {
                    // The null check covers a callback that arrives before any processing window
                    // was created.
                    Common.SetPageEnable(this, true);
                    mProcessingWindow.CloseWindow();
                }

                if (mIsEditing)
                {
                    switch (mSeqNo)
                    {
                        // First callback after Page_Loaded: an error is shown, but the list is
                        // still built from whatever the controller returns, and then mSeqNo moves
                        // to MEASURER_UPDATED.
                        case (int)PageStatus.PAGE_LOADED:
                            // エラーメッセージをポップアップ表示
                            if (!result)
                            {
                                Common.ShowError(errorMessage);
                            }
                            // DB情報を取得してリストを表示する（初回だけ）
                            DisplayMeasurerList();
                            mSeqNo++;
                            break;
                        case (int)PageStatus.MEASURER_UPDATED:
                            // エラーメッセージをポップアップ表示
                            if (!result)
                            {
                                Common.ShowError(errorMessage);
                                // After a save, a failed synchronization only shows the error and
                                // leaves the current rows as they are.
                                break;
                            }
                            else
                            {
                                // 新規データを検索し直して、DBからリストを取得する
                                CreateDataSource();
                                // 情報更新（保存）されたら測定者プルダウンを設定し直す

                                // 更新完了に伴いパネルの更新を通知する
                                MainPage mainPage = Common.FindAncestor<MainPage>(this);

                                // When the page sits inside a MainPage, that page is asked to
                                // reload its measurer list; any exception from it is only logged.
                                if (mainPage != null)
                                {
                                    try
                                    {
                                        // 測定者が更新されたので、パネルに更新してもらう
                                        mainPage.UpdateMeasurerList();
                                    }
                                    catch (Exception ex)
                                    {
                                        Common.Log(ex.ToString());
                                    }
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // In new-registration mode, any finished synchronization, successful or not,
                    // moves on to the next registration page.
                    NavigateToNext();
                }
            });
        }

        /// <summary>
        /// ＋アイコンをクリックしたら、新しい入力欄を追加する
        /// </summary>
        private void AddNewMeasurer()
        {
            //ユーザーアイコン配列を初期化する
            Icons.GetUserIcons();

            // The new measurer goes into mMeasurerList, and the view row wraps the same object, so
            // names typed into the row reach the object that UpdateDB saves.
            Measurer measurer = new Measurer();
            measurer.UserSeq = mUserSeq;
            measurer.MeasurerName = "";
            // The stored icon name is NOT_SELECTED_MEASURER, while the row shows the initial
            // selected-icon bitmap; the two are set independently.
            measurer.MeasurerIcon = NOT_SELECTED_MEASURER;

            mMeasurerList.Add(measurer);

            ViewMeasurer viewMeasurer = new ViewMeasurer();

            viewMeasurer.Measurer = measurer;
            viewMeasurer.MeasurerName = "";
            viewMeasurer.MeasurerIconBitmap = Icons.GetInitSelectedMeasurerIcon();
            viewMeasurer.TrashVisible = Visibility.Visible;
            viewMeasurer.IsEnabled = true;

            // Appending the row and then scrolling keeps the new row and the add button in view.
            mViewModel.ViewDataSource.Add(viewMeasurer);

            // ボタン領域を表示する
            ResetPotision();
        }

        /// <summary>
        /// データベースに変更を通知する
        /// </summary>
        private void UpdateDB()
        {
            // UI 入力を禁止して処理中だと表示
            Dispatcher.Invoke(() =>
            {
                // 処理中ビューを表示
                Common.SetPageEnable(this, false);

                // The processing window is recreated on each call; each early return and a failed
                // save close it here, and a successful save leaves it for
                // OnDatabaseSynchronizeFinished to close.
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                string processingStr = Common.GetResource("WD_COMM_STATE_10", null);
                mProcessingWindow.ShowWindow(processingStr);
            });

            // 更新前にエラーチェックをしておく

            // データベース保存前処理
            List<Measurer> list = new List<Measurer>();

            // 入力のあったところだけをデータベースに保存に行く
            List<string> measurerChecker = new List<string>();

            // Rows are checked in order, and the first invalid name stops the save, so
            // SaveMeasurer is reached only when every non-deleted row passes.
            foreach (ViewMeasurer viewmea in mViewModel.ViewDataSource)
            {
                Measurer measurer = viewmea.Measurer;

                // テキストボックス内に保存
                measurer.MeasurerIcon = viewmea.Measurer.MeasurerIcon;
                // The edited name is copied onto the shared Measurer before any check, so even a
                // rejected save leaves the typed names on the objects.
                measurer.MeasurerName = viewmea.MeasurerName;

                // Rows flagged for deletion skip the name checks but are still added to the list,
                // so SaveMeasurer receives their delete flag.
                if (measurer.DeleteFlag != DeleteFlg)
                {
                    // 文字列チェック
                    // 本ラベルが空のとき
                    // 管理者名が空文字のとき
                    if (viewmea.MeasurerName.Equals(string.Empty) ||
                        viewmea.MeasurerName.Equals(mAdminName))
                    {
                        // A name equal to mAdminName is what remains of the administrator row when
                        // its own part is empty.
                        if (mProcessingWindow != null)
                        {
                            // UI 処理表示を解除
                            Common.SetPageEnable(this, true);
                            mProcessingWindow.CloseWindow();
                        }

                        // 空白を登録しようとして吐かれたエラーを表示
                        Common.ShowError(Common.GetResource("WD_ERR_06", null) + Environment.NewLine + Common.GetResource("WD_ERR_15", null));
                        return;
                    }

                    // DB更新時に名前が重複してときは、エラーメッセージを表示してあげる
                    if (measurerChecker.Contains(viewmea.MeasurerName))
                    {
                        // The duplicate test compares the raw row text with names already
                        // collected, which are stored after suffix stripping. For example, an
                        // administrator row shown as N followed by mAdminName records N, so a
                        // later row named N is rejected.
                        if (mProcessingWindow != null)
                        {
                            // UI 処理表示を解除
                            Common.SetPageEnable(this, true);
                            mProcessingWindow.CloseWindow();
                        }

                        // 登録しようとして吐かれたエラーを表示
                        Common.ShowError(Common.GetResource("WD_ERR_06", null) + Environment.NewLine + Common.GetResource("WD_ERR_16", null));
                        return;
                    }

                    // もし、管理者入力欄に書き込んだ文字に余計な文字が追加されていたら、
                    // ここで整える
                    if (viewmea.MeasurerName.Contains(Common.GetResource("WD_r5_02", null)))
                    {
                        // Contains looks for the bare resource text, while Replace removes the
                        // full bracketed mAdminName, so a name of N followed by mAdminName is
                        // saved as N.
                        StringBuilder sb = new StringBuilder(viewmea.MeasurerName);
                        sb.Replace(mAdminName, null);

                        measurer.MeasurerName = sb.ToString();
                    }

                    // 同じ名前の重複入力チェッカーにする
                    measurerChecker.Add(measurer.MeasurerName);
                }
                // データをまとめる
                list.Add(measurer);
            }

            // データを更新するので、DBをたたく
            if (mController.SaveMeasurer(list))
            {
                // 変更を加えると直ぐ更新
                mController.SynchronizeDBRequest();
            }
            else if (mProcessingWindow != null)
            {
                // UI 処理表示を解除
                Common.SetPageEnable(this, true);
                // When SaveMeasurer reports failure no synchronization follows, so the processing
                // window must be closed here.
                mProcessingWindow.CloseWindow();
            }
        }

        /// <summary>
        /// 外部から更新を要求されたときに、入力内容を保存する
        /// </summary>
        public void UpdateRequest()
        {
            // Runs the same validation and save as the next/save button, without the one-second
            // button lock.
            UpdateDB();
        }

        /// <summary>
        /// 入力欄を削除する
        /// </summary>
        private void DeleteMeasurer()
        {
            int index;
            // The row is taken from the list box selection, not from the card that raised the
            // event.
            index = listBoxMeasurer.SelectedIndex;

            // Index 0 is the administrator row and is never deleted.
            if (index == LIST_FIRST_SELECTED)
            {
                return;
            }
            if (listBoxMeasurer.Items.Count < 1)
            {
                return;
            }

            // 情報削除インフォメーション
            if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_03", null)))
            {
                // Deletion goes ahead only after the user confirms the information dialog.
                MainPage mainPage = Common.FindAncestor<MainPage>(this);

                if (mainPage != null)
                {
                    // While editing, deletion is refused when this row's index equals the index
                    // selected in the main page's measurer combo box; the two lists are compared
                    // by position only.
                    int measureSeq = mainPage.comboBoxMeasurer.SelectedIndex;
                    // スタンバイ画面での選択項目が、設定画面で編集している本測定者と
                    // 同じだった場合、削除できなくする
                    if (mIsEditing == true && measureSeq == index)
                    {
                        Common.ShowError(Common.GetResource("WD_ERR_22", null));
                        return;
                    }
                }
                // 更新画面テキストをセットする
                string changeMeasurer = mViewModel.ViewDataSource[index].MeasurerName;
                Measurer measurer;
                measurer   = mViewModel.ViewDataSource[index].Measurer;
                // The currently typed name is copied onto the Measurer first, so the name count
                // below uses the edited text.
                measurer.MeasurerName = changeMeasurer;
                // A measurer with RowID 0 whose name occurs at least twice in mMeasurerList is
                // removed outright. Any other measurer stays in the view, flagged and hidden, so
                // UpdateDB still passes it to SaveMeasurer.
                if (measurer.RowID == 0 && GetIndexOfMeasurerList(measurer) == true)
                {
                    // 新しく登録されてDBから値が来ていない場合は直接リストから削除する
                    mMeasurerList.RemoveAll(m => ReferenceEquals(m, measurer));
                    // The row is removed from both lists.
                    mViewModel.ViewDataSource.RemoveAt(index);
                }
                else
                {
                    // 更新予期リストから指定のものを削除する
                    measurer.DeleteFlag = DELETE_CHECK_ON;
                    // 表示上からViewModelを削除する
                    mViewModel.ViewDataSource[index].Visible = Visibility.Collapsed;
                    mViewModel.ViewDataSource[index].Measurer.DeleteFlag = DELETE_CHECK_ON;
                }
            }
        }


        /// <summary>
        /// 該当の項目は分類項目リストの中に2つ以上あるかどうか
        /// </summary>
        /// <param name="measurer">判定する項目</param>
        /// <returns>true:2つ以上 false:2つ未満</returns>
        private bool GetIndexOfMeasurerList(Measurer measurer)
        {
            // Counts entries with an equal name using ordinal string comparison, including the
            // passed measurer itself when it is in the list; two rows both named A give a count of
            // 2 and return true.
            int cnt = 0;
            for (int i = 0; i < mMeasurerList.Count; i++)
            {
                if (measurer.MeasurerName.Equals(mMeasurerList[i].MeasurerName))
                {
                    cnt++;
                }
            }
            if (cnt >= 2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// カメラや画像を添付するエリアタップで、カメラや画像を添付する
        /// </summary>
        private void ChangeMeasurerIcon()
        {
            // The selected index picks both the row whose Measurer is handed to the dialog and the
            // row whose bitmap is refreshed afterwards.
            int i = listBoxMeasurer.SelectedIndex;

            ChangeMeasurerIconWindow dialog = new ChangeMeasurerIconWindow();
            dialog.Measurer = mViewModel.ViewDataSource[i].Measurer;
            // 表示
            try
            {
                // If ShowDialog throws, the exception is only logged, and the row is still
                // refreshed from dialog.Measurer.
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }

            // 画像表示
            mViewModel.ViewDataSource[i].MeasurerIconBitmap = Icons.GetUserPhoto(dialog.Measurer.MeasurerIcon);
            // The bitmap is reloaded from dialog.Measurer's icon name even when nothing was
            // changed, and dialog.Measurer is assigned back to the row.
            mViewModel.ViewDataSource[i].Measurer = dialog.Measurer;
        }

        /// <summary>
        /// 新規登録から呼び出されると
        /// NavigateToNextPageが呼ばれ次の画面に遷移する
        /// </summary>
        private void NavigateToNext()
        {
            // 測定者登録完了画面の親
            NewRegisterPage newRegisterPage =
                Common.FindAncestor<NewRegisterPage>(this);

            // Does nothing when the page is not hosted inside a NewRegisterPage.
            if (newRegisterPage != null)
            {
                // Lumicube設定画面（5-1 付帯設定）に移行する
                newRegisterPage.NavigateToNextPage();
            }
        }

        /// <summary>
        /// Backing field for IsEditing; it defaults to false, which selects the new-registration
        /// flow.
        /// </summary>
        private bool mIsEditing;
    }
}
