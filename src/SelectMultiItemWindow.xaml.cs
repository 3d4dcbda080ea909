/*
 * Dialog that lists strings for multiple selection and hands back the positions chosen.
 * Window_Loaded wraps each string with its index in the view model and binds the list. A click on
 * an item's border keeps the first entry, and optionally a blank entry, exclusive: clicking index
 * 0 clears the others, and clicking another item while such an entry is selected replaces the
 * selection. OK copies the selected positions into a list, which the caller reads with
 * GetSelectedIndex after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LumitesterSC
{
    /// <summary>
    /// SelectMultiItemWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectMultiItemWindow : Window
    {
        private VMMultiSelect mViewModel;
        private List<string> mDisplayPointList;

        private List<int> mSelectedIndexList;
        /// <summary>
        /// Both the position selected after clearing and the index used to look up the first
        /// entry's name.
        /// </summary>
        private const int LIST_FIRST_SELECTED = 0;
        
        /// <summary>
        /// When true, a selected item whose name is null or empty is treated like the first entry
        /// in Border_MouseUp.
        /// </summary>
        private bool mIsClearChoicesWhenSelectedBlank;

        public SelectMultiItemWindow(List<string> displayPointList, bool isClearChoicesWhenSelectedBlank = false)
        {
            InitializeComponent();
            // 親ウインドウの中央に表示するのを防ぐために以下を追加
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // ビューモデルを作成
            mViewModel = new VMMultiSelect();
            // 表示する測定ポイント一覧を設定
            mDisplayPointList = displayPointList;
            // Stays empty if the window is closed by the close button, or by OK with nothing
            // selected, so GetSelectedIndex then returns an empty list.
            mSelectedIndexList = new List<int>();
            mIsClearChoicesWhenSelectedBlank = isClearChoicesWhenSelectedBlank;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < mDisplayPointList.Count; i++)
            {
                ViewMultiSelect viewPoint = new ViewMultiSelect();
                viewPoint.ItemName = mDisplayPointList[i];
                // Index records the item's position in the source list.
                viewPoint.Index = i;

                mViewModel.PointDataSource.Add(viewPoint);
            }

            listView.DataContext = mViewModel;
        }

        /// <summary>
        /// Handles the Click event of the buttonClose control.
        /// 閉じるクリック
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// OKクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (listView.SelectedItems.Count > 0)
            {
                // Old indices are cleared only when something is selected, so OK with no selection
                // keeps whatever an earlier OK stored.
                if (mSelectedIndexList.Count > 0)
                {
                    mSelectedIndexList.Clear();
                }
                foreach(var item in listView.SelectedItems)
                {
                    // Items are added in source order, so the position matches the source index.
                    // Example: selecting "B" and "C" from ["All","B","C"] gives 1 and 2, in the
                    // order SelectedItems lists them.
                    mSelectedIndexList.Add(listView.Items.IndexOf(item));
                }
            }

            this.Close();
        }

        /// <summary>
        /// リストボックスの選択が変わった際の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event is marked handled so it goes no further up, and selection rules are
            // applied in Border_MouseUp instead.
            e.Handled = true;
            return;
        }

        /// <summary>
        /// リストボックスが選択されたらマウスアップ時に発生する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Tag must hold a boxed int, or this cast throws.
            int curIndex = (int)((Border)sender).Tag;           // 現在位置のindexを取得

            // 0番目が押された場合は全選択を解除する。
            if (curIndex == 0)
            {
                listView.SelectedItems.Clear();
                listView.SelectedIndex = LIST_FIRST_SELECTED;
                return;
            }
            else if( (listView.SelectedItems.Cast<ViewMultiSelect>().ToList()).Find (x => x.ItemName == mDisplayPointList[LIST_FIRST_SELECTED] || (mIsClearChoicesWhenSelectedBlank && String.IsNullOrEmpty (x.ItemName))) != null ) {
                listView.SelectedItems.Clear();
                listView.SelectedItems.Add(listView.Items[curIndex]);
            }
        }

        /// <summary>
        /// 入力した選択肢の数値を返す
        /// </summary>
        /// <returns></returns>
        public List<int> GetSelectedIndex()
        {
            // Returns the field itself rather than a copy.
            return mSelectedIndexList;
        }
    }
}
