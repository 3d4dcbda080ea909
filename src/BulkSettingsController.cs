/*
 * Drives the bulk settings screen's refresh of local master data from the server.
 * SynchronizeDBRequest either stops early (offline or guest) or hands a bitmask of tables to a
 * ServerDataSynchronize. That object calls back into OnDatabaseSynchronizeFinished, which turns an
 * API error code into display text and passes the outcome to the screen through the Delegate
 * interface.
 */
using System;

namespace LumitesterSC
{
    /// <summary>
    /// 一括設定画面の制御クラス
    /// </summary>
    class BulkSettingsController : ServerDataSynchronize.ServerDataSyncDelegate
    {
        /// <summary>
        /// サーバデータ同期コントローラ
        /// </summary>
        private ServerDataSynchronize mServerDataSync;

        /// <summary>
        /// コントローラデリゲート
        /// </summary>
        public BulkSettingsControllerDelegate Delegate;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BulkSettingsController()
        {
            mServerDataSync = new ServerDataSynchronize();
        }

        /// <summary>
        /// DB同期リクエスト
        /// </summary>
        public void SynchronizeDBRequest()
        {
            // ネットワークに接続していない場合またはゲストの場合
            if (!UtilNetwork.IsNetworkConnected() || AppPreferences.IsGuestUser()) {
                // メッセージを表示せずに終了する
                Delegate.OnDatabaseSynchronizeFinished(true, "");
                // Offline or guest sessions skip the server entirely and report success with an
                // empty message, so the screen carries on with whatever is stored locally.
                return;
            }

            // Registering this instance before the request is what routes the completion back to
            // OnDatabaseSynchronizeFinished below.
            mServerDataSync.Delegate = this;
            // The table flags are combined bitwise into one byte, so one request covers
            // measurement points, measurers, test courses and tags.
            mServerDataSync.SyncRequest((byte)(mServerDataSync.DB_MEASUREMENT_POINT | mServerDataSync.DB_MEASURER | mServerDataSync.DB_TEST_COURSE | mServerDataSync.DB_TAG));
        }

        /// <summary>
        /// サーバデータ同期完了イベント
        /// </summary>
        /// <param name="result">同期が成功したか</param>
        /// <param name="apiErrorCode">エラーメッセージ</param>
        public void OnDatabaseSynchronizeFinished(bool result, string apiErrorCode) {
            // 成功した場合
            if (result) {
                // DELEGATE設定済
                if (CheckDelegateMethodIsImplemented()) {
                    // On success the original code string is forwarded unchanged; on failure only
                    // a readable message is forwarded.
                    Delegate.OnDatabaseSynchronizeFinished(result, apiErrorCode);
                }
            // 失敗した場合
            } else {
                // APIエラーコードでエラー内容を取得
                string messageErrAPICode = ApiManager.GetApiErrorMessage(apiErrorCode);
                // 取得に成功した場合
                if (messageErrAPICode.Length > 0) {
                    // DELEGATE設定済
                    if (CheckDelegateMethodIsImplemented()) {
                        Delegate.OnDatabaseSynchronizeFinished(result, messageErrAPICode);
                    }
                // 取得に失敗した場合
                } else {
                    // DELEGATE設定済
                    if (CheckDelegateMethodIsImplemented()) {
                        Delegate.OnDatabaseSynchronizeFinished(result, Common.GetResource("WD_ERR_18"));
                    }
                }
            }
        }

        /// <summary>
        /// Delegateのメソッドが実装されているか
        /// </summary>
        /// <returns>Delegateのメソッドが実装されているか</returns>
        public bool CheckDelegateMethodIsImplemented()
        {
            if (Delegate == null) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 一括設定画面デリゲート
        /// </summary>
        public interface BulkSettingsControllerDelegate
        {
            /// <summary>
            /// サーバデータ同期完了イベント
            /// </summary>
            /// <param name="result">同期が成功したか</param>
            /// <param name="errorMessage">エラーメッセージ</param>
            void OnDatabaseSynchronizeFinished(bool result, string errorMessage);
        }
    }
}
