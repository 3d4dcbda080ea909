/*
 * Asks ApiManager for the server's app version and compares it with this assembly's file version,
 * raising OnCheckAppVersionFinished with true when the app is equal or newer. On an API failure it
 * reports false with the API error code.
 */
using System;
using System.Diagnostics;

namespace LumitesterSC
{
    class UpdateDataManager
    {
        private ApiManager mApiManager;

        public event Action<bool, string> OnCheckAppVersionFinished;

        public UpdateDataManager()
        {
            this.mApiManager = ApiManager.SharedManager();
        }

        public void CheckAppUpdate(int userSeq, string password)
        {
            Action<int, string, string> confirmFunc = null;

            confirmFunc = (status, apiErrorCode, value) =>
            {
                // Unsubscribes on the first callback so a later check does not run this handler
                // again.
                this.mApiManager.OnCheckAppVersion -= confirmFunc;

                if (status == this.mApiManager.SUCCESS)
                {
                    // FileVersionInfoはプロパティシートにある「詳細」にあるバージョンを取得可能にする
                    FileVersionInfo ver = FileVersionInfo.GetVersionInfo(typeof(App).Assembly.Location);


                    Version thisVer = new Version(ver.FileVersion);
                    Version serverVer = new Version(value);

                    if (thisVer.CompareTo(serverVer) >= 0) // App >= Server
                    {
                        this.OnCheckAppVersionFinished(true, "");
                    }
                    else // App < Server
                    {
                        this.OnCheckAppVersionFinished(false, "");
                    }

                }
                else
                {
                    // A non-success status reports false, passing the API error code as the
                    // message.
                    this.OnCheckAppVersionFinished(false, apiErrorCode);
                }

            };

            this.mApiManager.OnCheckAppVersion += confirmFunc;

            this.mApiManager.CheckAppVersionApi(userSeq, password);
        }

    }
}
