/*
 * Manages named measurement sets and the measurement points in each, lets the user add, rename,
 * delete and move them, then saves them to the local database and requests a server
 * synchronization. Loading reads every set and its points from MeasurementPointController into
 * mAllPointList, and creates a default set from bundled CSV resources when the database has none
 * and the page is not in editing mode. CreateDisplayData then wraps the live points in ViewPoint
 * rows, held per set in mDisplayAllPointList, and every later edit works on those rows. The view
 * model's SetDataSource lists the visible set names, and PointDataSource shows the selected set's
 * rows, refilled when the set selection changes. Deleting a set or a stored point only sets its
 * delete flag, so UpdateDB can validate and save each set before calling SynchronizeDBRequest. The
 * sync callback uses IsEditing and mSeqNo to decide between loading, navigating on and closing the
 * window.
 */
namespace LumitesterSC
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Interaction logic for SetMeasurementPointPage.xaml
    /// </summary>
    public partial class SetMeasurementPointPage : Page, MeasurementPointController.MeasurementPointControllerDelegate, SelectMeasurementSetWindow.SelectMeasurementSetWindowDelegate
    {
        /// <summary>
        /// View model whose SetDataSource holds the visible set names and whose PointDataSource
        /// holds the selected set's rows; both list views bind to it once DisplayPointSet sets
        /// their DataContext.
        /// </summary>
        private VMSetMeasurementPoint mViewModel;
        /// <summary>
        /// True while the selected set's name is being edited; EditSetName flips it and
        /// ChangeEditButtonStyle reflects it on the rename button and name box.
        /// </summary>
        private bool mIsEditMode;

        /// <summary>
        /// Index into SetDataSource of the selected set, copied from the set list on every
        /// selection change and -1 when nothing is selected; most handlers index SetDataSource with
        /// it directly.
        /// </summary>
        private int mSetSelectIndex;
        /// <summary>
        /// Row index in PointDataSource of the selected point, used by the icon dialog to pick the
        /// row whose DTO it replaces.
        /// </summary>
        private int mPointSelectIndex;

        /// <summary>
        /// Name the selected set had when rename mode began; compared with newSetName to tell a
        /// real rename from an unchanged name.
        /// </summary>
        private string currentSetName = string.Empty;
        private string newSetName = string.Empty;

        // 定義
        private const int DELETE_CHECK_OFF = 0;
        private const int DELETE_CHECK_ON = 1;

        private const int LIST_NOT_SELECTED = -1;  // 未選択状態の場合は"-1"
        private const int LIST_FIRST_SELECTED = 0; // リストが選択された状態で、そのリストが最初の一回目の選択の場合は"0"

        private const int MAX_POINT_NUMBER = 1000;
        private const int MAX_SET_NUMBER = 100;
        /// <summary>
        /// Accepts one or more of the characters 0 to 9 and nothing else; used for both typed and
        /// pasted input.
        /// </summary>
        private Regex mRegex = new Regex("^[0-9]+$");

        // DBから取ってきたリスト
        private MeasurementPointController mController;
        /// <summary>
        /// Working copy keyed by set name, whose ViewPoint rows share their MeasurementPoint
        /// objects with mAllPointList. Keys of deleted sets and rows flagged deleted stay here so
        /// UpdateDB can save the flags; SetDataSource and PointDataSource hide them.
        /// </summary>
        private Dictionary<string, List<ViewPoint>> mDisplayAllPointList;
        /// <summary>
        /// Set name to point list as read from the database or built from the templates;
        /// IsUnsavedChanges treats its keys and values as the saved state.
        /// </summary>
        private Dictionary<string, List<MeasurementPoint>> mAllPointList;

        /// <summary>
        /// One past the highest numeric suffix among generated set names, recomputed by
        /// GetNewSetName before each use.
        /// </summary>
        private int mSetNum = 0;
        /// <summary>
        /// Set names returned by GetSetNameList; when the database has none, GetInitialPointList
        /// adds the single default name at index 0.
        /// </summary>
        private List<string> mSetList;
        /// <summary>
        /// Scratch list for the default points; this same instance becomes the value stored in
        /// mAllPointList, so clearing it also empties that entry.
        /// </summary>
        private List<MeasurementPoint> mPointList;
        /// <summary>
        /// Logged-in user's sequence number, read once in the constructor and used to query and tag
        /// points.
        /// </summary>
        private int mUserSeq;

        // 指定管理が開いた時にインジケーターを使用するから必要な変数
        private ProcessingWindow mProcessingWindow;
        /// <summary>
        /// Counts finished synchronizations in editing mode: 0 means the load-time sync is pending,
        /// 1 means the next callback follows a save. It is compared with PageStatus values.
        /// </summary>
        private int mSeqNo = 0;

        // 重複してくる可能性を防ぐため、DB仕様とは関係なく一連番号で測定点行を判断するようにする。
        private int mPointNumber = 0;

        // 指定更新ページから移動時、測定セット名称変更の有無を判断するようにする。
        private List<string> mChangeSetList;
        /// <summary>
        /// Lets the hosting page show or hide the next button; there is no getter.
        /// </summary>
        public Visibility NextButtonVisible
        {
            set
            {
                buttonNext.Visibility = value;
            }
        }

        /// <summary>
        /// States that OnDatabaseSynchronizeFinished compares against mSeqNo.
        /// </summary>
        private enum PageStatus
        {
            PAGE_LOADED = 0,
            MEASUREMENTPOINT_UPDATE = 1,
        }

        // ビジネスタイプごとの測定点設定ファイルの形式
        // [測定点ID],[測定点名],[基準値],[規格値]
        private int mBusinessType;
        /// <summary>
        /// Set by the host before the page loads. True selects the editing flow: a sync runs before
        /// loading, no default set is created, and a finished save closes the window instead of
        /// navigating on.
        /// </summary>
        private bool mIsEditing;

        /// <summary>
        /// Chooses which BusinessTypeN.csv selects the default points; only values 1 to 4 produce a
        /// default set.
        /// </summary>
        public int BusinessType { get => mBusinessType; set => mBusinessType = value; }
        public bool IsEditing { get => mIsEditing; set => mIsEditing = value; }

        /// <summary>
        /// Builds the controller with this page as its delegate, so callbacks such as
        /// OnDatabaseSynchronizeFinished reach this page. It starts out of edit mode and hooks the
        /// point list's container generator so the loading indicator closes once the rows are
        /// realized.
        /// </summary>
        public SetMeasurementPointPage()
        {
            InitializeComponent();
            this.mController = new MeasurementPointController();
            this.mController.Delegate = this;
            this.mViewModel = new VMSetMeasurementPoint();
            this.ChangeEditButtonStyle(this.mIsEditMode);
            this.mSetList = new List<string>();
            this.mPointList = new List<MeasurementPoint>();
            this.mDisplayAllPointList = new Dictionary<string, List<ViewPoint>>();
            this.mAllPointList = new Dictionary<string, List<MeasurementPoint>>();
            this.mChangeSetList = new List<string>();

            this.mUserSeq = AppPreferences.GetLoginUserSeq();
            this.listViewMeasurementPoint.ItemContainerGenerator.StatusChanged += OnGeneratorStatusChanged;
        }

        /// <summary>
        /// Closes the indicator that Page_Loaded or DisplayPointSet opened once the point list has
        /// generated its item containers. Clearing the field makes this act once per indicator,
        /// although the generator status can change many times.
        /// </summary>
        private void OnGeneratorStatusChanged(object sender, System.EventArgs e)
        {
            // コンテナ生成が終了したかどうかをチェックする
            if (listViewMeasurementPoint.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // インジケータを閉じる
                Dispatcher.Invoke(() =>
                {
                    if (mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        mProcessingWindow.Close();
                        mProcessingWindow = null;
                    }
                });
            }
        }

        // ページが読み込める時の設定
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Editing mode synchronizes with the server before anything is shown; DisplayPointSet
            // then runs from the sync callback while mSeqNo is still PAGE_LOADED.
            if (mIsEditing)
            {
                Dispatcher.Invoke(() =>
                {
                    // ページ、全Buttonを無効化
                    Common.SetPageEnable(this, false);
                    this.mProcessingWindow = null;
                    this.mProcessingWindow = new ProcessingWindow();
                    this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
                });

                mController.SynchronizeDBRequest();
            }
            else
            {
                // 通常起動の場合は指定移動ボタンを非表示
                this.buttonMoveMeasurementPoint.Visibility = Visibility.Collapsed;
                // Normal mode loads straight from the local database, where an empty set list is
                // filled with the default set.
                this.DisplayPointSet();
            }
        }

        // 測定セット追加ボタンを押した時の処理 
        private void imageAdd_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.AddNewPointSet();
        }

        // 測定点追加ボタンを押した時の処理
        private void imageAddMeasurementPoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A point can be added only when at least one set exists, because AddMeasurementPoint
            // indexes SetDataSource with the selection.
            if (this.mDisplayAllPointList.Count > 0)
            {
                this.AddMeasurementPoint();
            }
        }

        // 測定セット削除ボタンを押した時の処理
        private void OnClickMeasurementSetDeleteButton(object sender, RoutedEventArgs e)
        {
            // At least one set must remain, so with a single set listed the error replaces the
            // confirmation.
            if(this.listViewPointSet.Items.Count > 1)
            {
                if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_02")))
                {
                    this.DeletePointSet();
                }
            }
            else
            {
                string errorMessage = Common.GetResource("WD_ERR_06");
                string additionalMessage = Common.GetResource("WD_ERR_11");
                Common.ShowError(errorMessage + Environment.NewLine + additionalMessage);
            }
        }

        //測定点削除ボタンを押した時の処理
        private void ButtonDeleteMeasurementPoint_Click(object sender, RoutedEventArgs e)
        {
            // 削除対象データを確認
            bool hasItemsToDelete = mViewModel.PointDataSource.Any(viewContent => viewContent.IsCheckMeasurementPoint == true);
            if (!hasItemsToDelete)
            {
                Common.ShowError(Common.GetResource("WD_CHK_27"));
                return;
            }

            // ロジック削除
            if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_06")))
            {
                // Checked row indices are deleted from highest to lowest so each removal from
                // PointDataSource keeps the pending indices valid. For checked rows 1 and 3, row 3
                // goes first; in ascending order the old row 3 would already have shifted to 2.
                foreach (int deleteIndex in mViewModel.PointDataSource
                    .Select((item, index) => new { Item = item, Index = index })
                    .Where(x => x.Item.IsCheckMeasurementPoint)
                    .OrderByDescending(x => x.Index)
                    .Select(x => x.Index)
                    .ToList())
                {
                    DeleteMeasurementPoint(deleteIndex);
                }
            }
        }

        // 測定セット名の編集が完了できるようにする。
        private void buttonReNamePointSet_Click(object sender, RoutedEventArgs e)
        {
            // データソースのName変更をする。今までUIの表示つど変更していたのをButtonクリック時にだけ操作するようにした。
            this.EditSetName();
        }
        /// <summary>
        /// Toggles rename mode for the selected set. Entering records the current name and locks
        /// the other controls. Leaving validates the typed name, moves the set's points, dictionary
        /// key and list entry to it, and unlocks the controls. A rejected name keeps the page in
        /// rename mode.
        /// </summary>
        private void EditSetName()
        {
            mIsEditMode = !mIsEditMode;

            // 名称者に挿げ替え
            if (false == mIsEditMode)
            {
                // The name box is writable only in rename mode, so its text is the proposed name.
                this.newSetName = textBoxNewPointSetName.Text;

                // An empty name is refused without a message. Setting the flag back means the next
                // click tries again, and the early return leaves the button style unchanged.
                if (string.IsNullOrEmpty(this.newSetName))
                {
                    this.mIsEditMode = true;
                    return;
                }

                // ユーザーがUIから直接測定セット名を変更した場合、データソースは変更されるから名称変更前と比較できなくなる。そのため変更前の値をFieldから持っておくようにする。
                if (this.mViewModel.SetDataSource.Contains(this.newSetName) && this.newSetName != this.currentSetName)
                {

                    Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_ERR_14"));
                    this.mIsEditMode = true;
                    return;
                }

                // The set list is disabled while renaming, so this is the same set as
                // currentSetName. The old name is recorded even when the new name is identical,
                // which makes IsUnsavedChanges report a change afterwards.
                string tempName = this.mViewModel.SetDataSource[this.mSetSelectIndex];

                // 名称変更された測定セットを記録する。
                if (!this.mChangeSetList.Contains(tempName))
                {
                    this.mChangeSetList.Add(tempName);
                }

                // 変更後の測定セット名が既に存在する場合、削除済みの測定点をDBに保存する。
                if (this.newSetName != this.currentSetName && this.mDisplayAllPointList.Keys.Contains(this.newSetName))
                {
                    // A changed name that is already a key belongs to a set removed by
                    // DeletePointSet, whose key stays in the dictionary until RenameKey below
                    // overwrites it. That set's stored points flagged deleted are saved first;
                    // every DTO there takes its row's edited values.
                    foreach (var pointList in mDisplayAllPointList.Where(x => x.Key == this.newSetName).Select(x => x.Value))
                    {
                        List<MeasurementPoint> measurePointList = new List<MeasurementPoint>();
                        List<string> pointNameList = new List<string>();
                        foreach (ViewPoint point in pointList)
                        {
                            point.MeasurementPoint.Point = point.Point;
                            point.MeasurementPoint.RefValue1 = point.RefValue1;
                            point.MeasurementPoint.RefValue2 = point.RefValue2;
                            // RowID 0 marks a point never saved, so only flagged rows that already
                            // exist in the database are sent.
                            if (point.MeasurementPoint.Deleteflag == DELETE_CHECK_ON && point.MeasurementPoint.RowID != 0)
                            {
                                    measurePointList.Add(point.MeasurementPoint);
                                    pointNameList.Add(point.Point);
                            }
                        }

                        if (measurePointList.Count > 0)
                        { 
                            this.mController.SaveMeasurementPoint(measurePointList);
                        }
                    }
                }

                // 名称変更以前のリストの測定セット名称をすべて変更する。
                foreach (var viewPoint in this.mDisplayAllPointList[this.currentSetName])
                {
                    // Every DTO in the set, flagged ones included, takes the new name so a later
                    // save files them under it.
                    viewPoint.MeasurementPoint.Set = this.newSetName;
                }

                // リスト内の編集しようとするリストのKeyを削除して、Keyを編集後の値に代入
                mDisplayAllPointList.RenameKey(this.currentSetName, this.newSetName);

                // The index is kept before the list entry is replaced so the selection can be put
                // back on the renamed set.
                int tempSelectedIndex = this.mSetSelectIndex;
                this.mViewModel.SetDataSource[this.mSetSelectIndex] = this.newSetName;
                this.listViewPointSet.SelectedIndex = tempSelectedIndex;

                // Unlocks the other controls and makes the name box read-only again.
                SetControlEnable(true);

                // 測定セット切り替え
                this.listViewPointSet.SelectedIndex = this.mSetSelectIndex;
            }
            else
            {
                // Locks the lists and action buttons so the selected set cannot change mid-rename;
                // SetControlEnable(false) also makes the name box writable.
                this.SetControlEnable(false);
                this.currentSetName = this.mViewModel.SetDataSource[this.mSetSelectIndex];
            }

            this.ChangeEditButtonStyle(this.mIsEditMode);
        }

        // 測定点アイコン選択画面を出す
        private void imageMeasurementPointIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the icon dialog in edit mode for the selected row; an empty returned list
            // leaves the row unchanged.
            List<MeasurementPoint> pointList = this.DisplayEditPointWindow(true);
            if (pointList.Count > 0)
            {
                // Only the DTO and the picture are replaced; the row's edited name and reference
                // values stay as they are.
                this.mViewModel.PointDataSource[this.mPointSelectIndex].MeasurementPoint = pointList[0];

                BitmapImage bitmapPhoto = Icons.GetDisplayPointImage(pointList[0].Photo);
                // When the image cannot be loaded, the old picture stays.
                if (bitmapPhoto != null)
                {
                    this.mViewModel.PointDataSource[this.mPointSelectIndex].Photo = bitmapPhoto;
                }
            }
        }

        // 選択された測定点を他の測定セットに移動する。
        private void ButtonMoveMeasurementPoint_Click(object sender, RoutedEventArgs e)
        {
            List<ViewPoint> selectedPoints = this.mViewModel.PointDataSource.Where(item => item.IsCheckMeasurementPoint == true).ToList();
            if (!selectedPoints.Any()) // 指定した測定点がない場合
            {
                Common.ShowError(Common.GetResource("WD_CHK_27"), "");
                return;
            }

            // Moving is refused while edits are unsaved, because completing a move reloads every
            // list from the database and would drop them.
            if(IsUnsavedChanges() == true)
            {
                string popupWindowContent = null;
                if (AppPreferences.IsGuestUser())
                {
                    popupWindowContent = Common.GetResource("WD_ERR_64");
                }
                else
                {
                    popupWindowContent = Common.GetResource("WD_ERR_58");
                }
                Common.ShowError(popupWindowContent, "");
                return;
            }

            Common.ShowInformation(Common.GetResource("WD_ERR_56"), "");
            // Destinations are the other sets that still have a live point; sets just added with
            // no points, deleted sets and the current set are left out.
            string currentSet = this.mViewModel.SetDataSource[this.mSetSelectIndex];

            // 現在指定を除外して、 指定一覧抽出
            List<string> moveToPointSetList = this.mDisplayAllPointList
                .Where(kvp => kvp.Value.Any(p => p.MeasurementPoint.Deleteflag != DELETE_CHECK_ON)) // 削除されない測定点が存在するか確認
                .Select(kvp => kvp.Key) // キーを取得
                .Where(key => key != currentSet) // 現在指定は除外
                .ToList(); // リストに変換

            // ウィンドウ表示
            var moveToSetWindow = new SelectMeasurementSetWindow(moveToPointSetList, selectedPoints)
            {
                Owner = Window.GetWindow(this),
                Delegate = this
            };
            // Modal. The page is the window's Delegate and implements
            // OnCompletedMeasurementSetMoved.
            moveToSetWindow.ShowDialog(); // 指定移動ウィンドウ表示
        }

        // 選択された測定点を他セットに移動完了
        public void OnCompletedMeasurementSetMoved(int selectedIndex)
        {
            // Discards all in-memory state, the loaded snapshot included, and reloads from the
            // database. selectedIndex is stored before DisplayPointSet runs, and SetSetName reads
            // it there.
            this.mViewModel.PointDataSource.Clear();
            this.mViewModel.SetDataSource.Clear();
            this.mAllPointList.Clear();
            this.mDisplayAllPointList.Clear();
            this.mSetList.Clear();
            this.mPointList.Clear();
            this.mSetSelectIndex = selectedIndex;

            this.DisplayPointSet();
        }

        /// <summary>
        /// Saving starts the sync, whose callback then navigates on or closes the window.
        /// </summary>
        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateDB();
        }

        // 測定セットを選択した時の測定点表示設定
        // 選択測定セットが変更されるたびにPointDataSourceに選択した測定セットにある測定点を再表示する。
        private void listViewPointSet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads PointDataSource for the newly selected set and clears the check marks of the
            // rows now shown, so a bulk delete or move does not start from stale checks.
            ListView view = (ListView)sender;

            // ビューモデルのデータを更新
            this.mSetSelectIndex = view.SelectedIndex;
            // -1 arrives when the selected entry is removed or the list is cleared; the previous
            // rows then stay in PointDataSource.
            if (this.mSetSelectIndex != LIST_NOT_SELECTED)
            {
                string selectedSet = this.mViewModel.SetDataSource[this.mSetSelectIndex];
                this.GetPointList(selectedSet);
            }

            foreach (ViewPoint viewPoint in this.mViewModel.PointDataSource)
            {
                viewPoint.IsCheckMeasurementPoint = false;
            }

            this.CheckBox_AllSelect.IsChecked = false;
        }

        private void listViewMeasurementPoint_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.mPointSelectIndex = this.listViewMeasurementPoint.SelectedIndex;
        }

        /// <summary>
        /// Public entry to the same save path as the next button.
        /// </summary>
        public void UpdateRequest()
        {
            this.UpdateDB();
        }

        // ビジネスタイプの初期化
        // 全測定点リスト取得
        // 取得失敗した場合リストを必要な情報で初期化していく。
        private void GetInitialPointList()
        {
            // 既存のListに入っていた測定点と重複する恐れがあるから、Listを初期化する。
            if (this.mPointList.Count > 0)
            {
                this.mPointList.Clear();
            }

            // ビジネスタイプが1から4以外の場合は返す。
            if (this.mBusinessType < 1 || this.mBusinessType > 4)
            {
                return;
            }

            // Resource key of the default set name by business type: type 1 takes the first key
            // and type 4 the last.
            string[] PointSetNameArr = new string[4] { "WD_r3_02", "WD_r3_03", "WD_r3_04", "WD_r3_05", };
            // mSetList is empty here, so this name lands at index 0, which the DTOs and the
            // dictionary key below use.
            this.mSetList.Add(Common.GetResource(PointSetNameArr[this.mBusinessType - 1]));

            // ビジネスタイプごとの測定点インデックス
            List<int> pointTypeList = this.GetTypeIndex();

            // 測定点DTO生成 
            List<MeasurementPoint> pointTypeTempList = this.GetTypeMeasurementPoint();

            // ビジネスタイプに該当する測定点をLocal Listに追加
            for (int i = 0; i < pointTypeList.Count; i++)
            {
                // Each index from the business-type file picks a row of InitialPointList.csv; an
                // index at or past the template count throws here.
                int index = pointTypeList[i];
                MeasurementPoint point = pointTypeTempList[index];
                this.mPointList.Add(point);
            }

            // DBにデータを保存し、全体リストに追加
            this.mController.SaveMeasurementPoint(this.mPointList);
            // The list object itself is stored, so the snapshot entry and mPointList are one
            // instance.
            this.mAllPointList.Add(this.mSetList[0], this.mPointList);
        }

        // ビジネスタイプの測定点インデックスを取得
        private List<int> GetTypeIndex()
        {
            // Turns each non-empty line of the business-type file into the integer in its first
            // comma field; a line starting "5," yields 5, which selects the sixth template row.
            List<int> pointTypeList = new List<int>();

            // ビジネスタイプの測定点設定ファイルを読み取って "," で分ける。
            List<string> pointTypeTemp = this.ReadTypeFiles();
            for (int i = 0; i < pointTypeTemp.Count; i++)
            {
                int pointTypeTempLine = UtilParse.TryParseInt(pointTypeTemp[i].Split(',')[0]);
                pointTypeList.Add(pointTypeTempLine);
            }

            return pointTypeList;
        }

        // 初期測定点のDTO作り
        private List<MeasurementPoint> GetTypeMeasurementPoint()
        {
            // 測定点DTO生成
            List<MeasurementPoint> list = new List<MeasurementPoint>();

            // Each template line gives a resource key for the name in field 0 and the two
            // reference values in fields 1 and 2.
            List<string> pointInitialList = this.ReadInitialPointList();

            // Listにセットするアイコンをすべて取得
            List<string> pointPhotoList = Icons.GetPointIcons(false);

            for (int i = 0; i < pointInitialList.Count; i++)
            {
                MeasurementPoint newMeasurementPoint = new MeasurementPoint();
                string[] data = pointInitialList[i].Split(',');
                
                newMeasurementPoint.UserSeq = mUserSeq;
                newMeasurementPoint.Point = Common.GetResource(data[0]);
                // Icons are matched by line position, so the icon list needs at least as many
                // entries as the template has lines.
                newMeasurementPoint.Photo = pointPhotoList[i];
                // All defaults go into the single default set, and UserSeq ties them to the
                // logged-in user.
                newMeasurementPoint.Set = this.mSetList[0];
                newMeasurementPoint.RefValue1 = UtilParse.TryParseFloat(data[1]);
                newMeasurementPoint.RefValue2 = UtilParse.TryParseFloat(data[2]);

                list.Add(newMeasurementPoint);
            }

            return list;
        }


        // 初期測定点設定ファイルを読み取って改行("\n")で分ける。
        private List<string> ReadInitialPointList()
        {
            // パス作成
            string stringFolder = string.Empty;
            // Read as an application resource through a relative URI, not from disk; stringFolder
            // stays empty, so the path is the folder plus the file name.
            string pathName = "/View/NewRegister/SetMeasurementPoint/BUSINESS_TYPE_FILES/";
            string fileName = "InitialPointList.csv";

            string stringPath = stringFolder + pathName + fileName;
            // 読み取り (アセンブリ参照から読み取る)
            string stringData = string.Empty;
            StreamReader readerData = null;

            System.Windows.Resources.StreamResourceInfo streamResourceInfo = Application.GetResourceStream(new System.Uri(stringPath, System.UriKind.Relative));
            using (readerData = new StreamReader(streamResourceInfo.Stream, Encoding.UTF8))
            {
                stringData = readerData.ReadToEnd();
            }

            // Lines are split on the newline character alone and blank ones are dropped, so a
            // trailing newline adds no empty row.
            string[] lines = stringData.Split('\n');
            List<string> data = new List<string>();
            foreach (string tempLine in lines)
            {
                if (string.IsNullOrEmpty(tempLine))
                {
                    continue;
                }

                data.Add(tempLine);
            }

            return data;
        }
        
        // ビジネスタイプ1から4の設定を取る
        private List<string> ReadTypeFiles()
        {
            // パス作成
            string stringFolder = string.Empty;
            string pathName = "/View/NewRegister/SetMeasurementPoint/BUSINESS_TYPE_FILES/";

            stringFolder += pathName;
            // Any type outside 1 to 4 yields null; GetInitialPointList checks the range first, so
            // GetTypeIndex is not reached with it.
            switch (this.mBusinessType)
            {
                case 1:
                    stringFolder += "BusinessType1.csv";
                    break;
                case 2:
                    stringFolder += "BusinessType2.csv";
                    break;
                case 3:
                    stringFolder += "BusinessType3.csv";
                    break;
                case 4:
                    stringFolder += "BusinessType4.csv";
                    break;
                default:
                    return null;
            }

            // 読み取り (アセンブリ参照から読み取る)
            string stringData = string.Empty;
            StreamReader readerData = null;

            System.Windows.Resources.StreamResourceInfo streamResourceInfo = Application.GetResourceStream(new System.Uri(stringFolder, System.UriKind.Relative));
            using (readerData = new StreamReader(streamResourceInfo.Stream, Encoding.UTF8))
            {
                stringData = readerData.ReadToEnd();
            }

            // "\n"で分けたら, 各行に各測定点タイプがindexで帰ってくる
            string[] lines = stringData.Split('\n');
            List<string> data = new List<string>();
            foreach (string tempLine in lines)
            {
                if (string.IsNullOrEmpty(tempLine))
                {
                    continue;
                }

                data.Add(tempLine);
            }

            return data;
        }

        // 測定点セットを表示
        private void DisplayPointSet()
        {
            // ページ、全Buttonを無効化
            this.Dispatcher.Invoke(() =>
            {
                // Disables the page and shows the indicator on the UI thread;
                // OnGeneratorStatusChanged or the empty-database branch below closes it.
                Common.SetPageEnable(this, false);
                this.mProcessingWindow = null;
                this.mProcessingWindow = new ProcessingWindow();
                this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_11"));
            });

            // Database reads run on a worker thread, and every control access goes back through
            // Dispatcher.Invoke.
            Task.Factory.StartNew(() =>
            {
                GetDBPointSetList();

                // With nothing loaded there are no point rows to wait for, so the indicator is
                // closed here; the display steps below still run and leave the lists empty.
                if (this.mAllPointList.Count == 0)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        if (this.mProcessingWindow != null)
                        {
                            // プログレスバー表示Windowを閉じる
                            this.mProcessingWindow.CloseWindow();
                            Common.SetPageEnable(this, true);
                        }
                    });
                }

                // 事前にDBから取ってきたSet情報、測定点情報で、UI表示される情報を作る。
                this.Dispatcher.Invoke(() =>
                    {
                        // Order matters: CreateDisplayData builds the dictionary that GetSetList
                        // copies into SetDataSource, and SetSetName reads that list.
                        this.CreateDisplayData();
                        this.GetSetList();
                        this.SetSetName();

                        this.listViewMeasurementPoint.DataContext = this.mViewModel;
                        this.listViewPointSet.DataContext = this.mViewModel;

                        // Selecting the first set raises SelectionChanged, which fills
                        // PointDataSource through GetPointList.
                        this.listViewPointSet.SelectedIndex = LIST_FIRST_SELECTED;
                    });
                });
        }

        // 測定点表示用リストと画面イベント処理をするためにパラメータを2重化しておく処理
        private void CreateDisplayData()
        {
            // Copies each loaded set into ViewPoint rows. Each row keeps a reference to the same
            // DTO plus its own copies of the name and reference values, which the grid edits until
            // a save writes them back. Flagged points are left out, and a set with no live point
            // gets no entry, so it never appears in the set list.
            if (this.mAllPointList.Count > 0)
            {
                foreach (var pair in this.mAllPointList)
                {
                    List<ViewPoint> tempPointList = new List<ViewPoint>();

                    foreach (var point in pair.Value)
                    {
                        ViewPoint viewPointItem = new ViewPoint();

                        viewPointItem.MeasurementPoint = point;
                        viewPointItem.Point = point.Point;
                        viewPointItem.RefValue1 = point.RefValue1;
                        viewPointItem.RefValue2 = point.RefValue2;
                        // mPointNumber is never reset, so every row created during the page's life
                        // gets a distinct number, even across reloads.
                        viewPointItem.PointNumber = this.mPointNumber++; // 一連番号を付与する。

                        BitmapImage bitmapPhoto = Icons.GetDisplayPointImage(point.Photo);
                        if (bitmapPhoto != null)
                        {
                            viewPointItem.Photo = bitmapPhoto;
                        }

                        if (point.Deleteflag == DELETE_CHECK_ON)
                        {
                            viewPointItem.PointVisible = Visibility.Collapsed;
                        }
                        else
                        {
                            viewPointItem.PointVisible = Visibility.Visible;
                            tempPointList.Add(viewPointItem);
                        }
                    }

                    if (tempPointList.Count > 0)
                    {
                        this.mDisplayAllPointList.Add(pair.Key, tempPointList);
                    }
                }

                // The rename and delete buttons are enabled whenever the database returned any
                // set, even if every set was filtered out above.
                this.SetControlEnableNotSetPoint(true);
                return;
            }

            this.SetControlEnableNotSetPoint(false);
        }

        // 指定リストを生成
        private void GetSetList()
        {
            // Set names appear in the dictionary's enumeration order.
            foreach (var key in this.mDisplayAllPointList.Keys)
            {
                this.mViewModel.SetDataSource.Add(key);
            }
        }

        /// <summary>
        /// 全体測定点リストから選択された指定の測定点リストを取得
        /// </summary>
        /// <param name="set"></param>
        private void GetPointList(string set)
        {
            // Rebuilds the visible rows from the set's dictionary list. They are the same
            // ViewPoint objects, so grid edits land in the dictionary.
            this.mViewModel.PointDataSource.Clear();
            foreach (var point in this.mDisplayAllPointList[set])
            {
                // 使用可能な測定点のみ表示する。
                if (point.MeasurementPoint.Deleteflag != DELETE_CHECK_ON)
                {
                    this.mViewModel.PointDataSource.Add(point);
                }
            }

            // 指定変わるたびに、最初位置の測定点をFocusしておく。
            this.FocusFirstPoint();

            this.SetSetName();
        }

        // DB保存処理
        // - 指定修正ページに移動する時、DBを修正する時
        // - 指定保存して測定するButtonを押した時、DBを修正するとき
        private void UpdateDB()
        {
            // ページ、全Buttonを無効化
            this.Dispatcher.Invoke(() =>
            {
                // Shows the indicator. Each early return below closes it through
                // CloseProcessingWindow, and a completed run leaves it to
                // OnDatabaseSynchronizeFinished.
                Common.SetPageEnable(this, false);
                this.mProcessingWindow = null;
                this.mProcessingWindow = new ProcessingWindow();
                this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
            });

            // Each set entry is validated and then saved on its own, so when a later set fails,
            // earlier sets have already been passed to SaveMeasurementPoint. Entries include
            // deleted sets, whose stored flagged DTOs are saved so the deletion reaches the
            // database.
            foreach (var displayLists in this.mDisplayAllPointList.Values)
            {
                List<MeasurementPoint> wholePointList = new List<MeasurementPoint>();
                List<string> equalityNameList = new List<string>();

                foreach (var viewPoint in displayLists)
                {
                    // DBに保存されていない新規測定点で、削除されたものは保存しない。
                    if (viewPoint.MeasurementPoint.RowID == 0 && viewPoint.MeasurementPoint.Deleteflag == DELETE_CHECK_ON)
                    {
                        continue;
                    }

                    // リストに加える前のエラー処理
                    if (viewPoint.MeasurementPoint.Deleteflag != DELETE_CHECK_ON)
                    {
                        // Names are checked only among the live rows of the same set, and flagged
                        // rows may repeat a name. A set with live rows named A and A stops at the
                        // second.
                        if (viewPoint.Point.Equals(string.Empty))
                        {
                            CloseProcessingWindow();
                            Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_ERR_10"));
                            return;
                        }
                        else
                        {
                            if (equalityNameList.Contains(viewPoint.Point))
                            {
                                CloseProcessingWindow();
                                Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_ERR_13"));
                                return;
                            }

                            equalityNameList.Add(viewPoint.Point);
                        }
                    }

                    // The grid's edited name and values are written into the DTO here, for flagged
                    // rows as well.
                    viewPoint.MeasurementPoint.Point = viewPoint.Point;
                    viewPoint.MeasurementPoint.RefValue1 = viewPoint.RefValue1;
                    viewPoint.MeasurementPoint.RefValue2 = viewPoint.RefValue2;

                    wholePointList.Add(viewPoint.MeasurementPoint);
                }

                // Counts live points across all sets, not just this one; more than
                // MAX_POINT_NUMBER stops the save without a message.
                int pointNum = this.GetPointNum();
                if (pointNum > MAX_POINT_NUMBER)
                {
                    CloseProcessingWindow();
                    return;
                }

                // Counts distinct Set values among this entry's DTOs; more than MAX_SET_NUMBER
                // also stops the save without a message.
                var listSet = wholePointList.GroupBy(x => x.Set).ToList();
                if (listSet.Count > MAX_SET_NUMBER)
                {
                    CloseProcessingWindow();
                    return;
                }

                // 画面に表示されているset単位でDBに保存する。
                this.mController.SaveMeasurementPoint(wholePointList);
            }

            // 画面に表示されているset単位の測定点をDBに保存できたら、サーバのDBにデータを転送。
            this.mController.SynchronizeDBRequest();
        }

        // DBから測定セットリストと測定点リストをセットする。
        // 指定管理に入った時、DBから既存の指定があるのか確認してから、無かったら初期セットを与えるようにする必要があるから。
        private void GetDBPointSetList()
        {
            // Replaces mSetList with the database's set names and loads each set's points into
            // mAllPointList; this runs on the DisplayPointSet worker thread.
            this.mSetList = this.mController.GetSetNameList(this.mUserSeq);

            if (this.mSetList.Count > 0)
            {
                foreach (var setName in this.mSetList)
                {
                    // DBから取ってきた、ユーザーの指定ポイントを設定する。
                    List<MeasurementPoint> pointList = this.mController.GetMeasurePointList(this.mUserSeq, setName, null);
                    this.mAllPointList.Add(setName, pointList);
                }
            }
            else
            {
                // 測定点がなければ新規で作る。
                if (!this.mIsEditing)
                {
                    // Editing mode never creates the default set, so an empty database leaves the
                    // page with no sets.
                    this.GetInitialPointList();
                }
            }
        }

        // 未保存の変更があるのか確認する。
        private bool IsUnsavedChanges()
        {
            // Compares the working state with the loaded snapshot in four steps and stops at the
            // first difference. Any exception, such as a missing dictionary key, also counts as
            // unsaved, so a move is refused rather than losing edits.
            try
            {
                // 1. 추가/삭제 체크
                var originalSetNames = new HashSet<string>(this.mAllPointList.Keys);
                var currentSetNames = new HashSet<string>(this.mViewModel.SetDataSource);

                if (!originalSetNames.SetEquals(currentSetNames))
                {
                    return true; // SET 구성이 같지 않으면 편집됨
                }

                // 2. 변경된 세트 검사
                if (this.mChangeSetList.Intersect(currentSetNames).Any())
                {
                    return true;
                }

                // 3. 삭제된 포인트 검사
                foreach (var setName in originalSetNames)
                {
                    // Only stored points count, because a new point that was deleted never reached
                    // the database.
                    if (mDisplayAllPointList[setName].Any(p =>
                        p.MeasurementPoint.Deleteflag == DELETE_CHECK_ON &&
                        p.MeasurementPoint.RowID != 0))
                    {
                        return true;
                    }
                }

                // 4. 변경된 포인트 검사
                foreach (var setName in originalSetNames)
                {
                    var currentPoints = mDisplayAllPointList[setName];
                    var originalPoints = mAllPointList[setName];
                
                    var currentActivePoints = currentPoints
                        .Where(p => p.MeasurementPoint.Deleteflag != DELETE_CHECK_ON)
                        .ToList();

                    var originalActivePoints = originalPoints
                        .Where(p => p.Deleteflag != DELETE_CHECK_ON)
                        .ToList();

                    foreach (var displayPoint in currentActivePoints)
                    {
                        // 신규 추가된 포인트가 있으면 편집됨
                        if (displayPoint.MeasurementPoint.RowID == 0)
                        {
                            return true;
                        }

                        // ViewPoint rows share DTOs with mAllPointList, so this normally finds the
                        // same object as displayPoint.MeasurementPoint. IsPointModified therefore
                        // compares the row's edited copies with the DTO's saved values.
                        var originalPoint = originalActivePoints
                            .FirstOrDefault(p => p.RowID == displayPoint.MeasurementPoint.RowID);

                        if (IsPointModified(displayPoint.MeasurementPoint, originalPoint))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                // 비정상 시 isEdited = true 반환.
                Common.Log(ex.ToString());
                return true;
            }
        }

        // 測定点の編集が検知されるロジック細部
        private bool IsPointModified(MeasurementPoint current, MeasurementPoint original)
        {
            // 현재 DisplayPointList에서 같은 RowID의 실제 값 찾기
            var displayPoint = mDisplayAllPointList[current.Set]
                .FirstOrDefault(vp => vp.MeasurementPoint.RowID == current.RowID);

            // Looks the row up again by RowID in the set named on the DTO, and a row that is not
            // found counts as modified. Name and reference values come from the row, where grid
            // edits live; photo, set and delete flag come from the DTOs.
            if (displayPoint == null)
                return true;

            // DTO의 Point 대신 DisplayPointList의 실제 값 사용
            return displayPoint.Point != original.Point ||
                    displayPoint.RefValue1 != original.RefValue1 ||
                    displayPoint.RefValue2 != original.RefValue2 ||
                    current.Photo != original.Photo ||
                    current.Set != original.Set ||
                    current.Deleteflag != original.Deleteflag;
        }

        /// <summary>
        /// 新しい測定セットを生成
        /// </summary>
        /// <returns></returns>
        private void AddNewPointSet()
        {
            // 測定セット数が最大値未満の場合追加
            if (this.listViewPointSet.Items.Count >= MAX_SET_NUMBER)
            {
                // The ListView shows only visible sets, so deleted sets do not count toward
                // MAX_SET_NUMBER.
                return;
            }

            if (this.mViewModel.PointDataSource.Count > 0)
            {
                // 追加する前にリストの初期化しておく。
                this.mViewModel.PointDataSource.Clear();
            }

            // 新規セットの初期値を指定するための変数。
            this.mSetNum = this.GetNewSetName();
            // The suffix is one past the highest existing one: for a prefix P, existing keys P2
            // and P7 give P8, and with no numbered key the first set is P1.
            this.mSetNum++;

            string setName = Common.GetResource("WD_r4_05") + this.mSetNum.ToString();

            // Viewと相互参照するListを設定する。
            List<ViewPoint> displayPointList = new List<ViewPoint>();
            // An empty list is registered so the set can receive points before any save.
            this.mDisplayAllPointList.Add(setName, displayPointList);

            // 測定セットがある場合編集ボタンを使用するようにする。
            if (this.mDisplayAllPointList.Count > 0)
            {
                this.SetControlEnableNotSetPoint(true);
            }

            this.mViewModel.SetDataSource.Add(setName);

            // Selecting the new last entry loads its empty point list and shows its name.
            this.FocusLastSet();
        }

        // 新規測定セット生成時、測定セット名が衝突することを防ぐ。
        private int GetNewSetName()
        {
            // Scans every dictionary key that contains the generated-name prefix, deleted sets
            // included, and returns the largest number left after the prefix is removed. A key
            // equal to the prefix is skipped, and if parsing throws, 0 is returned at once.
            int newSetnum = 0;
            int tempInt = 0;

            string setName = Common.GetResource("WD_r4_05");
            foreach (var key in this.mDisplayAllPointList.Keys)
            {
                if (key.Contains(setName))
                {
                    if (setName == key)
                    {
                        continue;
                    }

                    string tempNumber = key.Replace(setName, "");
                    try
                    {
                        tempInt = UtilParse.TryParseInt(tempNumber);
                        if (newSetnum < tempInt)
                        {
                            newSetnum = tempInt;
                        }
                    }
                    catch
                    {
                        return 0;
                    }
                }
            }

            return newSetnum;
        }

        // 現在表示されている測定セットに新規で測定点を追加する。
        private void AddMeasurementPoint()
        {
            // 全測定セットの測定点の総数が上限以上の場合は追加できないように防ぐ。
            int pointNum = this.GetPointNum();
            // Checked before the dialog opens, so a full page does not ask for points; at the
            // limit nothing happens.
            if (pointNum >= MAX_POINT_NUMBER)
            {
                return;
            }

            string setName = this.mViewModel.SetDataSource[this.mSetSelectIndex];

            this.mSetNum = this.GetNewSetName();
            this.mSetNum++;

            // Add mode starts the dialog with an empty list, and whatever it holds after closing
            // is added.
            List<MeasurementPoint> measurePonitList = this.DisplayEditPointWindow(false);

            if (measurePonitList.Count == 0)
            {
                return;
            }

            // 追加後の測定点数が上限を超える場合は追加しない。
            if (pointNum + measurePonitList.Count > MAX_POINT_NUMBER)
            {
                // The batch is all or nothing: with 995 live points, 5 new ones fit exactly but 6
                // are refused with this error.
                Common.ShowError(Common.GetResource("WD_ERR_37"), "");
                return;
            }

            // 測定点リスト生成
            foreach (var point in measurePonitList)
            {
                point.UserSeq = this.mUserSeq;
                // Each new DTO is tied to the user and the selected set and marked live.
                point.Set = this.mViewModel.SetDataSource[this.mSetSelectIndex];
                point.Deleteflag = DELETE_CHECK_OFF;

                ViewPoint viewPoint = new ViewPoint();
                viewPoint.MeasurementPoint = point;
                viewPoint.Point = point.Point;
                viewPoint.RefValue1 = point.RefValue1;
                viewPoint.RefValue2 = point.RefValue2;

                BitmapImage bitmapImage = Icons.GetDisplayPointImage(point.Photo);
                if (bitmapImage != null)
                {
                    viewPoint.Photo = bitmapImage;
                }
                else
                {
                    // Falls back to GetPointPhoto when the display image is unavailable.
                    viewPoint.Photo = Icons.GetPointPhoto(point.Photo);
                }

                viewPoint.PointNumber = this.mPointNumber++;//同一性を確保するための値生成
                this.mViewModel.PointDataSource.Add(viewPoint);
                // The same ViewPoint goes into both lists, so grid edits show up in the dictionary
                // used for saving.
                this.mDisplayAllPointList[setName].Add(viewPoint);
            }

            // Selects the last row, which is the newest point.
            this.FocusLastPoint();
        }

        // 測定セットを削除
        private void DeletePointSet()
        {
            // Guards against removing the last set, as the click handler also does with the list's
            // item count.
            if (this.mViewModel.SetDataSource.Count == 1)
            {
                Common.ShowInformation(Common.GetResource("WD_ERR_06"), "");
                return;
            }

            // 削除される測定セット名称を記録する。
            string setName = this.mViewModel.SetDataSource[this.mSetSelectIndex];

            // The name is recorded so that a measurement screen still selecting it can be cleared
            // after saving, and so that IsUnsavedChanges sees the change.
            if (!this.mChangeSetList.Contains(setName))
            {
                this.mChangeSetList.Add(setName);
            }

            // 削除する測定セットに属する測定点のDeleteFlagを強制的に1に変更する。
            foreach (var point in this.mDisplayAllPointList[setName])
            {
                // Points are flagged, not removed, and the dictionary key stays, so UpdateDB saves
                // the flags of stored points and skips unsaved ones.
                point.MeasurementPoint.Deleteflag = DELETE_CHECK_ON;
            }
            // Only the visible entry disappears; FocusLastSet then selects the last remaining set
            // and loads its points.
            this.mViewModel.SetDataSource.RemoveAt(this.mSetSelectIndex);

            this.FocusLastSet();
        }

        // 測定点を削除する。
        private void DeleteMeasurementPoint(int deleteIndex)
        {
            // Works on the selected set; deleteIndex is a row in PointDataSource.
            string setName = this.mViewModel.SetDataSource[this.mSetSelectIndex];

            // Rows are matched by PointNumber because PointDataSource hides flagged rows, so its
            // indices differ from the dictionary list. With dictionary rows [A flagged, B, C] and
            // shown rows [B, C], deleting shown row 1 finds C at dictionary index 2. If nothing
            // matches, setIndex stays 0.
            int pointNumber = this.mViewModel.PointDataSource[deleteIndex].PointNumber;
            List<ViewPoint> pointList = this.mDisplayAllPointList[setName];
            int setIndex = 0;

            for (int i = 0; i < pointList.Count; i++)
            {
                if (pointList[i].PointNumber.Equals(pointNumber))
                {
                    setIndex = i;
                    break;
                }
            }

            // The edited name is written into the DTO so the duplicate check below compares the
            // current text.
            string point = this.mViewModel.PointDataSource[deleteIndex].Point;
            MeasurementPoint selectedPoint = this.mDisplayAllPointList[setName][setIndex].MeasurementPoint;
            selectedPoint.Point = point;

            // An unsaved point is removed outright only when another row in the set shares its
            // name. Otherwise, and for every stored point, the row stays and is flagged; UpdateDB
            // later skips flagged rows with RowID 0.
            if ((selectedPoint.RowID == 0) && (this.GetIndexOfMeasurementPointList(selectedPoint) == true))
            {
                this.mDisplayAllPointList[setName].RemoveAt(setIndex);
                this.mViewModel.PointDataSource.RemoveAt(deleteIndex);
                this.FocusLastPoint();
                return;
            }

            this.mDisplayAllPointList[setName][setIndex].MeasurementPoint.Deleteflag = DELETE_CHECK_ON;
            this.mViewModel.PointDataSource.RemoveAt(deleteIndex);
            this.FocusLastPoint();
        }

        /// <summary>
        ///  引数の測定点と同じ名前の測定点が選択中の測定セットに2つ以上ある場合のみTrue
        /// </summary>
        private bool GetIndexOfMeasurementPointList(MeasurementPoint point)
        {
            // Counts rows of the selected set whose edited name equals the point's name, flagged
            // rows and the point's own row included; live rows A and A plus a flagged A give 3.
            int equalityObjectNumber = 0;
            string setName = this.mViewModel.SetDataSource[this.mSetSelectIndex];
            for (int i = 0; i < this.mDisplayAllPointList[setName].Count; i++)
            {
                if (point.Point.Equals(this.mDisplayAllPointList[setName][i].Point))
                {
                    equalityObjectNumber++;
                }
            }

            if (2 <= equalityObjectNumber)
            {
                return true;
            }

            return false;
        }

        // 測定点の追加、または測定点アイコンの変更を行うウィンドウを表示する。
        // ダイアログを閉じた後、ウィンドウが保持する測定点リストを返す。
        private List<MeasurementPoint> DisplayEditPointWindow(bool isEdit)
        {
            // In edit mode the list carries the selected row's DTO into the dialog; in add mode it
            // starts empty.
            List<MeasurementPoint> pointList = new List<MeasurementPoint>();
            if (isEdit)
            {
                pointList.Add(this.mViewModel.PointDataSource[this.mPointSelectIndex].MeasurementPoint);
            }

            ChangeMeasurementPointIconWindow changeBenchmarkNamePage = new ChangeMeasurementPointIconWindow(isEdit, pointList, this.mViewModel.SetDataSource[this.mSetSelectIndex]);
            // A failure while showing the dialog is logged, and whatever PointList holds is still
            // returned.
            try
            {
                changeBenchmarkNamePage.ShowDialog();
            }
            catch (Exception ee)
            {
                Common.Log(ee.ToString());
            }

            return changeBenchmarkNamePage.PointList;
        }

        /// <summary>
        /// 指定名の重複エラー処理
        /// </summary>
        private bool IsEmptyOrDuplication()
        {
            // Returns false after showing an error for the first problem found: a repeated set
            // key, an empty live point name, or a point name repeated within one set. The repeat
            // check counts flagged rows too.
            List<string> tempSetList = new List<string>();
            List<string> tempPointList = new List<string>();
            foreach (var set in this.mDisplayAllPointList.Keys)
            {
                if (tempSetList.Contains(set))
                {
                    Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_ERR_14"));
                    return false;
                }

                tempSetList.Add(set);
            }

            foreach (var viewList in this.mDisplayAllPointList.Values)
            {
                tempPointList = new List<string>(); // 測定セットごとにチェックするから初期化して使うようにする。
                foreach (var point in viewList)
                {
                    if (string.IsNullOrEmpty(point.Point) && (point.MeasurementPoint.Deleteflag != DELETE_CHECK_ON))
                    {
                        Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_ERR_10"));
                        return false;
                    }

                    if (tempPointList.Contains(point.Point))
                    {
                        Common.ShowError(Common.GetResource("WD_ERR_06") + Environment.NewLine + Common.GetResource("WD_ERR_13"));
                        return false;
                    }

                    tempPointList.Add(point.Point);
                }
            }

            return true;
        }

        // 保存される測定点の数を全部取る。
        // -> 削除された測定点もDictionaryに残っているから、削除されていない測定点のみを数える。
        private int GetPointNum()
        {
            // A set with rows A, B flagged and C counts 2.
            int num = 0;
            foreach (var pointList in this.mDisplayAllPointList.Values)
            {
                List<ViewPoint> selectedList = pointList.FindAll(item => item.MeasurementPoint.Deleteflag != DELETE_CHECK_ON);
                num += selectedList.Count;
            }

            return num;
        }

        // 他のコントロールをEnableにする。
        private void SetControlEnable(bool isEnabled)
        {
            // IsReadOnly takes the same value the other controls get for IsEnabled, so the name
            // box is writable exactly while the rest is locked.
            this.textBoxNewPointSetName.IsReadOnly = isEnabled;
            this.buttonDelete.IsEnabled = isEnabled;
            this.buttonNext.IsEnabled = isEnabled;
            this.imagePointSetAdd.IsEnabled = isEnabled;
            this.imageAddMeasurementPoint.IsEnabled = isEnabled;
            this.listViewPointSet.IsEnabled = isEnabled;
            this.listViewMeasurementPoint.IsEnabled = isEnabled;
        }

        // 測定セットがないときには、編集ボタンを使用できないようにする。
        private void SetControlEnableNotSetPoint(bool isEnabled)
        {
            this.buttonDelete.IsEnabled = isEnabled;
            this.buttonReNamePointSet.IsEnabled = isEnabled;
        }

        private void ChangeEditButtonStyle(bool isEditMode)
        {
            // The rename button's look comes from page resources. The name box is enabled only in
            // edit mode, which also keeps Enter in TextBoxNewPointSetName_KeyDown from reaching
            // EditSetName outside it.
            if (isEditMode)
            {
                this.buttonReNamePointSet.Style = this.FindResource("buttonEditStyle") as Style;

                // 編集モードにいる時は、測定セット名を編集できるようにする。
                this.textBoxNewPointSetName.IsEnabled = true;
                return;
            }

            this.buttonReNamePointSet.Style = this.FindResource("buttonNotEditStyle") as Style;
            this.textBoxNewPointSetName.IsEnabled = false;
        }

        // 測定セットを追加時、最後の列にフォーカスを当てる。
        private void FocusLastSet()
        {
            // An empty list gives -1, which clears the selection.
            this.listViewPointSet.SelectedIndex = this.listViewPointSet.Items.Count - 1;
        }

        // 測定点を操作する時は１行から行うようにする。
        private void FocusFirstPoint()
        {
            this.listViewMeasurementPoint.SelectedIndex = LIST_FIRST_SELECTED;
        }

        // 測定点を追加する時には、最後の行を選択したように設定する。
        private void FocusLastPoint()
        {
            this.listViewMeasurementPoint.SelectedIndex = this.listViewMeasurementPoint.Items.Count - 1;
        }

        /// <summary>
        /// Finds the enclosing NewRegisterPage and asks it to move on; when none is found, nothing
        /// happens.
        /// </summary>
        private void ChangeParentListViewIndex()
        {
            // 親ページを次のページに進める。
            NewRegisterPage page = Common.FindAncestor<NewRegisterPage>(this);

            if (page == null)
            {
                return;
            }

            page.NavigateToNextPage();
        }

        private void InitScale()
        {
        }

        // 選択中の測定セット名を名称入力欄に表示する。
        private void SetSetName()
        {
            // Guarded because SetDataSource can be empty; when it is not, mSetSelectIndex must be
            // a valid index into it.
            if (this.mViewModel.SetDataSource.Count > 0)
            {
                this.textBoxNewPointSetName.Text = this.mViewModel.SetDataSource[this.mSetSelectIndex];
            }
        }

        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text that is not all digits, so boxes using this handler take only
            // whole numbers without sign; "." and "-" are refused.
            e.Handled = !this.mRegex.IsMatch(e.Text);
        }

        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // Clears a lone 0 on focus so typing replaces it; typing 5 then gives 5, not 05.
            if (textBox.Text == "0")
            {
                textBox.Text = string.Empty;
            }
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // Restores 0 when the box is left empty, so it always holds a number.
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "0";
            }
        }

        private void CheckBox_AllSelect_Checked(object sender, RoutedEventArgs e)
        {
            // Affects only the rows of the selected set.
            foreach (ViewPoint item in this.mViewModel.PointDataSource)
            {
                item.IsCheckMeasurementPoint = true;
            }
        }

        private void CheckBox_AllSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (ViewPoint item in this.mViewModel.PointDataSource)
            {
                item.IsCheckMeasurementPoint = false;
            }
        }

        private void NavigateToNext()
        {
            this.ChangeParentListViewIndex();
        }

        /// <summary>
        /// データベースを同期化した後、Callbackされる関数
        /// </summary>
        /// <param name="result"></param>
        /// <param name="errorMessage"></param>
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            this.Dispatcher.Invoke(() =>
            {
                CloseProcessingWindow();

                if (this.mIsEditing)
                {
                    // mSeqNo tells the load-time sync from a save; it moves from PAGE_LOADED to
                    // MEASUREMENTPOINT_UPDATE once, after the first callback.
                    switch (this.mSeqNo)
                    {
                        case (int)PageStatus.PAGE_LOADED:
                            // A failed load-time sync is reported, but the page still loads from
                            // the local database.
                            if (!result)
                            {
                                Common.ShowError(errorMessage);
                            }

                            this.DisplayPointSet();
                            this.mSeqNo++;
                            break;

                        case (int)PageStatus.MEASUREMENTPOINT_UPDATE:
                            // A failed sync after saving keeps the window open so the user can
                            // save again; mSeqNo stays at MEASUREMENTPOINT_UPDATE.
                            if (!result)
                            {
                                Common.ShowError(errorMessage);
                                return;
                            }

                            MainPage mainPage = MainPage.SharedManager();
                            string selected = mainPage.GetMeasurementTopSelectedSetName();

                            // 選択中の測定セットが名称変更または削除された場合は選択を解除する
                            if (this.mChangeSetList.Contains(selected))
                            {
                                mainPage.SetMeasurementTopSelectedSetName("");
                            }

                            // Closes the window hosting the page, and does nothing if there is
                            // none.
                            var window = Window.GetWindow(this);
                            window?.Close();
                            break;
                    }
                }
                else
                {
                    // Outside editing mode, every finished sync moves to the next page, whether or
                    // not it succeeded.
                    this.NavigateToNext();
                }
            });
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pasted text is dropped unless it is all digits, matching the typing filter; data
            // without Unicode text is not checked.
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
                if (!this.mRegex.Match(text).Success)
                {
                    e.CancelCommand();
                }
            }
        }

        private void TextBoxNewPointSetName_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter finishes renaming only when the box has text.
            if (!string.IsNullOrEmpty(this.textBoxNewPointSetName.Text))
            {
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    this.EditSetName();
                }
            }
        }

        private void CloseProcessingWindow()
        {
            // Re-enables the page and closes the indicator if one is open.
            if (this.mProcessingWindow != null)
            {
                // ページ、全Buttonを有効化
                Common.SetPageEnable(this, true);
                this.mProcessingWindow.CloseWindow();
            }
        }
    }
}
