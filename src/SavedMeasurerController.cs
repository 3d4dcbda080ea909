/*
 * Forwards reads and saves of a user's most recent measurer record to a single
 * SavedMeasurerDatabaseManager that is created together with the controller.
 */
namespace LumitesterSC
{
    /// <summary>
    /// 測定者(コントローラ)
    /// </summary>
    class SavedMeasurerController
    {
        private SavedMeasurerDatabaseManager mSavedMeasurerDBManager;

        public SavedMeasurerController()
        {
            mSavedMeasurerDBManager = new SavedMeasurerDatabaseManager();
        }

        /// <summary>
        /// 最近の測定者情報を取得
        /// </summary>
        /// <param name="userSeq"></param>
        /// <returns></returns>
        public SavedMeasurer GetSavedMeasurer(int userSeq)
        {
            return mSavedMeasurerDBManager.GetSavedMeasurer(userSeq);
        }

        /// <summary>
        /// 最近の測定者情報を保存する
        /// </summary>
        /// <param name="measurer"></param>
        /// <returns></returns>
        public bool SaveMeasurer(SavedMeasurer measurer)
        {
            // Returns the manager's success flag unchanged.
            return mSavedMeasurerDBManager.SaveSavedMeasurer(measurer);
        }
    }
}
