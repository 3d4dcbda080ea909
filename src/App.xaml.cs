/*
 * Allows only one running instance by holding a named system mutex for the app's lifetime, and
 * clears the browse back and forward input gestures at startup.
 */
using System.Windows;
using System.Threading;

namespace LumitesterSC
{
    /// <summary>
    /// Lógica interna para App.xaml
    /// </summary>
    public partial class App : Application
    {
        private Mutex mutex = new Mutex(false, "Lumitester");
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // A zero timeout tests ownership without blocking; false means another process already
            // owns the mutex.
            var mutexTest = mutex.WaitOne(0, false);
            if(mutexTest == false)
            {
                mutex.Close();
                mutex = null;
                Shutdown();
            }
            System.Windows.Input.NavigationCommands.BrowseBack.InputGestures.Clear();
            System.Windows.Input.NavigationCommands.BrowseForward.InputGestures.Clear();
        }
        
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            CheckMutex();
        }

        private void CheckMutex()
        {
            // The mutex is null only in an instance that never owned it, so only the owning
            // instance releases it.
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
            return;
        }
    }
}
