/*
 * Keeps the locally stored collaborator (group user) rows for the logged-in user and reads them
 * back. GetGroupUserList fetches the list from the server when a network is present. It then saves
 * the returned group name into the user record, replaces the whole table through SaveGroupUser
 * inside one transaction, and reports the rows re-read from the database through
 * OnGetGroupUserListFinished. When offline, it reports the stored rows directly. GetGroupUsers
 * reads the stored rows and reorders them so that one authority-1 entry comes first.
 * OnGetGroupUserListFinished is invoked with no null check, so it must be assigned before
 * GetGroupUserList runs.
 */
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    class GroupUserDatabaseManager
    {
        private GroupUserDatabase mGroupUserDB;
        private UserInformationDatabaseManager mUserDBManager;
        private ApiManager mApiManager;
        /// <summary>
        /// Arguments are success flag, API error code and list. A failure passes the error code and
        /// a null list; a success passes "" and the rows read from the database.
        /// </summary>
        public Action<bool, string, List<GroupUser>> OnGetGroupUserListFinished = null;

        public GroupUserDatabaseManager()
        {
            mGroupUserDB = new GroupUserDatabase();
            mUserDBManager = new UserInformationDatabaseManager();
            // The event on this ApiManager is subscribed to by GetGroupUserList, so handlers added
            // there live on this instance rather than on this manager.
            mApiManager = ApiManager.SharedManager();
        }

        /// <summary>
        /// 協力者リストを保存
        /// </summary>
        /// <param name="groupUserList"></param>
        /// <returns></returns>
        private bool SaveGroupUser(List<GroupUser> groupUserList)
        {
            // DB保存処理
            mGroupUserDB.Begin();
            // 古いデータを削除する
            if (mGroupUserDB.DeleteDBGroupUsers())
            {
                // 一件ずつ登録
                foreach (var groupUser in groupUserList)
                {
                    // Every row is inserted inside the transaction begun above, and the value
                    // returned by AddDBGroupUser is not used here.
                    mGroupUserDB.AddDBGroupUser(groupUser);
                }
                // Either the delete and all the inserts become visible together on commit, or the
                // method reports false.
                if (mGroupUserDB.Commit())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // When deleting the old rows fails, no inserts run and Commit is not called.
                return false;
            }
        }

        /// <summary>
        /// 協力者リスト取得
        /// </summary>
        /// <param name="loginUserSeq"></param>
        /// <returns></returns>
        public List<GroupUser> GetGroupUsers(int loginUserSeq)
        {
            // The filter uses the UserSeq of the stored login user record, not the loginUserSeq
            // argument.
            UserInformation user = mUserDBManager.GetLoginUserInformation();
            String searchCondition = SearchCondition.Equal("login_user_seq", user.UserSeq);
            List<GroupUser> resultList = mGroupUserDB.GetDBGroupUser(searchCondition);

            // 共同作業者リストから、管理者と協力者に分けてリストを作成
            List<GroupUser> returnList = new List<GroupUser>();
            // 管理者を優先的に入れる
            for (int i = 0; i < resultList.Count; i++)
            {
                // Only the first row with AuthorityKbn 1 is moved to the front; the break stops
                // the search there.
                if(resultList[i].AuthorityKbn == 1)
                {
                    returnList.Add(resultList[i]);
                    break;
                }
            }
            // This second pass appends every row whose AuthorityKbn is not 1, in stored order.
            // Example: stored rows A(2), B(1), C(2), D(1) give B, A, C.
            for (int i = 0; i < resultList.Count; i++)
            {
                if (resultList[i].AuthorityKbn != 1)
                {
                    returnList.Add(resultList[i]);
                }
            }

            return returnList;
        }

        /// <summary>
        /// 共同作業者リストの取得
        /// </summary>
        public async void GetGroupUserList()
        {
            // The user record is read once and captured by the handler below. Because the method
            // is async void, the caller cannot await it and learns the outcome only through
            // OnGetGroupUserListFinished.
            UserInformation userInfo = mUserDBManager.GetLoginUserInformation();

            // Online, the handler is declared as null first so that the lambda can refer to itself
            // and unsubscribe from the event on its first call. That keeps later API events from
            // running it again.
            if (UtilNetwork.IsNetworkConnected())
            {
                // ネットワークがつながっている場合

                // デリゲートを定義
                Action<int, string, string, List<GroupUser>> handler = null;

                // Delegateの中身を定義
                handler = (status, apiErrorCode, groupName, groupUserList) =>
                {
                    // Select完了後、Delegateを削除
                    mApiManager.OnGetGroupUserFinished -= handler;

                    // ステータスが成功の場合
                    if( status == mApiManager.SUCCESS)
                    { 
                        // 端末に保存されている共同作業者からグループ名、ユーザー名を更新する
                        userInfo.GroupName = groupName;
                        // On success the group name from the API is written into the captured
                        // login user record and saved before the group table is replaced.
                        mUserDBManager.SaveUserInformation(userInfo);
                        // The bool from SaveGroupUser is not checked, so the re-read below reports
                        // whatever the table holds after the attempt.
                        SaveGroupUser(groupUserList);
                    }
                    // ステータスが失敗の場合
                    else
                    {
                        // Falseをコールバック
                        OnGetGroupUserListFinished(false, apiErrorCode, null);
                        // The failure path returns before any database read, so no list is
                        // delivered.
                        return;
                    }

                    // DBから取得した共同作業者リストを返却
                    String searchCondition = SearchCondition.Equal("login_user_seq", userInfo.UserSeq);
                    // The callback receives the rows as read back from the database rather than
                    // the API's list.
                    List<GroupUser> resultList = mGroupUserDB.GetDBGroupUser(searchCondition);
                    OnGetGroupUserListFinished(true, "", resultList);
                };

                // Delegate追加
                mApiManager.OnGetGroupUserFinished += handler;

                // ネットワークにつながっている場合はAPIから共同作業者を取得する
                await mApiManager.GetGroupUserApi(userInfo);
            }
            else
            {
                // DBから取得した共同作業者リストを返却
                String searchCondition = SearchCondition.Equal("login_user_seq", userInfo.UserSeq);
                List<GroupUser> resultList = mGroupUserDB.GetDBGroupUser(searchCondition);
                // Offline, the stored rows are reported as a success with an empty error code.
                OnGetGroupUserListFinished(true, "", resultList);
            }
        }

        /// <summary>
        /// 協力者情報を保存
        /// </summary>
        /// <param name="groupUser"></param>
        /// <returns></returns>
        public GroupUser AddGroupUser(GroupUser groupUser)
        {
            // Opens a transaction around a single insert. The object returned by AddDBGroupUser is
            // handed back on a successful commit, and null is returned when the commit fails.
            mGroupUserDB.Begin();
            groupUser = mGroupUserDB.AddDBGroupUser(groupUser);

            // DBコミット
            if (mGroupUserDB.Commit())
            {
                return groupUser;
            }
            else
            {
                return null;
            }
        }
    }
}
