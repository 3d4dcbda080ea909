/*
 * Shows the license text of the library selected in a list, read from a UTF-8 text resource
 * bundled with the application. Each selection change calls DisplayDescription, which maps the
 * list index to a file name and passes that name to ReadTextFiles.
 */
using System;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// LicenseWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenseWindow : Window
    {
        private const String LIVECHARTS = "LiveCharts.txt";
        private const String NEWTONSOFT = "Newtonsoft.txt";
        private const String ZXINGNET = "ZXingNet.txt";
        private const String SQLITE = "SQLite.txt";
        private const String CSVHELPER = "CsvHelper.txt";

        public LicenseWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DisplayDescription();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void DisplayDescription()
        {
            int selectedLibrary = this.listView.SelectedIndex;
            String libraryFileName = String.Empty;

            // The index order here must match the item order of the list view, from 0 for
            // LiveCharts to 4 for CsvHelper.
            switch (selectedLibrary)
            {
                case 0:
                    libraryFileName = LIVECHARTS;
                    break;
                case 1:
                    libraryFileName = NEWTONSOFT;
                    break;
                case 2:
                    libraryFileName = ZXINGNET;
                    break;
                case 3:
                    libraryFileName = SQLITE;
                    break;
                case 4:
                    libraryFileName = CSVHELPER;
                    break;
                default:
                    break;
            }

            // With no selection (index -1), or an index past 4, the current text stays unchanged.
            if (libraryFileName != String.Empty)
            {
                textBlockDescription.Text = ReadTextFiles(libraryFileName);
            }
        }

        private String ReadTextFiles(String fileName)
        {
            // This is empty, so the URI is just the folder plus the file name, e.g.
            // "/View/Main/Help/License/SQLite.txt".
            String assemblyPath = String.Empty;

            // Application.GetResourceStream resolves a relative URI like this against the
            // application's own resources.
            String filePath = "/View/Main/Help/License/";
            // テキストファイルの相対パス（後ほど使うURIの形式にしています）
            Uri tmpurl = new Uri(assemblyPath + filePath + fileName, UriKind.Relative);

            // Uriを使ってアセンブリから参照したいファイルのストリームを取得します
            System.Windows.Resources.StreamResourceInfo isri = Application.GetResourceStream(tmpurl);

            // The using block disposes the reader, and with it the resource stream, once the whole
            // file has been read.
            String result = String.Empty;
            // Streamクラスから取得したStreamを文字列へ変換します
            using (StreamReader str = new StreamReader(isri.Stream, Encoding.UTF8))
            {
                result = str.ReadToEnd(); // テキストファイルから読み込んだ文字列
            }
            return result;
        }
    }
}
