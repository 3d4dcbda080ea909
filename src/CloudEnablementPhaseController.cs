/*
 * Persists and advances the progress of switching a local guest user to a cloud account, and moves
 * locally stored data over to the new account. Progress is written to a JSON file through
 * CloudEnableJsonManager in the order Registered, Certified, Completed. The Completed step also
 * removes guest records and working folders and finally deletes the progress file. UpdateUserSeq
 * rewrites the user number on the cached master, measurement, course and tag records it loads and
 * seeds last-update timestamps. ExecuteRegisterUser and ExecuteUserInfoUpdate wrap event-driven
 * calls on UserInformationController into success and failure callbacks.
 */
using System.Collections.Generic;


namespace LumitesterSC
{
    /// <summary>
    /// クラウド手続き進捗ステータスを管理するクラス
    /// </summary>
    class CloudEnablementPhaseController {
        /// <summary>
        /// クラウド手続き進捗ステータスを扱うJson入出力マネージャ
        /// </summary>
        private CloudEnableJsonManager cloudEnableJsonManager;
        /// <summary>
        /// ユーザー情報を管理するクラス
        /// </summary>
        private UserInformationController mUserInformationController;
        /// <summary>
        /// 測定点マスタを管理するクラス
        /// </summary>
        private MeasurementPointController mPointController;
        /// <summary>
        /// 測定者マスタを管理するクラス
        /// </summary>
        private MeasurerController mMeasurerController;
        /// <summary>
        /// 測定データを管理するクラス
        /// </summary>
        private MeasurementDataController mDataController;
        /// <summary>
        /// 試験コースを管理するクラス
        /// </summary>
        private TestCourseController mTestCourseController;
        /// <summary>
        /// 最終更新日を管理するクラス
        /// </summary>
        private LastUpdateDatabaseManager mLastUpdateDBManager;
        /// <summary>
        /// タグを管理するクラス
        /// </summary>
        private TagController mTagController;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public CloudEnablementPhaseController() {
            // mPointController, mMeasurerController, mDataController, mTestCourseController and
            // mTagController are used only by UpdateUserSeq; the user and last-update controllers
            // also serve the phase and registration methods.
            cloudEnableJsonManager = new CloudEnableJsonManager();
            mUserInformationController = new UserInformationController();
            mPointController = new MeasurementPointController();
            mMeasurerController = new MeasurerController();
            mDataController = new MeasurementDataController();
            mTestCourseController = new TestCourseController();
            mTagController = new TagController();
            mLastUpdateDBManager = new LastUpdateDatabaseManager();
        }

        /// <summary>
        /// Jsonファイルの内容を更新し、 登録フェーズへ更新する処理。
        /// </summary>
        /// <param name="email">メールアドレス</param>
        /// <param name="userSeq">ユーザー識別ID</param>
        public void UpdateToRegisteredPhase(string email, int userSeq) {
            // プロセスファイル作成
            CloudEnablementPhaseData cloudEnablementPhaseData = new CloudEnablementPhaseData {
                Phase = CloudEnablementPhase.Registered,
                UserSeq = userSeq,
                MailAddress = email
            };
            // The saved record holds only phase, user number and address; Password is left unset
            // at this stage, and StartTimestamp and the *Time fields are not assigned anywhere in
            // this class.
            cloudEnableJsonManager.SaveCloudEnablementPhase(cloudEnablementPhaseData);
        }

        /// <summary>
        /// Jsonファイルの内容を更新し、
        /// 認証フェーズへ更新する処理
        /// </summary>
        /// <param name="mailAddress">メールアドレス</param>
        /// <param name="userSeq">ユーザー識別ID</param>
        /// <param name="password">パスワード</param>
        public void UpdateToCertifiedPhase (string mailAddress, int userSeq, string password) {
            // 格納するフォルダを作成
            Database.CreateTmpFolder(userSeq);
            // プロセスファイル作成
            CloudEnablementPhaseData cloudEnablementPhaseData = new CloudEnablementPhaseData {
                Phase = CloudEnablementPhase.Certified,
                UserSeq = userSeq,
                MailAddress = mailAddress,
                Password = password
            };
            // The temporary folder for this user number is created before the Certified record is
            // saved, so a file reporting Certified means the folder step has already run;
            // UpdateToCompletedPhase later removes that folder with DeleteTmpFolder.
            cloudEnableJsonManager.SaveCloudEnablementPhase(cloudEnablementPhaseData);
        }

