/*
 * Holds the localized texts for the import/export help screen: titles, detail paragraphs and
 * dictionaries of text pairs, each read from resources by key when the view model is created.
 * Every property raises a change notification under its own name when set, so bindings refresh if
 * a caller replaces a text or a dictionary. The constructor is empty; all loading happens in field
 * initializers.
 */
using System.Collections.Generic;

namespace LumitesterSC
{
    /// <summary>
    /// ViewModel of ImportExportHelp
    /// </summary>
    public class VMImportExportHelp : ViewModelBase
    {
        #region Property
        /// <summary>
        /// Window title; like every property here, the setter raises a notification under a literal
        /// name, so a renamed property needs its string renamed too or bindings stop refreshing.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }
        /// <summary>
        /// Heading of the forbidden-character section, which also has three detail texts and a
        /// replacement dictionary.
        /// </summary>
        public string ForbiddenCharTitle
        {
            get
            {
                return _forbiddenCharTitle;
            }
            set
            {
                _forbiddenCharTitle = value;
                NotifyPropertyChanged("ForbiddenCharTitle");
            }
        }
        public string ForbiddenCharDetail
        {
            get
            {
                return _forbiddenCharDetail;
            }
            set
            {
                _forbiddenCharDetail = value;
                NotifyPropertyChanged("ForbiddenCharDetail");
            }
        }
        /// <summary>
        /// ForbiddenCharDetail2 and ForbiddenCharDetail3 hold further paragraphs for the same
        /// section, each from its own resource key.
        /// </summary>
        public string ForbiddenCharDetail2
		{
            get
            {
                return _forbiddenCharDetail2;
            }
            set
            {
                _forbiddenCharDetail2 = value;
                NotifyPropertyChanged("ForbiddenCharDetail2");
            }
        }
        public string ForbiddenCharDetail3
		{
            get
            {
                return _forbiddenCharDetail3;
            }
            set
            {
                _forbiddenCharDetail3 = value;
                NotifyPropertyChanged("ForbiddenCharDetail3");
            }
        }
        /// <summary>
        /// Assigning a new dictionary notifies bindings; adding or removing entries in the current
        /// one raises nothing, since Dictionary has no change events, so callers must assign a new
        /// instance to refresh the view.
        /// </summary>
        public Dictionary<string, string> ForbiddenCharReplaceCharDic
        {
            get
            {
                return _forbiddenCharReplaceCharDic;
            }
            set
            {
                _forbiddenCharReplaceCharDic = value;
                NotifyPropertyChanged("ForbiddenCharReplaceCharDic");
            }
        }
        /// <summary>
        /// Heading of the rules section, followed by its two detail texts.
        /// </summary>
        public string RuleTitle
        {
            get
            {
                return _ruleTitle;
            }
            set
            {
                _ruleTitle = value;
                NotifyPropertyChanged("RuleTitle");
            }
        }
        public string RuleDetail1
        {
            get
            {
                return _ruleDetail1;
            }
            set
            {
                _ruleDetail1 = value;
                NotifyPropertyChanged("RuleDetail1");
            }
        }
        public string RuleDetail2
        {
            get
            {
                return _ruleDetail2;
            }
            set
            {
                _ruleDetail2 = value;
                NotifyPropertyChanged("RuleDetail2");
            }
        }
        /// <summary>
        /// Point section: a heading, one detail text and a pair dictionary.
        /// </summary>
        public string PointTitle
        {
            get
            {
                return _pointTitle;
            }
            set
            {
                _pointTitle = value;
                NotifyPropertyChanged("PointTitle");
            }
        }
        public string PointDetail
        {
            get
            {
                return _pointDetail;
            }
            set
            {
                _pointDetail = value;
                NotifyPropertyChanged("PointDetail");
            }
        }
        /// <summary>
        /// As with ForbiddenCharReplaceCharDic, only assigning a new dictionary refreshes bindings.
        /// </summary>
        public Dictionary<string, string> PointDic
        {
            get
            {
                return _pointDic;
            }
            set
            {
                _pointDic = value;
                NotifyPropertyChanged("PointDic");
            }
        }
        /// <summary>
        /// Tester section: heading, detail text and pair dictionary.
        /// </summary>
        public string TesterTitle
        {
            get
            {
                return _testerTitle;
            }
            set
            {
                _testerTitle = value;
                NotifyPropertyChanged("TesterTitle");
            }
        }
        public string TesterDetail
        {
            get
            {
                return _testerDetail;
            }
            set
            {
                _testerDetail = value;
                NotifyPropertyChanged("TesterDetail");
            }
        }
        public Dictionary<string, string> TesterDic
        {
            get
            {
                return _testerDic;
            }
            set
            {
                _testerDic = value;
                NotifyPropertyChanged("TesterDic");
            }
        }
        /// <summary>
        /// The plan section has a heading and a dictionary but no detail text.
        /// </summary>
        public string PlanTitle
        {
            get
            {
                return _planTitle;
            }
            set
            {
                _planTitle = value;
                NotifyPropertyChanged("PlanTitle");
            }
        }
        public Dictionary<string, string> PlanDic
        {
            get
            {
                return _planDic;
            }
            set
            {
                _planDic = value;
                NotifyPropertyChanged("PlanDic");
            }
        }
        /// <summary>
        /// Tag section: heading, detail text and pair dictionary.
        /// </summary>
        public string TagTitle
        {
            get
            {
                return _tagTitle;
            }
            set
            {
                _tagTitle = value;
                NotifyPropertyChanged("TagTitle");
            }
        }
        public string TagDetail
        {
            get
            {
                return _tagDetail;
            }
            set
            {
                _tagDetail = value;
                NotifyPropertyChanged("TagDetail");
            }
        }
        public Dictionary<string, string> TagDic
        {
            get
            {
                return _tagDic;
            }
            set
            {
                _tagDic = value;
                NotifyPropertyChanged("TagDic");
            }
        }
        /// <summary>
        /// Standalone text with no heading of its own.
        /// </summary>
        public string RequiredDetail
        {
            get
            {
                return _requiredDetail;
            }
            set
            {
                _requiredDetail = value;
                NotifyPropertyChanged("RequiredDetail");
            }
        }
        #endregion

