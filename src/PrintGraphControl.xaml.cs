/*
 * Wraps the print layout used by the preview: a header area and a tag grid whose visibility
 * follows two flags, and a helper that measures how tall the control wants to be at a given width.
 * Callers set the flags and a width, then render or measure it.
 */
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// 印刷プレビューで表示するグラフ領域のコントロール
    /// </summary>
    public partial class PrintGraphControl : UserControl
    {
        #region フィールド
        /// <summary>
        /// ヘッダー部分を印刷するかどうか
        /// </summary>
        private bool _showHeader = true;
        /// <summary>
        /// タグ部分を印刷するかどうか
        /// </summary>
        private bool _showTagGrid = false;
        #endregion
        #region 初期化
        public PrintGraphControl()
        {
            this.InitializeComponent();
        }
        #endregion
        #region プロパティ
        /// <summary>
        /// Setting this writes the field and shows or collapses HeaderArea at once; Collapsed takes
        /// no layout space, so a later measure leaves out the header height.
        /// </summary>
        public bool ShowHeader
        {
            get { return _showHeader; }
            set
            {
                _showHeader = value;
                HeaderArea.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Same pattern as ShowHeader for TagGrid; until the setter runs, the grid's visibility
        /// comes from the markup, not from this field.
        /// </summary>
        public bool ShowTagGrid
        {
            get { return _showTagGrid; }
            set
            {
                _showTagGrid = value;
                TagGrid.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        #endregion
        #region メソッド
        /// <summary>
        /// 指定幅でのRequiredSizeとなる縦の大きさを取得する
        /// </summary>
        /// <param name="availableWidth"></param>
        /// <returns></returns>
        public double GetMeasuredHeight(double availableWidth)
        {
            // Infinite height lets the control size itself to its content vertically while the
            // width stays bounded, so DesiredSize.Height is the height needed at that width.
            var availableSize = new System.Windows.Size(availableWidth, double.PositiveInfinity);
            this.Measure(availableSize);
            return this.DesiredSize.Height;
        }
        #endregion
    }
}
