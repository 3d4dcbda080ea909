/*
 * Lets the user pick an icon for a measurement point, either to change the photo of an existing
 * point or to add new points to a set. On load the list is filled from Icons.GetPointIcons. The
 * labels are the rows of InitialPointList.csv, then four industry items in new mode only, then a
 * "no image" item and a final "pick image" item, so the handlers find those items by their offset
 * from Items.Count. Radio-button and image clicks record mSelectedIndex and derive mBusinessType
 * through SetBusinessType. Choosing the last item opens a file dialog that loads a resized image
 * into mBitmapImage. Only buttonOK_Click writes results: in edit mode it replaces the Photo of the
 * first entry of PointList, in new mode it appends points to it, and the caller then reads
 * PointList.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Microsoft.Win32;
using System.Drawing;
using System.IO;

namespace LumitesterSC
{
    /// <summary>
    /// ChangeMeasurementPointIconWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ChangeMeasurementPointIconWindow : Window
    {
        /// <summary>
        /// Holds the DataSource collection of ViewIcon entries and is indexed with the same
        /// mSelectedIndex that is written to the list box's SelectedIndex.
        /// </summary>
        private VMChangeIcon mViewModel;

        /// <summary>
        /// The caller's list, changed in place by buttonOK_Click; in edit mode only element 0 is
        /// touched, so the list must hold at least one point.
        /// </summary>
        private List<MeasurementPoint> mPointList;

        public List<MeasurementPoint> PointList
        {
            get { return mPointList; }
            set { mPointList = value; }
        }

        /// <summary>
        /// Edit mode replaces one point's photo and shows two extra list items; new mode appends
        /// points and shows six extra list items.
        /// </summary>
        private bool mIsEdit;

        public bool IsEdit
        {
            get { return mIsEdit; }
            set { mIsEdit = value; }
        }

        /// <summary>
        /// -1 means nothing is chosen, in which case OK changes nothing and just closes.
        /// </summary>
        private int mSelectedIndex = -1;    // リスト内のアイコンの選択状態を制御

        /// <summary>
        /// 1 to 4 for the four industry items, 0 for the pick-image item, -1 otherwise; recomputed
        /// by SetBusinessType after every index change.
        /// </summary>
        private int mBusinessType = -1;
        /// <summary>
        /// Read once in the constructor and written as UserSeq on industry points.
        /// </summary>
        private int mLoginUserSeq;  // ログインユーザのシーケンス番号を保持

        private string mInputImageFileName; // 入力されたファイル名を保持

        /// <summary>
        /// Written and frozen by ReadLocalImage; buttonOK_Click saves it when the pick-image item
        /// is chosen.
        /// </summary>
        private BitmapImage mBitmapImage;   // 読み込んだイメージを保持する

        /// <summary>
        /// Used as the Set of points built by GetNewMeasurementPoint; industry points get the
        /// industry name instead.
        /// </summary>
        private string mSetName;    // セット名を保持

        private const int DELETE_CHECK_OFF = 0;  // 削除時に表示されているリストインデックス
        private const int DELETE_CHECK_ON = 1;
        private const int LIST_NOT_SELECTED = -1;  // リストインデックスの値
        private const int LIST_FIRST_SELECTED = 0;

        /// <summary>
        /// Stored as Photo when the "no image" item is chosen.
        /// </summary>
        private const string NOT_SELECTED_POINT = "ic_not_selected_point.png";   // 未チェック時のアイコン
        /// <summary>
        /// RadioButton_Checked compares the last item's UriSource with this to tell whether an
        /// image has been loaded yet.
        /// </summary>
        private const string READ_IMAGE_POINT = "/Assets/PointIcon/ic_importimage@2x.png";  // 画像読み込み時のアイコンの文字列

        /// <summary>
        /// Stores the mode and the list only; the icons are built in Window_Loaded, so the list is
        /// empty until the window is shown.
        /// </summary>
        public ChangeMeasurementPointIconWindow(bool isEdit, List<MeasurementPoint> pointList, string setName)
        {
            InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            mViewModel = new VMChangeIcon();
            mLoginUserSeq = AppPreferences.GetLoginUserSeq();
            mIsEdit = isEdit;
            mPointList = pointList;
            mSetName = setName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 測定ポイントのアイコンの表示
            DisplayPointIcon();
            // Starts with no item selected, matching the initial mSelectedIndex of -1.
            listBoxMeasurementPointIcon.SelectedIndex = LIST_NOT_SELECTED;
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // The CSV rows fill the first list positions, so any index below the extra items
            // addresses initialPointList directly.
            var initialPointList = GetInitialPointList();

            if (mIsEdit) // 編集の場合
            {
                if (mSelectedIndex != LIST_NOT_SELECTED) // アイコン許可の場合
                {
                    // With the two edit-mode extras, Count-2 is "no image", Count-1 is "pick
                    // image" and any lower index is a standard point; e.g. with 12 items, index 10
                    // means no image and 11 means pick image.
                    if (mSelectedIndex == listBoxMeasurementPointIcon.Items.Count - 2) // 未選択時
                    {
                        mPointList[LIST_FIRST_SELECTED].Photo = NOT_SELECTED_POINT;
                    }
                    else if (mSelectedIndex == listBoxMeasurementPointIcon.Items.Count - 1) // 編集かつ imageboxが選択
                    {
                        // ファイルの保存
                        string saveFileName = UtilPhoto.SavePointIconPhotoToFolder(AppPreferences.GetLoginUserSeq(), mBitmapImage);
                        // If saving fails, the point keeps its old photo and the window still
                        // closes.
                        if (!string.IsNullOrEmpty(saveFileName))  // 保存処理において、エラーがない場合
                        {
                            mPointList[LIST_FIRST_SELECTED].Photo = saveFileName;
                        }
                    }
                    // 初期値の測定ポイント
                    else
                    {
                        // Copies only the photo of the matching initial point; the edited point
                        // keeps its name and reference values.
                        mPointList[LIST_FIRST_SELECTED].Photo = initialPointList[mSelectedIndex].Photo;
                    }
                }
            }
            else// 新規登録の場合
            {
                if (mSelectedIndex != LIST_NOT_SELECTED) // アイコン許可の場合
                {
                    // Values 0 and -1 (pick image, no image or a standard point) add at most one
                    // point; 1 to 4 add a whole industry preset.
                    if (mBusinessType < 1 || mBusinessType > 4)  // 初期値の測定ポイント
                    {
                        // In new mode Count-6 to Count-3 are industries, so this branch sees only
                        // Count-2, Count-1 or a standard point index.
                        if (mSelectedIndex == listBoxMeasurementPointIcon.Items.Count - 2) // 未選択時
                        {
                            // The added point has an empty name, zero reference values and the
                            // caller's set name.
                            MeasurementPoint notSelectedPoint = GetNewMeasurementPoint(NOT_SELECTED_POINT);
                            mPointList.Add(notSelectedPoint);
                        }
                        else if (mSelectedIndex == listBoxMeasurementPointIcon.Items.Count - 1) // 編集かつ imageboxが選択
                        {
                            string saveFileName = UtilPhoto.SavePointIconPhotoToFolder(AppPreferences.GetLoginUserSeq(), mBitmapImage);
                            // Nothing is added when saving fails.
                            if (!string.IsNullOrEmpty(saveFileName))  // 保存処理にエラーがない場合
                            {
                                MeasurementPoint imagePoint = GetNewMeasurementPoint(saveFileName);
                                mPointList.Add(imagePoint);
                            }
                        }
                        // 初期値の測定ポイント
                        else
                        {
                            // Adds the initial point as GetInitialPointList built it, with its
                            // name, photo and reference values; that method does not assign Set.
                            MeasurementPoint point = new MeasurementPoint();
                            point = initialPointList[mSelectedIndex];
                            mPointList.Add(point);
                        }
                    }
                    else // 業種の場合
                    {
                        // Each row of the industry file names, in its first column, an index into
                        // the full initial point list; e.g. a row starting with 3 appends
                        // typePointList[3]. Points are appended in file order.
                        List<int> typeIndexList = GetTypeIndex();
                        List<MeasurementPoint> typePointList = GetTypeMeasurementPoint();

                        for (int i = 0; i < typeIndexList.Count; i++)
                        {
                            int typeIndex = typeIndexList[i];
                            MeasurementPoint newMeasurementPointToAdd = typePointList[typeIndex];

                            mPointList.Add(newMeasurementPointToAdd);
                        }
                    }
                    
                }
        }

            // Closes in every case, including when nothing was selected or saving failed; the
            // caller sees only what was changed or added in PointList.
            this.Close();
        }

        /// <summary>
        /// imageの選択状態変化時の動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageMeasurementPointIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Image image = sender as System.Windows.Controls.Image;
            // 該当外の場合
            if (image == null || image.Name != "imageMeasurementPointIcon")
            {
                return;
            }

            // Kept so that ReadLocalImage can restore the previous choice if the dialog is
            // cancelled.
            var oldSelectedIndex = mSelectedIndex;
            // Tag must hold the item's index as an int; the cast throws for any other value.
            mSelectedIndex = (int)image.Tag;

            // The type is read only when adding points, so setting it while editing is harmless.
            SetBusinessType();
            // ImagePointアイコンの場合
            if (mSelectedIndex == listBoxMeasurementPointIcon.Items.Count - 1)
            {
                // Unlike RadioButton_Checked, clicking the image of the last item always opens the
                // dialog, even after an image was already loaded.
                ReadLocalImage(oldSelectedIndex);
            }

        }

        /// <summary>
        /// Sets mBusinessType from the chosen item, however it was chosen.
        /// </summary>
        private void SetBusinessType()
        {
            // 回転寿司の場合
            if (mSelectedIndex == listBoxMeasurementPointIcon.Items.Count - 6)
            {
                // Industry items are 6th to 3rd from the end. Choosing "no image" or a
                // standard point resets mBusinessType to -1.
                mBusinessType = 1;
            }
            // 住まいづくりの場合
            else if (mSelectedIndex == listBoxMeasurementPointIcon.Items.Count - 5)
            {
                mBusinessType = 2;
            }
            // 自動車の場合
            else if (mSelectedIndex == listBoxMeasurementPointIcon.Items.Count - 4)
            {
                mBusinessType = 3;
            }
            // 飲み薬の場合
            else if (mSelectedIndex == listBoxMeasurementPointIcon.Items.Count - 3)
            {
                mBusinessType = 4;
            }
            // 最後の画像アイコンの場合
            else if (mSelectedIndex == listBoxMeasurementPointIcon.Items.Count - 1)
            {
                // The pick-image item gets 0, which buttonOK_Click handles in the single-point
                // branch and not as an industry.
                mBusinessType = 0;
            }
            else
            {
                // Covers "no image" (Count-2) and standard points; in edit mode, with only two
                // extras, Count-6 to Count-3 are standard points and still receive 1 to 4, which
                // edit mode never reads.
                mBusinessType = -1;
            }
        }

        /// <summary>
        /// RadioButtonの状態が変化時に動作する処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;

            if (radioButton != null)
            {
                var oldSelectedIndex = mSelectedIndex;
                // Only the last item ("pick image") needs work here. Other radio buttons just
                // update the index and the type.
                mSelectedIndex = (int)radioButton.Tag;
                SetBusinessType();

                // Imagetypeアイコン以外の場合
                if (mSelectedIndex != listBoxMeasurementPointIcon.Items.Count - 1)
                {
                    return;
                }

                // Once a file is loaded, IconSource is a stream-based BitmapImage with no
                // UriSource, so the dialog opens only while the placeholder image is still shown.
                var source = mViewModel.DataSource[mSelectedIndex].IconSource;
                if (source != null)
                {
                    // 画像読み込み時
                    if (source.UriSource != null)
                    {
                        if (source.UriSource.OriginalString == READ_IMAGE_POINT)
                        {
                            ReadLocalImage(oldSelectedIndex);
                        }
                    }
                    else
                    {
                        // An image is already loaded, so the item is only selected and OK will
                        // save that image.
                        listBoxMeasurementPointIcon.SelectedIndex = mSelectedIndex;
                    }
                }
            }
        }

        private void listBoxMeasurementPointIcon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the routed event handled so it does not bubble to parent elements; the choice
            // is tracked in mSelectedIndex, not through this event.
            e.Handled = true;
        }

        /// <summary>
        /// ポイントアイコンの表示
        /// </summary>
        private void DisplayPointIcon()
        {
            if (mIsEdit)
            {
                labelTitle.Content = Common.GetResource("WD_r4_2_01", null);
                textBlockDescription.Text = Common.GetResource("WD_r4_2_02", null);
            }
            else
            {
                labelTitle.Content = Common.GetResource("WD_r4_07");
                textBlockDescription.Text = Common.GetResource("WD_r4_08");
            }

            // Images and labels are paired by position, so labelList needs at least as many
            // entries as imgList; GetPointLabel returns the CSV rows plus two labels in edit mode
            // or six in new mode.
            List<string> imgList = Icons.GetPointIcons(mIsEdit);
            List<string> labelList = GetPointLabel(mIsEdit);

            for (int i = 0; i < imgList.Count; i++)
            {
                var source = Icons.GetPointPhoto(imgList[i]);

                var icon = new ViewIcon();
                icon.IconSource = source;
                icon.IconLabel = labelList[i];

                // Index equals the item's position in DataSource.
                icon.Index = i;

                mViewModel.DataSource.Add(icon);
            }

            listBoxMeasurementPointIcon.DataContext = mViewModel;
        }

        /// <summary>
        /// PointIcon用の文字一覧を取得
        /// </summary>
        /// <param name="isEdit"></param>
        /// <returns></returns>
        private List<string> GetPointLabel(bool isEdit)
        {
            List<string> pointIconLabel = new List<string>();
            // Labels come from the same CSV as the standard points, so they line up with the first
            // items of the icon list.
            var initialPointList = GetInitialPointList();
            
            // 初期の測定点
            foreach (var initialPoint in initialPointList)
            {
                pointIconLabel.Add(initialPoint.Point);
            }

            // projectアイコンのラベル作成
            if (isEdit)
            {
                
                // Order matters: the handlers find "no image" at Count-2 and "pick image" at
                // Count-1.
                pointIconLabel.Add(Common.GetResource("WD_NM_45"));  // 画像未選択
                pointIconLabel.Add(Common.GetResource("WD_NM_52"));    // 画像を選ぶ
            }
            else
            {
                // The industry labels occupy Count-6 to Count-3 and match mBusinessType 1 to 4 in
                // this order.
                pointIconLabel.Add(Common.GetResource("WD_NM_48"));  // 回転寿司
                pointIconLabel.Add(Common.GetResource("WD_NM_49"));  // 住まいづくり
                pointIconLabel.Add(Common.GetResource("WD_NM_50"));  // 自動車
                pointIconLabel.Add(Common.GetResource("WD_NM_51"));  // 飲み薬
                pointIconLabel.Add(Common.GetResource("WD_NM_45"));  // 画像未選択
                pointIconLabel.Add(Common.GetResource("WD_NM_52"));    // 画像を選ぶ
            }

            return pointIconLabel;
        }

        /// <summary>
        /// 初期データの読み込み
        /// </summary>
        private List<MeasurementPoint> GetInitialPointList()
        {
            List<MeasurementPoint> pointList = new List<MeasurementPoint>();
            List<string> initList = ReadInitialPointList();
            var imgList = Icons.GetPointIcons(mIsEdit);

            for (int i = 0; i < initList.Count; i++)
            {
                MeasurementPoint point = new MeasurementPoint();
                // Each row holds a resource key and two reference values; a row with fewer than
                // three fields throws IndexOutOfRangeException.
                var initArray = initList[i].Split(',');
                point.Point = Common.GetResource(initArray[0]);
                // The photo is taken by row position, so the icon list needs at least as many
                // entries as the CSV has rows.
                point.Photo = imgList[i];
                point.RefValue1 = UtilParse.TryParseFloat(initArray[1]);
                point.RefValue2 = UtilParse.TryParseFloat(initArray[2]);

                pointList.Add(point);
            }

            return pointList;
        }

        /// <summary>
        /// 初期データ一覧を取得
        /// </summary>
        /// <returns></returns>
        private List<string> ReadInitialPointList()
        {
            string csvFilePath = "/View/NewRegister/SetMeasurementPoint/BUSINESS_TYPE_FILES/";
            string fileFullpath = "InitialPointList.csv";
            csvFilePath += fileFullpath;
            // The CSV is bundled as an application resource and addressed by a relative URI.
            StreamResourceInfo streamInfo = Application.GetResourceStream(new Uri(csvFilePath, UriKind.Relative));

            string text_All = string.Empty;
            StreamReader reader = null;

            using (reader = new StreamReader(streamInfo.Stream, System.Text.Encoding.UTF8))
            {
                text_All = reader.ReadToEnd();
            }

            // Rows are split on '\n' and empty rows are dropped, so a trailing newline adds no
            // row.
            var targetCSV = text_All.Split('\n');
            List<string> csvList = new List<string>();

            foreach (var row in targetCSV)
            {
                if (!string.IsNullOrEmpty(row))
                {
                    csvList.Add(row);
                }
            }

            return csvList;
        }

        /// <summary>
        /// 業種の名称一覧を取得
        /// </summary>
        /// <returns></returns>
        private List<string> ReadTypeFiles()
        {
            string csvFilePath = "/View/NewRegister/SetMeasurementPoint/BUSINESS_TYPE_FILES/";
            string fileFullpath = string.Empty;

            // Maps mBusinessType 1 to 4 onto BusinessType1.csv to BusinessType4.csv; any other
            // value returns null, so callers use this only after an industry has been chosen.
            switch (mBusinessType)
            {
                case 1:
                    fileFullpath = "BusinessType1.csv";
                    break;
                case 2:
                    fileFullpath = "BusinessType2.csv";
                    break;
                case 3:
                    fileFullpath = "BusinessType3.csv";
                    break;
                case 4:
                    fileFullpath = "BusinessType4.csv";
                    break;
                default:
                    return null;
            }

            csvFilePath += fileFullpath;
            StreamResourceInfo streamInfo = Application.GetResourceStream(new Uri(csvFilePath, UriKind.Relative));

            string text_All = string.Empty;
            StreamReader reader = null;

            using (reader = new StreamReader(streamInfo.Stream, System.Text.Encoding.UTF8))
            {
                text_All = reader.ReadToEnd();
            }

            var targetCSV = text_All.Split('\n');
            List<string> csvList = new List<string>();

            foreach (var row in targetCSV)
            {
                if (!string.IsNullOrEmpty(row))
                {
                    csvList.Add(row);
                }
            }

            return csvList;
        }

        /// <summary>
        /// 選択した業種に対するインデックスの取得
        /// </summary>
        /// <returns></returns>
        private List<int> GetTypeIndex()
        {
            List<int> typeIndexList = new List<int>();
            List<string> typeFileList = ReadTypeFiles();

            for (int i = 0; i < typeFileList.Count; i++)
            {
                // Only the first comma-separated field is used, as an index into the list from
                // GetTypeMeasurementPoint.
                int pointIndex = UtilParse.TryParseInt(typeFileList[i].Split(',')[0]);
                typeIndexList.Add(pointIndex);
            }

            return typeIndexList;
        }

        /// <summary>
        /// 選択した業種の測定ポイント一覧を作成
        /// </summary>
        /// <returns></returns>
        private List<MeasurementPoint> GetTypeMeasurementPoint()
        {
            List<MeasurementPoint> newPointList = new List<MeasurementPoint>();
            // Builds fresh point objects from all initial rows, stamped with the login user and
            // the industry name, so they are not shared with initialPointList.
            List<string> typePointList = ReadInitialPointList();
            // Always uses the new-mode icon list, because this path runs only when adding points.
            var pointIconList = Icons.GetPointIcons(false);

            var typeArray = new string[] { "WD_r3_02", "WD_r3_03", "WD_r3_04", "WD_r3_05" };
            // mBusinessType 1 to 4 selects WD_r3_02 to WD_r3_05; e.g. 2 reads typeArray[1], which
            // is WD_r3_03. Any other value throws IndexOutOfRangeException.
            var typeName = Common.GetResource(typeArray[mBusinessType - 1]); // 選択した業種の文字列

            for (int i = 0; i < typePointList.Count; i++)
            {
                MeasurementPoint newPoint = new MeasurementPoint();
                var initArray = typePointList[i].Split(',');
                newPoint.UserSeq = mLoginUserSeq;
                newPoint.Point = Common.GetResource(initArray[0]);
                newPoint.Photo = pointIconList[i];
                newPoint.Set = typeName;
                newPoint.RefValue1 = UtilParse.TryParseFloat(initArray[1]);
                newPoint.RefValue2 = UtilParse.TryParseFloat(initArray[2]);

                newPointList.Add(newPoint);
            }

            return newPointList;
        }

        /// <summary>
        /// イメージの読み込み
        /// </summary>
        private void ReadLocalImage(int oldSelectedIndex)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();

                // 拡張子を指定
                dlg.Filter = "Image files (*.jpg, *.jpeg, *.png) | *.jpg; *.jpeg; *.png";

                // OK ボタンが押されるかファイルがダブル クリックされた場合のみ Bitmap オブジェクト化
                if (dlg.ShowDialog() == true)
                {
                    // ファイルデータ
                    mInputImageFileName = dlg.FileName;

                    // The file is re-encoded as PNG into memory and the BitmapImage decodes from
                    // that copy; the FileStream is closed when this block ends.
                    using (MemoryStream stream = new MemoryStream())
                    {
                        using (FileStream fileStream = new FileStream(dlg.FileName, FileMode.Open, FileAccess.Read))  // 操作の対象を読み込みモードに
                        {
                            Bitmap bitmap = new Bitmap(fileStream);

                            int imgWidth = bitmap.Width;
                            int imgHeight = bitmap.Height;

                            // Scales so that the shorter side becomes 320 pixels: 640x480 gives
                            // 320/480, about 0.667, and decodes at 426x320; 500x500 gives 0.64 and
                            // 320x320; smaller images are enlarged.
                            float magni = imgWidth > imgHeight ? 320f / imgHeight : 320f / imgWidth;

                            float resizeWidth = imgWidth * magni;
                            float resizeHeight = imgHeight * magni;

                            // Set DPI of image (xDpi, yDpi)
                            bitmap.SetResolution(96, 96);
                            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                            stream.Position = 0;

                            // 全画像を表示
                            mBitmapImage = new BitmapImage();
                            mBitmapImage.BeginInit();
                            mBitmapImage.StreamSource = stream;
                            mBitmapImage.DecodePixelHeight = (int)resizeHeight;
                            mBitmapImage.DecodePixelWidth = (int)resizeWidth;

                            // OnLoad decodes the whole stream during EndInit, so the image stays
                            // usable after the MemoryStream is disposed.
                            mBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            mBitmapImage.EndInit();
                            // A frozen image is read-only and can be used from other threads.
                            mBitmapImage.Freeze();  // ここで画像の固定
                        }
                    }

                    // Replacing the placeholder also stops RadioButton_Checked from reopening the
                    // dialog for this item.
                    mViewModel.DataSource[mSelectedIndex].IconSource = mBitmapImage;
                    listBoxMeasurementPointIcon.SelectedIndex = mSelectedIndex;
                }
                else // 画像選択でキャンセルの場合
                {
                    // Restoring both the index and the type makes OK behave as if the pick-image
                    // item had never been chosen.
                    mSelectedIndex = oldSelectedIndex;
                    SetBusinessType();
                    listBoxMeasurementPointIcon.SelectedIndex = oldSelectedIndex;
                }
            }
            catch (Exception ex)
            {
                // Failures while reading or decoding are logged and not rethrown, and the
                // selection is not restored in that case.
                Common.Log(ex.ToString());
            }
        }

        /// <summary>
        /// 新規で測定ポイント作成時に測定ポイントインスタンスを作成して返却する
        /// </summary>
        /// <param name="photo"></param>
        /// <returns></returns>
        private MeasurementPoint GetNewMeasurementPoint(string photo)
        {
            // The point name is empty and both reference values are zero; only Photo and the
            // caller's set name are filled.
            return new MeasurementPoint
            {
                RefValue1 = 0.0F,
                RefValue2 = 0.0F,
                Set = mSetName,
                Point = string.Empty,
                Photo = photo
            };
        }
    }
}
