using System;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace LumitesterSC
{
    public partial class ProcessingButton : Button
    {
        /// <summary>
        /// BeforeProcess and AfterProcess fire only when ShowProcessingDialog is set; otherwise
        /// only MainProcess runs.
        /// </summary>
        public event EventHandler BeforeProcess;
        public EventHandler MainProcess;
        public EventHandler AfterProcess;

        private bool mShowProcessingDialog = false;

        public bool ShowProcessingDialog
        {
            set
            {
                mShowProcessingDialog = value;
            }
        }

        public ProcessingButton()
            : base()
        {
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        /// <summary>
        /// Click subscribers are not raised here, because base.OnClick is not called; work goes
        /// through MainProcess instead.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            try
            {
                if (mShowProcessingDialog)
                {
                    BeforeProcess?.Invoke(this, e);
                    // With the dialog flag set, MainProcess runs on a pool thread, so its handlers
                    // must marshal any control access. Its exceptions do not reach this try block.
                    Task task1 = new Task(
                        () =>
                        {
                            MainProcess?.Invoke(this, e);
                        });
                    task1.Start();
                }
                else
                {
                    MainProcess?.Invoke(this, e);
                }

            }
            finally
            {
                // This runs as soon as the task is started, not when MainProcess ends.
                if (mShowProcessingDialog)
                {
                    AfterProcess?.Invoke(this, e);
                }
            }
        }
    }
}
