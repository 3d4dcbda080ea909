/*
 * A WinForms button that runs handlers attached by callers when it is clicked. When
 * ShowProcessingDialog is false, only MainProcess runs, synchronously on the UI thread. When it is
 * true, BeforeProcess runs first, MainProcess is awaited on a pool task, and AfterProcess runs in
 * finally even if MainProcess throws.
 */
using System;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace LumitesterSC
{
    public partial class ProcessingButton : Button
    {
        public event EventHandler BeforeProcess;
        /// <summary>
        /// MainProcess and AfterProcess are public delegate fields, not events, so outside code can
        /// assign or replace them outright.
        /// </summary>
        public EventHandler MainProcess;
        public EventHandler AfterProcess;

        /// <summary>
        /// Defaults to false, so a new button runs only MainProcess until the flag is set.
        /// </summary>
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
        /// Because this is async void, an exception from MainProcess comes back to the UI context
        /// after the finally block runs. Callers cannot await the click.
        /// </summary>
        protected override async void OnClick(EventArgs e)
        {
            try
            {
                if (mShowProcessingDialog)
                {
                    BeforeProcess?.Invoke(this, e);
                    // With the dialog flag set, MainProcess runs on a pool thread, so its handlers
                    // must marshal any control access. Its exceptions are rethrown by the await
                    // below.
                    Task task1 = new Task(
                        () =>
                        {
                            MainProcess?.Invoke(this, e);
                        });
                    task1.Start();
                    await task1;
                }
                else
                {
                    MainProcess?.Invoke(this, e);
                }

            }
            finally
            {
                // This runs when MainProcess ends.
                if (mShowProcessingDialog)
                {
                    AfterProcess?.Invoke(this, e);
                }
            }
        }
    }
}
