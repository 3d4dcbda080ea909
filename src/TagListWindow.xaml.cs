/*
 * Shows a list of tag strings in a window centered on screen. Each row can take a named style
 * resource. The save button only closes the window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LumitesterSC
{
    public partial class TagListWindow : Window
    {
        public TagListWindow(List<string> tagList, string style = null)
        {
            InitializeComponent();
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            if (!string.IsNullOrEmpty(style))
            {
                // FindResource throws if the key is not found, so callers pass a real style key,
                // or null or empty to keep the default.
                listViewTags.ItemContainerStyle = (Style)FindResource(style);
            }
            listViewTags.ItemsSource = tagList;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