        /// <summary>
        /// Jsonファイルの内容を更新し、
        /// 完了フェーズへ更新する処理。
        /// </summary>
        /// <param name="mailAddress">メールアドレス</param>
        /// <param name="userSeq">ユーザー識別ID</param>
        /// <param name="password">パスワード</param>
        public void UpdateToCompletedPhase (string mailAddress, int userSeq, string password) {
            // The guest user row and its last-update rows are both removed with the same user_seq
            // = GUEST_USER condition, before the real user's folder is created from the template.
            string searchCondition = SearchCondition.Equal("user_seq", Common.GUEST_USER);

            // ゲストユーザーを削除
            mUserInformationController.DeleteUser(searchCondition);
            mLastUpdateDBManager.DeleteLastUpdate(searchCondition);

            // フォルダを生成
            Database.CreateUserFolderFromTemplate(userSeq);

            // プロセスファイル作成
            CloudEnablementPhaseData cloudEnablementPhaseData = new CloudEnablementPhaseData {
                Phase = CloudEnablementPhase.Completed,
                UserSeq = userSeq,
                MailAddress = mailAddress,
                Password = password
            };
            // The Completed phase is written before the clean-up steps below; if one of them
            // throws, the file is left reporting Completed with the new user number and password
            // instead of being deleted.
            cloudEnableJsonManager.SaveCloudEnablementPhase(cloudEnablementPhaseData);

            // tmpフォルダを削除
            mUserInformationController.DeleteTmpFolder(userSeq);

            // 0フォルダを削除
            mUserInformationController.Delete0Folder();

            // クラウドデータ管理 本登録のプログラムが終了したので、Jsonファイルをフォルダから削除する。
            cloudEnableJsonManager.DeleteCloudEnablementPhaseFile();
        }

        /// <summary>
        /// クラウドデータ管理の　本登録フェーズをjsonファイルから取得する
        /// </summary>
        public CloudEnablementPhaseData LoadCloudEnablementPhase () {
            // Pass-through to CloudEnableJsonManager; what comes back when no file exists is
            // decided there.
            return cloudEnableJsonManager.LoadCloudEnablementPhase();
        }

        /// <summary>
        /// クラウドデータ管理 本登録画面でクラウドデータ管理有効化フェーズを削除する
        /// </summary>
        public void DeleteCloudEnablementPhaseFile () {
            // Performs the same deletion that UpdateToCompletedPhase ends with, without any of its
            // folder or guest clean-up.
            cloudEnableJsonManager.DeleteCloudEnablementPhaseFile();
        }

        // クラウドデータ利活用用のユーザーNoを反映
        public void UpdateUserSeq(UserInformation userInformation)
        {
            // 全ローカルキャッシュを更新
            
            // マスタ
            List<Measurer> measurers = mMeasurerController.GetMeasurerAll();
            // Measurement points are read explicitly for GUEST_USER and measurement data with both
            // filters null. Tags come through GetTagAllList, which filters by the login user but
            // includes rows flagged deleted, so deleted tags are moved as well.
            List<MeasurementPoint> points = mPointController.GetMeasurementPointListAll(Common.GUEST_USER);

            // 一次データ
            List<MeasurementData> datas = mDataController.GetMeasurementData(null, null);
            
            // その他情報
            List<TestCourse> courses = mTestCourseController.GetTestCourseListAll();
            List<Tag> tags = mTagController.GetTagAllList();

            // Each list is changed in memory and then saved in one call per controller, so if a
            // later save throws, the categories saved before it already carry the new number.
            measurers.ForEach((m) => m.UserSeq = userInformation.UserSeq);
            mMeasurerController.SaveMeasurer(measurers);

            points.ForEach((m) => m.UserSeq = userInformation.UserSeq);
            mPointController.SaveMeasurementPoint(points);

            datas.ForEach((m) => m.UserSeq = userInformation.UserSeq);
            mDataController.SaveMeasurementData(datas);

            // Test courses hold their owner in UserSeqNo rather than UserSeq.
            courses.ForEach((m) =>
            {
                m.UserSeqNo = userInformation.UserSeq;
                // The plans save their points again, so those carry the new user too.
                m.MeasurementPointList.ForEach((p) => p.Point.UserSeq = userInformation.UserSeq);
            });
            // updateTestCourseList receives every course loaded above, together with the point
            // lists rewritten in the loop.
            mTestCourseController.updateTestCourseList(courses);

            tags.ForEach((m) => m.UserSeq = userInformation.UserSeq);
            mTagController.SaveTagList(tags);

            // 更新済みのユーザー情報を新規ユーザーで登録し直し（更新）
            mUserInformationController.UpdateCloudEnabledUserLocalDBInformation(userInformation);

            // 最終更新日（DB）を新ユーザで登録する

            // ドロップ処理API同期完了時に不備が起きないように、
            // この時点の日時をゲストユーザ分の最終更新も含め保持しておく。
            // それ以降の最終更新は、通常の最終更新と同様になる。
            var recentlyFirstSyncTime = UtilDate.GetGregorianUtcNowString();

            // One timestamp string is reused for all seven tables (user, measurer, measurement
            // data, measurement point, test course, notice, tag). Each call passes the new UserSeq
            // in both of its first two arguments and an empty string as the last.
            mLastUpdateDBManager.SaveLastUpdate(
                userInformation.UserSeq,
                userInformation.UserSeq, 
                mLastUpdateDBManager.SERVER_TABLE_USER, 
                recentlyFirstSyncTime, 
                "");

            mLastUpdateDBManager.SaveLastUpdate(
                userInformation.UserSeq,
                userInformation.UserSeq,
                mLastUpdateDBManager.SERVER_TABLE_MEASURER, 
                recentlyFirstSyncTime, 
                "");

            // 一次データ最終更新情報を新規ユーザで登録し直す
            mLastUpdateDBManager.SaveLastUpdate(
                userInformation.UserSeq,
                userInformation.UserSeq, 
                mLastUpdateDBManager.SERVER_TABLE_MEASUREMENT_DATA, 
                recentlyFirstSyncTime, 
                "");

            // 測定ポイント最終更新情報を新規ユーザで登録し直す
            mLastUpdateDBManager.SaveLastUpdate(
                userInformation.UserSeq,
                userInformation.UserSeq, 
                mLastUpdateDBManager.SERVER_TABLE_MEASUREMENT_POINT, 
                recentlyFirstSyncTime, 
                "");

            // テストコース最終更新情報を新規ユーザで登録し直す
            mLastUpdateDBManager.SaveLastUpdate(
                userInformation.UserSeq,
                userInformation.UserSeq, 
                mLastUpdateDBManager.SERVER_TABLE_TEST_COURSE,
                recentlyFirstSyncTime, 
                "");

            // お知らせ最終更新情報を新規ユーザで登録し直す
            mLastUpdateDBManager.SaveLastUpdate(
                userInformation.UserSeq,
                userInformation.UserSeq,
                mLastUpdateDBManager.SERVER_TABLE_NOTICE, 
                recentlyFirstSyncTime, 
                "");

            // タグ最終更新情報を新規ユーザで登録し直す
            mLastUpdateDBManager.SaveLastUpdate(
                userInformation.UserSeq,
                userInformation.UserSeq,
                mLastUpdateDBManager.SERVER_TABLE_TAG,
                recentlyFirstSyncTime, 
                "");
        }

