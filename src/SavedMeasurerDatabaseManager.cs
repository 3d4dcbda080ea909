/*
 * Keeps one saved measurer per user. SaveSavedMeasurer opens a transaction, inserts a row when the
 * user has none or updates it when the name changed, and then commits. AddMeasurer inserts
 * unconditionally inside a transaction of its own.
 */
using System;

namespace LumitesterSC
{
    /// <summary>
    /// 前回使用した入力者（データベースの管理者）
    /// </summary>
    class SavedMeasurerDatabaseManager
    {
        private SavedMeasurerDatabase mSavedMeasurerDB;

        public SavedMeasurerDatabaseManager()
        {
            this.mSavedMeasurerDB = new SavedMeasurerDatabase();
        }
        /// <summary>
        /// データベースの同期を行う。
        /// </summary>
        public bool SynchronizeDB()
        {
            // This does no work and always reports success.
            return true;
        }

        public SavedMeasurer GetSavedMeasurer(int userSeq)
        {
            // Builds a user_seq equality condition for GetDBSavedMeasurer, which returns the first
            // matching row or null.
            String searchCondition = SearchCondition.Equal("user_seq", userSeq);
            return this.mSavedMeasurerDB.GetDBSavedMeasurer(searchCondition);
        }

        /// <summary>
        /// 前回使用した入力者を保存する
        /// </summary>
        /// <param name="savedMeasurer"></param>
        /// <returns></returns>
        public bool SaveSavedMeasurer(SavedMeasurer savedMeasurer)
        {
            // The lookup and the insert or update in IsSaveSavedMeasurer all run inside this
            // transaction; the return value is the commit result.
            this.mSavedMeasurerDB.Begin();
            //データベースを更新 
            this.IsSaveSavedMeasurer(savedMeasurer);
            if (this.mSavedMeasurerDB.Commit())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 入力者をDBに追加する
        /// </summary>
        /// <param name="savedMeasurer"></param>
        /// <returns></returns>
        public SavedMeasurer AddMeasurer(SavedMeasurer savedMeasurer)
        {
            this.mSavedMeasurerDB.Begin();
            //データベースを更新 
            savedMeasurer = this.mSavedMeasurerDB.AddDBSavedMeasurer(savedMeasurer);
            // A failed commit gives null rather than the measurer, even though Insert has already
            // changed the measurer's UserSeq.
            if (this.mSavedMeasurerDB.Commit())
            {
                return savedMeasurer;
            }
            return null;
        }
        
        /// <summary>
        /// データが入力者になければ追加
        /// </summary>
        /// <param name="savedMeasurer"></param>
        /// <returns></returns>
        private bool IsSaveSavedMeasurer(SavedMeasurer savedMeasurer)
        {
            // The user is looked up by UserSeq. For example, a saved name "A" for user 3 is left
            // alone when "A" is saved again and is updated when "B" is saved.
            SavedMeasurer dbSavedMeasurer = this.GetSavedMeasurer(savedMeasurer.UserSeq);

            //データがなければ新規作成、データがあれば更新
            if (dbSavedMeasurer == null)
            {
                this.mSavedMeasurerDB.AddDBSavedMeasurer(savedMeasurer);
            }
            else
            {
                //更新データがあるかを確認
                Boolean isUpdateData = false;

                if (savedMeasurer.MeasurerName != dbSavedMeasurer.MeasurerName)
                {
                    isUpdateData = true;
                }

                if (isUpdateData)
                {
                    //データを更新
                    this.mSavedMeasurerDB.UpdateDBMeasurer(savedMeasurer);
                }
            }
            // This always returns true, and SaveSavedMeasurer ignores the value.
            return true;
        }
    }
}
