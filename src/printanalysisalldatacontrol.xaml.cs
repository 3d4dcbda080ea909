/*
 * A UserControl around a DataGrid named dataGridAllData that lists all measurement rows for
 * printing. It handles the grid's AutoGeneratingColumn event and raises its own
 * AutoGeneratingColumn event, so the host can rename, hide or replace generated columns. Source
 * reads and writes the grid's ItemsSource directly. The other properties are plain getters and
 * setters over private fields and raise no change notification.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace LumitesterSC
{
    /// <summary>
    /// 全データ一覧データグリッド用コントロール。
    /// </summary>
    public partial class PrintAnalysisAllDataControl : UserControl
    {
        /// <summary>
        /// Handlers get the grid's own event arguments, so setting e.Cancel or replacing e.Column
        /// changes which columns the grid creates.
        /// </summary>
        public event EventHandler<DataGridAutoGeneratingColumnEventArgs> AutoGeneratingColumn;
        public VMAnalysisAllData ViewModel
        {
            get { return mViewModel; }
            set { mViewModel = value; }
        }

        public string MeasureDate
        {
            get { return mMeasureDate; }
            set { mMeasureDate = value;  }
        }

        public string Set
        {
            get { return mSet; }
            set { mSet = value; }
        }

        public string Point
        {
            get { return mPoint; }
            set { mPoint = value; }
        }

        public float Value
        {
            get { return mValue; }
            set { mValue = value;  }
        }

        public string Result
        {
            get { return mResult; }
            set { mResult = value; }
        }

        public string ResultIcon
        {
            get { return mResultIcon; }
            set { mResultIcon = value; }
        }

        public float RefValue1
        {
            get { return mRefValue1; }
            set { mRefValue1 = value;  }
        }

        public float RefValue2 
        {
            get { return mRefValue2; }
            set { mRefValue2 = value; }
        }

        public string Measurer
        {
            get { return mMeasurer; }
            set { mMeasurer = value; }
        }

        public string Department
        {
            get { return mDepartment; }
            set { mDepartment = value; }
        }

        public string Biko
        {
            get { return mBiko; }
            set { mBiko = value; }
        }
        private System.Collections.IEnumerable mSource;
        /// <summary>
        /// The grid itself holds the items; setting this property replaces what the grid shows.
        /// </summary>
        public System.Collections.IEnumerable Source
        {
            get { return dataGridAllData.ItemsSource;  }
            set { dataGridAllData.ItemsSource = value; }
        }

        VMAnalysisAllData mViewModel;
        private string mMeasureDate;
        private string mSet;
        private string mPoint;
        private float mValue;
        private string mResult;
        private string mResultIcon;
        private float mRefValue1;
        private float mRefValue2;
        private string mMeasurer;
        private string mDepartment;
        private string mBiko;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public PrintAnalysisAllDataControl()
        {
            this.InitializeComponent();

        }

        /// <summary>
        /// データグリッド列の自動生成の開始。
        /// </summary>
        /// <param name="sender">イベント発生元。</param>
        /// <param name="e">イベント発生引数。</param>
        /// <remarks>
        /// イベント発生をここで受けて、外部に伝える。
        /// </remarks>
        void dataGrid_AutoGeneratingColumn(
            object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            var v = this.AutoGeneratingColumn;
            if (v != null)
            {
                // The sender passed on is this control, not the inner grid.
                v(this, e);
            }
        }


    }
}