        // クラウド利活用のスタートから、本登録（ユーザ情報更新）までの処理流れを
        // UI側("ユーザー情報編集"を表示する部分)でやってしまっているので、
        // そこを共通化しておく
        // [context]
        // クラウド利活用シーケンスのデータ登録（本登録）で
        // UI側作りこんでたやつを真似た内容。
        public void ExecuteRegisterUser(UserInformation userInfo, ProcessingWindow processingWindow, System.Action<UserInformation> onSuccess, System.Action<string> onFalse)
        {
            // The handler variable is declared null first so the lambda can refer to itself and
            // unsubscribe; it detaches before doing anything else, so it handles only the first
            // completion raised after this call.
            System.Action<bool, string, UserInformation> handler = null;
            handler = (bool result, string errorMessage, UserInformation userInformation) =>
            {
                mUserInformationController.OnRegisterUserFinished -= handler; // ハンドラの解除

                if (processingWindow != null)
                {
                    // The processing window is optional; when given, it is closed before either
                    // callback runs, whatever the result.
                    processingWindow.CloseWindow();
                }
                
                if(result)
                {
                    // Both callbacks are optional; a null one is skipped through the
                    // null-conditional invoke.
                    onSuccess?.Invoke(userInformation);
                }
                else
                {
                    onFalse?.Invoke(errorMessage);
                }
            };

            // Subscribing before RegisterUserEnableCloud is required so that a completion raised
            // during or right after the call is not missed; the call is given userInfo.Clone(),
            // not the caller's instance.
            mUserInformationController.OnRegisterUserFinished += handler;
            mUserInformationController.RegisterUserEnableCloud(userInfo.Clone());
        }

        // クラウド利活用のスタートから、本登録（ドロップ処理含む）までの処理流れを
        // UI側(＝ユーザー情報編集を表示する部分)でやってしまっているので、
        // そこを共通化しておく。
        // 前の過程で呼ばれる看做す必要があるので、あくまでサブモジュールとして扱おう。
        public void ExecuteUserInfoUpdate(UserInformation userInfo, ProcessingWindow processingWindow, System.Action onSuccess, System.Action<string> onFalse)
        {
            System.Action<bool, string> updateHandler = null;
            updateHandler = (bool updateResult, string updateErrorMessage) =>
            {
                // Same self-removing pattern as ExecuteRegisterUser, attached to
                // OnResponseReceived; this event carries no user object, so onSuccess receives
                // nothing.
                mUserInformationController.OnResponseReceived -= updateHandler; // ハンドラの解除

                if (processingWindow != null)
                {
                    processingWindow.CloseWindow();
                }
                
                if(updateResult)
                {
                    onSuccess?.Invoke();
                }
                else
                {
                    onFalse?.Invoke(updateErrorMessage);
                }
            };

            // 登録失敗したらリトライあるのでいちいちリスナ登録したりやめたりしてる。
            // 変ではあるが、そういう仕様だからそうしてるだけ。
            // ダイアログの"再試行"オプション指定でリトライしなかった場合、
            // このハンドラが解除されないまま残ったを（完了しないまま抜ける挙動があるため）
            // リスナーを外したりはそのへんに合わせてあったりする。
            mUserInformationController.OnResponseReceived += updateHandler;
            // Unlike ExecuteRegisterUser, this passes the caller's own userInfo instance to
            // UpdateUserInformationCloudEnable.
            mUserInformationController.UpdateUserInformationCloudEnable(userInfo);
        }
    }
}
