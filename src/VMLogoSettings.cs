/*
 * View model for choosing and registering a logo image. The constructor shows the logo already
 * stored for the login user. LoadAndResizeImage replaces the preview with a resized copy of
 * ImportFilePath, and RegisterPreviewImage writes that preview to the user's folder. Two flags
 * enforce the order: registering is refused until a load has succeeded, and each new load marks
 * the preview as unsaved. ResetViewModel clears the file and the flags and shows the stored logo
 * again.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    public class VMLogoSettings : ViewModelBase
    {
        // ベースの項目 //
        private string _title = LumitesterSC.Common.GetResource("WD_h15_01");
        private string _selectImageTitle = LumitesterSC.Common.GetResource("WD_h15_02");
        private string _selectImageButton = LumitesterSC.Common.GetResource("WD_h15_03");
        private string _nothingPreviewLabel = LumitesterSC.Common.GetResource("WD_h15_04");
        private string _importFileName = "";
        private string _importFilePath = "";
        /// <summary>
        /// Visibility of the placeholder label, driven by the PreviewImage setter.
        /// </summary>
        private Visibility _nothingPreviewVisibility;

        private int? mUserSeq;

        // 表示するプレビュー画像
        private BitmapImage _previewImage;// 比率調整後の画像

        // 画像加工の結果フラグ
        private bool _loadAndResizeResult;
        // プレビューの画像を保存したかのフラグ
        private bool _isSavePreviewImage;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                NotifyPropertyChanged(nameof(Title));
            }
        }
        public string SelectImageTitle
        {
            get => _selectImageTitle;
            set
            {
                _selectImageTitle = value;
                NotifyPropertyChanged(nameof(SelectImageTitle));
            }
        }
        public string SelectImageButton
        {
            get => _selectImageButton;
            set
            {
                _selectImageButton = value;
                NotifyPropertyChanged(nameof(SelectImageButton));
            }
        }
        public string NothingPreviewLabel
        {
            get => _nothingPreviewLabel;
            set
            {
                _nothingPreviewLabel = value;
                NotifyPropertyChanged(nameof(NothingPreviewLabel));
            }
        }
        public Visibility NothingPreviewVisibility
        {
            get => _nothingPreviewVisibility;
            set 
            {
                _nothingPreviewVisibility = value;
                NotifyPropertyChanged(nameof(NothingPreviewVisibility));
            }
        }
        public int? UserSeq
        {
            get => mUserSeq;
            set
            {
                mUserSeq = value;
                NotifyPropertyChanged(nameof(UserSeq));
            }
        }

        // 参照したファイル情報格納プロパティ//
        public string ImportFileName
        {
            get => _importFileName;
            set
            {
                _importFileName = value;
                NotifyPropertyChanged(nameof(ImportFileName));
            }
        }
        public string ImportFilePath
        {
            get => _importFilePath;
            set
            {
                _importFilePath = value;
                NotifyPropertyChanged(nameof(ImportFilePath));
            }
        }

        public BitmapImage PreviewImage
        {
            get => _previewImage;
            set 
            {
                // A null image shows the placeholder label; otherwise Hidden hides the label while
                // keeping its layout space.
                NothingPreviewVisibility = (value == null) ? Visibility.Visible : Visibility.Hidden;

                _previewImage = value;
                NotifyPropertyChanged(nameof(PreviewImage));
            }
        }

        public bool LoadAndResizeResult => _loadAndResizeResult;
        public bool IsSavePreviewImage => _isSavePreviewImage;

        public VMLogoSettings() 
        { 
            // UserSeq has to be set before LoadSavedLogoImage, which reads it; a null seq falls
            // back to 0 through GetValueOrDefault.
            UserSeq = AppPreferences.GetLoginUserSeq();

            // 保存してある画像をプレビューに表示してみる
            LoadSavedLogoImage();
        }

        /// <summary>
        /// 保存している画像を取得してプレビューに反映する
        /// </summary>
        private void LoadSavedLogoImage()
        {
            // 保存してある画像をプレビューに表示してみる
            PreviewImage = UtilPhoto.GetImageSource(
                3
                , this.UserSeq.GetValueOrDefault()
                , UtilPhoto.LOGO_FILE_NAME
                );
        }

        /// <summary>
        /// 入力した画像の比率調整後にプレビュー表示に反映する
        /// </summary>
        /// <returns></returns>
        public bool LoadAndResizeImage()
        {
            // 選択した画像を比率調整してプレビュー画像に反映する
            PreviewImage = UtilPhoto.GetResizeBitmapImage(ImportFilePath, 500);

            // Success means only that a non-null bitmap came back. A failed load also sets the
            // preview to null, which shows the placeholder and drops the previous preview.
            _loadAndResizeResult = PreviewImage != null;
            // The newly chosen image is not registered yet.
            _isSavePreviewImage = false;

            return _loadAndResizeResult;
        }

        /// <summary>
        /// プレビュー画像とアップロード画像の比率が問題なかった場合にロゴファイルを登録する
        /// </summary>
        /// <returns></returns>
        public (bool, string) RegisterPreviewImage()
        {
            // ファイルを読み込んで、リサイズしたものをプレビューの画像に表示している
            if (!LoadAndResizeResult)
            {
                // A preview shown without a successful load, such as the stored logo right after
                // construction or reset, cannot be registered.
                return (false, Common.GetResource("WD_ERR_18"));
            }

            // Saves the resized preview, not the original file, under the user seq; an empty or
            // null path is treated as failure.
            var filePath = UtilPhoto.SaveLogoPhotoToFolder(UserSeq.GetValueOrDefault(), PreviewImage);

            Common.Log("Degug:::SaveLogoPhotoToFolder " + filePath + ".");

            if(string.IsNullOrEmpty(filePath))
            {
                return (false, Common.GetResource("WD_ERR_18"));
            }

            // Set only after a non-empty path comes back, so IsSavePreviewImage reports that the
            // current preview was saved.
            _isSavePreviewImage = true;

            // On success, the second item carries the saved path rather than a message.
            return (true, filePath);
        }

        public void ResetViewModel()
        {
            ImportFileName = "";
            ImportFilePath = "";
            _loadAndResizeResult = false;
            _isSavePreviewImage = false;
            // Reloading shows the stored logo again, so the preview matches what is registered
            // rather than the discarded selection.
            LoadSavedLogoImage();
        }
    }
}
