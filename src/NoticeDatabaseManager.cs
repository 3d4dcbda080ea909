/*
 * Wraps NoticeDatabase with transaction handling and fetches notices from the server through
 * ApiManager. DownloadServerData attaches a one-shot handler to OnInfoListFinished and calls
 * InfoListApi with the last sync date. It saves the returned notices inside one transaction and
 * reports success, error code and newest update date through OnDownloadServerDataFinished. The
 * controller's display and read-flag logic goes through GetNotice and UpdateNotice.
 */
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    class NoticeDatabaseManager
    {
        private NoticeDatabase mNoticeDB;
        private ApiManager mApiManager;
        private LastUpdate mLastUpdate;

        /// <summary>
        /// The arguments are success, API error code and newest update date. The event is raised
        /// without a null check, so a subscriber must be attached before DownloadServerData is
        /// called.
        /// </summary>
        public event Action<bool, string, string> OnDownloadServerDataFinished;

        public NoticeDatabaseManager()
        {
            mNoticeDB = new NoticeDatabase();
            mLastUpdate = new LastUpdate();

            mApiManager = ApiManager.SharedManager();
        }

        public void DownloadServerData(LastUpdate lastUpdate, UserInformation userInfo)
        {
            Common.Log("[IN]同期日時以降のデータをサーバーから取得する処理");

            string synchronizeDate = "";

            if (lastUpdate != null)
            {
                synchronizeDate = lastUpdate.ServerSynchronizeDate;
            }

            Action<int, string, List<Notice>> handler = null;
            // handler is declared first so the lambda can name itself and unsubscribe on entry.
            // This makes each DownloadServerData call react to only one OnInfoListFinished.
            handler = (status, apiErrorCode, noticeList) =>
            {
                mApiManager.OnInfoListFinished -= handler;

                if (status == mApiManager.SUCCESS)
                {
                    string newestUpdateDate = "";
                    if (noticeList.Count > 0)
                    {
                        Common.Log("サーバーの最新データ取得成功");

                        if (SaveServerNotice(noticeList) == false)
                        {
                            OnDownloadServerDataFinished(false, "", "");
                            return;
                        }

                        Common.Log("サーバーのデータをローカルDBに更新");
                        // The newest date is reported only when notices arrived. An empty batch
                        // still counts as success but reports an empty date.
                        newestUpdateDate = GetNewestUpdateData(noticeList);
                    }
                    else
                    {
                        Common.Log("サーバーの最新データなし");
                    }

                    OnDownloadServerDataFinished(true, "", newestUpdateDate);
                }
                else
                {
                    Common.Log("同期日時以降のデータをサーバーから取得：失敗");

                    OnDownloadServerDataFinished(false, apiErrorCode, "");
                }

            };

            mApiManager.OnInfoListFinished += handler;
            mApiManager.InfoListApi(userInfo, synchronizeDate);
        }

        /// <summary>
        /// Starts from the GetGregorianMinValue sentinel, takes the first notice's date, then keeps
        /// any greater one by string comparison. Dates therefore need a fixed-width format for text
        /// order to match time order. An empty list returns the sentinel.
        /// </summary>
        private string GetNewestUpdateData(List<Notice> noticeList)
        {
            string updateDate = UtilDate.GetGregorianMinValue();
            foreach (Notice notice in noticeList)
            {
                if(updateDate == UtilDate.GetGregorianMinValue())
                {
                    updateDate = notice.UpdateDate;
                }
                if (notice.UpdateDate.CompareTo(updateDate) > 0)
                {
                    updateDate = notice.UpdateDate;
                }
            }

            return updateDate;
        }

        public string GetSortOrderInfoStartDateDesc()
        {
            return SortDescriptor.JoinWithOrderCondition("info_start_date", false);
        }

        /// <summary>
        /// All inserts share one transaction, and the returned value is the Commit result alone. An
        /// empty list still opens and commits a transaction.
        /// </summary>
        public bool AddNoticeList(List<Notice> noticeList)
        {
            mNoticeDB.Begin();
            foreach (Notice notice in noticeList)
            {
                mNoticeDB.AddDBNotice(notice);
            }
            if (mNoticeDB.Commit() == false)
            {
                return false;
            }

            return true;
        }


        public List<Notice> GetNotice(string sortDescriptor, string searchCondition)
        {
            return mNoticeDB.GetDBNotice(sortDescriptor, searchCondition);
        }

        /// <summary>
        /// Each call runs in its own transaction, so MarkReadFlag commits row by row.
        /// </summary>
        public bool UpdateNotice(Notice notice)
        {
            mNoticeDB.Begin();
            mNoticeDB.UpdateDBNotice(notice);
            if (mNoticeDB.Commit() == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// テーブルを更新します
        /// </summary>
        private bool InsertOrUpdateNoticeToLocalDB(Notice notice, string updateCondition)
        {
            List<Notice> searchedList = GetNotice(null, updateCondition);

            if (searchedList.Count > 0)
            {
                mNoticeDB.UpdateDBNotice(notice);
            }
            else
            {
                mNoticeDB.AddDBNotice(notice);
            }

            return true;
        }
        /// <summary>
        /// An empty list returns true without a transaction. Otherwise each notice is matched by
        /// info_seq plus lang_kbn, and ReadFlag is reset to 0 so a notice re-sent by the server
        /// shows as unread again.
        /// </summary>
        private bool SaveServerNotice(List<Notice> noticeList)
        {
            if (noticeList.Count == 0)
            {
                return true;
            }

            mNoticeDB.Begin();

            int insertCount = 0;
            foreach (Notice notice in noticeList)
            {
                string condition = SearchCondition.JoinWithAndCondition(new List<string>() { SearchCondition.Equal("info_seq", notice.InfoSeq)
                                                                                           , SearchCondition.Equal("lang_kbn", notice.LangKbn) });
                notice.ReadFlag = 0;
                if (InsertOrUpdateNoticeToLocalDB(notice, condition))
                {
                    insertCount++;
                }
            }

            if (insertCount > 0)
            {
                if (mNoticeDB.Commit() == false)
                {
                    return false;
                }
            }

            return true;
        }

    }
}
