/*
 * Reads and writes accounts through one AccountDatabase owned by this manager. GetAccount queries
 * it with an optional search condition. SaveAccount and DeleteAccount each put their changes
 * between Begin and Commit, and return whether Commit succeeded. Saving first deletes every stored
 * row with the same mail address. It then inserts the account when no row has its user sequence,
 * or updates it when the first such row has a different mail address.
 */
using System.Collections.Generic;

namespace LumitesterSC
{
    /// <summary>
    /// アカウントデータDBマネジャー
    /// </summary>
    class AccountDatabaseManager
    {
        private AccountDatabase mAccountDB;


        public AccountDatabaseManager() {
            mAccountDB = new AccountDatabase();
        }

        public bool SynchronizeDB()
        {
            return true;
        }

        /// <summary>
        /// DBからアカウントを取得する
        /// </summary>
        /// <param name="searchCondition">検索条件</param>
        /// <returns>アカウントリスト</returns>
        public List<Account> GetAccount(string searchCondition = null)
        {
            // The second argument to GetDBAccount is always null from this method.
            return mAccountDB.GetDBAccount(searchCondition, null);
        }

        /// <summary>
        /// アカウントを保存
        /// </summary>
        /// <param name="account">アカウント</param>
        /// <returns>処理結果</returns>
        public bool SaveAccount(Account account)
        {
            mAccountDB.Begin();

            // The bool from IsSavedAccount is not checked, so the value returned here depends only
            // on Commit.
            IsSavedAccount(account);

            if (mAccountDB.Commit())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// DBに未保存のデータをセーブする
        /// </summary>
        /// <param name="account">アカウントデータ</param>
        /// <returns>true:成功,false:失敗</returns>
        private bool IsSavedAccount(Account account)
        {
            //アカウント情報：ユーザ認証情報を更新
            string mailCondition = SearchCondition.Equal("mail_addr", account.MailAddress);
            // Called from SaveAccount between Begin and Commit, so these lookups, deletes, inserts
            // and updates all run inside that same transaction.
            List<Account> mailAddrList = GetAccount(mailCondition);
            if (mailAddrList.Count > 0)
            {
                //更新前のアカウントを削除
                foreach (Account addr in mailAddrList)
                {
                    mAccountDB.DeleteDBAccount(addr);
                }
            }

            // This lookup by user_seq runs after the deletions by mail address above.
            string userSeqCondition = SearchCondition.Equal("user_seq", account.UserSeq);
            List<Account> userSeqList = GetAccount(userSeqCondition);

            if (userSeqList.Count == 0)
            {
                mAccountDB.AddDBAccount(account);
            }
            else
            {
                // アカウント変更検知
                bool isAccountChanged = false;
                // Only the first row found is compared. Example: stored "a@x" and incoming "b@x"
                // leads to UpdateDBAccount, while equal addresses leave the row as it is.
                if (account.MailAddress != userSeqList[0].MailAddress)
                {
                    isAccountChanged = true;
                }

                //アカウント情報：更新
                // アカウント変更の場合はアカウントを更新
                if (isAccountChanged)
                {
                    mAccountDB.UpdateDBAccount(account);
                }
            }

            // Returns true on every path.
            return true;
        }

        /// <summary>
        /// アカウント削除
        /// </summary>
        /// <param name="account">アカウント</param>
        /// <returns>成功？失敗？</returns>
        public bool DeleteAccount(Account account)
        {
            // Each delete is its own Begin/Commit pair, and false means Commit reported failure.
            mAccountDB.Begin();

            mAccountDB.DeleteDBAccount(account);

            if (mAccountDB.Commit())
            {
                return true;
            }
            return false;
        }
    }
}
