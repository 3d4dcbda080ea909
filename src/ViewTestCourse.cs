/*
 * Bindable row for one test course. It holds two display names, three Visibility flags, the
 * send-selection checkbox and the underlying TestCourse. Every setter except TestCourse stores the
 * value and raises PropertyChanged with the property name, even when the value is unchanged.
 */
using System.Windows;
namespace LumitesterSC
{
    public class ViewTestCourse : ViewModelBase
    {
        private string mTestCourseName;                                 //テストコース名
        private string mSmartDisplayTestCourseName;                     //SMARTLux表示基板テストコース名
        /// <summary>
        /// Visibility.Visible is the enum's zero value, so a flag never assigned leaves its element
        /// shown.
        /// </summary>
        private Visibility mVisibleLumitester;                          //Lumitester表示(表示：Visible、非表示：Hidden)
        private Visibility mVisibleTestCourse;                          //テストコース表示(表示：Visible、非表示：Hidden)
        private Visibility mVisibleEditing;                             //テストコース編集ボタン表示(表示：Visible、非表示：Hidden)
        /// <summary>
        /// Starts false until set.
        /// </summary>
        private bool mIsCheckSendMain;                                  //設定送信選択有無

        private TestCourse mTestCourse;                                 //テストコース

        /// <summary>
        /// クローンを作る
        /// </summary>
        /// <returns></returns>
        public ViewTestCourse Clone()
        {
            // MemberwiseClone is shallow, so the clone shares the same TestCourse reference, and
            // later edits to that course show in both.
            return (ViewTestCourse)this.MemberwiseClone();
        }

        public string TestCourseName
        {
            get
            {
                return this.mTestCourseName;
            }
            set
            {
                this.mTestCourseName = value;
                // The name passed to NotifyPropertyChanged must match the property name exactly,
                // or bindings will not refresh.
                NotifyPropertyChanged("TestCourseName");
            }
        }

        public string SmartDisplayTestCourseName
        {
            get
            {
                return this.mSmartDisplayTestCourseName;
            }
            set
            {
                this.mSmartDisplayTestCourseName = value;
                NotifyPropertyChanged("SmartDisplayTestCourseName");
            }
        }

        public Visibility VisibleLumitester
        {
            get
            {
                return this.mVisibleLumitester;
            }
            set
            {
                this.mVisibleLumitester = value;
                NotifyPropertyChanged("VisibleLumitester");
            }
        }

        public Visibility VisibleTestCourse
        {
            get
            {
                return this.mVisibleTestCourse;
            }
            set
            {
                this.mVisibleTestCourse = value;
                NotifyPropertyChanged("VisibleTestCourse");
            }
        }

        public Visibility VisibleEditing
        {
            get
            {
                return this.mVisibleEditing;
            }
            set
            {
                this.mVisibleEditing = value;
                NotifyPropertyChanged("VisibleEditing");
            }
        }

        public bool IsCheckSendMain
        {
            get
            {
                return this.mIsCheckSendMain;
            }
            set
            {
                this.mIsCheckSendMain = value;
                NotifyPropertyChanged("IsCheckSendMain");
            }
        }

        public TestCourse TestCourse
        {
            get
            {
                return this.mTestCourse;
            }
            set
            {
                // No notification is raised here, so bindings to TestCourse are not refreshed when
                // it is replaced.
                this.mTestCourse = value;
            }
        }
    }
}
