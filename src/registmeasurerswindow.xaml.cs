/*
 * Lets the user pick one measurer name for each local calendar date found in a list of measurement
 * records. On load it reads the measurer names from MeasurerController and collapses the records
 * to one row per distinct local-date string, kept in first-seen order. It then builds a date label
 * and a name combo box for each row; each combo box's Tag holds its row index, so a selection
 * writes the chosen name into that row. OK copies row names onto the matching records and closes.
 * On close, SyncWithDeviceWindow opens with the same records and the selections read from the main
 * window's pages.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LumitesterSC
{
    /// <summary>
    /// RegistMeasurersWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class RegistMeasurersWindow : Window
    {
        /// <summary>
        /// One grid row: a local date string and the name picked for it. Measurer starts empty, so
        /// on OK a date left unpicked hands an empty name to its records.
        /// </summary>
        private class ViewRegistMeasurer
        {
            private string mDateString;
            private string mMeasurer;
            public string DateString { get { return mDateString; } set { mDateString = value; } }
            public string Measurer { get { return mMeasurer; } set { mMeasurer = value; } }
            public ViewRegistMeasurer()
            {
                mMeasurer = "";
            }
        }

        /// <summary>
        /// The caller's list object itself: ButtonOK_Click writes Measurer into these records, and
        /// Window_Closed passes the same list on.
        /// </summary>
        private List<MeasurementData> mMeasurementDataList;
        private List<String> mMeasurerNameList;
        private MeasurerController mMeasurerController;
        /// <summary>
        /// Row i pairs with the combo box whose Tag is i, because Window_Loaded adds rows and
        /// display items in the same order.
        /// </summary>
        private List<ViewRegistMeasurer> mRegistMeasurerItemList;

        public RegistMeasurersWindow(List<MeasurementData> dataList)
        {
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            mMeasurementDataList = dataList;

            mMeasurerController = new MeasurerController();
            mRegistMeasurerItemList = new List<ViewRegistMeasurer>();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mMeasurerNameList = new List<String>();
            foreach (Measurer measurer in mMeasurerController.GetMeasurer())
            {
                mMeasurerNameList.Add(measurer.MeasurerName);
            }

            foreach (var data in mMeasurementDataList)
            {
                // Records are grouped by their converted local date, not by raw UTC time. For
                // example, records whose local dates come out A, B, A give two rows, A then B. Any
                // over an empty list is false, so the first record always adds a row.
                if (mRegistMeasurerItemList.Count > 0 && mRegistMeasurerItemList.Any(x => x.DateString == UtilDate.ConvertToLocalTimeFromUtcTime(data.MeasureDate, UtilDate.FORMAT_YYYYMMDD)))
                {
                    continue;
                }
                else
                {
                    ViewRegistMeasurer registMeasurer = new ViewRegistMeasurer();
                    registMeasurer.DateString = UtilDate.ConvertToLocalTimeFromUtcTime(data.MeasureDate, UtilDate.FORMAT_YYYYMMDD);
                    mRegistMeasurerItemList.Add(registMeasurer);
                }
            }
            for(int i=0;i<mRegistMeasurerItemList.Count; i++)
            {
                stackPanel.Children.Add(GetDisplayItem(mRegistMeasurerItemList[i].DateString, i));
            }
        }

        //ウィンドウクローズイベント時
        private void Window_Closed(object sender, EventArgs e)
        {
            MainWindow mainWindow = null;
            // If several MainWindow instances are open, the last one enumerated wins; if none is,
            // mainWindow stays null for both lookups below.
            foreach (MainWindow window in Application.Current.Windows.OfType<MainWindow>())
            {
                mainWindow = (MainWindow)window;
            }

            // -1 is passed on when the page is not found in the main window.
            int setIndex = -1;
            MeasurementPage measurementPage = Common.FindChildren<MeasurementPage>(mainWindow);
            if (measurementPage != null)
            {
                setIndex = measurementPage.listBoxPointSet.SelectedIndex;
            }

            int measurerIndex = -1;
            MainPage mainpage = Common.FindChildren<MainPage>(mainWindow);
            if (mainpage != null)
            {
                measurerIndex = mainpage.comboBoxMeasurer.SelectedIndex;
            }


            // The records, now carrying measurer names, go to the next modal window. An exception
            // thrown while it is shown is logged and not rethrown, so closing this window still
            // completes.
            SyncWithDeviceWindow syncWithDeviceWindow = new SyncWithDeviceWindow(true, mMeasurementDataList);
            syncWithDeviceWindow.SetIndex = setIndex;
            syncWithDeviceWindow.MeasurerIndex = measurerIndex;
            try
            {
                syncWithDeviceWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            foreach (var registMeasurer in mRegistMeasurerItemList)
            {
                foreach (var data in mMeasurementDataList)
                {
                    // Bit 4 of StateFlag2 decides whether the row's name may overwrite. Records
                    // without it always take the row's name. Records with it keep a non-empty
                    // name, such as one SyncingWindow derived from a test course, and take the
                    // row's name only when theirs is empty.
                    if ((data.StateFlag2 & 4) == 0)
                    {
                        if (UtilDate.ConvertToLocalTimeFromUtcTime(data.MeasureDate, UtilDate.FORMAT_YYYYMMDD).Equals(registMeasurer.DateString))
                        {
                            data.Measurer = registMeasurer.Measurer;
                        }
                    }
                    else
                    {

                        if (string.IsNullOrEmpty(data.Measurer) && UtilDate.ConvertToLocalTimeFromUtcTime(data.MeasureDate, UtilDate.FORMAT_YYYYMMDD).Equals(registMeasurer.DateString))
                        {
                            data.Measurer = registMeasurer.Measurer;
                        }
                    }
                }
            }
            Close();
        }

        private Grid GetDisplayItem(string dateString, int index)
        {
            // Two equal-width columns: the date text on the left, the right-aligned combo box on
            // the right.
            var grid = new Grid()
            {
                Height = 50,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                ColumnDefinitions =
                 {
        new ColumnDefinition(),
        new ColumnDefinition()
    }
            };
            var textBlock = new TextBlock()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Style = FindResource("TextBlockEmphasisStyle") as Style,
            };
            textBlock.Text = dateString;
            grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 0);

            var comboBox = new ComboBox()
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Width = 200
            };
            comboBox.ItemsSource = mMeasurerNameList;
            // The row index rides on the control so the shared handler can find which row to
            // update.
            comboBox.Tag = index;
            comboBox.SelectionChanged += new SelectionChangedEventHandler(this.OnComboBoxSelectionChanged);
            comboBox.Style = FindResource("ComboBoxToggleButtonFrameThin") as Style;
            grid.Children.Add(comboBox);
            Grid.SetColumn(comboBox, 1);

            return grid;
        }

        private void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            if (comboBox == null)
            {
                return;
            }
            var index = (int)comboBox.Tag;
            // ItemsSource is mMeasurerNameList itself, so the selected position indexes straight
            // into that list to get the name.
            mRegistMeasurerItemList[index].Measurer = mMeasurerNameList[comboBox.SelectedIndex];
        }
    }/*RegistMeasurersWindow CLASS*/
}/*LumitesterSC NAMESPACE*/
