/*
 * Hosts the application's page frame, opens on LoginPage, and watches window messages so that
 * losing a device tears down the serial connection. Window_Loaded hooks WndProc into the window's
 * native message stream before the first navigation, and NavigateLoginPage repeats that navigation
 * on demand. Closing the window disposes the shared serial port, saves a display preference and
 * shuts the whole application down. Backspace is swallowed at window level.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;


using LumitesterSC.View.Main;

//winproc
using System.Windows.Interop;

using System.Threading;
using System.Threading.Tasks;

namespace LumitesterSC
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Member variable
        private NavigationService mNavigationService;

        private bool mIsLandingShow;
        #endregion

        #region Accessor
        public bool IsLandingShow
        {
            get { return mIsLandingShow; }
            set
            { 
                mIsLandingShow = value;
            }
        }
        #endregion Accessor

        #region Member Function
        public MainWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            mNavigationService = this.MainFrame.NavigationService;
        }

        #region window event
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //winproc
            //시스템 장치 변화 메시지 처리
            PresentationSource presentationSource = PresentationSource.FromVisual(this);
            // The hook needs the native window handle, which exists once the window has loaded;
            // installing it here lets device messages reach WndProc before navigation to LoginPage
            // starts.
            HwndSource hwndSource = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);

            hwndSource.AddHook(WndProc);

            LoginPage nextPage = new LoginPage();
            MainFrame.Navigate(nextPage);
        }
        #endregion Window event

        public void NavigateLoginPage()
        {
            LoginPage nextPage = new LoginPage();
            MainFrame.Navigate(nextPage);
        }

        /// <summary>
        /// Runs after the window has closed: the shared serial port is disposed first, then the
        /// display preference is saved as true, then the application is shut down, which ends any
        /// other open windows too.
        /// </summary>
        protected override void OnClosed(EventArgs e)        	
        {
            base.OnClosed(e);

            // 시리얼 포트를 닫아줌.
            CommunicateController communicateController = CommunicateController.SharedManager();
            communicateController.DisposeSerialPort();

            AppPreferences.SaveMeasurementTopDisplay(true);

            Application.Current.Shutdown();
        }


        #region InitScale
        /// <summary>
        /// 사용 디스플레이의 Dpi를 얻어와 GTC 내의 글자와 as-is 글자 크기 비율에 맞추어주는 작업이 필요.
        /// 현재 메인 윈도우 스크린이 4.5인치, 텍스트는 11포인트이고 이를 14.1인치 모니터에 사용하려면
        /// 디스플레이판 왠도우와 모니터 윈도우간의 글자크기 비율은 4.5/14.1 = 0.319120567375886524822695035461
        /// 11포인트 글자 크기라면 0.319120567375886524822695035461*11 = 3.51032624113475177304964539007
        /// 그러므로 자동으로 프레임의 폭과 높이에 맞추어 폭과 높이를 정해주는 함수가 필요하다.
        /// DPI 에 따라 GTC 판넬과 MAC-System 판넬의 글자및 컨트롤 폭들 모두를 Scale 에 맞추어 바꿈.
        /// </summary>
        /// <param name="visual"></param>
        private void InitScale(Visual visual)
        {
            // Scale grows by one fifth of the DPI factor's excess over 1: with M11 = 1.5 (144
            // DPI), scale = 1 + 0.5 / 5 = 1.1, so a window 600 units high becomes 660. With no
            // presentation source M11 stays 0, giving 1 + (0 - 1) / 5 = 0.8.
            double baseWidth = 1;
            double baseHeight = 1;
            double m11 = 0;
            double m22 = 0;
            double scale = baseWidth;

            PresentationSource presentationSource = PresentationSource.FromVisual(visual);
            if (presentationSource != null)
            {

                m11 = presentationSource.CompositionTarget.TransformToDevice.M11;
                m22 = presentationSource.CompositionTarget.TransformToDevice.M22;
            }

            if (m11 != baseWidth)
            {
                scale = baseWidth + ((m11 - baseWidth) / 5);
            }

            this.Height = this.ActualHeight * scale;
            this.Width = this.ActualWidth * scale;
        }
        #endregion InitScale
        #endregion Member Function

        #region winProc
        /// <summary>
        /// Sees every message sent to the main window; it never sets handled and returns zero, so
        /// each message still goes on to WPF's normal processing.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            int wParamValue = wParam.ToInt32();

            switch (msg)
            {

                case 0x219: //WM_DEVICECHANGE
                    {

                        // Removal-complete and devnodes-changed lead to the same teardown;
                        // devnodes-changed is sent for any device node change, so this branch can
                        // also run when a device is attached.
                        switch (wParamValue)
                        {
                            case 0x8004: //DBT_DEVICEREMOVECOMPLETE
                            case 7: //DBT_DEVNODES_CHANGED

                                if (CommunicateController.IsCheckManager() == true)
                                {
                                    CommunicateController communicateController = CommunicateController.SharedManager();

                                    MainPage mainPage = MainPage.SharedManager();
                                    ConnectDevicePage connectDevicePage = ConnectDevicePage.SharedManager();

                                    // With a device connected, waits 500 ms on the UI thread,
                                    // calls CloseInformation on both shared pages, then disposes
                                    // the serial port on a background task so the UI thread does
                                    // not wait for it.
                                    if (communicateController.IsDeviceConnected() == true)
                                    {
                                        //유선 연결 안정화 처리
                                        //장비가 완전히 연결이 안 되었을 때의 처리
                                        Thread.Sleep(500);

                                        mainPage.CloseInformation();
                                        connectDevicePage.CloseInformation();

                                        Task.Factory.StartNew(new Action(() => communicateController.DisposeSerialPort()));
                                    }

                                    // Reports a disconnect whether or not a device was connected
                                    // when the message arrived.
                                    communicateController.OnDeviceConnectStateChanged(false);
                                }
                                break;

                            default:
                                break;
                        }
                    }
                    break;

                default:
                    break;
            }
            return IntPtr.Zero;
        }
        #endregion winProc
        /// <summary>
        /// Backspace is marked handled on both key down and key up so it cannot act as a
        /// back-navigation key inside the frame.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                e.Handled = true;
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                e.Handled = true;
            }
        }

        private void TestFrame_Navigated(object sender, NavigationEventArgs e)
        {

        }
    }
}
