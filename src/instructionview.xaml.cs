/*
 * Builds and shows an instruction manual in a WPF window, with nine menu topics that each rebuild
 * a list of collapsible groups. A menu selection reaches OnSelectInstruction, which runs one
 * SetExpander* builder. Each builder empties the shared mViewModel.DataSource, sets the title and
 * headline box, and fills a dictionary that maps group titles to ViewInstructionItem lists.
 * DisplayInstructionItem turns each item into an ExpanderItem through one of four render helpers
 * and numbers plain steps within each group. OnClickedLinkButton maps the text of a clicked link
 * button to another topic or group. Texts come from Common.GetResource, and app images come from a
 * folder chosen by culture in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace LumitesterSC
{
    /// <summary>
    /// InstructionView.xaml の相互作用ロジック
    /// </summary>
    public partial class InstructionView : Window
    {
        /// <summary>
        /// ハイライト背景色
        /// </summary>
        List<SolidColorBrush> instructionColorList = new List<SolidColorBrush>()
            {
                new SolidColorBrush(Color.FromRgb(69,73,7)),
                new SolidColorBrush(Color.FromRgb(230,184,183)),
                new SolidColorBrush(Color.FromRgb(79,129,189)),
                new SolidColorBrush(Color.FromRgb(235,241,222))
            };

        /// <summary>
        /// DataContextをセット済みか(DataContextは一度しかセットしない)
        /// </summary>
        bool mIsDataContext;

        /// <summary>
        /// ViewModel
        /// </summary>
        VMInstructionWindow mViewModel;

        /// <summary>
        /// アプリ画像パス(言語で動的変更)
        /// </summary>
        string FOLDER_APP_IMAGE_PASS;
        /// <summary>
        /// 端末画像パス
        /// </summary>
        const string FOLDER_DEVICE_IMAGE_PASS = @"/Assets/InstructionImage/";

        /// <summary>
        /// イメージファイル
        /// </summary>
        /// <summary>
        /// 端末のUSB接続
        /// </summary>
        const string IMAGE_DEVICE_USB = "isr_device_usb.png";
        /// <summary>
        /// USBのマーク
        /// </summary>
        const string IMAGE_DEVICE_USBMARK = "isr_device_usbmark.png";
        /// <summary>
        /// ＣＳＶ変換ボタン
        /// </summary>
        const string IMAGE_ANALISYS_CSV_BUTTON = "isr_analisysview_csvbutton.png";
        /// <summary>
        /// 分析画面
        /// </summary>
        const string IMAGE_ANALISYS_RESULT = "isr_analisysview_result.png";
        /// <summary>
        /// 端末同期ビュー
        /// </summary>
        const string IMAGE_DEVICE_SYNC = "isr_devicesyncview.png";
        /// <summary>
        /// グループビュー：解散
        /// </summary>
        const string IMAGE_GROUP_DISSOLUTION_BUTTON = "isr_groupview_dissolutionbutton.png";
        /// <summary>
        /// グループビュー：編集
        /// </summary>
        const string IMAGE_GROUP_EDIT_BUTTON = "isr_groupview_editbutton.png";
        /// <summary>
        /// グループビュー：招待状
        /// </summary>
        const string IMAGE_GROUP_INVITATION_BUTTON = "isr_groupview_invitationbutton.png";
        /// <summary>
        /// グループビュー:グループ
        /// </summary>
        const string IMAGE_GROUP_RESULT = "isr_groupview_result.png";
        /// <summary>
        /// 開始ボタン
        /// </summary>
        const string IMAGE_HOME_MEASUREMENT_START_BUTTON = "isr_homeview_measurestartbutton.png";
        /// <summary>
        /// プラスボタン
        /// </summary>
        const string IMAGE_HOME_PLUS_BUTTON = "isr_homeview_plusbutton.png";
        /// <summary>
        /// 測定者
        /// </summary>
        const string IMAGE_HOME_SELECT_MEASURER = "isr_homeview_selectmeasurer.png";
        /// <summary>
        /// 測定結果ビュー
        /// </summary>
        const string IMAGE_MEASUREMENT_RESULT = "isr_measureresultview.png";
        /// <summary>
        /// 編集の鉛筆
        /// </summary>
        const string IMAGE_POINT_EDIT_BUTTON = "isr_pointview_editsetbutton.png";
        /// <summary>
        /// プラスボタン
        /// </summary>
        const string IMAGE_POINT_PLUS_BUTTON = "isr_pointview_plusbutton.png";
        /// <summary>
        /// ゴミ箱ボタン
        /// </summary>
        const string IMAGE_POINT_TRUSH_BUTTON = "isr_pointview_trushbutton.png";
        /// <summary>
        /// 更新ボタン
        /// </summary>
        const string IMAGE_SETTING_UPDATE_BUTTON = "isr_settingview_updatebutton.png";
        /// <summary>
        /// 条件
        /// </summary>
        const string IMAGE_ANALISYS_CONDITION_BUTTON = "isr_analisysview_conditionbutton.png";
        /// <summary>
        /// ホーム設定選択
        /// </summary>
        const string IMAGE_HOME_SELECT_SETTING = "isr_homeview_selectsetting.png";
        /// <summary>
        /// 計画セッティング
        /// </summary>
        const string IMAGE_PLANSETTING = "isr_plansettingview.png";
        /// <summary>
        /// 計画追加
        /// </summary>
        const string IMAGE_ADDPLANPOINSETTING = "isr_addplanpointview_tap.png";
        /// <summary>
        /// ポイント名入力
        /// </summary>
        const string IMAGE_EDITPOINTNAME = "isr_editpointnameview.png";
        /// <summary>
        /// 結果
        /// </summary>
        const string IMAGE_DEVICE_RESULT = "isr_device_result.png";
        /// <summary>
        /// モード
        /// </summary>
        const string IMAGE_DEVICE_MODE_SELECT = "isr_device_modeselect.png";

        /// <summary>
        /// 取扱説明選択画面タイトル種類
        /// </summary>
        private enum  InstructionTitle
        {
            /// <summary>
            /// 端末・ネット接続
            /// </summary>
            DeviceConnect,
            /// <summary>
            /// 計測点設定
            /// </summary>
            PointSet,
            /// <summary>
            /// 測定者
            /// </summary>
            Measurer,
            /// <summary>
            /// 測定
            /// </summary>
            Measurement,
            /// <summary>
            /// 分析
            /// </summary>
            Analysis,
            /// <summary>
            /// グループ
            /// </summary>
            Group,
            /// <summary>
            /// 設定変更
            /// </summary>
            Setting,
            /// <summary>
            /// 計画機能
            /// </summary>
            PLAN,
            /// <summary>
            /// 知りたいこと
            /// </summary>
            QA,
        }

        /// <summary>
        /// 取扱説明書アイテムタイプ
        /// </summary>
        private enum InstructionItemType
        {
            /// <summary>
            /// テキスト
            /// </summary>
            normalText = 0,
            /// <summary>
            /// ヒント(青背景)
            /// </summary>
            hint = 1,
            /// <summary>
            /// アテンション(茶背景)
            /// </summary>
            attention = 2,
            /// <summary>
            /// ノート(タイトルなし)
            /// </summary>
            note = 3,
        }

        /// <summary>
        /// InstructionView(画面)コンストラクタ
        /// </summary>
        public InstructionView()
        {
            // Creates the controls declared in the XAML. The named elements that the handlers and
            // builders use later (listViewInstructionMenu, listBoxInstruction, borderHeadLine,
            // buttonLink and the text blocks) exist only after this call, so it has to come first
            // in the constructor.
            InitializeComponent();
            //  画面位置を中央にセットする
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // ViewModel
            mViewModel = new VMInstructionWindow();

            // The culture is read once, here. FOLDER_APP_IMAGE_PASS is then fixed for the lifetime
            // of this window, so a change to the thread culture after construction does not change
            // which app image folder later topics load from.
            CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The comparison uses the full culture name and is exact. "id-ID" takes this branch,
            // but a neutral "id" or another region of the same language does not match, so it
            // falls through to the resource-based folder in the else branch.
            if (cultureInfo.Name.Equals("id-ID"))
            {
                // Indonesian and Turkish share the folder "2" instead of a folder named by the
                // language resource. The literal ends with a slash because GetDisplayContents
                // appends the image file name directly, with no separator of its own.
                FOLDER_APP_IMAGE_PASS = "/Assets/InstructionImage/2/";
            }
            else if (cultureInfo.Name.Equals("tr-TR"))
            {
                // This repeats the Indonesian branch, so both cultures load the same app
                // screenshots. To give one of them its own folder, this literal has to change; the
                // device folder is not affected either way.
                FOLDER_APP_IMAGE_PASS = "/Assets/InstructionImage/2/";
            }
            else
            {
                // For every other culture the folder is the device folder plus the "app_language"
                // resource plus a slash. If that resource resolved to <lang>, app images would
                // load from "/Assets/InstructionImage/<lang>/". Images whose names contain
                // "isr_device_" never use this field.
                FOLDER_APP_IMAGE_PASS = FOLDER_DEVICE_IMAGE_PASS + Common.GetResource("app_language") + "/";
            }
        }

        /// <summary>
        /// 画面読み込み完了時
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">画面状態</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            //  端末・ネット接続　セットする
            this.listViewInstructionMenu.SelectedIndex = 0;
        }

        /// <summary>
        /// 関連リンクイベント
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">状態</param>
        private void OnClickedLinkButton(object sender, RoutedEventArgs e)
        {
            // テキストで判断する
            string clickContent = (string)((Button)sender).Content;
                       
            // Links are recognised by their visible text, not by a tag or id. The button Content
            // must be a non-null string, because it is cast and then Equals is called on it. The
            // branches are tested in order and the first equal resource text wins, so if two
            // resources resolved to the same text, the later branch could never run. A text that
            // matches no branch does nothing.
            if (clickContent.Equals(Common.GetResource("WD_ISR02_SECTION_01")))
            {
                // 計測点設定のスクロールセット
                this.listBoxInstruction.SelectedIndex = 0;
                // This link stays inside the current topic, so nothing is rebuilt. In this file it
                // is set only on the attention box of the point-setting topic. It selects and
                // scrolls to position 0, which SetExpanderContentsMeasurementPointSet fills with
                // the WD_ISR02_SECTION_01 group. Items must not be empty, or the indexer throws.
                this.listBoxInstruction.ScrollIntoView(this.listBoxInstruction.Items[this.listBoxInstruction.SelectedIndex]);
            }
            else if (clickContent.Equals(Common.GetResource("WD_ISR_TITLE_01")))
            {
                //  端末・ネット接続へ画面遷移
                listViewInstructionMenu.SelectedIndex = 0;
            }
            else if (clickContent.Equals(Common.GetResource("WD_ISR99_SECTION_04")))
            {
                // 知りたいことへ画面遷移
                listViewInstructionMenu.SelectedIndex = 8;
                // スクロールセット
                this.listBoxInstruction.SelectedIndex = 4;
                // Setting the menu index to 8 raises SelectionChanged at once, so SetExpanderQA
                // has already rebuilt DataSource when this line runs. In SetExpanderQA's group
                // order (SECTION_16, 01, 02, 03, 04, ...), position 4 is the WD_ISR99_SECTION_04
                // group. If the QA groups are reordered, this index must move with them.
                this.listBoxInstruction.ScrollIntoView(this.listBoxInstruction.Items[this.listBoxInstruction.SelectedIndex]);
            }
            else if (clickContent.Equals(Common.GetResource("WD_ISR05_SECTION_01")))
            {
                //  分析へ画面遷移
                listViewInstructionMenu.SelectedIndex = 4;
            }
            else if (clickContent.Equals(Common.GetResource("WD_ISR07_SECTION_01")))
            {
                // 設定変更へ画面遷移
                listViewInstructionMenu.SelectedIndex = 6;
            }
            else if (clickContent.Equals(Common.GetResource("WD_ISR_TITLE_08")))
            {
                //  計画機能へ画面遷移
                listViewInstructionMenu.SelectedIndex = 7;
            }
            else if (clickContent.Equals(Common.GetResource("WD_ISR04_SECTION_01")))
            {
                // 測定へ画面遷移
                listViewInstructionMenu.SelectedIndex = 3;
            }
            else if (clickContent.Equals(Common.GetResource("WD_ISR04_SECTION_02")))
            {
                // 測定へ画面遷移
                listViewInstructionMenu.SelectedIndex = 3;
            }
        }

        /// <summary>
        /// 選択された取扱説明メニューが変更された時のイベントです。
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">選択した状態</param>
        private void OnSelectInstruction(object sender, SelectionChangedEventArgs e)
        {
            // The selected position is used instead of the selected item. The switch compares it
            // with InstructionTitle values, so the menu entries must stay in the same order as
            // that enum: 0 is DeviceConnect and 8 is QA. The hard-coded indices in
            // OnClickedLinkButton depend on the same order.
            int selectIndex = this.listViewInstructionMenu.SelectedIndex;
            // SelectedIndex is -1 when the selection is cleared. Returning here keeps the groups
            // that are already shown and also skips the one-time DataContext assignment below.
            if (selectIndex == -1) return;

            // Exactly one builder runs for each valid position. A position outside 0 to 8 matches
            // no case, so DataSource keeps whatever it held, and the DataContext step below still
            // runs.
            switch (selectIndex)
            {
                case (int)InstructionTitle.DeviceConnect:
                    // 端末・ネットが選ばれた時
                    SetExpanderContentsConnect();
                    break;
                case (int)InstructionTitle.PointSet:
                    // 計測点設定が選ばれた時
                    SetExpanderContentsMeasurementPointSet();
                    break;
                case (int)InstructionTitle.Measurer:
                    // 測定者が選ばれた時
                    SetExpanderContentsMeasurer();
                    break;
                case (int)InstructionTitle.Measurement:
                    // 測定が選ばれた時
                    SetExpanderContentsMeasure();
                    break;
                case (int)InstructionTitle.Analysis:
                    // 分析が選ばれた時
                    SetExpanderContentsAnalysis();
                    break;
                case (int)InstructionTitle.Group:
                    // グループが選ばれた時
                    SetExpanderContentsGroup();
                    break;
                case (int)InstructionTitle.Setting:
                    // 設定変更が選ばれた時
                    SetExpanderContentsSetting();
                    break;
                case (int)InstructionTitle.PLAN:
                    // 計画機能が選ばれた時
                    SetExpanderContentsPLAN();
                    break;
                case (int)InstructionTitle.QA:
                    // 知りたいことが選ばれた時
                    SetExpanderQA();
                    break;
            }
            //  DataContextが true の場合はセットしない、false の場合はセットする。
            if (!this.mIsDataContext)
            {
                // The DataContext is assigned after the first builder has filled DataSource, and
                // only once. Later builders clear and refill the same DataSource object on the
                // same mViewModel, so the binding never has to be pointed at a new object.
                this.listBoxInstruction.DataContext = this.mViewModel;
                // Once this flag is true, the assignment above is skipped on every later selection
                // change for as long as this window lives.
                this.mIsDataContext = true;
            }
        }

        /// <summary>
        /// 閉じるボタン押下
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">クリック状態</param>
        private void OnClockCloseButton(object sender, RoutedEventArgs e)
        {
            // Closes only this instruction window. The topic content is held in its own
            // mViewModel, so no state outlives it.
            this.Close();
        }

        /// <summary>
        /// 端末・ネット接続の表示をセットします　※ＱＭＳトレーサビリティ用
        /// </summary>
        private void SetExpanderContentsConnect()
        {
            // 表示リストデータを初期化
            if (this.mViewModel.DataSource.Count > 0)
            {
                // Each builder starts from an empty list because DisplayInstructionItem only
                // appends. Without the Clear, switching topics would stack the new groups under
                // the old ones. Clear is skipped when the list is already empty, which happens on
                // the first selection.
                this.mViewModel.DataSource.Clear();
            }

            ExpanderGroup expanderGroup1;
            expanderGroup1 = new ExpanderGroup();

            // strList holds resource keys, not display text, because GetDisplayBikoContents
            // resolves each key itself. A new list is created before each note box so that keys
            // from an earlier box are not repeated in the next one.
            List<string> strList;

            // タイトルセット
            SetInstructionTitle(Common.GetResource("WD_ISR_TITLE_01"));

            // HeadLine
            SetDisplayHeadLine(null);

            // グループタイトルの文字列リスト
            string groupDisplayStr = null;

            // ビジネースロジックのリスト
            List<ViewInstructionItem> viewInstructionItemsList = new List<ViewInstructionItem>();

            // 表示ソースリスト
            Dictionary<string, List<ViewInstructionItem>> dataSourceDics = new Dictionary<string, List<ViewInstructionItem>>();

            // The resolved group title becomes the dictionary key and later the expander header.
            // Dictionary.Add throws ArgumentException if two groups in the same builder resolve to
            // identical text, so group titles within one topic must differ.
            groupDisplayStr = Common.GetResource("WD_ISR_TITLE_WIN_01");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // Passing true numbers the step. Within this group CONTENT_48 through CONTENT_52
            // become "1. " through "5. ", because DisplayInstructionItem raises its counter only
            // for numbered plain items.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_48"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // IMAGE_DEVICE_USB contains "isr_device_", so GetDisplayContents loads it from the
            // shared device folder whatever the culture:
            // "/Assets/InstructionImage/isr_device_usb.png".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_49"),
                                                            IMAGE_DEVICE_USB,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_50"),
                                                             null,
                                                             InstructionItemType.normalText,
                                                             true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_51"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_52"),
                                                            IMAGE_DEVICE_USBMARK,
                                                            InstructionItemType.normalText,
                                                            true));

            // Hint
            strList = new List<string>();
            // Two keys give a hint box with two bullet lines separated by Environment.NewLine. The
            // box follows the five numbered steps and takes no number itself.
            strList.Add("WD_ISR01_HINT_01");
            strList.Add("WD_ISR01_HINT_02");
            // A hint is passed false for numbering. Hint boxes are rendered by GetDisplayHintNote,
            // which never receives a number, so the flag has no effect on them.
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            // Each dictionary entry gets its own counter in DisplayInstructionItem, so numbering
            // starts again here: CONTENT_53 is "1. ", CONTENT_54 is "2. " and CONTENT_55 is "3. ".
            groupDisplayStr = Common.GetResource("WD_ISR01_SECTION_02");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();
            
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_53"),
                                                             null,
                                                             InstructionItemType.normalText,
                                                             true));
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_54"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));
            
            // The USB mark image is used again here and in the third group. Every use resolves to
            // the same device-folder path, because the name contains "isr_device_".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_55"),
                                                            IMAGE_DEVICE_USBMARK,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);



            // The third group opens with an untitled note box before its numbered steps.
            groupDisplayStr = Common.GetResource("WD_ISR01_SECTION_04");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();
            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR01_NOTE_06");
            // The note is rendered by GetDisplayNote and uses no number, so the first step after
            // it, CONTENT_56, is still "1. ". The nine steps CONTENT_56 through CONTENT_64 run
            // from "1. " to "9. ".
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_56"),
                                                             null,
                                                             InstructionItemType.normalText,
                                                             true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_57"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_58"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_59"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_60"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_61"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_62"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));
            
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_63"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // The last step, "9. ", carries the USB mark image under its text. GetDisplayContents
            // shows text and image in the same ExpanderItem.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR01_CONTENT_64"),
                                                            IMAGE_DEVICE_USBMARK,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            //  表示ソースリストから表示する
            DisplayInstructionItem(dataSourceDics);
        }

        /// <summary>
        /// 計測点設定の表示をセットします　※ＱＭＳトレーサビリティ用
        /// </summary>
        private void SetExpanderContentsMeasurementPointSet()
        {
            // 表示リストデータを初期化
            if (this.mViewModel.DataSource.Count > 0)
            {
                this.mViewModel.DataSource.Clear();
            }

            ExpanderGroup expanderGroup1;
            expanderGroup1 = new ExpanderGroup();

            List<string> strList;

            // タイトルセット
            SetInstructionTitle(Common.GetResource("WD_ISR_TITLE_02"));

            // HeadLine
            SetDisplayHeadLine(null);

            // グループタイトルの文字列リスト
            string groupDisplayStr = null;

            // ビジネースロジックのリスト
            List<ViewInstructionItem> viewInstructionItemsList = new List<ViewInstructionItem>();

            // 表示ソースリスト
            Dictionary<string, List<ViewInstructionItem>> dataSourceDics = new Dictionary<string, List<ViewInstructionItem>>();

            // This group title is also the text that OnClickedLinkButton's first branch matches,
            // and that branch scrolls to position 0. The group must stay the first one added in
            // this builder for the jump to land on it.
            groupDisplayStr = Common.GetResource("WD_ISR02_SECTION_01");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR02_NOTE_01");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));
            
            // The home-screen and point-screen plus buttons have app-screen names without
            // "isr_device_", so they load from the culture-specific FOLDER_APP_IMAGE_PASS.
            // CONTENT_01 through CONTENT_05 are numbered "1. " to "5. ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_01"),
                                                            IMAGE_HOME_PLUS_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_02"),
                                                            IMAGE_POINT_PLUS_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_03"),
                                                             null,
                                                             InstructionItemType.normalText,
                                                             true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_04"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_05"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));
            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR02_HINT_01");
            // One hint key gives a single bullet line with no trailing newline. The box closes the
            // first group.
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            // The second group mixes a note, numbered steps and an attention box. The counter runs
            // through the whole group.
            groupDisplayStr = Common.GetResource("WD_ISR02_SECTION_02");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR02_NOTE_02");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_06"),
                                                            IMAGE_HOME_PLUS_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_07"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_08"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // 注意
            strList = new List<string>();
            // The attention box sits between numbered steps and does not reset the counter.
            // CONTENT_06 to CONTENT_08 are "1. " to "3. ", and CONTENT_09 after the box continues
            // as "4. ", up to CONTENT_11 as "6. ".
            strList.Add("WD_ISR02_ATTENSION_01");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.attention,
                                                            false));
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_09"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_10"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_11"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            // The numbers shown come from position, not from the key suffix. CONTENT_12, 13, 33
            // and 15 appear as "1. ", "2. ", "3. " and "4. ", so reordering these Add calls
            // renumbers the steps.
            groupDisplayStr = Common.GetResource("WD_ISR02_SECTION_03");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_12"),
                                                            IMAGE_HOME_PLUS_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            // The trash-button screenshot is an app image and follows the culture folder chosen in
            // the constructor.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_13"),
                                                            IMAGE_POINT_TRUSH_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_33"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_15"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR02_SECTION_04");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();
            // 備考
            strList = new List<string>();
            // Another untitled note box opens this group. It is built from a single key, so it has
            // one bullet line.
            strList.Add("WD_ISR02_NOTE_03");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));
            
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_16"),
                                                            IMAGE_HOME_PLUS_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_30"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_19"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // 注意
            strList = new List<string>();
            strList.Add("WD_ISR02_ATTENSION_02");
            strList.Add("WD_ISR02_ATTENSION_03");
            // This attention box has two bullet lines and a link whose text is the
            // WD_ISR02_SECTION_01 title. A click is matched by OnClickedLinkButton's first branch
            // and scrolls back to group 0 of this same topic, with no rebuild.
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.attention,
                                                            false,
                                                            Common.GetResource("WD_ISR02_SECTION_01")));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_21"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_22"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            // The last group has no boxes. CONTENT_23, 31, 32, 27 and 29 are numbered "1. " to "5.
            // " in the order added, and the first carries the home plus-button image.
            groupDisplayStr = Common.GetResource("WD_ISR02_SECTION_05");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();
            
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_23"),
                                                            IMAGE_HOME_PLUS_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_31"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_32"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_27"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR02_CONTENT_29"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            //  表示ソースリストから表示する
            DisplayInstructionItem(dataSourceDics);
        }

        /// <summary>
        /// 測定者選択の取説表示をセットします　※ＱＭＳトレーサビリティ用
        /// </summary>
        private void SetExpanderContentsMeasurer()
        {
            // 表示リストデータを初期化
            if (this.mViewModel.DataSource.Count > 0)
            {
                // This is the same reset as the other builders, so the measurer topic never shows
                // groups left over from the previous topic.
                this.mViewModel.DataSource.Clear();
            }

            ExpanderGroup expanderGroup1;
            expanderGroup1 = new ExpanderGroup();

            List<string> strList;

            // タイトルセット
            SetInstructionTitle(Common.GetResource("WD_ISR_TITLE_03"));

            // HeadLine
            SetDisplayHeadLine(null);

            // グループタイトルの文字列リスト
            string groupDisplayStr = null;

            // ビジネースロジックのリスト
            List<ViewInstructionItem> viewInstructionItemsList = new List<ViewInstructionItem>();

            // 表示ソースリスト
            Dictionary<string, List<ViewInstructionItem>> dataSourceDics = new Dictionary<string, List<ViewInstructionItem>>();

            // Three groups follow. Each starts its own count, and the first mixes a note, a hint
            // and numbered steps.
            groupDisplayStr = Common.GetResource("WD_ISR03_SECTION_01");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR03_NOTE_01");
            // The note precedes the steps, so CONTENT_02 is still numbered "1. ".
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_02"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_03"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_04"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));
            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR03_HINT_01");
            // The hint sits between steps without taking a number. CONTENT_02 to 04 are "1. " to
            // "3. ", and after the hint CONTENT_05 is "4. " and CONTENT_16 is "5. ".
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_05"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // The measurer-selection screenshot is also used as the first step of the third group,
            // so both places show the same file.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_16"),
                                                            IMAGE_HOME_SELECT_MEASURER,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            // This group has only numbered steps: CONTENT_08, 09, 18 and 11 show as "1. " to "4.
            // ".
            groupDisplayStr = Common.GetResource("WD_ISR03_SECTION_02");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_08"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_09"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_18"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_11"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            groupDisplayStr = Common.GetResource("WD_ISR03_SECTION_03");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_17"),
                                                            IMAGE_HOME_SELECT_MEASURER,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_13"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_14"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR03_CONTENT_15"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // 注意
            strList = new List<string>();
            strList.Add("WD_ISR03_ATTENSION_01");
            // An attention box at the end of a group follows all its numbered steps. It does not
            // change the numbers, which were already given to CONTENT_17 to 15 as "1. " to "4. ".
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.attention,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            //  表示ソースリストから表示する
            DisplayInstructionItem(dataSourceDics);
        }

        /// <summary>
        /// 測定の画面表示をセットします　※ＱＭＳトレーサビリティ用
        /// </summary>
        private void SetExpanderContentsMeasure()
        {
            // 表示リストデータを初期化
            if (this.mViewModel.DataSource.Count > 0)
            {
                // Same reset as the other builders. Unlike most topics, this one also sets a
                // headline with a link (see SetDisplayHeadLine).
                this.mViewModel.DataSource.Clear();
            }

            ExpanderGroup expanderGroup1;
            expanderGroup1 = new ExpanderGroup();

            List<string> strList;

            // タイトルセット
            SetInstructionTitle(Common.GetResource("WD_ISR_TITLE_04"));

            // HeadLine
            SetDisplayHeadLine(Common.GetResource("WD_ISR04_ATTENSION_01"), Common.GetResource("WD_ISR_TITLE_01"));

            // グループタイトルの文字列リスト
            string groupDisplayStr = null;

            // ビジネースロジックのリスト
            List<ViewInstructionItem> viewInstructionItemsList;

            // 表示ソースリスト
            Dictionary<string, List<ViewInstructionItem>> dataSourceDics = new Dictionary<string, List<ViewInstructionItem>>();

            // The headline above uses WD_ISR_TITLE_01 as its button text, which
            // OnClickedLinkButton sends to menu 0. This group's title also matches a link branch
            // that switches to menu 3, the topic built here, without scrolling to a particular
            // group.
            groupDisplayStr = Common.GetResource("WD_ISR04_SECTION_01");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR04_NOTE_01");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            // The start-button screenshot goes with step "1. ". The measurement-result screenshot
            // two steps later goes with step "3. ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR04_CONTENT_01"),
                                                            IMAGE_HOME_MEASUREMENT_START_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR04_CONTENT_02"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR04_CONTENT_03"),
                                                            IMAGE_MEASUREMENT_RESULT,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR04_CONTENT_04"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));
            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR04_HINT_01");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR04_SECTION_02");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR04_NOTE_02");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            // CONTENT_06, 22, 07, 08, 09 and 10 are numbered "1. " to "6. " in the order added,
            // whatever their key suffixes are.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR04_CONTENT_06"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR04_CONTENT_22"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR04_CONTENT_07"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR04_CONTENT_08"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR04_CONTENT_09"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // IMAGE_DEVICE_SYNC is "isr_devicesyncview.png", which has no underscore after
            // "device". It does not contain "isr_device_", so it loads from the culture-specific
            // app folder, not the device folder, despite its name.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR04_CONTENT_10"),
                                                            IMAGE_DEVICE_SYNC,
                                                            InstructionItemType.normalText,
                                                            true));

            // 注意
            strList = new List<string>();
            strList.Add("WD_ISR04_ATTENSION_03");
            // The attention box does not consume a number, so CONTENT_21 just after it shows as
            // "7. ".
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.attention,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR04_CONTENT_21"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR04_HINT_02");
            // The closing hint has one bullet line and no link.
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            //  表示ソースリストから表示する
            DisplayInstructionItem(dataSourceDics);
        }

        /// <summary>
        /// 分析の画面表示をセットします　※ＱＭＳトレーサビリティ用
        /// </summary>
        private void SetExpanderContentsAnalysis()
        {
            // 表示リストデータを初期化
            if (this.mViewModel.DataSource.Count > 0)
            {
                // Same reset as the other builders. This topic has a single group and no headline,
                // because null is passed to SetDisplayHeadLine.
                this.mViewModel.DataSource.Clear();
            }

            ExpanderGroup expanderGroup1;
            expanderGroup1 = new ExpanderGroup();

            List<string> strList;

            // タイトルセット
            SetInstructionTitle(Common.GetResource("WD_ISR_TITLE_05"));

            // HeadLine
            SetDisplayHeadLine(null);

            // グループタイトルの文字列リスト
            string groupDisplayStr = null;

            // ビジネースロジックのリスト
            List<ViewInstructionItem> viewInstructionItemsList;

            // 表示ソースリスト
            Dictionary<string, List<ViewInstructionItem>> dataSourceDics = new Dictionary<string, List<ViewInstructionItem>>();

            // This group title is also the link text on the group topic's third hint, which
            // OnClickedLinkButton sends to menu 4, this topic.
            groupDisplayStr = Common.GetResource("WD_ISR05_SECTION_01");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR05_NOTE_01");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            // CONTENT_01, 02 and 03 are "1. " to "3. ". Later plain texts in this group pass false
            // and get no number.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR05_CONTENT_01"),
                                                            IMAGE_ANALISYS_CONDITION_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR05_CONTENT_02"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR05_CONTENT_03"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));
            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR05_HINT_01");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));
            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR05_NOTE_02");
            // After this note comes an entry with null content and only IMAGE_ANALISYS_RESULT. For
            // that entry GetDisplayContents collapses the text part and shows the screenshot
            // alone, with no number, because it is passed false.
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            // 分析画面の画像
            viewInstructionItemsList.Add(GetInstructionItem(null,
                                                            IMAGE_ANALISYS_RESULT,
                                                            InstructionItemType.normalText,
                                                            false));
            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR05_HINT_02");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            // Passing false shows the text as a plain paragraph. Unnumbered plain items never
            // change the counter, so they can be placed anywhere in the group.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR05_CONTENT_04"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // Its link text is the WD_ISR99_SECTION_04 title. OnClickedLinkButton switches to the
            // QA topic and then scrolls to group position 4, where SetExpanderQA places that
            // section.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR05_CONTENT_05"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false,
                                                            Common.GetResource("WD_ISR99_SECTION_04")));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            //  表示ソースリストから表示する
            DisplayInstructionItem(dataSourceDics);
        }

        /// <summary>
        /// グループの画面表示をセットします　※ＱＭＳトレーサビリティ用
        /// </summary>
        private void SetExpanderContentsGroup()
        {
            // 表示リストデータを初期化
            if (this.mViewModel.DataSource.Count > 0)
            {
                // Same reset as the other builders. The group topic has four groups and no
                // headline.
                this.mViewModel.DataSource.Clear();
            }

            ExpanderGroup expanderGroup1;
            expanderGroup1 = new ExpanderGroup();

            List<string> strList;

            // タイトルセット
            SetInstructionTitle(Common.GetResource("WD_ISR_TITLE_06"));

            // HeadLine
            SetDisplayHeadLine(null);

            // グループタイトルの文字列リスト
            string groupDisplayStr = null;

            // ビジネースロジックのリスト
            List<ViewInstructionItem> viewInstructionItemsList;

            // 表示ソースリスト
            Dictionary<string, List<ViewInstructionItem>> dataSourceDics = new Dictionary<string, List<ViewInstructionItem>>();

            // The first group has nine numbered steps between a leading note and a closing hint.
            groupDisplayStr = Common.GetResource("WD_ISR06_SECTION_01");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR06_NOTE_01");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            // CONTENT_02, 03, 23, 05, 06, 24, 08, 09 and 10 are "1. " to "9. ". The edit-button
            // image goes with "3. " and the invitation-button image with "7. ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_02"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_03"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_23"),
                                                            IMAGE_GROUP_EDIT_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_05"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_06"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_24"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_08"),
                                                            IMAGE_GROUP_INVITATION_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_09"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_10"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));
            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR06_HINT_01");
            strList.Add("WD_ISR06_HINT_02");
            // Two hint keys give a two-line bullet box after step "9. ".
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            // The second group has three numbered steps, CONTENT_12 to 14, after its note.
            groupDisplayStr = Common.GetResource("WD_ISR06_SECTION_02");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR06_NOTE_02");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_12"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_13"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_14"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));
            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR06_HINT_05");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            // In the third group, the group-result screenshot goes with step "2. ", CONTENT_17.
            groupDisplayStr = Common.GetResource("WD_ISR06_SECTION_03");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR06_NOTE_03");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_16"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_17"),
                                                            IMAGE_GROUP_RESULT,
                                                            InstructionItemType.normalText,
                                                            true));
            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR06_HINT_04");
            // The hint link text is the analysis section title, so a click makes
            // OnClickedLinkButton select menu 4 and rebuild the analysis topic.
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false,
                                                            Common.GetResource("WD_ISR05_SECTION_01")));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            groupDisplayStr = Common.GetResource("WD_ISR06_SECTION_04");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            // The note reuses the key WD_ISR02_NOTE_03, so it shows the same text as the note in
            // the point-setting topic's fourth group. Editing that resource changes both places.
            strList.Add("WD_ISR02_NOTE_03");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));
            
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_19"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_20"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // The dissolution-button screenshot goes with step "3. ", CONTENT_21. CONTENT_25
            // follows as "4. ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_21"),
                                                            IMAGE_GROUP_DISSOLUTION_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR06_CONTENT_25"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            //  表示ソースリストから表示する
            DisplayInstructionItem(dataSourceDics);
        }
        /// <summary>
        /// 設定変更の画面表示をセットします　※ＱＭＳトレーサビリティ用
        /// </summary>
        private void SetExpanderContentsSetting()
        {
            // 表示リストデータを初期化
            if (this.mViewModel.DataSource.Count > 0)
            {
                // Same reset as the other builders. Like the measurement topic, this one sets a
                // headline whose link text WD_ISR_TITLE_01 leads to menu 0.
                this.mViewModel.DataSource.Clear();
            }

            ExpanderGroup expanderGroup1;
            expanderGroup1 = new ExpanderGroup();

            // タイトルセット
            SetInstructionTitle(Common.GetResource("WD_ISR_TITLE_07"));

            // HeadLine
            SetDisplayHeadLine(Common.GetResource("WD_ISR07_ATTENSION_01"), Common.GetResource("WD_ISR_TITLE_01"));

            // グループタイトルの文字列リスト
            string groupDisplayStr = null;

            // ビジネースロジックのリスト
            List<ViewInstructionItem> viewInstructionItemsList;

            // 表示ソースリスト
            Dictionary<string, List<ViewInstructionItem>> dataSourceDics = new Dictionary<string, List<ViewInstructionItem>>();

            // Every group in this topic holds one plain paragraph passed false, so no "1. " prefix
            // appears on a single-item group. This first title is also the link target
            // WD_ISR07_SECTION_01, used from the QA topic to reach menu 6.
            groupDisplayStr = Common.GetResource("WD_ISR07_SECTION_01");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR07_CONTENT_01"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR07_SECTION_02");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR07_CONTENT_02"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR07_SECTION_03");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR07_CONTENT_03"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR07_SECTION_04");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR07_CONTENT_04"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR07_SECTION_05");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR07_CONTENT_05"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR07_SECTION_06");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // The update-button screenshot is an app image, loaded from the culture folder, and
            // shown under the unnumbered paragraph.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR07_CONTENT_06"),
                                                            IMAGE_SETTING_UPDATE_BUTTON,
                                                            InstructionItemType.normalText,
                                                            false));
            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR07_SECTION_07");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR07_CONTENT_07"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR07_SECTION_08");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR07_CONTENT_08"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR07_SECTION_09");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR07_CONTENT_09"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR07_SECTION_10");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // The tenth and last group. Ten distinct resolved titles are needed, or Dictionary.Add
            // throws.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR07_CONTENT_10"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);
            
            //  表示ソースリストから表示する
            DisplayInstructionItem(dataSourceDics);
        }

        /// <summary>
        /// 計画機能の画面表示をセットします　※ＱＭＳトレーサビリティ用
        /// </summary>
        private void SetExpanderContentsPLAN()
        {
            // 表示リストデータを初期化
            if (this.mViewModel.DataSource.Count > 0)
            {
                // Same reset as the other builders. This is the only builder that passes noteText
                // to SetDisplayHeadLine, which shows the extra PLAN headline box.
                this.mViewModel.DataSource.Clear();
            }

            ExpanderGroup expanderGroup1;
            expanderGroup1 = new ExpanderGroup();

            List<string> strList;

            // タイトルセット
            SetInstructionTitle(Common.GetResource("WD_ISR_TITLE_08"));

            // HeadLine
            SetDisplayHeadLine(Common.GetResource("WD_ISR08_ATTENSION_01"), noteText: Common.GetResource("WD_ISR08_NOTE_01"));

            // グループタイトルの文字列リスト
            string groupDisplayStr = null;

            // ビジネースロジックのリスト
            List<ViewInstructionItem> viewInstructionItemsList;

            // 表示ソースリスト
            Dictionary<string, List<ViewInstructionItem>> dataSourceDics = new Dictionary<string, List<ViewInstructionItem>>();

            // The first group has fifteen numbered steps, so numbers reach two digits, for example
            // "10. ".
            groupDisplayStr = Common.GetResource("WD_ISR08_SECTION_01");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR08_NOTE_02");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));
            
            // The settings-selection screenshot goes with step "1. ", CONTENT_01.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_01"),
                                                            IMAGE_HOME_SELECT_SETTING,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_02"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_03"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // The keys are not in numeric order. CONTENT_01, 02 and 03 are "1. " to "3. ",
            // CONTENT_43 is "4. ", CONTENT_44 is "5. ", and then CONTENT_04 becomes "6. ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_43"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_44"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_04"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // The plan-setting screenshot goes with CONTENT_05, which is step "7. ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_05"),
                                                            IMAGE_PLANSETTING,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_06"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));
            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR08_HINT_01");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            // After the first hint the count continues: CONTENT_07 is "9. ", CONTENT_45 is "10. ",
            // and CONTENT_09 with the add-point image is "11. ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_07"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_45"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_09"),
                                                            IMAGE_ADDPLANPOINSETTING,
                                                            InstructionItemType.normalText,
                                                            true));

            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR08_HINT_02");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            // With three hints between steps, CONTENT_10 is "12. ", and CONTENT_11 to 13 finish
            // the group as "13. " to "15. ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_10"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR08_HINT_03");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_11"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_12"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_13"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            // The second group has a note, steps CONTENT_14 to 18 as "1. " to "5. ", and an
            // attention box, after which counting resumes.
            groupDisplayStr = Common.GetResource("WD_ISR08_SECTION_02");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR08_NOTE_03");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_14"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_15"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_16"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_17"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_18"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // 注意
            strList = new List<string>();
            strList.Add("WD_ISR08_ATTENSION_02");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.attention,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_19"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // After the attention box, CONTENT_19 is "6. ", so this point-name screenshot step is
            // "7. ". CONTENT_21 to 24 follow as "8. " to "11. ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_20"),
                                                            IMAGE_EDITPOINTNAME,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_21"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_22"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_23"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_24"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            // The third group has only steps: CONTENT_25, 26, 46, 47, 48 and 28 show as "1. " to
            // "6. ".
            groupDisplayStr = Common.GetResource("WD_ISR08_SECTION_03");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_25"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_26"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_46"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_47"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_48"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_28"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            // The fourth group starts with an attention box, so CONTENT_29 is "1. " and CONTENT_33
            // is "5. ". The second attention box does not reset the count.
            groupDisplayStr = Common.GetResource("WD_ISR08_SECTION_04");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 注意
            strList = new List<string>();
            strList.Add("WD_ISR08_ATTENSION_03");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.attention,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_29"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_30"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_31"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_32"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_33"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // 注意
            strList = new List<string>();
            strList.Add("WD_ISR08_ATTENSION_04");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.attention,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_34"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_35"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_36"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_37"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_38"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // IMAGE_DEVICE_MODE_SELECT contains "isr_device_", so it loads from the shared device
            // folder. It goes with CONTENT_39, step "11. " after CONTENT_34 to 38 as "6. " to "10.
            // ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_39"),
                                                            IMAGE_DEVICE_MODE_SELECT,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_40"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_41"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // The device-result image also comes from the device folder. CONTENT_42 is step "14.
            // ", after CONTENT_40 and 41 as "12. " and "13. ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR08_CONTENT_42"),
                                                            IMAGE_DEVICE_RESULT,
                                                            InstructionItemType.normalText,
                                                            true));

            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR08_HINT_04");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);
            
            //  表示ソースリストから表示する
            DisplayInstructionItem(dataSourceDics);
        }

        /// <summary>
        /// 知りたいことの画面表示をセットします　※ＱＭＳトレーサビリティ用
        /// </summary>
        private void SetExpanderQA()
        {
            // 表示リストデータを初期化
            if (this.mViewModel.DataSource.Count > 0)
            {
                // Same reset as the other builders. The group order added below fixes the
                // positions that OnClickedLinkButton's QA jump relies on.
                this.mViewModel.DataSource.Clear();
            }

            ExpanderGroup expanderGroup1;
            expanderGroup1 = new ExpanderGroup();

            // グループタイトルの文字列リスト
            string groupDisplayStr = null;

            // ビジネースロジックのリスト
            List<ViewInstructionItem> viewInstructionItemsList;

            // 表示ソースリスト
            Dictionary<string, List<ViewInstructionItem>> dataSourceDics = new Dictionary<string, List<ViewInstructionItem>>();
            List<string> strList;

            // タイトルセット
            SetInstructionTitle(Common.GetResource("WD_ISR_TITLE_99"));
            
            // HeadLine
            SetDisplayHeadLine(null);

            // This group comes first and sits at position 0. It holds its own manual numbering
            // instead of the counter.
            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_16");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR99_NOTE_08");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));
           

            // The number is written into the text itself and the flag is false, so
            // GetDisplayContents adds no second prefix. The literal is "1." with no space, unlike
            // the generated "1. ".
            viewInstructionItemsList.Add(GetInstructionItem("1." + Common.GetResource("WD_ISR99_CONTENT_33"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // Three leading spaces indent the answer under its numbered question. The link text
            // matches a branch that opens menu 3, the measurement topic.
            viewInstructionItemsList.Add(GetInstructionItem("   " + Common.GetResource("WD_ISR99_CONTENT_34"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false,
                                                            Common.GetResource("WD_ISR04_SECTION_01")));

            viewInstructionItemsList.Add(GetInstructionItem("2." + Common.GetResource("WD_ISR99_CONTENT_35"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // The second answer also links into the measurement topic through a branch that
            // selects menu 3.
            viewInstructionItemsList.Add(GetInstructionItem("   " + Common.GetResource("WD_ISR99_CONTENT_36"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false,
                                                            Common.GetResource("WD_ISR04_SECTION_02")));

            viewInstructionItemsList.Add(GetInstructionItem("3." + Common.GetResource("WD_ISR99_CONTENT_37"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // The third answer's link text is the plan topic title, which makes
            // OnClickedLinkButton select menu 7.
            viewInstructionItemsList.Add(GetInstructionItem("   " + Common.GetResource("WD_ISR99_CONTENT_38"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false,
                                                            Common.GetResource("WD_ISR_TITLE_08")));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            // From here each group is one of the remaining questions. Single-paragraph groups pass
            // false so they show no number.
            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_01");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_01"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_02");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_02"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_03");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_03"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            // This is the fifth group added, position 4, the one OnClickedLinkButton scrolls to
            // after switching to menu 8. Moving it or adding a group before it would change where
            // that link lands.
            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_04");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR99_NOTE_02");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_04"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // In this group CONTENT_04 is "1. " and the CSV-button screenshot step CONTENT_05 is
            // "2. "; CONTENT_06 and 07 are "3. " and "4. ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_05"),
                                                            IMAGE_ANALISYS_CSV_BUTTON,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_06"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_07"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // 注意
            strList = new List<string>();
            strList.Add("WD_ISR99_ATTENSION_01");
            strList.Add("WD_ISR99_ATTENSION_02");
            strList.Add("WD_ISR99_ATTENSION_03");
            strList.Add("WD_ISR99_ATTENSION_04");
            // Four keys give a four-line bullet box. CONTENT_08 after it continues as step "5. ".
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.attention,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_08"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));
            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR99_HINT_01");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_05");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_09"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));
            // Hint
            strList = new List<string>();
            strList.Add("WD_ISR99_HINT_02");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.hint,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            // After its note this group numbers CONTENT_26, 11, 12 and 13 as "1. " to "4. ".
            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_06");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR99_NOTE_03");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_26"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_11"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_12"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_13"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_07");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_14"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_17");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // The link text is the plan topic title. It reuses the branch that selects menu 7.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_39"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false,
                                                            Common.GetResource("WD_ISR_TITLE_08")));

            // 注意
            strList = new List<string>();
            strList.Add("WD_ISR99_ATTENSION_06");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.attention,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_09");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_16"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            // The note comes first, then CONTENT_29 and CONTENT_30 as "1. " and "2. ".
            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_10");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // 備考
            strList = new List<string>();
            strList.Add("WD_ISR99_NOTE_05");
            viewInstructionItemsList.Add(GetInstructionItem(GetDisplayBikoContents(strList),
                                                            null,
                                                            InstructionItemType.note,
                                                            false));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_29"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_30"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_11");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // A group with no boxes: CONTENT_20, 21 and 22 are "1. " to "3. ".
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_20"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_21"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_22"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            true));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_15");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_31"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false));
            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);


            groupDisplayStr = Common.GetResource("WD_ISR99_SECTION_14");
            // ビジネースロジック
            viewInstructionItemsList = new List<ViewInstructionItem>();

            // The last QA group links through the setting topic's first section title, which
            // OnClickedLinkButton maps to menu 6.
            viewInstructionItemsList.Add(GetInstructionItem(Common.GetResource("WD_ISR99_CONTENT_32"),
                                                            null,
                                                            InstructionItemType.normalText,
                                                            false,
                                                            Common.GetResource("WD_ISR07_SECTION_01")));

            // ビジネースロジックを表示ソースリストに追加
            dataSourceDics.Add(groupDisplayStr, viewInstructionItemsList);

            //  表示ソースリストから表示する
            DisplayInstructionItem(dataSourceDics);
        }

        /// <summary>
        /// 説明タイトルをTextBlockにセットします。
        /// </summary>
        /// <param name="title"></param>
        private void SetInstructionTitle(string title)
        {
            // 説明タイトルのセット
            this.textBlockInstructionTitle.Visibility = Visibility.Visible;
            // Makes the title block visible and sets its text on every topic switch, so the
            // previous topic's title is always replaced.
            this.textBlockInstructionTitle.Text = title;
        }

        /// <summary>
        /// 重要説明（注意文）の設定を行います。
        /// </summary>
        /// <param name="headLineText">注意文</param>
        /// <param name="linkText">関連リンク文言</param>
        /// <param name="noteText">計画機能の備考文</param>
        private void SetDisplayHeadLine(string headLineText, string linkText = null, string noteText = null)
        {
            // 注意文
            if (noteText != null)
            {
                // The outer branch depends only on whether noteText is null. Only the plan topic
                // passes a note; every other builder omits it and takes the else branch below.
                // When a note is present, the headline box is shown only for non-empty text and
                // uses the same title resource as attention boxes.
                if (!(string.IsNullOrEmpty(headLineText)))
                {
                    this.borderHeadLine.Visibility = SetVisible(true);
                    this.textBlockHeadLineTitle.Text = Common.GetResource("WD_ISR_BOX_01");
                    this.textBlockHeadLineContent.Text = headLineText;
                }
                else
                {
                    this.borderHeadLine.Visibility = Visibility.Collapsed;
                }
                // An empty but non-null noteText still collapses the PLAN box, so only real note
                // text makes it appear.
                if (!(string.IsNullOrEmpty(noteText)))
                {
                    this.borderHeadLinePLAN.Visibility = SetVisible(true);
                    // The "・ " bullet prefix matches the format that GetDisplayBikoContents gives
                    // each note line in the groups.
                    this.textBlockPLANHeadLineContent.Text = "・ " + noteText;
                }
                else
                {
                    this.borderHeadLinePLAN.Visibility = Visibility.Collapsed;
                }

                // 設定の関連リンク文言
                if (!(string.IsNullOrEmpty(linkText)))
                {
                    // This link logic is the same as in the other branch. Both branches must keep
                    // showing and hiding the button, because the same buttonLink is reused across
                    // topics.
                    this.buttonLink.Visibility = SetVisible(true);
                    // The Content set here is the exact string OnClickedLinkButton later compares,
                    // so a link only works if its text equals one of the resources listed there.
                    this.buttonLink.Content = linkText;
                }
                else
                {
                    this.buttonLink.Visibility = SetVisible(false);
                }
            }
            else
            {
                // The PLAN box is collapsed here on purpose, so that switching from the plan topic
                // to any other topic removes its note.
                this.borderHeadLinePLAN.Visibility = Visibility.Collapsed;
                // 注意文
                if (!(string.IsNullOrEmpty(headLineText)))
                {
                    this.borderHeadLine.Visibility = SetVisible(true);
                    this.textBlockHeadLineTitle.Text = Common.GetResource("WD_ISR_BOX_01");
                    this.textBlockHeadLineContent.Text = headLineText;
                }
                else
                {
                    // Collapsing the headline when no text is given clears the box left by the
                    // measurement or setting topic.
                    this.borderHeadLine.Visibility = Visibility.Collapsed;
                }

                // 設定の関連リンク文言
                if (!(string.IsNullOrEmpty(linkText)))
                {
                    this.buttonLink.Visibility = SetVisible(true);
                    this.buttonLink.Content = linkText;
                }
                else
                {
                    // Hiding the button when no link text is given stops a link from a previous
                    // topic from staying on screen with stale text.
                    this.buttonLink.Visibility = SetVisible(false);
                }
            }
        }

        /// <summary>
        /// 表示ソースをウィンドウに渡します。
        /// </summary>
        /// <param name="dataSource">表示ソースリスト</param>
        private void DisplayInstructionItem(Dictionary<string, List<ViewInstructionItem>> dataSource)
        {
            // インデックス番号
            int indexValue = 0;

            // タイトルの一覧を作成しておく
            List<string> titleStr = new List<string>();
            // Titles are copied into a list so the values loop can look them up by position. Keys
            // and Values of the same unchanged Dictionary enumerate in matching order, so
            // titleStr[indexValue] is the title of the current value list.
            foreach (string title in dataSource.Keys)
            {
                titleStr.Add(title);
            }

            //  画面生成のリストに表示ソースをセットする
            foreach (List<ViewInstructionItem> viewInstructionItemsList in dataSource.Values)
            {
                // エクスパンダーリスト生成
                ExpanderGroup expanderGroup1;
                // Each dictionary entry becomes one ExpanderGroup, so a topic shows as many groups
                // as its builder added.
                expanderGroup1 = new ExpanderGroup();

                // グループの名前を入れる
                expanderGroup1.Title = titleStr[indexValue];

                // The counter is local to each group, which is why step numbers restart at 1 in
                // every group of a topic.
                int indexNumber = 1;

                // エクスパンダーアイテムを作成する。
                foreach (ViewInstructionItem viewInstructionItem in viewInstructionItemsList)
                {
                    ExpanderItem expanderItem1;
                    // This default item is kept only when InstructionItemType matches none of the
                    // four cases. The four render helpers each return a fresh ExpanderItem that
                    // replaces it.
                    expanderItem1 = new ExpanderItem();

                    // InstructionItemType is stored as an int by GetInstructionItem, so each case
                    // casts the enum member back to int for the comparison.
                    switch (viewInstructionItem.InstructionItemType)
                    {
                        case (int)InstructionItemType.normalText:
                            if (viewInstructionItem.IsIndexVisible)
                            {
                                // The current number is passed first and the counter is raised
                                // afterwards. Only numbered plain items advance it; unnumbered
                                // texts and the three box types never do.
                                expanderItem1 = GetDisplayContents(viewInstructionItem.Content, viewInstructionItem.ImageSource, indexNumber, viewInstructionItem.LinkText);
                                indexNumber++;
                            }
                            else
                            {
                                // テキストが通常表示
                                expanderItem1 = GetDisplayContents(viewInstructionItem.Content, viewInstructionItem.ImageSource, 0, viewInstructionItem.LinkText);
                            }

                            break;
                        case (int)InstructionItemType.hint:

                            // Hint, attention and note items get no image and no number. Their
                            // helpers hide the image and text parts, so only Content and LinkText
                            // matter for them.
                            expanderItem1 = GetDisplayHintNote(viewInstructionItem.Content, viewInstructionItem.LinkText);

                            break;
                        case (int)InstructionItemType.attention:

                            expanderItem1 = GetDisplayAttensionNote(viewInstructionItem.Content, viewInstructionItem.LinkText);

                            break;
                        case (int)InstructionItemType.note:

                            expanderItem1 = GetDisplayNote(viewInstructionItem.Content, viewInstructionItem.LinkText);

                            break;
                    }

                    // Items are appended in list order, which is the order of the builder's Add
                    // calls. That order is what the user sees.
                    expanderGroup1.GroupItems.Add(expanderItem1);

                }

                // The group is appended to the shared DataSource. That DataSource must have been
                // cleared by the calling builder, since nothing here removes older groups.
                this.mViewModel.DataSource.Add(expanderGroup1);
                // This keeps the title index in step with the Values enumeration for the next
                // group.
                indexValue++;
            }
        }

        /// <summary>
        /// 表示内容を指定してビジネースロジックを取得する。
        /// </summary>
        /// <param name="content">表示内容</param>
        /// <param name="imageSource">表示イメージ</param>
        /// <param name="instructionItemType">表示記事の種類</param>
        /// <param name="isInstructionIndexVisible">番号表示</param>
        /// <param name="linkString">リンク内容</param>
        /// <returns>ビジネースロジック</returns>
        private ViewInstructionItem GetInstructionItem(string content, string imageSource, InstructionItemType instructionItemType, bool isInstructionIndexVisible, string linkString = null)
        {
            // Only packs the arguments into a ViewInstructionItem; no text is resolved and no
            // visibility is decided here. linkString defaults to null, which later leaves the link
            // hidden.
            ViewInstructionItem instructionModel;
            // ビジネースロジック
            instructionModel = new ViewInstructionItem()
            {
                // 表示内容
                Content = content,

                // 表示イメージ
                ImageSource = imageSource,

                // 表示記事の種類（白・青・茶）
                InstructionItemType = (int)instructionItemType,

                // 数値表示
                IsIndexVisible = isInstructionIndexVisible,

                // リンク内容
                LinkText = linkString

            };

            // A new object is returned on every call, so each list entry is independent even when
            // two calls use the same resource text.
            return instructionModel;
        }

        /// <summary>
        /// contentをエクスパンダーアイテムに取得する。
        /// </summary>
        /// <param name="content">関連するコンテンツ</param>
        /// <param name="imageFile">画像ファイル名</param>
        /// <param name="indexNumber">番号(0は番号なし)</param>
        /// <param name="linkText">表示リンク</param>
        /// <returns>イクスパンダーアイテム</returns>
        private ExpanderItem GetDisplayContents(string content, string imageFile, int indexNumber, string linkText = null)
        {

            // This builds a plain item, so the note part is collapsed and only the text, image and
            // link parts can be visible.
            ExpanderItem contentModel = new ExpanderItem();

            // ノートが不可視
            contentModel.VisibleNote = Visibility.Collapsed;

            // 画像パス
            string resourcePath;

            // コンテンツ
            if (!(string.IsNullOrEmpty(content)))
            {
                // 説明文をセット
                if (indexNumber != 0)
                {
                    // コンテンツのインデント文字列
                    string indentNumber = GetIndentNumberString(indexNumber);
                    // A non-zero index is turned into a prefix by GetIndentNumberString, so index
                    // 3 with content "text" gives "3. text".
                    contentModel.Contents = indentNumber + content;
                }
                else
                {
                    // Index 0 means "no number", which DisplayInstructionItem passes for
                    // unnumbered plain items. The QA topic's hand-written "1." texts also go
                    // through here unchanged.
                    contentModel.Contents = content;
                }

                // 説明文は表示
                contentModel.ContentsVisible = SetVisible(true);
            }
            else
            {
                // 説明文は非表示
                contentModel.ContentsVisible = SetVisible(false);
            }

            // 画像
            if (!(string.IsNullOrEmpty(imageFile)))
            {
                // The folder is chosen by a substring test on the file name. "isr_device_usb.png"
                // gives "/Assets/InstructionImage/isr_device_usb.png". "isr_devicesyncview.png"
                // does not contain "isr_device_", so under id-ID it resolves to
                // "/Assets/InstructionImage/2/isr_devicesyncview.png".
                if (imageFile.Contains("isr_device_"))
                {
                    resourcePath = FOLDER_DEVICE_IMAGE_PASS;
                }
                else
                {
                    // All other images use the folder chosen by culture in the constructor, so the
                    // same file name can show a different screenshot per language.
                    resourcePath = FOLDER_APP_IMAGE_PASS;
                }

                // 画像をセット
                contentModel.Image = Common.GetBitmapImage(resourcePath + imageFile);

                // 画像を表示
                contentModel.ImageVisible = SetVisible(true);
            }
            else
            {
                // 画像を非表示
                contentModel.ImageVisible = SetVisible(false);
            }

            // リンクセット
            if (!(string.IsNullOrEmpty(linkText)))
            {
                // リンク表示
                contentModel.LinkVisible = SetVisible(true);

                // リンク文言をセット
                contentModel.LinkContent = linkText;
            }
            else
            {
                // リンク非表示
                contentModel.LinkVisible = SetVisible(false);
            }

            // When content is null or empty but an image is given, the item shows the image alone,
            // as with the analysis screenshot entry.
            return contentModel;
        }

        /// <summary>
        /// contentをエクスパンダーアイテムに取得する。
        /// </summary>
        /// <param name="content">関連するコンテンツリスト</param>
        /// <param name="displayLinkString">表示リンク</param>
        /// <returns>イクスパンダーアイテム</returns>
        private ExpanderItem GetDisplayAttensionNote(string content, string displayLinkString = null)
        {
            // ユーザーコントロールへ渡すデータモデル
            ExpanderItem contentModel = new ExpanderItem();

            // 画像と説明文を非表示
            contentModel.ImageVisible = SetVisible(false);
            // Attention boxes show only the note area. The image and plain-text parts are
            // collapsed so that they take no space.
            contentModel.ContentsVisible = SetVisible(false);

            // ノートを有効
            contentModel.VisibleNote = SetVisible(true);

            // ノートタイトル表示
            contentModel.NoteTitleVisible = SetVisible(true);

            // ノートタイトルセット
            contentModel.NoteTitle = Common.GetResource("WD_ISR_BOX_01");

            // ノートの厚さをセット
            contentModel.NoteThickness = new Thickness(1);

            // ノートの背景のセット
            contentModel.NoteBackground = new SolidColorBrush(Colors.Transparent);

            // ノートのタイトル文字色セット
            contentModel.NoteTitleForeground = new SolidColorBrush(Color.FromRgb(69, 73, 75));

            // ノートのタイトル背景セット
            contentModel.NoteTitleBackground = new SolidColorBrush(Color.FromRgb(230, 184, 183));

            // 説明文
            contentModel.NoteContents = content;

            // リンクセット
            if (!(string.IsNullOrEmpty(displayLinkString)))
            {
                // 表示
                contentModel.LinkVisible = SetVisible(true);

                // 内容
                contentModel.LinkContent = displayLinkString;
            }
            else
            {
                // リンク非表示
                contentModel.LinkVisible = SetVisible(false);
            }

            // The attention box uses the same title resource, WD_ISR_BOX_01, as the headline box
            // set by SetDisplayHeadLine, a transparent body and a one-unit border.
            return contentModel;
        }

        /// <summary>
        /// contentをエクスパンダーアイテムに取得する。
        /// </summary>
        /// <param name="content">関連するコンテンツリスト</param>
        /// <param name="displayLinkString">表示リンク</param>
        /// <returns>イクスパンダーアイテム</returns>
        private ExpanderItem GetDisplayHintNote(string content, string displayLinkString = null)
        {
            // ユーザーコントロールへ渡すデータモデル
            ExpanderItem contentModel = new ExpanderItem();

            // 画像と説明文を非表示
            contentModel.ImageVisible = SetVisible(false);
            // Hint boxes hide the image and plain-text parts the same way. They differ from
            // attention boxes only in title text and colours.
            contentModel.ContentsVisible = SetVisible(false);

            // ノートを有効
            contentModel.VisibleNote = SetVisible(true);

            // ノートタイトル表示
            contentModel.NoteTitleVisible = SetVisible(true);

            // ノートタイトルセット
            contentModel.NoteTitle = Common.GetResource("WD_ISR_BOX_02");

            // ノートの厚さをセット
            contentModel.NoteThickness = new Thickness(1);

            // ノートの背景のセット
            contentModel.NoteBackground = new SolidColorBrush(Colors.Transparent);

            // ノートのタイトル背景セット
            contentModel.NoteTitleBackground = new SolidColorBrush(Color.FromRgb(79, 129, 189));

            // ノートのタイトル文字色セット
            contentModel.NoteTitleForeground = new SolidColorBrush(Colors.White);

            // 説明文
            contentModel.NoteContents = content;

            // リンクセット
            if (!(string.IsNullOrEmpty(displayLinkString)))
            {
                // 表示
                contentModel.LinkVisible = SetVisible(true);

                // 内容
                contentModel.LinkContent = displayLinkString;
            }
            else
            {
                // リンク非表示
                contentModel.LinkVisible = SetVisible(false);
            }

            // The hint box has title WD_ISR_BOX_02 with white text on its own title background. It
            // can carry a link, as on the group topic.
            return contentModel;
        }

        /// <summary>
        /// contentをエクスパンダーアイテムに取得する。
        /// </summary>
        /// <param name="cntent">関連するコンテンツリスト</param>
        /// <param name="displayLinkString">表示リンク</param>
        /// <returns>イクスパンダーアイテム</returns>
        private ExpanderItem GetDisplayNote(string cntent, string displayLinkString = null)
        {
            // ユーザーコントロールへ渡すデータモデル
            ExpanderItem contentModel = new ExpanderItem();

            // 画像と説明文を非表示
            contentModel.ImageVisible = SetVisible(false);
            // Untitled notes also show only the note area. Here the title is hidden and the colour
            // goes on the body background instead.
            contentModel.ContentsVisible = SetVisible(false);

            // ノートを有効
            contentModel.VisibleNote = SetVisible(true);

            // ノートタイトル非表示
            contentModel.NoteTitleVisible = SetVisible(false);

            // ノートの背景のセット
            contentModel.NoteBackground = new SolidColorBrush(Color.FromRgb(235, 241, 222));

            // ノートの厚さをセット
            contentModel.NoteThickness = new Thickness(1);

            // 説明文
            contentModel.NoteContents = cntent;

            // リンクセット
            if (!(string.IsNullOrEmpty(displayLinkString)))
            {
                // 表示
                contentModel.LinkVisible = SetVisible(true);

                // 内容
                contentModel.LinkContent = displayLinkString;
            }
            else
            {
                // リンク非表示
                contentModel.LinkVisible = SetVisible(false);
            }

            // NoteTitle is not set on this path. With NoteTitleVisible collapsed, a note never
            // shows a header.
            return contentModel;
        }

        /// <summary>
        /// valueListをもとに表示するコンテンツの文字列を取得します。
        /// </summary>
        /// <param name="valueList">コンテンツコードリスト</param>
        /// <returns>コンテンツ</returns>
        private String GetDisplayBikoContents(List<string> valueList)
        {
            // Starting from an empty string means an empty key list returns "". Every caller in
            // this file passes at least one key.
            string resultValue = "";

            // The loop resolves each key through Common.GetResource in list order, so the bullet
            // lines appear in the order the keys were added.
            for (int i = 0; i < valueList.Count; i++)
            {
                // Only the last entry skips the line break, so the result has no trailing newline.
                // Two keys A and B give "・ A", Environment.NewLine, "・ B".
                if (i == valueList.Count - 1)
                {
                    // Each entry is prefixed with the same "・ " bullet as the PLAN headline note.
                    resultValue += "・ ";
                    // 文字列をセットする。
                    resultValue += Common.GetResource(valueList[i]);
                }
                else
                {
                    resultValue += "・ ";
                    // 文字列をセットする。
                    resultValue += Common.GetResource(valueList[i]);
                    // Environment.NewLine separates the bullets. The note controls rely on the
                    // text itself containing line breaks to put each bullet on its own line.
                    resultValue += Environment.NewLine;
                }
            }

            // The returned text is already resolved display text. Callers pass it as content to
            // GetInstructionItem instead of calling GetResource again.
            return resultValue;
        }

        /// <summary>
        /// 見えるか見えないかセットをする。
        /// </summary>
        /// <param name="isVisible">見えるか</param>
        /// <returns>属性</returns>
        private Visibility SetVisible(Boolean isVisible)
        {
            Visibility resultVisible;

            if (isVisible)
            {
                // Visible shows the element normally.
                resultVisible = Visibility.Visible;
            }
            else
            {
                // False maps to Collapsed rather than Hidden, so hidden parts of an item or
                // headline take no layout space instead of leaving a gap.
                resultVisible = Visibility.Collapsed;
            }

            return resultVisible;
        }

        /// <summary>
        /// インデント数からインデント用の番号文字列を生成します。
        /// </summary>
        /// <param name="indentNumber">インデント数</param>
        /// <returns>インデント用の番号文字列</returns>

        private string GetIndentNumberString(int indentNumber)
        {
            // Adds a period and a space after the number, so 12 becomes "12. ". Zero is never
            // passed here, because GetDisplayContents treats 0 as "no number".
            return indentNumber.ToString() + ". ";
        }
    }
}
