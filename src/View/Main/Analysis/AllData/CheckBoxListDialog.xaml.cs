/*
 * Modal dialog showing a titled list of check boxes; the caller passes items in, calls ShowDialog,
 * then reads Items, with DialogResult true for OK and false for Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace LumitesterSC.View.Main.Analysis.AllData
{
    public class CheckBoxItem
    {
        public string Text { get; set; }
        public bool IsChecked { get; set; }
        public bool DefaultValue { get; set; }

        public CheckBoxItem(string text, bool defaultValue = false)
        {
            Text = text;
            IsChecked = defaultValue;
            DefaultValue = defaultValue;
        }
    }

    public partial class CheckBoxListDialog : Window
    {
        private ObservableCollection<CheckBoxItem> _items;

        /// <summary>
        /// Returns a fresh list on each call, but of the same item objects the check boxes edit, so
        /// check changes stay on the caller's items even after Cancel.
        /// </summary>
        public IReadOnlyList<CheckBoxItem> Items => _items.ToList();

        public CheckBoxListDialog(string title, IEnumerable<CheckBoxItem> items)
        {
            InitializeComponent();
            
            Title = title;
            _items = new ObservableCollection<CheckBoxItem>(items);
            checkBoxList.ItemsSource = _items;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
