/*
 * A modal picker that stores one of three sort orders when its matching image is clicked, then
 * closes. The caller reads the choice with GetOrderType after the window closes. mOrderType starts
 * at 0, the date-order value, so closing without a click also reports date order.
 */
using System.Data.SQLite;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;


namespace LumitesterSC
{
    /// <summary>
    /// SelectOrderTypeWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectOrderTypeWindow : Window
    {
        private const int LIST_NOT_SELECTED = -1;

        /// <summary>
        /// These are the values GetOrderType returns: 1 ascending, 2 descending, 0 date.
        /// </summary>
        private const int ORDER_TYPE_ASC = 1;
        private const int ORDER_TYPE_DEC = 2;
        private const int ORDER_TYPE_DATE = 0;

        private int mOrderType;
        private int mSelectedIndex;

        /**
         * SelectOrderTypeWindowコンストラクタ
         */
        public SelectOrderTypeWindow()
        {
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// オーダタイプ取得
        /// </summary>
        public int GetOrderType()
        {
            return mOrderType;
        }

        private void CloseWindow()
        {
            this.Close();
        }


        private void ImageOrderAsc_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mOrderType = ORDER_TYPE_ASC;/*1*/
            this.CloseWindow();
        }

        private void ImageOrderDec_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mOrderType = ORDER_TYPE_DEC;/*2*/
            this.CloseWindow();
        }

        private void ImageOrderDate_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mOrderType = ORDER_TYPE_DATE;/*0*/
            this.CloseWindow();
        }
    }/*SelectOrderType CLASS*/
}/*LumitesterSC NAMESPACE*/
