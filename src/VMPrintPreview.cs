/*
 * Supplies the print preview with its header data and print sources. The constructor puts the
 * current time into PrintDateTimeText, appends a compact form of it to ReportTitle, reads the
 * logged-in user for UserSeq and DeptAndName, and loads that user's logo image. PrintPreviewWindow
 * fills the rest: PrintImages, or AllRawData with ColumnVisibilityFlags when there are no images,
 * decides what is printed.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    public class VMPrintPreview : ViewModelBase
    {
        #region フィールド
        /// <summary>
        /// Backing field of UserSeq; null until the constructor copies the login user's seq.
        /// </summary>
        private int? mUserSeq = null;
        #endregion
        #region 初期化
        public VMPrintPreview()
        {
            // レポートタイトルの設定
            var now = UtilDate.DateCultureTimeNow();
            // Both strings come from the same now value, so the printed time and the title suffix
            // agree.
            PrintDateTimeText = UtilDate.GetDateTimeString(now.ToString(), UtilDate.FORMAT_YYYYMMDDHHMMSS);
            var dateString = UtilDate.GetDateTimeString(now.ToString(), UtilDate.FORMAT_YYYYMMDDHHMMSS_WITHOUT_HYPHEN);
            // Appends to the initial "Report_", so the title becomes that prefix followed by the
            // hyphen-free timestamp.
            ReportTitle += dateString;

            // ログインユーザーの設定
            UserInformationDatabaseManager userDBManager = new UserInformationDatabaseManager();
            // The result's members are read directly and UserSeq is cast to int for the logo
            // below, so the constructor needs a user with a seq here.
            UserInformation userInfo = userDBManager.GetLoginUserInformation();
            UserSeq = userInfo.UserSeq;
            DeptAndName = userInfo.UserID;

            // ロゴ画像
            LogoImage = UtilPhoto.GetImageSource(3, (int)UserSeq, UtilPhoto.LOGO_FILE_NAME);
        }
        #endregion
        #region プロパティ
        /// <summary>
        /// All show flags start true, so a fresh preview includes every header item until one is
        /// cleared.
        /// </summary>
        private bool _isShowDateCheck = true;
        public bool IsShowDateCheck
        {
            get { return _isShowDateCheck; }
            set { _isShowDateCheck = value; NotifyPropertyChanged("IsShowDateCheck"); }
        }

        private bool _isShowTitleCheck = true;
        public bool IsShowTitleCheck
        {
            get { return _isShowTitleCheck; }
            set { _isShowTitleCheck = value; NotifyPropertyChanged("IsShowTitleCheck"); }
        }

        private bool _isShowDepartmentCheck = true;
        public bool IsShowDepartmentCheck
        {
            get { return _isShowDepartmentCheck; }
            set { _isShowDepartmentCheck = value; NotifyPropertyChanged("IsShowDepartmentCheck"); }
        }

        private bool _isShowLogoCheck = true;
        public bool IsShowLogoCheck
        {
            get { return _isShowLogoCheck; }
            set { _isShowLogoCheck = value; NotifyPropertyChanged("IsShowLogoCheck"); }
        }

        private string _printDateTimeText = "";
        public string PrintDateTimeText
        {
            get { return _printDateTimeText; }
            set { _printDateTimeText = value; NotifyPropertyChanged("PrintDateTimeText"); }
        }

        private string _reportTitle = "Report_";
        public string ReportTitle
        {
            get { return _reportTitle; }
            set { _reportTitle = value; NotifyPropertyChanged("ReportTitle"); }
        }

        private string _deptAndName = "";
        public string DeptAndName
        {
            get { return _deptAndName; }
            set { _deptAndName = value; NotifyPropertyChanged("DeptAndName"); }
        }

        private BitmapSource _logoImage;
        public BitmapSource LogoImage
        {
            get { return _logoImage; }
            set { _logoImage = value; NotifyPropertyChanged("LogoImage"); }
        }

        public int? UserSeq
        {
            get { return mUserSeq; }
            set { mUserSeq = value; NotifyPropertyChanged("UserSeq"); }
        }

        /// <summary>
        /// 印刷対象のタグのリスト
        /// </summary>
        private string[] _tagList;
        public string[] TagList
        {
            get { return _tagList; }
            set { _tagList = value; NotifyPropertyChanged("TagList"); }
        }

        /// <summary>
        /// 印刷対象にしないタグのリスト
        /// </summary>
        private string[] _excludedTagList;
        public string[] ExcludedTagList
        {
            get { return _excludedTagList; }
            set { _excludedTagList = value; NotifyPropertyChanged("ExcludedTagList"); }
        }

        /// <summary>
        /// PrintPreviewWindow sets IsMultiPage true for the tag and bar captures and false for the
        /// pie, histogram and single-graph captures; the list order is the page order.
        /// </summary>
        private List<(BitmapSource Source, bool IsMultiPage)> _printImages;
        /// <summary>
        /// 印刷データのリスト
        /// </summary>
        public List<(BitmapSource Source, bool IsMultiPage)> PrintImages
        {
            get { return _printImages; }
            set { _printImages = value; NotifyPropertyChanged("PrintImages"); }
        }

        /// <summary>
        /// 表示用データのリスト
        /// </summary>
        public List<ViewAnalysisAllData> AnalysisRawData
        {
            // No change notification; PrintPreviewWindow refills it in CreateShowData just before
            // building the table document.
            get;
            set;
        }

        /// <summary>
        /// 抽出されたすべての表示データのリストを保持します
        /// PrintImagesが設定されていなければ、このデータから印刷します
        /// </summary>
        public List<MeasurementData> AllRawData
        {
            // No change notification; set by PrintPreviewWindow's measurement-data constructor.
            get;
            set;
        }

        /// <summary>
        /// ユーザー設定で保存する結果テーブルの列の表示/非表示フラグ
        /// </summary>
        public int ColumnVisibilityFlags
        {
            // Passed unchanged to the print controller together with the analysis rows.
            get;
            set;
        }
        #endregion
    }
}
