/*
 * Code-behind for a WPF page where a user picks a PNG or JPEG logo, previews it and registers it.
 * Every handler works through the VMLogoSettings found in DataContext and leaves it alone when
 * DataContext holds some other object. Choosing a file stores its path and name in the view model
 * before the preview is loaded, and registering needs both. ConfirmDiscardChanges lets a caller
 * ask before leaving while a chosen image is unsaved.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    public partial class LogoSettingPage : Page
    {
        /// <summary>
        /// 対象のViewModelにアクセスするプロパティ
        /// </summary>
        private VMLogoSettings mViewModel => this.DataContext as VMLogoSettings;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LogoSettingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 画像選択ボタンクリック
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void buttonSelectImage_Click(Object sender, RoutedEventArgs e)
        {
            // ファイル選択ダイアログの作成
            var fileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Image files (*.jpg, *.jpeg, *.png) | *.jpg; *.jpeg; *.png",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) // マイドキュメントに保存されたカスタムログを選択することを促す
            };

            if (fileDialog.ShowDialog() == true)
            {
                try
                {
                    // 拡張子を検索して選択中の画像ファイル選択
                    if (!new[] { ".png", ".jpg", ".jpeg" }.Any(ex => fileDialog.FileName.EndsWith(ex, StringComparison.OrdinalIgnoreCase)))
                    {
                        // The extension is checked again, ignoring case, so "Logo.PNG" passes; any
                        // other ending shows WD_ERR_60 and returns before the view model changes.
                        Common.ShowError(Common.GetResource("WD_ERR_60"));
                        return;
                    }

                    // ViewModel変数に選択中の画像ファイルのパスとファイル名を格納
                    if (mViewModel != null)
                    {
                        // Path and name are kept even when loading fails, so ConfirmDiscardChanges
                        // will still ask about this file.
                        mViewModel.ImportFilePath = fileDialog.FileName;
                        mViewModel.ImportFileName = Path.GetFileName(fileDialog.FileName);

                        // プレビュー画像を指定サイズに圧縮し、バイナリを取得
                        if (!mViewModel.LoadAndResizeImage())
                        {
                            Common.ShowError(Common.GetResource("WD_ERR_18"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the handling above is logged and shown with the same
                    // WD_ERR_18 message as a failed load.
                    Common.Log(ex.ToString());
                    Common.ShowError(Common.GetResource("WD_ERR_18"));
                }
            }
        }

        /// <summary>
        /// キャンセルボタンクリック
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void buttonCancel_Click(Object sender, RoutedEventArgs e)
        {
            // Resets only after the user confirms with the same WD_CHK_25 prompt that
            // ConfirmDiscardChanges uses.
            if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_25")) && mViewModel != null)
            {
                mViewModel.ResetViewModel();
            }
        }

        /// <summary>
        /// 登録ボタンクリック
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void buttonRegister_Click(Object sender, RoutedEventArgs e)
        {
            if (mViewModel == null)
            {
                return;
            }

            // An empty string counts as missing, so with nothing chosen the page shows WD_ERR_59
            // without asking to register.
            if (string.IsNullOrEmpty(mViewModel.ImportFilePath) || string.IsNullOrEmpty(mViewModel.ImportFileName))
            {
                Common.ShowError(Common.GetResource("WD_ERR_59"));
                return;
            }

            if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_26")))
            {
                // On failure the tuple's message is shown as given; on success the page shows
                // WD_INFO_13.
                var (isSuccess, errorMessage) = mViewModel.RegisterPreviewImage();
                if (isSuccess)
                {
                    Common.ShowInformation(Common.GetResource("WD_INFO_13"));
                }
                else
                {
                    Common.ShowError(errorMessage);
                }
            }
        }

        /// <summary>
        /// ページから離れる前に、プレビュー画像が保存されていない場合は破棄していいか聞く
        /// </summary>
        /// <returns>メッセージボックスで「はい(OK)」を押したか、保存されている場合はTrue</returns>
        public bool ConfirmDiscardChanges()
        {
            // ViewModelがない場合、あるいはセーブしていない画像がない場合はTrueで返す
            // セーブしていない画像がある場合はメッセージボックスを表示し結果に基づいて判断
            if (mViewModel == null)
            {
                return true;
            }
            // Checks run left to right and stop at the first true: if no file is chosen or the
            // preview is already saved, it returns true with no prompt; otherwise the user's
            // answer decides.
            return string.IsNullOrEmpty(mViewModel.ImportFileName) || mViewModel.IsSavePreviewImage || Common.ShowInformationWithOption(Common.GetResource("WD_CHK_25"));
        }
    }
}
