/*
 * Shows one measurement record in a dialog and saves the user's edits back through
 * MeasurementDataController. The constructor keeps the record in mData and registers this window
 * as the data controller's delegate. On load, SetDataInformation fills the fields, adds one status
 * row per state-flag condition, and lays out the tags so they fit in at most two lines. Save
 * copies the remark and the delete and remeasure flags into mData, stores it, and starts a sync
 * behind a processing popup. OnDatabaseSynchronizeFinished ends the sync, and OnTagSettingsSaved
 * redraws the tags after the tag settings dialog saves.
 */
using CsvHelper.TypeConversion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static LumitesterSC.MeasurementDataController;
using static LumitesterSC.TagSettingsWindow;

namespace LumitesterSC
{
    /// <summary>
    /// MeasurementDataDetailWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MeasurementDataDetailWindow : Window, MeasurementDataControllerDelegate, TagSettingsWindowDelegate
    {
        #region 定数

        /// <summary>
        /// Folder prefix joined to the image file names below to build resource paths.
        /// </summary>
        private const string mAseets = "/Assets/";
        /// <summary>
        /// Values of mData.DeleteFlg: 1 marks the record for deletion and 0 keeps it.
        /// </summary>
        private const int DELETE_CHECK_ON = 1;
        private const int DELETE_CHECK_OFF = 0;
        /// <summary>
        /// Placeholder text shown when a record has no measure mode, step or course.
        /// </summary>
        private const string HYPHEN = "-";

        #endregion

        #region メンバ変数
        private string[] mError = new string[] {
            mAseets + "ic-revise-hightemp.png",
            mAseets + "ic-revise-lowtemp.png",
            mAseets + "ic-error-over.png",
            mAseets + "ic-range-over.png" };

        /// <summary>
        /// The record being shown and edited. Save writes into this same object, and
        /// OnTagSettingsSaved replaces its SubInformation.
        /// </summary>
        private MeasurementData mData;

        private AnalysisController mController;

        /// <summary>
        /// Created on save and closed in OnDatabaseSynchronizeFinished. It stays null until the
        /// first save.
        /// </summary>
        private ProcessingWindow mProcessingWindow;

        private MeasurementDataController mDataController;

        /// <summary>
        /// Full tag list rebuilt by DisplayTagList. The tag list window receives this list rather
        /// than the shortened display list, so it shows every tag.
        /// </summary>
        private List<string> mTagList = new List<string>();
        #endregion

        #region 初期化


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MeasurementDataDetailWindow(MeasurementData data)
        {
            InitializeComponent();

            // 画面表示位置をセンターに設定
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            mData = data;

            // 計量器コントローラーのインスタンス作成
            mController = new AnalysisController();

            // 計測データコントローラーのインスタンス作成
            mDataController = new MeasurementDataController();
            // Without this assignment OnDatabaseSynchronizeFinished would never run, and the
            // window would stay disabled after a save.
            mDataController.Delegate = this;
        }

        #endregion

        #region 画面表示イベント

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetDataInformation();
        }

        /// <summary>
        /// 閉じるボタン押下
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// タグ設定ウィンドウ表示
        /// </summary>
        private void ImageEditTag_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Setting Delegate to this makes the dialog call OnTagSettingsSaved, which refreshes
            // the tag list in this window.
            TagSettingsWindow tagSettingsWindow = new TagSettingsWindow(mData, true);
            tagSettingsWindow.Owner = Window.GetWindow(this);
            tagSettingsWindow.Delegate = this;

