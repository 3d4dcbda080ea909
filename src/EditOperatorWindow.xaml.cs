/*
 * Dialog that shows a measurement point's photo, point label, two reference values and display
 * name, and lets the user edit the name. The name is written back to the MeasurementPoint passed
 * in only when UtilAppTextField.CheckDisplayName accepts it, on the OK button or on Enter. The
 * caller reads the result through GetMeasurementPoint after closing. Typed input is also filtered
 * through the same check before it reaches the text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LumitesterSC
{
    /// <summary>
    /// EditSmartDisplayNameWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class EditSmartDisplayNameWindow : Window
    {
        private MeasurementPoint mMeasurementPoint;

        public EditSmartDisplayNameWindow(MeasurementPoint measurementPoint) : base()
        {
            this.InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.mMeasurementPoint = measurementPoint;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.DisplayMeasurementPoint();
            this.textBox.Focus();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Rejected text leaves the window open and the point's name unchanged.
            if ( !UtilAppTextField.CheckDisplayName(this.textBox.Text))
            {
                return;
            }

            this.mMeasurementPoint.DisplayName = this.textBox.Text;

            this.Close();
        }

        /// <summary>
        /// Returns the same object passed to the constructor, which was edited in place only if the
        /// user confirmed a valid name.
        /// </summary>
        public MeasurementPoint GetMeasurementPoint()
        {
            return this.mMeasurementPoint;
        }


        //表示
        private void DisplayMeasurementPoint()
        {
            System.Windows.Media.Imaging.BitmapImage photo = Icons.GetDisplayPointImage(this.mMeasurementPoint.Photo);
            if (photo != null)
            {
                // When no image is available, whatever the XAML set is left in place.
                this.imageMeasurementPoint.Source = photo;
            }

            this.textBlockPoint.Text = this.mMeasurementPoint.Point;
            this.textBlockRef1.Text = GetDisplayReferenseValue(this.mMeasurementPoint.RefValue1);
            this.textBlockRef2.Text = GetDisplayReferenseValue(this.mMeasurementPoint.RefValue2);
            this.textBox.Text = this.mMeasurementPoint.DisplayName;
        }

        //基準データの表示
        private string GetDisplayReferenseValue(float value)
        {
            // Rounds to a whole number with group separators, so 12345.6 shows as 12,346 in a
            // culture that uses commas.
            string format = "#,0";//整数

            return value.ToString(format);
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // An empty box ignores every key here, so Enter on empty text neither saves nor
            // closes.
            if (string.IsNullOrEmpty(this.textBox.Text))
            {
                return;
            }

            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                if (UtilAppTextField.CheckDisplayName(this.textBox.Text))
                {
                    this.mMeasurementPoint.DisplayName = this.textBox.Text;
                    Close();
                }
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // e.Text holds only the newly typed characters, not the whole box, so each insertion
            // is checked on its own and blocked when rejected.
            if (!UtilAppTextField.CheckDisplayName(e.Text))
            {
                e.Handled = true;
            }
        }
    }
}
