using Newtonsoft.Json;

namespace LumitesterSC
{
    /// <summary>
    /// クラウドデータ管理の本登録フェーズの情報
    /// </summary>
    // クラウドデータ管理の本登録フェーズ
    public class CloudEnablementPhaseData {
        /// <summary>
        /// クラウドデータ管理の本登録フェーズを取得・設定します
        /// </summary>
        public CloudEnablementPhase Phase {
            // Phase tells which fields are filled. Registered carries only UserSeq and
            // MailAddress, while Certified and Completed also carry Password.
            get;
            set;
        }
        /// <summary>
        /// ユーザー識別IDを取得・設定します
        /// </summary>
        public int UserSeq {
            get;
            set;
        }
        /// <summary>
        /// メールを取得・設定します
        /// </summary>
        public string MailAddress {
            get;
            set;
        }
        /// <summary>
        /// パスワードを取得・設定します
        /// </summary>
        public string Password {
            // Stored as plain text in the serialized phase data.
            get;
            set;
        }
        /// <summary>
        /// プロセス開始日時を取得・設定します
        /// </summary>
        public string StartTimestamp {
            // The timestamp strings are never assigned by CloudEnablementPhaseController's Update
            // methods, so they are null in what those methods save.
            get;
            set;
        }
        /// <summary>
        /// 最終登録日を取得・設定します
        /// </summary>
        public string RegisteredTime {
            get;
            set;
        }
        /// <summary>
        /// 最終認証日を取得・設定します
        /// </summary>
        public string CertifiedTime {
            get;
            set;
        }
        /// <summary>
        /// 最終完了日を取得・設定します
        /// </summary>
        public string CompletedTime {
            get;
            set;
        }
    }
}
