/*
 * Starts an app version check through UpdateDataManager and turns its result into a message for
 * the user: an empty string when the app is current, or a fixed text asking the user to update it
 * otherwise.
 */
using System;

namespace LumitesterSC
{
    class UpdateController
    {
        private UpdateDataManager mUpdateDataManager;

        public event Action<bool, string> OnCheckAppVersionFinished;

        public UpdateController()
        {
            this.mUpdateDataManager = new UpdateDataManager();
        }

        public void CheckAppUpdate(int userSeq, string password)
        {
            Action<bool, string> confirmFunc = null;
            confirmFunc = (result, value) =>
            {
                // Removes itself on its first call, so each check reports once and handlers do not
                // pile up across repeated checks.
                this.mUpdateDataManager.OnCheckAppVersionFinished -= confirmFunc;

                if ( result)
                {
                    this.OnCheckAppVersionFinished(true, "");
                }
                else
                {
                    // Every failure, including API errors, gets this same update message; the
                    // error code from the lower layer is not passed on.
                    this.OnCheckAppVersionFinished(false, "アプリを更新してください。");
                }
                
            };

            this.mUpdateDataManager.OnCheckAppVersionFinished += confirmFunc;

            this.mUpdateDataManager.CheckAppUpdate(userSeq, password);

        }
    }
}
