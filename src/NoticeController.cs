/*
 * Connects the server sync with the local notice table. SynchronizeDBRequest hands a notice sync
 * to ServerDataSynchronize, which reports back through OnDatabaseSynchronizeFinished, and that
 * outcome is passed on to the NoticeControllerDelegate with a display message. GetDisplayNotice
 * runs two rounds of queries: first it finds the info_seq values that are live now, then for each
 * one it picks the row in the app language, or else in the default language. Delegate must be set
 * before SynchronizeDBRequest is called, because its offline branch calls Delegate directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LumitesterSC
{
    class NoticeController : ServerDataSynchronize.ServerDataSyncDelegate
    {
        /// <summary>
        /// Fallback language code, matched as text against LangKbn when no row exists in the app
        /// language.
        /// </summary>
        const string LANG_DEFAULT = "2";
        private NoticeDatabaseManager mNoticeDBManager;
        private LastUpdateDatabaseManager mLastUpdateDBManager;
        private UserInformationDatabaseManager mUserDBManager;
        private ServerDataSynchronize mServerDataSync;
        private string DATABASE_PATH_FORMAT = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\LumitesterSC\\LumitesterData\\{0}\\";

        /// <summary>
        /// Receives the final outcome of a sync request. errorMessage is empty on success and on
        /// the offline shortcut.
        /// </summary>
        public interface NoticeControllerDelegate
        {
            void OnDatabaseSynchronizeFinished(bool result, string errorMessage);
        }
        public NoticeControllerDelegate Delegate;

        public NoticeController()
        {
            mNoticeDBManager = new NoticeDatabaseManager();
            mLastUpdateDBManager = new LastUpdateDatabaseManager();
            mUserDBManager = new UserInformationDatabaseManager();
            mServerDataSync = new ServerDataSynchronize();
        }

        /// <summary>
        /// With no network the request reports success with an empty message, so callers carry on
        /// with the notices already stored locally.
        /// </summary>
        public void SynchronizeDBRequest()
        {
            if (UtilNetwork.IsNetworkConnected() == false)
            {
                Delegate.OnDatabaseSynchronizeFinished(true, "");
                return;
            }

            // Registering this controller first is what routes the sync result into
            // OnDatabaseSynchronizeFinished below.
            mServerDataSync.Delegate = this;
            mServerDataSync.SyncRequest(mServerDataSync.DB_NOTICE);
        }

        public bool AddNotice(List<Notice> noticeList)
        {
            return mNoticeDBManager.AddNoticeList(noticeList);
        }

        /// <summary>
        /// Counts the rows GetDisplayNotice(true) would show, so the count is at most one per
        /// unread InfoSeq.
        /// </summary>
        public int GetNewNoticeCount()
        {
            List<Notice> newNoticeList = GetDisplayNotice(true);

            return newNoticeList.Count;
        }

        /// <summary>
        /// First, every non-deleted row whose date window contains the current UTC time contributes
        /// its InfoSeq. Then each InfoSeq is queried again for the app language or "2", and one row
        /// is kept. Example: with app language "1" and rows (7, lang 1) and (7, lang 2), the lang 1
        /// row is returned. With app language "3", only the lang 2 row qualifies. An InfoSeq with
        /// neither language adds nothing.
        /// </summary>
        public List<Notice> GetDisplayNotice(bool isGetNewOnly)
        {
            string sortDescriptor;
            string searchCondition;
            List<Notice> betweenNotice, infoSeqList;
            List<string> searchConditionList;
            // Holds each InfoSeq once, in first-seen order. Rows arrive sorted by info_start_date
            // descending, so the result list keeps that order.
            List<string> seqList = new List<string>();    //infoSeqの重複チェック情報を格納用

            sortDescriptor = mNoticeDBManager.GetSortOrderInfoStartDateDesc();

            searchConditionList = new List<string>();
            string nowDateString = UtilDate.GetGregorianUtcNowString(UtilDate.FORMAT_YYYYMMDDHHMMSS);
            searchConditionList.Add(SearchCondition.LessThanOrEqual("info_start_date", nowDateString));
            searchConditionList.Add(SearchCondition.GreaterThanOrEqual("info_end_date", nowDateString));
            searchConditionList.Add(SearchCondition.Equal("del_flg", 0));
            if (isGetNewOnly)
            {
                searchConditionList.Add(SearchCondition.Equal("read_flg", 0));
            }
            searchCondition = SearchCondition.JoinWithAndCondition(searchConditionList);

            betweenNotice = mNoticeDBManager.GetNotice(sortDescriptor, searchCondition);

            foreach (Notice temp in betweenNotice)
            {
                string str = temp.InfoSeq.ToString();
                if (seqList.Contains(str) == false)
                {
                    seqList.Add(str);
                }
            }


            infoSeqList = new List<Notice>();

            foreach (string seq in seqList)
            {
                string langKbnCondition = SearchCondition.JoinWitOrCondition(new List<string>() { SearchCondition.Equal("lang_kbn", Common.GetResource("app_language")), SearchCondition.Equal("lang_kbn", LANG_DEFAULT) });
                List<string> searchConditionsList = new List<string>();
                {
                   searchConditionsList.Add(SearchCondition.Equal("del_flg", 0));
                    searchConditionsList.Add(langKbnCondition);
                    searchConditionsList.Add(SearchCondition.Equal("info_seq", seq));
                    if (isGetNewOnly)
                    {
                        searchConditionsList.Add(SearchCondition.Equal("read_flg", 0));
                    }
                    searchCondition = SearchCondition.JoinWithAndCondition(searchConditionsList);
                }
                Common.AddLog("条件:" ,searchCondition);

                List<Notice> tempList = mNoticeDBManager.GetNotice(sortDescriptor, searchCondition);

                Notice defaultNotice = null;
                Notice mainNotice = null;

                if (tempList.Count > 0)
                {
                    // If two rows share the same language, the later one in the sorted list
                    // overwrites the earlier one.
                    foreach (Notice notice in tempList)
                    {
                        string str = notice.LangKbn.ToString();
                        if (str.Equals(Common.GetResource("app_language")))
                        {
                            mainNotice = notice;
                        }
                        else if (str.Equals(LANG_DEFAULT))
                        {
                            defaultNotice = notice;
                        }
                    }

                    // An app-language row wins over the default one. When the app language is
                    // itself "2", the first branch catches it.
                    if (mainNotice != null)
                    {
                        infoSeqList.Add(mainNotice);
                    }
                    else if (defaultNotice != null)
                    {
                        infoSeqList.Add(defaultNotice);
                    }
                }
            }
            return infoSeqList;
        }

        /// <summary>
        /// Marks every row with the same InfoSeq, whatever its language or del_flg, each through
        /// its own transaction. It stops at the first failed update, leaving earlier rows already
        /// committed. Finding no matching rows still returns true.
        /// </summary>
        public bool MarkReadFlag(Notice notice)
        {
            string condition = SearchCondition.Equal("info_seq", notice.InfoSeq);
            List<Notice> searchedList = mNoticeDBManager.GetNotice(null, condition);

            if (searchedList.Count > 0)
            {
                foreach (Notice tempNotice in searchedList)
                {
                    tempNotice.ReadFlag = 1;
                    if (mNoticeDBManager.UpdateNotice(tempNotice) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Turns the sync outcome into a message. On success the message is empty. On failure it is
        /// ApiManager's text for the error code, or the generic WD_ERR_18 resource when that text
        /// is empty. Nothing is sent when Delegate is null.
        /// </summary>
        public void OnDatabaseSynchronizeFinished(bool result, string apiErrorCode)
        {
            if (result)
            {
                if (CheckDelegateMethodIsImplemented())
                {
                    Delegate.OnDatabaseSynchronizeFinished(result, "");
                }
                return;
            }

            string resultMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
            if (resultMessage.Length > 0)
            {
                if (CheckDelegateMethodIsImplemented())
                {
                    Delegate.OnDatabaseSynchronizeFinished(result, resultMessage);
                }
                return;
            }

            if (CheckDelegateMethodIsImplemented())
            {
                 Delegate.OnDatabaseSynchronizeFinished(result, Common.GetResource("WD_ERR_18"));
            }
        }

        private bool CheckDelegateMethodIsImplemented()
        {
            if (Delegate == null)
            {
                return false;
            }

            return true;
        }
    }
}
