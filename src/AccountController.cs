/*
 * Thin pass-through to one AccountDatabaseManager created in the constructor. GetAccount forwards
 * its optional search condition and SaveAccount forwards the account, so every result comes
 * straight from the manager.
 */
using System.Collections.Generic;

namespace LumitesterSC
{
    /// <summary>
    /// アカウントデータコントローラ
    /// </summary>
    class AccountController
    {
        private AccountDatabaseManager mAccountDBManager;


        public AccountController()
        {
            mAccountDBManager = new AccountDatabaseManager();
        }

        /// <summary>
        /// アカウントリストを取得
        /// </summary>
        /// <param name="searchCondition">検索条件</param>
        /// <returns>アカウントリスト</returns>
        public List<Account> GetAccount(string searchCondition = null)
        {
            // A null condition is handed on unchanged, so the manager decides what an absent
            // filter means.
            return mAccountDBManager.GetAccount(searchCondition);
        }

        /// <summary>
        /// アカウントを保存
        /// </summary>
        /// <param name="account">アカウント</param>
        /// <returns>処理結果</returns>
        public bool SaveAccount(Account account)
        {
            return mAccountDBManager.SaveAccount(account);
        }
    }
}
