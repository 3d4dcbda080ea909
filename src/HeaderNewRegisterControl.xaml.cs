/*
 * Header control that exposes title and brief text as properties over named text elements, and
 * shows at most one of two grids (measurement point or measurer) for a given page number. The
 * online and offline mappings are the same table shifted by one: the measurement-point grid shows
 * for 2 online and 1 offline, and the measurer grid for 3 online and 2 offline. A number outside
 * either table leaves both grids as they were.
 */
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    //---------------------------------------------------------------------------
    // タグヘッダーコントロールクラス
    //---------------------------------------------------------------------------
    public partial class HeaderNewRegisterControl : UserControl
    {
        //XMLで指定したリソースに、変数名をセットする。
        public string Title
        {
            // Reads and writes the named text element directly, so the value is always what is
            // currently displayed.
            get { return title.Text; }
            set { title.Text = value; }
        }

        public string Brief
        {
            get { return textBlockBrief.Text; }
            set { textBlockBrief.Text = value; }
        }

        //コンストラクタ
        public HeaderNewRegisterControl()
        {
            InitializeComponent();
        }

        //ヘッダー部のメニューの条件分岐
        public void SetHeaderContents(int pageNumber)
        {
            // Pages 1, 4 and 5 hide both grids, 2 shows only the measurement-point grid and 3 only
            // the measurer grid; any other number changes nothing.
            switch (pageNumber)
            {
                case 1:
                    VisibleGrid(Visibility.Collapsed, Visibility.Collapsed);
                    break;
                case 2:
                    VisibleGrid(Visibility.Visible, Visibility.Collapsed);
                    break;
                case 3:
                    VisibleGrid(Visibility.Collapsed, Visibility.Visible);
                    break;
                case 4:
                    VisibleGrid(Visibility.Collapsed, Visibility.Collapsed);
                    break;
                case 5:
                    VisibleGrid(Visibility.Collapsed, Visibility.Collapsed);
                    break;
            }
        }

        //ヘッダー部のメニューの条件分岐
        public void SetHeaderOfflineContents(int pageNumber)
        {
            // The offline numbering starts at 0, so each case here is the online case one higher.
            switch (pageNumber)
            {
                case 0:
                    VisibleGrid(Visibility.Collapsed, Visibility.Collapsed);
                    break;
                case 1:
                    VisibleGrid(Visibility.Visible, Visibility.Collapsed);
                    break;
                case 2:
                    VisibleGrid(Visibility.Collapsed, Visibility.Visible);
                    break;
                case 3:
                    VisibleGrid(Visibility.Collapsed, Visibility.Collapsed);
                    break;
                case 4:
                    VisibleGrid(Visibility.Collapsed, Visibility.Collapsed);
                    break;
            }
        }

        /// <summary>
        /// The first argument sets the measurement-point grid and the second the measurer grid;
        /// neither caller ever passes Visible for both.
        /// </summary>
        private void VisibleGrid(Visibility measurementPoint, Visibility measurer)
        {
            gridMeasurementPoint.Visibility = measurementPoint;
            gridMeasurer.Visibility = measurer;
        }
    }
}