            // A failure while showing the dialog is only logged, so the detail window stays open
            // and usable.
            try
            {
                tagSettingsWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }
        }

        /// <summary>
        /// タグリストウィンドウ表示
        /// </summary>
        private void ListViewTagList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // With no tags there is nothing to show; DisplayTagList also disables the list in that
            // case.
            if (mTagList.Count == 0)
            {
                return;
            }
            TagListWindow tagListWindow = new TagListWindow(mTagList, null);
            tagListWindow.Owner = Window.GetWindow(this);
            try
            {
                tagListWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }
        }

        /// <summary>
        /// 計測データ内容設定
        /// </summary>
        private void SetDataInformation()
        {
            //画面に追加した最後のGridの行
            int gridIndex = 2;

            // 数値の書式設定
            string formatValue = "{0:#,0}";

            UserInformationController userInformationController = new UserInformationController();
            userInformationController.GetLoginUserInformation();

            textBlockPoint.Text = mData.Point;
            textBlockSet.Text = mData.Set;
            // The format "{0:#,0}" adds thousands separators and drops decimals, so 12345 shows as
            // "12,345".
            textBlockRefValue1.Text = string.Format(formatValue, mData.RefValue1);
            textBlockRefValue2.Text = string.Format(formatValue, mData.RefValue2);
            textBlockResult.Text = mController.GetResultString(mData.Result);
            imageResult.Source = mController.GetResultPhoto(mData.Result);
            textBlockValue.Text = string.Format(formatValue, mData.Value);
            textBlockDepartment.Text = mController.GetMeasureDataUserID(mData.UserSeq);

            // The measure date is converted from UTC to local time before it is shown.
            textBlockMeasureDate.Text = UtilDate.ConvertToLocalTimeFromUtcTime(mData.MeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS);

            textBlockMeasurer.Text = mData.Measurer;
            textBlockBiko.Text = mData.Biko;

            // Each of the three lookups returns null when its condition is absent, or a pair of
            // [0] image path and [1] text. The rows are numbered from 2 in the order found, so a
            // record with only a compensation error and a range over puts them in rows 2 and 3.
            List<string> compensation = mController.SetStateFlagGetCompensation(mData.StateFlg);
            if (compensation != null)
            {
                //温度補正画像・テキストをGridに追加
                StackPanel sp = CreateDisplayError(compensation[0], compensation[1], gridIndex);
                gridResult.Children.Add(sp);
                gridIndex++;
            }

            List<string> compensationError = mController.SetStateFlagGetCompensationError(mData.StateFlg);
            if (compensationError != null)
            {
                //補正エラー画像・テキストをGridに追加
                StackPanel sp = CreateDisplayError(compensationError[0], compensationError[1], gridIndex);
                gridResult.Children.Add(sp);
                gridIndex++;
            }

            List<string> rangeOver = mController.SetStateFlagGetRangeOver(mData.StateFlg);
            if (rangeOver != null)
            {
                //オーバー・アンダーフロー画像・テキストをGridに追加
                StackPanel sp = CreateDisplayError(rangeOver[0], rangeOver[1], gridIndex);
                gridResult.Children.Add(sp);
                gridIndex++;
            }

            // コース情報
            if ((mData.StateFlag2 & 4) != 0)
            {
                // This runs when bit value 4 of StateFlag2 is set. It is checked first, so a flag
                // of 5 or 6, which also matches mask 3, still shows the step number and course
                // name.
                textBlockMeasureMode.Text = Common.GetResource("WD_h7_05");
                textBlockStepNo.Text = mData.StepNo.ToString();
                textBlockPlanName.Text = mData.CourseName;
            }
            else if ((mData.StateFlag2 & 3) != 0)
            {
                // This runs only when bit 4 is clear but bit 1 or 2 is set. The record has a mode
                // but no step or plan, so both show a hyphen.
                textBlockMeasureMode.Text = Common.GetResource("WD_h7_04");
                textBlockStepNo.Text = HYPHEN;
                textBlockPlanName.Text = HYPHEN;
            }
            else
            {
                textBlockMeasureMode.Text = HYPHEN;
                textBlockStepNo.Text = HYPHEN;
                textBlockPlanName.Text = HYPHEN;
            }

            // Changing IsChecked here also fires the Checked and Unchecked handlers, which set the
            // same image visibility.
            if (mDataController.IsRemeasure(mData))
            {
                imageReMeasure.Visibility = Visibility.Visible;
                checkBoxRemeasure.IsChecked = true;
            }
            else
            {
                imageReMeasure.Visibility = Visibility.Collapsed;
                checkBoxRemeasure.IsChecked = false;
            }

            // 管理者の場合は、計測データ削除チェックボックスを操作可能
            MeasurerController controller = new MeasurerController();
            // Administrators keep the checkbox visible. An already deleted record is shown ticked
            // and locked so it cannot be restored here; otherwise the box stays editable.
            if (controller.IsNowAdministrator())
            {
                if (mData.DeleteFlg == DELETE_CHECK_ON)
                {
                    checkBoxTrashBox.IsChecked = true;
                    checkBoxTrashBox.IsEnabled = false;
                }
            }
            else
            {
                // Hidden, not Collapsed, so the remeasure checkbox keeps its place in the row. It
                // still holds the record's delete flag, which the save writes back.
                checkBoxTrashBox.Visibility = Visibility.Hidden;
                checkBoxTrashBox.IsChecked = mData.DeleteFlg == DELETE_CHECK_ON;
            }

            // 2段で省略して表示
            // listViewが表示される前にDisplayTagList実行するとlistView.ActualWidthが0となる
            if (listViewTagList.ActualWidth <= 0)
            {
                // Loaded priority runs after the layout pass, so the list has a real width when
                // DisplayTagList measures the tags.
                listViewTagList.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
                {
                    DisplayTagList(mData);
                }));
            }
            else
            {
                DisplayTagList(mData);
            }
        }

        /// <summary>
        /// エラー時の画像生成処理
        /// </summary>
        /// <param name="imageSource">画像URL</param>
        /// <param name="gridIndex">配置Grid行</param>
        /// <returns>エラー画像</returns>
        private Image CreateErrorImage(string imageSource, int gridIndex)
        {
            // The path comes from the flag lookup's [0] entry and is loaded through
            // Common.GetBitmapImage.
            Image image = new Image
            {
                Source = Common.GetBitmapImage(imageSource),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            image.SetValue(Grid.RowProperty, gridIndex);
            image.SetValue(Grid.ColumnProperty, 1);

            return image;
        }

        /// <summary>
        /// エラー時のテキスト生成処理
        /// </summary>
        /// <param name="status">テキスト</param>
        /// <param name="gridIndex">配置Grid行</param>
        /// <returns>エラーテキスト</returns>
        private TextBlock CreateErrorString(string status, int gridIndex)
        {
            TextBlock textBlock = new TextBlock
            {
                Text = status,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            textBlock.SetValue(Grid.RowProperty, gridIndex);
            textBlock.SetValue(Grid.ColumnProperty, 1);
            textBlock.FontFamily = new System.Windows.Media.FontFamily("Meiryo-UI");
            // FindResource throws if "Text_SubColor" is not found in the resource lookup chain.
            textBlock.Foreground = (System.Windows.Media.SolidColorBrush)FindResource("Text_SubColor");

            return textBlock;
        }

        /// <summary>
        /// エラー画像・文字セットのStackPanelを生成
        /// </summary>
        /// <param name="imageSource">画像URL</param>
        /// <param name="status">エラー文字</param>
        /// <param name="gridIndex">配置Grid番号</param>
        /// <returns>表示用StackPanel</returns>
        private StackPanel CreateDisplayError(string imageSource, string status, int gridIndex)
        {
            // Right alignment in column 1 puts the icon just left of its text at the right edge of
            // the row.
            StackPanel sp = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            sp.SetValue(Grid.RowProperty, gridIndex);
            sp.SetValue(Grid.ColumnProperty, 1);

            Image image = CreateErrorImage(imageSource, gridIndex);
            TextBlock textBlock = CreateErrorString(status, gridIndex);

            sp.Children.Add(image);
            sp.Children.Add(textBlock);

            return sp;
        }
        #endregion

        #region ユーザー操作イベント

        /// <summary>
        /// 呼出し元の計測データのタグ情報からListViewに格納するタグ情報のリストを作成
        /// </summary>
        /// <param name="measurementData">呼出し元の計測データ</param>
        private void DisplayTagList(MeasurementData measurementData)
        {
            // SubInformation is the tag prefix followed by tags separated by the prefix character.
            // With P as the prefix, "PredPblue" yields "Pred" and "Pblue", and the empty segment
            // in "PredPPblue" is skipped. Substring(1) removes exactly one leading character.
            string tagInformation = measurementData.SubInformation;

            // A fresh list replaces the old one, so tags removed in the settings dialog do not
            // linger.
            mTagList = new List<string>();
            // タグ情報の取得
            if (tagInformation != null && tagInformation.StartsWith(Common.PREFIX_TAG) && tagInformation.Length > 1)
            {
                foreach (var tag in tagInformation.Substring(1).Split(Common.PREFIX_TAG_CHAR).ToList())
                {
                    if (!string.IsNullOrEmpty(tag))
                    {
                        mTagList.Add(Common.PREFIX_TAG + tag);
                    }
                }
            }
            // UI work goes through the window's dispatcher; when already on the UI thread, Invoke
            // runs synchronously.
            Dispatcher.Invoke(() =>
            {
                // ListView.ActualWidthが0の場合は表示リストを作成しない
                if (listViewTagList.ActualWidth > 0)
                {
                    // CreateDisplayList leaves ItemsSource bound to whatever list it last
                    // measured, so the final result is assigned again here.
                    var originalList = CreateDisplayList(mTagList, listViewTagList);
                    // バリューコンバータを使用したListView表示は、表示に時間を要し処理待ちが走ると持っていたのでbindingせず表示
                    listViewTagList.ItemsSource = originalList;
                }
                // Disabling the empty list also stops its click from opening the tag list window.
                listViewTagList.IsEnabled = mTagList.Count > 0;
            });
        }

        /// <summary>
        /// リストビューで表示するリストを作成
        /// </summary>
        /// <param name="originalList">全データ</param>
        /// <param name="listView">リストビュー</param>
        /// <returns>作成した表示用リスト</returns>
        private List<string> CreateDisplayList(List<string> originalList, System.Windows.Controls.ListView listView)
        {
            // For null or empty input the list is returned unchanged and nothing is measured.
            if (originalList == null || originalList.Count == 0 || listView == null)
            {
                return originalList;
            }

            // 表示リストをコピーして、実際に表示して判定
            List<string> displayList = new List<string>(originalList);
            // Item containers must be generated and measured before their widths can be read, so
            // the full copy is bound and the layout is forced.
            listView.ItemsSource = displayList;
            listView.UpdateLayout();

            // リストビューの幅（パディング考慮済み）
            double availableWidth = listView.ActualWidth;
            if (availableWidth <= 0)
            {
                return originalList;
            }

            // 最大2段に収まるかチェック
            double currentLineWidth = 0;
            // Mimics WrapPanel line breaking: an item that does not fit in the rest of the current
            // line starts a new line.
            int lineCount = 1;

            for (int i = 0; i < originalList.Count; i++)
            {
                // A container that was not generated is skipped, and its width is not counted.
                var container = (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(i);
                if (container == null) continue;

                // アイテムの幅 + マージン
                double itemWidth = container.ActualWidth + container.Margin.Right + container.Margin.Left;

                // 改行チェック（WrapPanelの動作を再現）
                if (currentLineWidth + (itemWidth) > availableWidth)
                {
                    lineCount++;
                    currentLineWidth = itemWidth;

                    // 2段を超えたら省略処理
                    if (lineCount > 2)
                    {
                        // 現在の位置で切り詰めて「・・」を追加
                        var truncatedList = displayList.Take(i).ToList();
                        // The ellipsis takes the place of every tag from index i on.
                        truncatedList.Add(Common.ELLIPSIS_TAG);

                        // 再確認
                        listView.ItemsSource = truncatedList;
                        listView.UpdateLayout();

                        // 「・・」を含んだ幅が表示幅を超えるなら、さらに削る
                        double checkWidth = 0;
                        // The truncated list is re-rendered so the ellipsis item's real width
                        // counts in the sum.
                        for (int j = 0; j < truncatedList.Count; j++)
                        {
                            var c = (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(j);
                            if (c != null)
                            {
                                checkWidth += c.ActualWidth + c.Margin.Right + c.Margin.Left;
                            }
                        }

                        // If the sum exceeds the width, one more tag is dropped: with i = 4,
                        // Take(3) leaves three tags plus the ellipsis.
                        if (checkWidth > availableWidth)
                        {
                            // さらに1個削って「・・」を置く
                            displayList = displayList.Take(i - 1).ToList();
                            displayList.Add(Common.ELLIPSIS_TAG);
                        }
                        else
                        {
                            displayList = truncatedList;
                        }
                        break;
                    }
                }
                else
                {
                    currentLineWidth += itemWidth;
                }
            }
            // Returns the full copy when every tag fits in two lines, otherwise the shortened list
            // ending in the ellipsis.
            return displayList;
        }

        /// <summary>
        /// 保存ボタン押下
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // 表示を保存用データに設定
            SaveDisplayData();

            //大・小両方で送信完了時にProcessingWindow::CloseWindowされるためスレッドセーフにしておく
            this.Dispatcher.Invoke(new Action(() =>
            {
                // 処理中・ポップアップウインドウ表示
                Common.SetPageEnable(this, false);

                // A new popup is created for each save; OnDatabaseSynchronizeFinished closes it.
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
                // The window stays disabled until the sync callback, which blocks a second save
                // while one is running.
                this.IsEnabled = false;
            }));

            // 計測データのローカルDB更新
            mDataController.SynchronizeMeasurementDataDetail();
        }

        /// <summary>
        /// 表示の値を保存用データに設定する
        /// </summary>
        private void SaveDisplayData()
        {
            // 備考を詳細情報に設定
            mData.Biko = textBlockBiko.Text;

            // 削除フラグを詳細情報に設定(0:保存 1:削除)
            if (checkBoxTrashBox.IsChecked.Value)
            {
                // For non-administrators the hidden checkbox was loaded from the record, so their
                // save writes the flag back unchanged. IsChecked.Value throws if the box is ever
                // in the indeterminate state.
                mData.DeleteFlg = DELETE_CHECK_ON;
            }
            else
            {
                mData.DeleteFlg = DELETE_CHECK_OFF;
            }

            // 再計測フラグを詳細情報に設定
            if (checkBoxRemeasure.IsChecked.Value)
            {
                // SetRemeasure and ClearRemeasure change the state that IsRemeasure reads when the
                // window loads.
                mDataController.SetRemeasure(mData);
            }
            else
            {
                mDataController.ClearRemeasure(mData);
            }

            // 計測データ検索情報作成
            List<MeasurementData> dataList = new List<MeasurementData>();
            // SaveMeasurementData takes a list, so the single record is wrapped in one.
            dataList.Add(mData);

            // ローカルDBのMeasurementData更新
            mDataController.SaveMeasurementData(dataList);
        }

        /// <summary>
        /// ローカルDBの計測データ更新完了
        /// </summary>
        /// <param name="result">結果(成功/失敗</param>
        /// <param name="errorMessage">エラーメッセージ</param>
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            //大・小両方で送信完了時にProcessingWindow::CloseWindowされるためスレッドセーフにしておく
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The window is re-enabled on both success and failure.
                this.IsEnabled = true;

                // 処理中..ポップアップウインドウ非表示
                if (mProcessingWindow != null)
                {
                    // The popup and page are restored only if a save created the popup.
                    Common.SetPageEnable(this, true);
                    mProcessingWindow.CloseWindow();
                }

                // 成功時
                if (result)
                {
                    return;
                }
                // On failure the message is shown and the window stays open, so the user can save
                // again.
                Common.ShowError(errorMessage);
            }));
        }
        /// <summary>
        /// The saved list may hold other records; only the one with a matching RowID updates mData,
        /// and the tags are then redrawn from it.
        /// </summary>
        public void OnTagSettingsSaved(List<MeasurementData> measurementDataList)
        {
            foreach (var data in measurementDataList)
            {
                if (mData.RowID == data.RowID)
                {
                    mData.SubInformation = data.SubInformation;
                }
            }
            // 画面上のタグリストを更新
            DisplayTagList(mData);
        }

        /// <summary>
        /// Required by TagSettingsWindowDelegate. It does nothing here because the settings dialog
        /// is opened for one record, not in tag selection mode.
        /// </summary>
        public void OnTagSelectionCompleted(List<ViewTagItem> selectedTags)
        {
            // データ詳細画面のためタグ選択画面のイベントは発生しない
        }

        /// <summary>
        /// 再測定チェックボックスOFF
        /// </summary>
        private void checkBoxRemeasure_Unchecked(object sender, RoutedEventArgs e)
        {
            // Keeps the remeasure icon in step with the checkbox before saving.
            imageReMeasure.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 再測定チェックボックスON
        /// </summary>
        private void checkBoxRemeasure_Checked(object sender, RoutedEventArgs e)
        {
            imageReMeasure.Visibility = Visibility.Visible;
        }

        #endregion
    }
}