        #region Variable
        /// <summary>
        /// Field initializers run before the empty constructor, so every text is read once per
        /// instance and a new view model picks up whatever the resources return at that time.
        /// </summary>
        private string _title = Common.GetResource("WD_h14_2_44");
        private string _forbiddenCharTitle = Common.GetResource("WD_h14_2_01");
        private string _forbiddenCharDetail = Common.GetResource("WD_h14_2_02");
        private string _forbiddenCharDetail2 = Common.GetResource("WD_h14_2_48");
        private string _forbiddenCharDetail3 = Common.GetResource("WD_h14_2_49");
        /// <summary>
        /// The collection initializer calls Add for each pair, so if two key lookups return the
        /// same text construction throws ArgumentException; values may repeat freely.
        /// </summary>
        private Dictionary<string, string> _forbiddenCharReplaceCharDic = 
            new Dictionary<string, string>
            {
                {Common.GetResource("WD_h14_2_46"), Common.GetResource("WD_h14_2_47") },
                {Common.GetResource("WD_h14_2_45"), Common.GetResource("WD_h14_2_09") },
                {Common.GetResource("WD_h14_2_03"), Common.GetResource("WD_h14_2_10") },
                {Common.GetResource("WD_h14_2_04"), Common.GetResource("WD_h14_2_13") },
                {Common.GetResource("WD_h14_2_05"), Common.GetResource("WD_h14_2_14") },
                {Common.GetResource("WD_h14_2_06"), Common.GetResource("WD_h14_2_11") },
                {Common.GetResource("WD_h14_2_07"), Common.GetResource("WD_h14_2_12") },
                {Common.GetResource("WD_h14_2_08"), Common.GetResource("WD_h14_2_15") },
            };
        private string _ruleTitle = Common.GetResource("WD_h14_2_16");
        private string _ruleDetail1 = Common.GetResource("WD_h14_2_17");
        private string _ruleDetail2 = Common.GetResource("WD_h14_2_18");
        private string _pointTitle = Common.GetResource("WD_h14_2_19");
        private string _pointDetail = Common.GetResource("WD_h14_2_20");
        /// <summary>
        /// Six keys map onto four value resources, with WD_h14_2_41 and WD_h14_2_42 each used
        /// twice; the first pair, keyed by WD_h14_2_39, also opens the tester, plan and tag
        /// dictionaries.
        /// </summary>
        private Dictionary<string, string> _pointDic =
            new Dictionary<string, string>
            {
                {Common.GetResource("WD_h14_2_39"), Common.GetResource("WD_h14_2_40") },
                {Common.GetResource("WD_h14_2_21"), Common.GetResource("WD_h14_2_41") },
                {Common.GetResource("WD_h14_2_22"), Common.GetResource("WD_h14_2_41") },
                {Common.GetResource("WD_h14_2_23"), Common.GetResource("WD_h14_2_42") },
                {Common.GetResource("WD_h14_2_24"), Common.GetResource("WD_h14_2_42") },
                {Common.GetResource("WD_h14_2_25"), Common.GetResource("WD_h14_2_43") },
            };
        /// <summary>
        /// Tester heading and detail, followed by its three-entry dictionary.
        /// </summary>
        private string _testerTitle = Common.GetResource("WD_h14_2_26");
        private string _testerDetail = Common.GetResource("WD_h14_2_27");
        /// <summary>
        /// The first two values reuse resources also used in the point dictionary.
        /// </summary>
        private Dictionary<string, string> _testerDic =
            new Dictionary<string, string>
            {
                {Common.GetResource("WD_h14_2_39"), Common.GetResource("WD_h14_2_40") },
                {Common.GetResource("WD_h14_2_28"), Common.GetResource("WD_h14_2_41") },
                {Common.GetResource("WD_h14_2_29"), Common.GetResource("WD_h14_2_30") },
            };
        private string _planTitle = Common.GetResource("WD_h14_2_31");
        /// <summary>
        /// Nine keys, several shared with _pointDic and the last with _testerDic; overlap across
        /// dictionaries is allowed, but within this one all keys must differ.
        /// </summary>
        private Dictionary<string, string> _planDic =
            new Dictionary<string, string>
            {
                {Common.GetResource("WD_h14_2_39"), Common.GetResource("WD_h14_2_40") },
                {Common.GetResource("WD_h14_2_32"), Common.GetResource("WD_h14_2_41") },
                {Common.GetResource("WD_h14_2_33"), Common.GetResource("WD_h14_2_43") },
                {Common.GetResource("WD_h14_2_21"), Common.GetResource("WD_h14_2_41") },
                {Common.GetResource("WD_h14_2_22"), Common.GetResource("WD_h14_2_41") },
                {Common.GetResource("WD_h14_2_23"), Common.GetResource("WD_h14_2_42") },
                {Common.GetResource("WD_h14_2_24"), Common.GetResource("WD_h14_2_42") },
                {Common.GetResource("WD_h14_2_34"), Common.GetResource("WD_h14_2_43") },
                {Common.GetResource("WD_h14_2_29"), Common.GetResource("WD_h14_2_30") },
            };
        private string _tagTitle = Common.GetResource("WD_h14_2_35");
        private string _tagDetail = Common.GetResource("WD_h14_2_36");
        /// <summary>
        /// Smallest dictionary: the shared first pair plus one tag entry.
        /// </summary>
        private Dictionary<string, string> _tagDic =
            new Dictionary<string, string>
            {
                {Common.GetResource("WD_h14_2_39"), Common.GetResource("WD_h14_2_40") },
                {Common.GetResource("WD_h14_2_37"), Common.GetResource("WD_h14_2_41") },
            };
        /// <summary>
        /// The constructor adds nothing, so this field completes the view model's state.
        /// </summary>
        private string _requiredDetail = Common.GetResource("WD_h14_2_38");
        #endregion

        #region Method
        /// <summary>
        /// constructor
        /// </summary>
        public VMImportExportHelp()
        {
        }
        #endregion
    }
}
