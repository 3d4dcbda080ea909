/*
 * Shows a modeless dialog for a device error number, with a display code, a description, a remedy
 * text and an icon. IsErrorDisplay checks a number against a fixed table to decide whether it gets
 * a dialog. initLumitesterErrView fills the controls through four switch lookups and stores the
 * window that raised the error. While the dialog is open, ErrorChange swaps in a new error only
 * when its number is lower, so the lowest number received stays on screen. ShowWindow disables the
 * source window, and either button closes that window together with the dialog; one of the two
 * init methods must set the source window before ShowWindow dereferences it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// ErrorWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ErrorWindow : Window
    {

        /// <summary>
        /// Count of entries IsErrorDisplay scans. It equals the table length (5 + 5 + 8 + 6 = 24),
        /// so changing the table needs this changed too, or the scan misses entries or runs past
        /// the end.
        /// </summary>
        private const int TblLumitesterErrorNum = 24;
        /// <summary>
        /// Error numbers that get a dialog, grouped by tens as in the lookup switches. 47 and 48
        /// have switch cases but are not listed here, so IsErrorDisplay rejects them.
        /// </summary>
        private int[] TblLumitesterError = { 11, 12, 13, 14, 15, 
                                             21, 22, 23, 24, 25, 
                                             31, 32, 33, 34, 35, 36, 37, 38, 
                                             41, 42, 43, 44, 45, 46};
        /// <summary>
        /// Number currently on screen; ErrorChange compares each new number against it.
        /// </summary>
        private int mErrorNo;
        /// <summary>
        /// Window that raised the error; ShowWindow disables it and the buttons close it along with
        /// this dialog.
        /// </summary>
        private Window mCurrentWindow;

        public ErrorWindow()
        {
            InitializeComponent();

            //画面中央に表示させる
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Closes the source window first, then this dialog; the source is closed rather than
        /// re-enabled after ShowWindow disabled it.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            if (mCurrentWindow != null)
            {
                mCurrentWindow.Close();
            }
            Close();
        }

        /// <summary>
        /// Same steps as the close button, so OK also ends the source window.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            if (mCurrentWindow != null)
            {
                mCurrentWindow.Close();
            }
            Close();
        }

        /*
         *内容:Err画面を表示するかどうかをチェック
         *引数:int errCode : チェック対象のErrCode
         *戻値:表示する場合はtrue
         */
        public bool IsErrorDisplay(int errCode)
        {
            // Linear scan of the table: 33 matches in the third group and returns true, while 16
            // or 47 run to the end and return false.
            for (int i = 0; i < TblLumitesterErrorNum; ++i)
            {
                //Errorかどうかをチェック
                if (errCode == TblLumitesterError[i])
                {
                    return true;
                }
            }
            //該当なし
            return false;
        }

        /*
         *内容:Err画面の表示内容を初期化
         *引数:int errCode : 表示対象のErrCode
         *引数:Window currentWindow : Err発生元の画面
         */
        public void initLumitesterErrView(int errCode, Window currentWindow)
        {
            //Err番号を保持
            mErrorNo = errCode;
            //画面へ描画
            labelErrorCode.Content = GetErrorCode(mErrorNo);
            // The lookups return an empty string for numbers without a case, so an unlisted number
            // leaves these fields blank.
            textBlockErrorContents.Text = GetErrorContents(mErrorNo);
            textBlockErrorDeal.Text = GetErrorDeal(mErrorNo);
            // GetErrorImage supplies only a file name; Icons.GetPhoto produces the image source
            // from it.
            imageError.Source = Icons.GetPhoto(GetErrorImage(mErrorNo));
            
            // Stored last, for the buttons and ShowWindow.
            mCurrentWindow = currentWindow;
        }

        /*
         *内容:表示中のErr画面の内容を切り替える
         *引数:int errCode : 表示対象のErrCode
         *引数:Window currentWindow : Err発生元の画面
         */
        public void ErrorChange(int errCode, Window currentWindow)
        {
            //既に表示されている場合
            //エラー番号を比較して、小さい値なら表示が切り替わる
            if (errCode < mErrorNo) {
                // Only a lower number replaces the display: while 33 is shown, ErrorChange(21)
                // switches to 21, while ErrorChange(41) or a repeated 33 changes nothing, not even
                // the stored source window.
                mErrorNo = errCode;
                //画面へ描画
                labelErrorCode.Content = GetErrorCode(mErrorNo);
                textBlockErrorContents.Text = GetErrorContents(mErrorNo);
                textBlockErrorDeal.Text = GetErrorDeal(mErrorNo);
                imageError.Source = Icons.GetPhoto(GetErrorImage(mErrorNo));

                // The source window is replaced only together with the displayed error.
                mCurrentWindow = currentWindow;
            }
        }

        /*
         *内容:ErrNoから、表示用Err符号取得
         *引数:int no : Err番号
         *戻値:Err符号(表示用)
         */
        private string GetErrorCode(int no)
        {
            //返却用
            string errCode = String.Empty;

            // 11 to 15 all map to E011; every other listed number maps to "E" plus its own three
            // digits, e.g. 32 gives "E032". 47, 48 and unlisted numbers keep the empty string.
            switch (no)
            {
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                    errCode = "E011";
                    break;
                case 21:
                    errCode = "E021";
                    break;
                case 22:
                    errCode = "E022";
                    break;
                case 23:
                    errCode = "E023";
                    break;
                case 24:
                    errCode = "E024";
                    break;
                case 25:
                    errCode = "E025";
                    break;
                case 31:
                    errCode = "E031";
                    break;
                case 32:
                    errCode = "E032";
                    break;
                case 33:
                    errCode = "E033";
                    break;
                case 34:
                    errCode = "E034";
                    break;
                case 35:
                    errCode = "E035";
                    break;
                case 36:
                    errCode = "E036";
                    break;
                case 37:
                    errCode = "E037";
                    break;
                case 38:
                    errCode = "E038";
                    break;
                case 41:
                    errCode = "E041";
                    break;
                case 42:
                    errCode = "E042";
                    break;
                case 43:
                    errCode = "E043";
                    break;
                case 44:
                    errCode = "E044";
                    break;
                case 45:
                    errCode = "E045";
                    break;
                case 46:
                    errCode = "E046";
                    break;
                case 47:
                    break;
                case 48:
                    break;
            }

            return errCode;
        }

        /*
         *内容:ErrNoから、表示用Err内容文字列取得
         *引数:int no : Err番号
         *戻値:Err内容(表示用)
         */
        private string GetErrorContents(int no)
        {
            //返却用
            string errContents = String.Empty;

            // Each listed number has its own resource key WD_LT_ERRCONTENT_ followed by the
            // number; 47, 48 and others yield an empty string.
            switch (no)
            {
                case 11:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_11", null );
                    break;
                case 12:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_12", null);
                    break;
                case 13:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_13", null);
                    break;
                case 14:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_14", null);
                    break;
                case 15:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_15", null);
                    break;
                case 21:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_21", null);
                    break;
                case 22:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_22", null);
                    break;
                case 23:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_23", null);
                    break;
                case 24:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_24", null);
                    break;
                case 25:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_25", null);
                    break;
                case 31:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_31", null);
                    break;
                case 32:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_32", null);
                    break;
                case 33:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_33", null);
                    break;
                case 34:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_34", null);
                    break;
                case 35:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_35", null);
                    break;
                case 36:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_36", null);
                    break;
                case 37:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_37", null);
                    break;
                case 38:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_38", null);
                    break;
                case 41:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_41", null);
                    break;
                case 42:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_42", null);
                    break;
                case 43:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_43", null);
                    break;
                case 44:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_44", null);
                    break;
                case 45:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_45", null);
                    break;
                case 46:
                    errContents = Common.GetResource("WD_LT_ERRCONTENT_46", null);
                    break;
                case 47:
                    break;
                case 48:
                    break;
            }

            return errContents;
        }

        /*
         *内容:ErrNoから、表示用Err対処内容文字列取得
         *引数:int no : Err番号
         *戻値:Err対処内容(表示用)
         */
        private string GetErrorDeal(int no)
        {
            //返却用
            string errContents = String.Empty;

            // Remedies are shared per group: 11-12 use DEAL_01, 13-15 use DEAL_02, 21-25 use
            // DEAL_03, and both 31-38 and 41-46 use DEAL_04.
            switch (no)
            {
                case 11:
                case 12:
                    errContents = Common.GetResource("WD_LT_ERR_DEAL_01", null );
                    break;
                case 13:
                case 14:
                case 15:
                    errContents = Common.GetResource("WD_LT_ERR_DEAL_02", null);
                    break;
                case 21:
                case 22:
                case 23:
                case 24:
                case 25:
                    errContents = Common.GetResource("WD_LT_ERR_DEAL_03", null);
                    break;
                case 31:
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                case 37:
                case 38:
                    errContents = Common.GetResource("WD_LT_ERR_DEAL_04", null);
                    break;
                case 41:
                case 42:
                case 43:
                case 44:
                case 45:
                case 46:
                    errContents = Common.GetResource("WD_LT_ERR_DEAL_04", null);
                    break;
                case 47:
                    break;
                case 48:
                    break;
            }

            return errContents;
        }

        /*
         *内容:ErrNoから、表示用Err用イメージ取得
         *引数:int no : Err番号
         *戻値:Err用イメージのファイル名
         */
        private string GetErrorImage(int no)
        {
            //返却用
            string errImage = String.Empty;

            // 11-12 and 13-15 each have their own icon file, and every number from 21 to 46 shares
            // one; 47, 48 and unlisted numbers give an empty name.
            switch (no)
            {
                //11,12 : 紙挿しエラー
                case 11:
                case 12:
                    errImage = "icErrorOff.png";
                    break;
                //13,14,15 : 紙上下逆挿しエラー
                case 13:
                case 14:
                case 15:
                    errImage = "icErrorUpanddown.png";
                    break;
                //21,22,23,24,25 : 紙挿しエラー、 
                case 21:
                case 22:
                case 23:
                case 24:
                case 25:
                    errImage = "icErrorAnybutton.png";
                    break;
                //31,32,33,34,35,36,37,38 : ゴミ残り、点滅（赤）
                case 31:
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                case 37:
                case 38:
                    errImage = "icErrorAnybutton.png";
                    break;
                //41,42,43,44,45,46 : ゴミ残り、点滅（赤）
                case 41:
                case 42:
                case 43:
                case 44:
                case 45:
                case 46:
                    errImage = "icErrorAnybutton.png";
                    break;
                case 47:
                    break;
                case 48:
                    break;
            }

            return errImage;
        }

        public void ShowWindow()
        {
            // Disabling the source window keeps input off it while this modeless dialog is up;
            // mCurrentWindow must already be set by initLumitesterErrView or ErrorChange.
            mCurrentWindow.IsEnabled = false;
            // Show returns at once, so the caller is not blocked until the dialog closes.
            Show();
        }
    }
}
