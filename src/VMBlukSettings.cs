/*
 * View model for the bulk CSV settings screen. The chosen TargetCategory decides which importer
 * and exporter pair is live, together with the title, description and default export file name.
 * Changing the category or the user seq rebuilds that state through UpdateCategoryState, which
 * creates fresh importer and exporter instances and passes them the user seq when one is set.
 * Switching category while an unsaved import file is chosen first asks the user to confirm, and a
 * completed switch clears the chosen file.
 */
namespace LumitesterSC
{
    public class VMBlukSettings : ViewModelBase
    {
        // ベースの項目 //
        private string _defaultExportFileName = "";
        private string _importFileName = "";
        private string _importFilePath = "";
        private string _titleText = "";
        /// <summary>
        /// Starts with the Point description, which matches the category the constructor selects.
        /// </summary>
        private string _descriptionText = Common.GetResource("WD_h14_10");

        private TargetCategory _selectedCategory;
        private IDataExporter _currentExporter;
        private IDataImporter _currentImporter;
        private int? _userSeq;

        /// <summary>
        /// Changed only through MarkImportCsvSaved and ClearImportCsvSaved. Neither raises a change
        /// notification, so bindings to IsSaveImportCsv are not refreshed.
        /// </summary>
        private bool _isSaveImportCsv;

        public IDataExporter CurrentExporter
        {
            get => _currentExporter;
            private set
            {
                _currentExporter = value;
                NotifyPropertyChanged(nameof(CurrentExporter));
            }
        }

        public IDataImporter CurrentImporter
        {
            get => _currentImporter;
            private set
            {
                _currentImporter = value;
                NotifyPropertyChanged(nameof(CurrentImporter));
            }
        }

        public int? UserSeq
        {
            get => _userSeq;
            set
            {
                // Only an actual change rebuilds the importer and exporter, which discards any
                // state the previous instances held.
                if (_userSeq != value)
                {
                    _userSeq = value;
                    NotifyPropertyChanged(nameof(UserSeq));

                    UpdateCategoryState();
                }
            }
        }
        public TargetCategory SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                if (_selectedCategory != value)
                {
                    // 入力したインポートファイルを保存してない場合には
                    if (!string.IsNullOrEmpty(ImportFileName) && !IsSaveImportCsv)
                    {
                        // アラートを表示して選択したカテゴリーのタブを保存しない
                        if (!Common.ShowInformationWithOption
                                (Common.GetResource("WD_CHK_25")))
                        {
                            // Declining the prompt keeps the old category and the chosen file.
                            return;
                        }
                    }

                    // The field is set before UpdateCategoryState reads SelectedCategory. Clearing
                    // the import file keeps a file picked for one category from carrying over to
                    // another.
                    _selectedCategory = value;
                    NotifyPropertyChanged(nameof(SelectedCategory));
                    // 取り込みファイルの情報の削除
                    ClearImportFileInfo();
                    // カテゴリーの変化を取得
                    UpdateCategoryState();
                }
            }
        }

        public string TitleText
        {
            get => _titleText;
            set
            {
                _titleText = value;
                NotifyPropertyChanged(nameof(TitleText));
            }
        }

        public string DiscriptionText
        {
            get => _descriptionText;
            set
            {
                _descriptionText = value;
                NotifyPropertyChanged(nameof(DiscriptionText));
            }
        }
        public string DefaultExportFileName
        {
            get => _defaultExportFileName;
            set
            {
                _defaultExportFileName = value;
                NotifyPropertyChanged(nameof(DefaultExportFileName));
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

        // 取込みCSVの保存状態フラグ//
        public bool IsSaveImportCsv => _isSaveImportCsv;


        /// <summary>
        /// ImportFileName is still empty here, so no prompt appears. If Point is the enum's default
        /// value, the setter sees no change and skips UpdateCategoryState, so the explicit call
        /// below makes sure an importer and exporter exist.
        /// </summary>
        public VMBlukSettings()
        {
            // 初期カテゴリーの設定
            SelectedCategory = LumitesterSC.TargetCategory.Point;

            UpdateCategoryState(); // カテゴリーに応じた処理を呼び出し
        }

        /// <summary>
        /// CSV取込みの保存状態を保存
        /// </summary>
        public void MarkImportCsvSaved()
        {
            UpdateIsSaveImportCsv(true);
        }
        /// <summary>
        /// CSV取込みの保存状態をクリア
        /// </summary>
        public void ClearImportCsvSaved()
        {
            UpdateIsSaveImportCsv(false);
        }

        /// <summary>
        /// 参照したCSVファイルの管理情報をクリア
        /// </summary>
        public void ClearImportFileInfo()
        {
            // The saved flag is left as it is; ClearImportCsvSaved resets it separately.
            ImportFileName = "";
            ImportFilePath = "";
        }

        /// <summary>
        /// Every case sets all five values, so nothing carries over from the previous category, and
        /// an unlisted category nulls the importer and exporter. DefaultExportFileName keeps a {0}
        /// placeholder for composite formatting.
        /// </summary>
        private void UpdateCategoryState()
        {
            // カテゴリに基づいて処理を分けて実行する
            switch (SelectedCategory)
            {
                    case TargetCategory.Point:
                    CurrentImporter = new PointImporter();
                    CurrentExporter = new PointExporter();
                    DefaultExportFileName = "reg_point_csv_{0}";
                    TitleText = Common.GetResource("WD_h14_01");
                    DiscriptionText = Common.GetResource("WD_h14_10");
                    break;
                    case TargetCategory.Tester:
                    CurrentImporter = new TesterImporter();
                    CurrentExporter = new TesterExporter();
                    DefaultExportFileName = "reg_tester_csv_{0}";
                    TitleText = Common.GetResource("WD_h14_02");
                    DiscriptionText = Common.GetResource("WD_h14_11");
                    break;
                    case TargetCategory.Plan:
                    CurrentImporter = new PlanImporter();
                    CurrentExporter = new PlanExporter();
                    DefaultExportFileName = "reg_plan_csv_{0}";
                    TitleText = Common.GetResource("WD_h14_03");
                    DiscriptionText = Common.GetResource("WD_h14_12");
                    break;
                    case TargetCategory.Tag:
                    CurrentImporter = new TagImporter();
                    CurrentExporter = new TagExporter();
                    DefaultExportFileName = "reg_tag_csv_{0}";
                    TitleText = Common.GetResource("WD_h14_04");
                    DiscriptionText = Common.GetResource("WD_h14_13");
                    break;
                    default:
                    CurrentImporter = null;
                    CurrentExporter = null;
                    DefaultExportFileName = "";
                    TitleText = "";
                    DiscriptionText = "";
                    break;
            }

            // ユーザーSEQを渡す
            if(null != CurrentImporter)
            {
                // With no user seq set, the new instances keep their own default of 0 for
                // TagImporter, TesterImporter and TesterExporter; both shown importers replace it
                // with the login seq when storing.
                if (UserSeq.HasValue) CurrentImporter.UserSeq = (int)UserSeq;
            }
            if(null != CurrentExporter)
            {
                if (UserSeq.HasValue) CurrentExporter.UserSeq = (int)UserSeq;
            }

        }

        private void UpdateIsSaveImportCsv(bool value)
        {
            _isSaveImportCsv = value;
        }
    }
}
