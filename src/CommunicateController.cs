/*
 * Drives the command sequences between the app and a measuring device through CommunicateProtocol.
 * Each public request method sets a per-feature step counter, arms the shared countdown
 * mSendTimeoutTimer and sends a command. Every frame the protocol delivers to OnDataReceive goes
 * through DoCommunicateSeq to each sequence whose step is non-zero, then to the notification
 * handler. Step handlers parse the frame kept in mReceivePacket, send the next command or finish,
 * and report through communicateControllerDelegate. A countdown reaching zero is fed back as
 * SEQRR_TIMEOUT. ConnectDeviceRequest must come first: its nine-step handshake reads versions,
 * identity and history, uploads them and sets the device clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LumitesterSC
{
    // 機器との通信シーケンス制御
    class CommunicateController : CommunicateProtocol.CommunicateProtocolDelegate
    {
        // 発行クラス
        CommunicateProtocol mCommunicateProtocol;
        // 自身のインスタンス
        static CommunicateController mCommunicateController;

        //  変数
        // 通信封筒受信データ
        byte[] mReceivePacket;

        // シーケンス制御
        int mTemperatureCompensationSeq;    // 温度補償シーケンス
        /// <summary>
        /// Last temperature-compensation state read from the device. Only a first byte of exactly 0
        /// or 1 changes it, and the value is reported in both the success and the failure callback.
        /// </summary>
        bool mIsTemperatureCompensation;

        /// <summary>
        /// Step 1 waits for the time-state indication and step 2 for the format indication. The
        /// value equal to SEQ_TIMEOUT_TIME marks a pending set request whose acknowledgement
        /// triggers a fresh read.
        /// </summary>
        int mDateDisplayFormatSeq;          // 時間・表示シーケンス
        /// <summary>
        /// Date display on/off as last read from the device; a first byte other than 0 or 1 leaves
        /// it unchanged.
        /// </summary>
        bool mIsDateDisplay;
        /// <summary>
        /// Raw first byte of the datetime display format indication, passed unchanged to the
        /// delegate.
        /// </summary>
        int mDisplayFormat;

        /// <summary>
        /// Step of the display/button read chain: 1 for eco mode, 2 for contrast, 3 for capacitance
        /// level. The SEQ_TIMEOUT_TIME value marks a pending set request, which is followed by a
        /// full re-read once acknowledged.
        /// </summary>
        int mDisplayButtonSeq;              // 表示・ボタンシーケンス
        bool mIsEcoMode;
        /// <summary>
        /// Raw first byte of the contrast indication, so always 0 to 255.
        /// </summary>
        int mContrastParameter;
        /// <summary>
        /// Raw first byte of the capacitance level indication, 0 to 255.
        /// </summary>
        int mCapacitanceSensitiveLevel;

        /// <summary>
        /// Set to SEQ_TIMEOUT_TIME while an erase request awaits acknowledgement; no other non-zero
        /// value is used.
        /// </summary>
        int mMeasurementDataEraseSeq;       //測定データ消去シーケンス

        /// <summary>
        /// 1 while a firmware start or control request awaits acknowledgement, 2 while a
        /// preparation check awaits its indication. The value also selects which failure callback
        /// an error raises.
        /// </summary>
        int mMcuFwUpdateSeq;                // ファーム更新シーケンス
        /// <summary>
        /// True when the preparation indication's first byte is non-zero; false when it is zero or
        /// the packet is empty.
        /// </summary>
        bool mIsFwUpdatePreparationOk;

        /// <summary>
        /// Guards ConnectDeviceRequest against a second connect while a handshake runs; cleared on
        /// finish, on failure and on every disconnect report.
        /// </summary>
        bool mIsConnecting;                 // 接続時のシーケンス制御
        /// <summary>
        /// Set only when handshake step 9 completes. OnDeviceConnectStateChanged uses it to tell a
        /// dropped, fully set-up link from a failed attempt.
        /// </summary>
        bool mConnecting;                   // 接続中（接続直使用不可の初期化期間を含む）
        /// <summary>
        /// Handshake step from 1 to 9, or 0 when idle. ReqPastDataCount polls it and waits while it
        /// is non-zero.
        /// </summary>
        int mConnectSeq;                    // 接続時のシーケンス制御
        /// <summary>
        /// 16-bit value read big-endian from bytes 0 and 1 of the version indication;
        /// DeviceInformationProcess formats it as high byte, then two nibbles.
        /// </summary>
        int mFwVersion;                     // 機器状態
        /// <summary>
        /// 16-bit value from bytes 2 and 3 of the version indication; 0xFFFF makes handshake step 3
        /// retry.
        /// </summary>
        int mBleVersion;
        /// <summary>
        /// Read big-endian from bytes 16 and 17 of the product parameter indication.
        /// </summary>
        int mParameterVersion;
        /// <summary>
        /// 1-based index of the history block requested next: it runs 1 to 15 for error history and
        /// 1 to 10 for self-test history.
        /// </summary>
        int mHistoryCounter;
        /// <summary>
        /// ASCII text of the first 14 bytes of the product parameter indication.
        /// </summary>
        string mSerialNo;
        /// <summary>
        /// Raw frames kept by reference from handshake steps 5 and 6, later uploaded as hex
        /// strings.
        /// </summary>
        byte[] mTotalInformation;
        byte[] mDeviceSettingBlock;
        /// <summary>
        /// Concatenation of all error history block replies, each stripped of its first byte.
        /// </summary>
        byte[] mErrHistoryBlock;
        /// <summary>
        /// Concatenation of all self-test history block replies, each stripped of its first byte.
        /// </summary>
        byte[] mSelfTestHistoryBlock;

        /// <summary>
        /// 1 for a self-test run (parameter response, then result response), 10 for a cleaning run,
        /// 0 when idle.
        /// </summary>
        int mSelfTestSeq;                   // セルフテストシーケンス
        /// <summary>
        /// True only when byte 6 of the result response is exactly zero.
        /// </summary>
        bool mIsSelfTestOk;                 // セルフテスト結果

        /// <summary>
        /// Cover and detection flags: the notification handlers set them false for a zero first
        /// byte and true for any other value.
        /// </summary>
        bool mIsCoverOpen;
        bool mIsDeviceDetect;
        /// <summary>
        /// Raw first byte of the last error notification, passed unchanged to the delegate.
        /// </summary>
        int mErrorInformation;              // エラー情報

        /// <summary>
        /// Big-endian 16-bit value from the self-test parameter response.
        /// </summary>
        int mSelfTestCountdown;             // セルフテスト終了までの時間（秒）
        /// <summary>
        /// Big-endian 16-bit value from the cleaning parameter response.
        /// </summary>
        int mClearningCountdown;            // セルフテスト清掃終了までの時間（秒）

        /// <summary>
        /// Repeating timer created in the constructor that calls OnSendTimeout; it keeps ticking
        /// for the controller's life, and only mSendTimeoutTimer decides whether a tick does
        /// anything.
        /// </summary>
        NSTimer mIntervalTimer;             // タイムアウト監視タイマ
        /// <summary>
        /// One countdown shared by all sequences: each request overwrites it, so only one deadline
        /// exists at a time. When it reaches zero every active sequence receives SEQRR_TIMEOUT.
        /// </summary>
        int mSendTimeoutTimer;              // タイムアウト監視 ( -1:未使用 )
        /// <summary>
        /// Armed only at handshake step 1 and not rearmed by later steps, so the whole handshake
        /// from the manufacturer check to the clock set must finish within this many ticks.
        /// </summary>
        const int SEQ_CONNECT_TIMEOUT_TIME = 30;    // コネクトシーケンスタイムアウト時間
        const int SEQ_TIMEOUT_TIME = 10;    // 各Seqのタイムアウト時間
        /// <summary>
        /// Longer deadline used only by ReqMeasurementDataErase.
        /// </summary>
        const int SEQ_MEASUREMENT_DELETE_TIMEOUT_TIME = 60; // 測定データ消去タイムアウト時間

        /// <summary>
        /// Separate repeating timer that re-sends the version request during handshake step 3.
        /// </summary>
        NSTimer mResendTimer;               // 再送タイマ
        /// <summary>
        /// Counts down from RESEND_TIMEOUT_TIME; the request is re-sent when it reaches zero, and
        /// the next tick drops it to TIMER_STOP, so each start yields one resend.
        /// </summary>
        int mResendTimeoutTimer;            // 再送タイムアウト監視
        const int RESEND_TIMEOUT_TIME = 1;  // 再送有効期間

        // 定数
        const int TIMER_STOP = -1;

        /// <summary>
        /// Negative pseudo-commands that enter DoCommunicateSeq in place of a device command: NACK
        /// comes from the protocol, TIMEOUT from OnSendTimeout. NACK shares the value -1 with
        /// TIMER_STOP, so checks against either match the same number.
        /// </summary>
        const int SEQRR_NACK = -1;          // アプリ内通知
        const int SEQRR_TIMEOUT = -2;       // アプリ内通知

        /// <summary>
        /// Raw command value sent at handshake step 8 with the 5-byte local time from
        /// LocalTimeTo5ByteCommandFormat.
        /// </summary>
        const int SET_LOCAL_TIME_REQUEST = 1040;    // 本体時刻設定要求

        // シーケンス制御
        int mMeasureActionSeq;              // 測定シーケンス
        /// <summary>
        /// Decoded big-endian from the first two bytes of the measure parameter response.
        /// </summary>
        int mMeasureCountdown;              // 測定終了までの時間（秒）
        /// <summary>
        /// Latest live measurement, replaced by a new instance on each full result response and
        /// left unchanged when the response is shorter than 38 bytes.
        /// </summary>
        MeasurementData mMeasurementData;   // 測定データ

        /// <summary>
        /// 1 waits for the stored-record count; 2 receives records until mPastDataCount reaches
        /// zero.
        /// </summary>
        int mDataSynchronizationSeq;        // データ同期シーケンス
        /// <summary>
        /// Number of stored records still to receive: set from the count indication and decremented
        /// once per record during synchronization.
        /// </summary>
        int mPastDataCount;                 // 取込可能数
        /// <summary>
        /// Most recent stored record; a new instance per full response, handed to the delegate at
        /// once.
        /// </summary>
        MeasurementData mPastData;          // 取込データ

        /// <summary>
        /// 1 while measurement points are being written, 2 while test courses are written; each
        /// device acknowledgement advances the upload by one record.
        /// </summary>
        int mTestCourseSeq;                 // テスト種シーケンス
        /// <summary>
        /// Lists captured by ReqTestCourseSet and read by index on later acknowledgements;
        /// SetMeasurementPointDataNo writes number lists into the course objects themselves.
        /// </summary>
        List<MeasurementPoint> mSendMeasurementPointList;  // 転送予定の測定点リスト
        List<TestCourse> mSendTestCourseList;    // 転送予定のテスト種リスト
        /// <summary>
        /// 0-based index of the point or course sent last; the record number written to the device
        /// is this index plus one.
        /// </summary>
        int mMeasurementPointSendCount;
        int mTestCourseSendCount;

        /// <summary>
        /// 1 while a count request from ReqPastDataCount awaits its indication.
        /// </summary>
        int mPastDataCountSeq;              // 取込可能数要求シーケンス
       

        // APIマネージャー
        ApiManager mApiManager;

        /// <summary>
        /// True from the start of the device info upload until OnExecDeviceFinished fires; exposed
        /// through IsSendingDeviceInfo.
        /// </summary>
        bool mIsSendingDeviceData;

        // 上位層インターフェース
        public CommunicateControllerDeligate communicateControllerDelegate;

        // リザルト
        const int RESULT_SUCCESS = 0;       // 成功
        /// <summary>
        /// Result codes passed as the first argument of the result-style delegate callbacks.
        /// </summary>
        const int RESULT_FAILED = 1;        // 失敗

        /// <summary>
        /// Set by ReqMeasureStart and used once when the result arrives: if true, the new result
        /// goes to SetRemeasure and the flag is cleared.
        /// </summary>
        bool mIsReMeasure;
        
        string DEFAULT_MEASURE_DATETIME = "2000-01-01 00:00:00";

        /// <summary>
        /// 自身のインスタンスを返す。
        /// </summary>
        public static CommunicateController SharedManager()
        {
            // Created lazily on the first call; later calls return the same instance, and its
            // constructor registers it with the protocol singleton.
            if ( mCommunicateController == null ) {
                mCommunicateController = new CommunicateController();
            }
            return mCommunicateController;
        }

        public static bool IsCheckManager()
        {
            // Reports whether SharedManager has already created the instance, without creating it.
            var result = false;
            if (mCommunicateController != null)
            {
                result = true;
            }
            return result;
        }
        // construct
        public CommunicateController()
        {
            //  シリアル通信
            mCommunicateProtocol = CommunicateProtocol.SharedManager();
            // From here on the protocol delivers connection changes and received frames to this
            // object.
            mCommunicateProtocol.communicateProtocolDelegate = this;

            mApiManager = ApiManager.SharedManager();

            mSendTimeoutTimer = TIMER_STOP;


            // Starts the repeating tick for the controller's lifetime; mSendTimeoutTimer was set
            // to TIMER_STOP just above, so nothing times out until a request arms it.
            StartTimeoutTimer();
        }

        /// <summary>
        /// 機器との接続を行う。
        /// </summary>
        public bool ConnectDeviceRequest(string deviceName)
        {
            // A second call during a handshake returns false and leaves the running handshake
            // untouched.
            if (mIsConnecting == true)
            {
                return false;
            }

            mIsConnecting = true;

            // 接続シーケンスを開始する
            mConnectSeq = 1;

            // mConnectSeq is set before this call so that when the protocol reports the link,
            // DoConnectSeq finds step 1 and starts the manufacturer check; if the call itself
            // fails, both flags are rolled back.
            if (!mCommunicateProtocol.ConnectDeviceRequest(deviceName)) {
                mIsConnecting = false;
                mConnectSeq = 0;
                return false;
            }
            return true;
        }
        /// <summary>
        /// True only after the handshake reached step 9 and until a disconnect is reported, unlike
        /// IsDeviceConnected, which asks the protocol about the link itself.
        /// </summary>
        public bool IsDeviceConnecting()
        {
            return mConnecting;
        }
        /// <summary>
        /// 機器との切断を行う。
        /// </summary>
        public void DisconnectDeviceRequest()
        {
            mCommunicateProtocol.DisconnectDeviceRequest();
        }

        /// <summary>
        /// 機器が接続済みか確認する。
        /// </summary>
        public bool IsDeviceConnected()
        {
            return mCommunicateProtocol.IsConnected();
        }

        public void CloseSerialPort()
        {
            mCommunicateProtocol.CloseSerialPort();
        }
        public void DisposeSerialPort()
        {
            mCommunicateProtocol.DisposeSerialPort();
        }

        /// <summary>
        /// 時間・日付表示形式取得を行う。
        /// </summary>
        public void GetDateTimeFormat()
        {
            // Step 1 of a two-request read: the time-state indication moves to step 2, which
            // requests the display format and then finishes.
            mDateDisplayFormatSeq = 1;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            mCommunicateProtocol.SendData(CommunicateCommand.GetMeasurementTimeStateRequest, null);
        }
        /// <summary>
        /// 時間・日付表示設定を行う。
        /// </summary>
        public void SetDateDisplay(bool isSetting)
        {
            // The step is set to the SEQ_TIMEOUT_TIME value as a marker: when the device
            // acknowledges with NoProcess, DoDateDisplayFormatSeq calls GetDateTimeFormat, so the
            // delegate receives values read back after the write.
            mDateDisplayFormatSeq = SEQ_TIMEOUT_TIME;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            // BitConverter.GetBytes(bool) yields one byte, 1 for true and 0 for false.
            var data = BitConverter.GetBytes(isSetting);
            mCommunicateProtocol.SendData(CommunicateCommand.SetMeasurementTimeStateRequest, data);
        }
        /// <summary>
        /// 日時表示形式を行う。
        /// </summary>
        public void SetDisPlayFormat(Byte isSetting)
        {
            // Shares the set marker with SetDateDisplay, so this acknowledgement also triggers a
            // full read-back.
            mDateDisplayFormatSeq = SEQ_TIMEOUT_TIME;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            var data = new Byte[1];
            data[0] = isSetting;
            mCommunicateProtocol.SendData(CommunicateCommand.SetDatetimeDisplayDormatRequest, data);

        }
        /// <summary>
        /// 温度補償取得を行う。
        /// </summary>
        public void GetTemperatureCompensation()
        {
            // A single request; the indication finishes the sequence.
            mTemperatureCompensationSeq = 1;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            mCommunicateProtocol.SendData(CommunicateCommand.GetTemperatureCompensationRequest, null);
        }
        /// <summary>
        /// 温度補償を行う。
        /// </summary>
        public void SetTemperatureCompesation(bool isSetting)
        {
            // The acknowledgement of this write triggers GetTemperatureCompensation, whose
            // indication carries the value passed to the delegate.
            mTemperatureCompensationSeq = SEQ_TIMEOUT_TIME;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            var data = BitConverter.GetBytes(isSetting);
            mCommunicateProtocol.SendData(CommunicateCommand.SetTemperatureCompensationRequest, data);
        }
        /// <summary>
        /// 表示・ボタンの取得を行う。
        /// </summary>
        public void GetDisplayButton()
        {
            // Starts a three-request chain: eco mode, then contrast, then capacitance level; the
            // delegate is called once after the third reply.
            mDisplayButtonSeq = 1;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            mCommunicateProtocol.SendData(CommunicateCommand.GetEcoModeRequest, null);
        }
        /// <summary>
        /// エコ設定を行う。
        /// </summary>
        public void SetEcoMode(bool isSetting)
        {
            // All three display/button set methods use the same marker, and each acknowledgement
            // re-runs the full three-step read.
            mDisplayButtonSeq = SEQ_TIMEOUT_TIME;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            var data = BitConverter.GetBytes(isSetting);
            mCommunicateProtocol.SendData(CommunicateCommand.SetEcoModeRequest, data);
        }
        /// <summary>
        /// コントラスト設定を行う。
        /// </summary>
        public void SetContrastParameter(Byte setting)
        {
            mDisplayButtonSeq = SEQ_TIMEOUT_TIME;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            // The byte is widened to short, so two bytes in the platform's byte order are sent;
            // for example 5 becomes 05 00 on a little-endian machine.
            var data = BitConverter.GetBytes((short)setting);
            mCommunicateProtocol.SendData(CommunicateCommand.SetContrastParameterRequest, data);
        }
        /// <summary>
        /// 静電容量センサー感度切替を行う。
        /// </summary>
        public void SetCapacitanceSensitiveLevel(Byte setting)
        {
            mDisplayButtonSeq = SEQ_TIMEOUT_TIME;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            var data = BitConverter.GetBytes((short)setting);
            mCommunicateProtocol.SendData(CommunicateCommand.SetCapacitanceSensitiveLevelRequest, data);
        }
        /// <summary>
        /// 測定データ消去を行う。
        /// </summary>
        public void ReqMeasurementDataErase()
        {
            // Uses the 60-tick deadline instead of the usual 10; success is reported when the
            // device acknowledges with NoProcess.
            mMeasurementDataEraseSeq = SEQ_TIMEOUT_TIME;
            mSendTimeoutTimer = SEQ_MEASUREMENT_DELETE_TIMEOUT_TIME;
            mCommunicateProtocol.SendData(CommunicateCommand.SetFactoryDefaultRequest, null);
        }

        /// <summary>
        /// ファーム更新開始要求を行う。
        /// </summary>
        public void ReqMcuFwUpdateReq(Byte[] data)
        {
            // Start and control requests share step 1, which completes on acknowledgement and
            // reports through OnMcuFwUpdateInProgress.
            mMcuFwUpdateSeq = 1;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            mCommunicateProtocol.SendData(CommunicateCommand.SetFirmUpdataliyStartRequest, data);
        }
        /// <summary>
        /// ファーム更新処理技術指示を行う。
        /// </summary>
        public void ReqMcuFwUpdateControlReq(Byte[] data)
        {
            mMcuFwUpdateSeq = 1;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            mCommunicateProtocol.SendData(CommunicateCommand.SetFirmUpdateControlRequest, data);
        }
        /// <summary>
        /// ファーム更新準備確認要求を行う。
        /// </summary>
        public void ReqMcuFwUpdatePreparationCheckReq()
        {
            // Step 2 waits for the preparation indication; an error in this step is reported
            // through OnMcuFwUpdatePreparationResult instead.
            mMcuFwUpdateSeq = 2;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            mCommunicateProtocol.SendData(CommunicateCommand.UpdatePreparationCheckPresence, null);
        }

        /// <summary>
        /// セルフテストを開始する。
        /// </summary>
        public void ReqSelfTest()
        {
            // Step 1 stays active after the parameter response, so the later result response is
            // handled in the same step.
            mSelfTestSeq = 1;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            mCommunicateProtocol.SendData(CommunicateCommand.SetSelfTestStartRequest, null);
        }
        public void ReqSelfTestClearning()
        {
            // 10 equals SEQ_TIMEOUT_TIME, the case DoSelfTestSeq uses for the cleaning response.
            mSelfTestSeq = 10;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            mCommunicateProtocol.SendData(CommunicateCommand.SetSelfTestCleaningStartRequest, null);
        }
        /// <summary>
        /// テスト種転送要求を開始する。
        /// </summary>
        public void ReqTestCourseSet(List<MeasurementPoint> points,List<TestCourse> courses)
        {
            // isEnd tells the device the record being sent is the last measurement point.
            bool isEnd = false;
            mTestCourseSeq = 1;
            mMeasurementPointSendCount = 0;
            mTestCourseSendCount = 0;
            mSendTestCourseList = courses;
            mSendMeasurementPointList = points;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            
            // Course number lists are rebuilt before anything is sent, because they hold 1-based
            // positions of points in the list just stored.
            SetMeasurementPointDataNo();

            // Indexing element 0 below needs at least one point; with exactly one, the first
            // record is also the last.
            if(points.Count()==1)
            {
                isEnd = true;
            }

            // Later points and all courses are sent one per acknowledgement from DoTestCourseSeq.
            // With 2 points and 1 course: point 1 (not last), point 2 (last), course 1 (last),
            // then the final acknowledgement reports success.
            SendMeasurementPointBWriteRequest(mMeasurementPointSendCount + 1, mSendMeasurementPointList[mMeasurementPointSendCount], isEnd);
        }

        public async void ReqPastDataCount()
        {
            // While a handshake runs, the request is retried after 1000 ms, repeating until
            // mConnectSeq returns to 0; being async void, the caller is not made to wait.
            if (mConnectSeq > 0)
            {
                // 接続中なら1秒待ってリトライ
                Common.Log("接続Seq Wait・・");
                await Task.Delay(1000);
                ReqPastDataCount();
            }
            else
            {
                // Sends the same count request as data synchronization but only reports the count,
                // without fetching records.
                mPastDataCountSeq = 1;
                mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
                mCommunicateProtocol.SendData(CommunicateCommand.GetPastMeasureResultNumberRequest, null);
            }
        }
        

        /// <summary>
        /// 初めてSerialPortOpen.
        /// メーカーIDチェックシーケンスの開始
        /// </summary>
        public void OnDeviceConnectStateChanged(bool isConnected)
        {
            // A new link continues the handshake at whatever step mConnectSeq holds;
            // ConnectDeviceRequest left it at 1, and step 1 ignores the command value passed here.
            if (isConnected)
            {
                DoConnectSeq(1);
                return;
            }

            // Only the drop of a link that completed the handshake is reported; a drop during the
            // handshake just clears mIsConnecting below.
            if (mConnecting && IsDeviceConnecting())
            {
                mConnecting = false;

                if (communicateControllerDelegate != null)
                {
                    
                    // After the current delegate is told, the MainPage singleton replaces it as
                    // receiver of all later callbacks and its USB connect timer is started.
                    communicateControllerDelegate.OnDisconnected();
                    
                    // 上位への通知機能を持つMainPageを登録する
                    var temp = MainPage.SharedManager();
                    temp.StartUsbConnectTimer();
                    communicateControllerDelegate = temp;
                    
                }
                else
                {
                    // With no delegate set, an error message is shown instead and MainPage is
                    // installed the same way.
                    Common.ShowError(Common.GetResource("WD_COMM_STATE_05", null), null);
                    var temp = MainPage.SharedManager();
                    temp.StartUsbConnectTimer();
                    temp.DisplayDeviceImage();
                    communicateControllerDelegate = temp;
                }

            }
            // Runs on every disconnect report, so a new ConnectDeviceRequest is accepted
            // afterwards.
            mIsConnecting = false;
        }
        public void onConnectFailed()
        {
            // Resets all connection state so a new connect can start; the versions reported are
            // whatever the last handshake stored, possibly zero.
            mConnecting = false;
            mIsConnecting = false;
            mConnectSeq = 0;
            if (communicateControllerDelegate != null)
            {
                communicateControllerDelegate.OnConnectSeqFinished(RESULT_FAILED,
                                                            mFwVersion,
                                                            mBleVersion,
                                                            mParameterVersion);
            }
        }

        /// <summary>
        /// 測定を開始する。
        /// </summary>
        // 発消し、上書き測定判定
        public void ReqMeasureStart(bool isReMeasure)
        {
            // Arms the timeout only until the acknowledgement; step 1 stops the timer then, so the
            // measurement itself has no deadline.
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            mMeasureActionSeq = 1;
            mIsReMeasure = isReMeasure;
            mCommunicateProtocol.SendData(CommunicateCommand.SetMeasureStartRequest, null);
        }
        /// <summary>
        /// データ同期を開始する。
        /// </summary>
        public void ReqDataSynchronization()
        {
            // Step 1 asks for the number of stored records; if any exist, step 2 requests them.
            mDataSynchronizationSeq = 1;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
            mCommunicateProtocol.SendData(CommunicateCommand.GetPastMeasureResultNumberRequest, null);
        }
        public void ReqDataSynchronizationFinish()
        {
            // Ends the synchronization without sending anything; the timer is rearmed here, so its
            // expiry reaches only sequences still active.
            mDataSynchronizationSeq = 0;
            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
        }
        /// <summary>
        /// 受信データ処理を行う。
        /// </summary>
        public void OnDataReceive(int command, byte[] data)
        {
            // A NACK carries no new data, so mReceivePacket keeps the previous frame; TIMER_STOP
            // has the same value, so the command passed on is still -1.
            if (command == SEQRR_NACK)
            {
                command = TIMER_STOP;
            }
            else
            {
                // Every Receive helper reads this shared buffer, so it must be stored before
                // dispatching.
                mReceivePacket = data;
            }

            DoCommunicateSeq(command);
        }

        public string SerialNo()
        {
            return mSerialNo;
        }

        public int ParameterVersion()
        {
            return mParameterVersion;
        }
        public int GetMcuFwVersion()
        {
            return mFwVersion;
        }

        public int GetBleFwVersion()
        {
            return mBleVersion;
        }

        //接続シーケンスにに入っている場合は、接続シーケンスにレシーブコマンドと自身のインターフェースを渡す。
        private void DoCommunicateSeq(int receiveCommand)
        {
            // Every active sequence sees every command, timeout and NACK; several can be active at
            // once, each ignores commands it is not waiting for, and one timeout fails all of them
            // together.
            if (mConnectSeq != 0) { DoConnectSeq(receiveCommand); }
            if (mTemperatureCompensationSeq != 0) { DoTemperatureCompensationSeq(receiveCommand); }
            if (mDateDisplayFormatSeq != 0) { DoDateDisplayFormatSeq(receiveCommand); }
            if (mDisplayButtonSeq != 0) { DoDisplayButtonSeq(receiveCommand); }
            if (mMeasurementDataEraseSeq != 0) { DoMeasurementDataEraceSeq(receiveCommand); }
            if (mMcuFwUpdateSeq != 0) { DoMcuFwUpdateSeq(receiveCommand); }
            if (mDataSynchronizationSeq != 0) { DoDataSynchronizationSeq(receiveCommand); }
            if (mSelfTestSeq != 0) { DoSelfTestSeq(receiveCommand); }
            if (mMeasureActionSeq != 0) { DoMeasuremActionSeq(receiveCommand); }
            if (mTestCourseSeq != 0) { DoTestCourseSeq(receiveCommand); }
            if (mPastDataCountSeq != 0) { DoPastDataCountSeq(receiveCommand); }

            // Unsolicited device notifications are checked last on every call, whichever sequences
            // are active.
            DoNotificationCommand(receiveCommand);
        }

        /// <summary>
        /// コネクトシーケンス用データ受信
        /// </summary>
        private void DoConnectSeq(int command)
        {
            // NACK, timeout and signature error end the handshake with a failure callback, except
            // a signature error in step 3, which schedules a resend of the version request
            // instead.
            if (command == SEQRR_NACK || command == SEQRR_TIMEOUT || command == CommunicateCommand.SigNatureError)
            {
                if (command == CommunicateCommand.SigNatureError && mConnectSeq == 3)
                {
                    StartResendTimeoutTimer();
                    return;
                }
                else
                {
                    if (communicateControllerDelegate != null)
                    {
                        communicateControllerDelegate.OnConnectSeqFinished(RESULT_FAILED,
                                                                    mFwVersion,
                                                                    mBleVersion,
                                                                    mParameterVersion);
                    }

                    mIsConnecting = false;
                    mConnectSeq = 0;
                    mSendTimeoutTimer = TIMER_STOP;

                    return;
                }
            }

            // SEQで分岐
            switch (mConnectSeq)
            {
                case 0:
                    break;
                case 1://メーカーIDチェック待機シーケンスのReqに対して、指示ACKにより進む
                    // This 30-tick deadline covers all remaining steps, because later steps do not
                    // rearm it.
                    mSendTimeoutTimer = SEQ_CONNECT_TIMEOUT_TIME;
                    mConnectSeq++;
                    // A single zero byte.
                    byte[] manufacturerParam = BitConverter.GetBytes(false);
                    mCommunicateProtocol.SendData(CommunicateCommand.ConfirmManufacturerIDRequest, manufacturerParam);
                    break;
                case 2:
                    // NoProcess is the device's plain acknowledgement; it advances this step and
                    // step 9.
                    if (command == CommunicateCommand.NoProcess)
                    {
                        // メーカーIDチェック成功
                        System.Threading.Thread.Sleep(500);      // 封筒バグ対策
                        // The 500 ms pause above blocks the thread that delivered the frame before
                        // the version request goes out.
                        mConnectSeq++;
                        mCommunicateProtocol.SendData(CommunicateCommand.GetSoftwareVersionRequest, null);
                    }
                    break;
                case 3:
                    if (command == CommunicateCommand.GetSoftwareVersionIndication)
                    {
                        // A short packet or a BLE version of 0xFFFF keeps the handshake in step 3
                        // and starts the resend timer; a good reply stops that timer and moves on.
                        if (ReceiveFwVersionIndication()) {
                            StopResendTimeoutTimer();
                            mConnectSeq++;
                            mCommunicateProtocol.SendData(CommunicateCommand.GetProdParamRequest, null);
                        }
                        else
                        {
                            StartResendTimeoutTimer();
                        }
                    }
                    break;
                case 4:
                    if (command == CommunicateCommand.ProdParamResultIndication)
                    {
                        mConnectSeq++;
                        // The step is advanced before parsing; a packet shorter than 18 bytes
                        // leaves serial number and parameter version unchanged but still moves on.
                        ReceiveProductParameterResultIndication();
                        mCommunicateProtocol.SendData(CommunicateCommand.GetDeviceTotalInformationRequest, null);
                    }
                    break;
                case 5:
                    if (command == CommunicateCommand.GetDeviceTotalInformationIndication)
                    {
                        mConnectSeq++;
                        // Raw frames are kept by reference for the later upload.
                        mTotalInformation = mReceivePacket;
                        mCommunicateProtocol.SendData(CommunicateCommand.GetDeviceSettingBlockRequest, null);
                    }
                    break;
                case 6:
                    if (command == CommunicateCommand.GetDeviceSettingBlockIndication)
                    {
                        mConnectSeq++;
                        mDeviceSettingBlock = mReceivePacket;
                        // History blocks are requested by 1-based index, sent as a 4-byte int in
                        // the platform's byte order.
                        mHistoryCounter = 1;
                        var param = BitConverter.GetBytes(mHistoryCounter);
                        mCommunicateProtocol.SendData(CommunicateCommand.GetErrHistoryBlockRequest, param);
                    }
                    break;
                case 7:
                    if (command == CommunicateCommand.GetErrHistoryBlockIndication)
                    {
                        // The first byte of each block reply is dropped: a 4-byte reply adds 3
                        // bytes, so 15 such replies build a 45-byte error history. An empty or
                        // missing packet adds nothing.
                        var blockLength = HasReceiveLength(1) ? mReceivePacket.Length - 1 : 0;
                        byte[] history3byteBlockArray = new byte[blockLength];
                        if (blockLength > 0)
                        {
                            Array.Copy(mReceivePacket, 1, history3byteBlockArray, 0, blockLength);
                        }
                        // Block 1 replaces any history from an earlier connection; later blocks
                        // are appended after resizing.
                        if (mHistoryCounter == 1)
                        {
                            mErrHistoryBlock = history3byteBlockArray;
                        }
                        else
                        {
                            int s = mErrHistoryBlock.Length;
                            Array.Resize(ref mErrHistoryBlock, mErrHistoryBlock.Length + history3byteBlockArray.Length);
                            Array.Copy(history3byteBlockArray, 0, mErrHistoryBlock, s, history3byteBlockArray.Length);
                        }
                        mHistoryCounter++;
                        // After block 15 the counter restarts at 1 for the self-test history.
                        if (mHistoryCounter > 15)
                        {
                            mHistoryCounter = 1;
                            mConnectSeq++;
                            byte[] param = BitConverter.GetBytes(mHistoryCounter);
                            mCommunicateProtocol.SendData(CommunicateCommand.GetSelfTestHistoryBlockRequest, param);
                        }
                        else
                        {
                            var param = BitConverter.GetBytes(mHistoryCounter);
                            mCommunicateProtocol.SendData(CommunicateCommand.GetErrHistoryBlockRequest, param);
                        }
                    }
                    break;
                case 8:
                    if (command == CommunicateCommand.GetSelfTestHistoryBlockIndication)
                    {
                        var blockLength = HasReceiveLength(1) ? mReceivePacket.Length - 1 : 0;
                        byte[] history3byteBlockArray = new byte[blockLength];
                        if (blockLength > 0)
                        {
                            Array.Copy(mReceivePacket, 1, history3byteBlockArray, 0, blockLength);
                        }
                        if (mHistoryCounter == 1)
                        {
                            mSelfTestHistoryBlock = history3byteBlockArray;
                        }
                        else
                        {
                            int s = mSelfTestHistoryBlock.Length;
                            Array.Resize(ref mSelfTestHistoryBlock, mSelfTestHistoryBlock.Length + history3byteBlockArray.Length);
                            Array.Copy(history3byteBlockArray, 0, mSelfTestHistoryBlock, s, history3byteBlockArray.Length);
                        }
                        mHistoryCounter++;
                        // After the tenth self-test block the collected data is uploaded and the
                        // device clock set; step 9 waits for that acknowledgement.
                        if (mHistoryCounter > 10)
                        {
                            // セルフテスト履歴取得終了
                            DeviceInformationProcess();
                            mConnectSeq++;
                            mCommunicateProtocol.SendData(SET_LOCAL_TIME_REQUEST, LocalTimeTo5ByteCommandFormat());
                        }
                        else
                        {
                            var param = BitConverter.GetBytes(mHistoryCounter);
                            mCommunicateProtocol.SendData(CommunicateCommand.GetSelfTestHistoryBlockRequest, param);
                        }
                    }
                    break;
                case 9:
                    if (command == CommunicateCommand.NoProcess)
                    {
                        // Only here does the handshake count as successful: the timeout stops and
                        // mConnecting becomes true.
                        mIsConnecting = false;
                        mConnectSeq = 0;
                        mSendTimeoutTimer = TIMER_STOP;
                        mConnecting = true;

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnConnectSeqFinished(RESULT_SUCCESS,
                                                                        mFwVersion,
                                                                        mBleVersion,
                                                                        mParameterVersion);
                        }
                    }
                    break;

            }
        }

        // 送信情報処理
        public void DeviceInformationProcess()
        {
            // Nothing is uploaded for a guest login, and mIsSendingDeviceData stays unchanged.
            if (AppPreferences.IsGuestUser())
            {
                //ゲストログイン
                return;
            }

            var param = new List<string>();

            // Each version splits into the high byte and two nibbles: 0x0213 becomes 2, 1 and 3,
            // giving "2.1.3".
            var fwValue_big = mFwVersion >> 8;
            var fwValue_mid = (mFwVersion & 0x0F0) >> 4;
            var fwValue_small = (mFwVersion & 0x0F);
            var fwVersion = fwValue_big.ToString() + "." + fwValue_mid.ToString() + "." + fwValue_small.ToString();

            var bleValue_big = mBleVersion >> 8;
            var bleValue_mid = (mBleVersion & 0x0F0) >> 4;
            var bleValue_small = (mBleVersion & 0x0F);
            var bleVersion = bleValue_big.ToString() + "." + bleValue_mid.ToString() + "." + bleValue_small.ToString();

            var paramValue_big = mParameterVersion >> 8;
            var paramValue_mid = (mParameterVersion & 0x0F0) >> 4;
            var paramValue_small = (mParameterVersion & 0x0F);
            var paramVersion = paramValue_big.ToString() + "." + paramValue_mid.ToString() + "." + paramValue_small.ToString();

            // Each byte becomes two uppercase hex digits, so 0A FF gives "0AFF"; a null block
            // gives an empty string.
            var strTotalInformation = ToHexString(mTotalInformation);

            var strDeviceSettingBlock = ToHexString(mDeviceSettingBlock);

            var strErrHistoryBlock = ToHexString(mErrHistoryBlock);

            var strSelfTestHistoryBlock = ToHexString(mSelfTestHistoryBlock);

            // The order of these eight strings is what ExecDeviceApi receives.
            param.Add(mSerialNo);
            param.Add(fwVersion);
            param.Add(bleVersion);
            param.Add(paramVersion);
            param.Add(strTotalInformation);
            param.Add(strDeviceSettingBlock);
            param.Add(strErrHistoryBlock);
            param.Add(strSelfTestHistoryBlock);

            UserInformationController controller = new UserInformationController();
            var userInfo = controller.GetLoginUserInformation();
            // No upload happens when no login user is found.
            if (userInfo != null)
            {
                // The handler removes itself on its first call, so each upload reacts to one
                // finish event only.
                Action<Boolean> handler = null;
                handler = (result) =>
                {
                    mApiManager.OnExecDeviceFinished -= handler;
                    mIsSendingDeviceData = false;
                    if (result)
                    {
                        Common.Log("本体情報送信：成功");
                    }
                    else
                    {
                        Common.Log("本体情報送信：失敗");
                    }
                };
                mApiManager.OnExecDeviceFinished += handler;
                // The flag is set before the call, so a finish reported during the call is not
                // overwritten afterwards.
                mIsSendingDeviceData = true;
                mApiManager.ExecDeviceApi(userInfo, param);
            }
        }
        public bool IsSendingDeviceInfo()
        {
            return mIsSendingDeviceData;
        }

        /// <summary>
        /// 温度補償設定シーケンス
        /// </summary>
        private void DoTemperatureCompensationSeq(int command)
        {
            // Any error ends this sequence and reports the last known state with RESULT_FAILED.
            if (command == SEQRR_NACK || command == SEQRR_TIMEOUT || command == CommunicateCommand.SigNatureError)
            {
                mTemperatureCompensationSeq = 0;
                mSendTimeoutTimer = TIMER_STOP;

                if (communicateControllerDelegate != null)
                {
                    communicateControllerDelegate.OnSettingTempratureCompensationSeqFinished(
                        RESULT_FAILED,
                        mIsTemperatureCompensation);
                }
                return;
            }

            switch (mTemperatureCompensationSeq)
            {
                case 0:
                    break;
                case 1:
                    if (command == CommunicateCommand.GetTemperatureCompensationIndication)
                    {
                        mTemperatureCompensationSeq = 0;
                        ReceiveTemperatureCompensationIndication();
                        mSendTimeoutTimer = TIMER_STOP;

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnSettingTempratureCompensationSeqFinished(
                                RESULT_SUCCESS,
                                mIsTemperatureCompensation);
                        }
                    }
                    break;
                // Pending write: its acknowledgement starts a read, which puts the step back to 1.
                case SEQ_TIMEOUT_TIME:
                    if (command == CommunicateCommand.NoProcess)
                    {
                        GetTemperatureCompensation();
                    }
                    break;
            }
        }

        /// <summary>
        /// 時間・表示設定シーケンス
        /// </summary>
        private void DoDateDisplayFormatSeq(int command)
        {
            // A failure reports the values held now, which may come from an earlier read.
            if (command == SEQRR_NACK || command == SEQRR_TIMEOUT || command == CommunicateCommand.SigNatureError)
            {
                mDateDisplayFormatSeq = 0;
                mSendTimeoutTimer = TIMER_STOP;

                if (communicateControllerDelegate != null)
                {
                    communicateControllerDelegate.OnSettingDateTimeSeqFinished((int)RESULT_FAILED,
                        mIsDateDisplay,
                        mDisplayFormat);
                }
                return;
            }

            switch (mDateDisplayFormatSeq)
            {
                case 0:
                    break;
                case 1:
                    if (command == CommunicateCommand.GetMeasurementTimeStateIndication)
                    {
                        // Advances before parsing; the second request relies on the timeout armed
                        // by GetDateTimeFormat.
                        mDateDisplayFormatSeq++;
                        ReceiveMeasurementTimeStateIndication();
                        mCommunicateProtocol.SendData(CommunicateCommand.GetDatetimeDisplayDormatStateRequest, null);
                    }
                    break;
                case 2:
                    if (command == CommunicateCommand.GetDatetimeDisplayDormatStateIndication)
                    {
                        mDateDisplayFormatSeq = 0;
                        ReceiveDatetimeDisplayDormatStateIndication();
                        mSendTimeoutTimer = TIMER_STOP;

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnSettingDateTimeSeqFinished((int)RESULT_SUCCESS,
                                mIsDateDisplay,
                                mDisplayFormat);
                        }
                    }
                    break;
                case SEQ_TIMEOUT_TIME:
                    if (command == CommunicateCommand.NoProcess)
                    {
                        GetDateTimeFormat();
                    }
                    break;
            }
        }

        /// <summary>
        /// 表示・ボタンシーケンス
        /// </summary>
        private void DoDisplayButtonSeq(int command)
        {
            // An error in any step, including a pending write, ends the chain with RESULT_FAILED.
            if (command == SEQRR_NACK || command == SEQRR_TIMEOUT || command == CommunicateCommand.SigNatureError)
            {
                mDisplayButtonSeq = 0;
                mSendTimeoutTimer = TIMER_STOP;

                if (communicateControllerDelegate != null)
                {
                    communicateControllerDelegate.OnSettingDisplayButtonSeqFinished(RESULT_FAILED,
                                                                             mIsEcoMode,
                                                                             mContrastParameter,
                                                                             mCapacitanceSensitiveLevel);
                }
                return;
            }

            switch (mDisplayButtonSeq)
            {
                case 0:
                    break;
                case 1:
                    if (command == CommunicateCommand.GetEcoModeIndication)
                    {
                        mDisplayButtonSeq++;
                        ReceiveEcoModeIndication();
                        mCommunicateProtocol.SendData(CommunicateCommand.GetContrastParameterRequest, null);
                    }
                    break;
                case 2:
                    if (command == CommunicateCommand.GetContrastParameterIndication)
                    {
                        mDisplayButtonSeq++;
                        ReceiveContrastParameter();
                        mCommunicateProtocol.SendData(CommunicateCommand.GetCapacitanceSensitiveLevelRequest, null);
                    }
                    break;
                case 3:
                    if (command == CommunicateCommand.GetCapacitanceSensitiveLevelIndication)
                    {
                        mDisplayButtonSeq = 0;
                        ReceiveCapacitanceSensitiveLevel();
                        mSendTimeoutTimer = TIMER_STOP;

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnSettingDisplayButtonSeqFinished((int)RESULT_SUCCESS,
                                                                                     mIsEcoMode,
                                                                                     mContrastParameter,
                                                                                     mCapacitanceSensitiveLevel);
                        }
                    }
                    break;
                case SEQ_TIMEOUT_TIME:
                    if (command == CommunicateCommand.NoProcess)
                    {
                        GetDisplayButton();
                    }
                    break;
            }
        }

        /// <summary>
        /// 測定データ消去シーケンス
        /// </summary>
        private void DoMeasurementDataEraceSeq(int command)
        {
            if (command == SEQRR_NACK || command == SEQRR_TIMEOUT || command == CommunicateCommand.SigNatureError)
            {
                mMeasurementDataEraseSeq = 0;
                mSendTimeoutTimer = TIMER_STOP;

                if (communicateControllerDelegate != null)
                {
                    communicateControllerDelegate.OnMeasurementDataEraseSeqFinished((int)RESULT_FAILED);
                }
                return;
            }

            // Only the set marker value is handled; success is the acknowledgement arriving within
            // the 60-tick deadline.
            if(mMeasurementDataEraseSeq==SEQ_TIMEOUT_TIME)
            {
                if (command == CommunicateCommand.NoProcess)
                {
                    mMeasurementDataEraseSeq = 0;
                    mSendTimeoutTimer = TIMER_STOP;

                    if (communicateControllerDelegate != null)
                    {
                        communicateControllerDelegate.OnMeasurementDataEraseSeqFinished((int)RESULT_SUCCESS);
                    }
                }
            }
        }

        /// <summary>
        /// セルフテストシーケンス
        /// </summary>
        private void DoSelfTestSeq(int command)
        {
            // Errors are reported through the start callback even when the start was already
            // reported and only the result was pending.
            if (command == SEQRR_NACK || command == SEQRR_TIMEOUT || command == CommunicateCommand.SigNatureError)
            {
                mSelfTestSeq = 0;
                mSendTimeoutTimer = TIMER_STOP;

                if (communicateControllerDelegate != null)
                {
                    communicateControllerDelegate.OnSettingSelfTestStartSeqFinished((int)RESULT_FAILED, mSelfTestCountdown);
                }
                return;
            }

            switch (mSelfTestSeq)
            {
                case 0:
                    break;
                case 1:
                    //セルフテスト通過
                    if (command == CommunicateCommand.GetSelfTestParameterResponse)
                    {
                        // The countdown is reported but the step stays at 1 for the result; the
                        // timer is stopped, so the wait for the result has no deadline.
                        ReceiveSelfTestParameter();
                        mSendTimeoutTimer = TIMER_STOP;

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnSettingSelfTestStartSeqFinished((int)RESULT_SUCCESS, mSelfTestCountdown);
                        }
                    }

                    if (command == CommunicateCommand.GetSelfTestResultResponse)
                    {
                        ReceiveSelfTestResult();
                        mSelfTestSeq = 0;
                        mSendTimeoutTimer = TIMER_STOP;
                        // The result response is acknowledged with NoProcess; the parameter
                        // response above is not.
                        mCommunicateProtocol.SendData(CommunicateCommand.NoProcess, null);
                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnSettingSelfTestResult(mIsSelfTestOk);
                        }
                    }
                    break;
                case SEQ_TIMEOUT_TIME:
                    // Cleaning finishes on its parameter response; no result is awaited.
                    if (command == CommunicateCommand.GetSelfTestCleaningParameterResponse)
                    {
                        mSelfTestSeq = 0;
                        ReceiveSelfTestCleaningParameter();
                        mSendTimeoutTimer = TIMER_STOP;

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnSettingSelfTestCleaningStartSeqFinished((int)RESULT_SUCCESS,
                                                                                             mClearningCountdown);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// データ同期シーケンス
        /// </summary>
        private void DoDataSynchronizationSeq(int command)
        {
            // -1 and -2 are SEQRR_NACK and SEQRR_TIMEOUT.
            if (command == -1 || command == -2 || command == CommunicateCommand.SigNatureError)
            {
                // While records stream in step 2, a timeout or signature error calls the error
                // callback; a NACK there, and any error in step 1, is reported as a failed start.
                if (mDataSynchronizationSeq == 2)
                {
                    if (command == -2 || command == CommunicateCommand.SigNatureError)
                    {
                        mDataSynchronizationSeq = 0;
                        mSendTimeoutTimer = TIMER_STOP;

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnDataSynchronizationErrorFinished();
                        }
                        return;
                    }
                }

                mDataSynchronizationSeq = 0;
                mSendTimeoutTimer = TIMER_STOP;

                if (communicateControllerDelegate != null)
                {
                    communicateControllerDelegate.OnDataSynchronizationStartSeqFinished((int)RESULT_FAILED,
                                                                                  mPastDataCount);
                }
                return;

            }

            switch (mDataSynchronizationSeq)
            {
                case 0:
                    break;
                case 1:
                    if (command == CommunicateCommand.GetPastMeasureResultNumberIndication)
                    {
                        // The count's deadline stops here; it is rearmed only when records will
                        // follow.
                        mSendTimeoutTimer = TIMER_STOP;
                        ReceivePastDataNumber();
                        // Only a positive count moves to step 2 and requests the records; the
                        // delegate receives the count either way.
                        if (mPastDataCount > 0)
                        {
                            mDataSynchronizationSeq++;
                            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
                            // A single request is sent; each further record is expected after the
                            // previous one is acknowledged.
                            mCommunicateProtocol.SendData(CommunicateCommand.GetPastMeasureResultRequest, null);
                        }

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnDataSynchronizationStartSeqFinished((int)RESULT_SUCCESS, mPastDataCount);
                        }
                    }
                    break;
                case 2:
                    if (command == CommunicateCommand.GetPastMeasureResultResponse)
                    {
                        // Each record is acknowledged, counted down and handed to the delegate; a
                        // count of 3 gives three callbacks, and the step returns to 0 after the
                        // third.
                        ReceivePastMeasureResult();
                        mCommunicateProtocol.SendData(CommunicateCommand.NoProcess, null);
                        mPastDataCount--;
                        if (mPastDataCount > 0)
                        {
                            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
                        }
                        else
                        {
                            mDataSynchronizationSeq = 0;
                        }

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnDataSynchronizationDataReceived(mPastData);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// MCUのファームウェア更新シーケンス
        /// </summary>
        private void DoMcuFwUpdateSeq(int command)
        {
            if (command == SEQRR_NACK || command == SEQRR_TIMEOUT || command == CommunicateCommand.SigNatureError)
            {

                // The step tells which request failed: 1 means start or control, any other the
                // preparation check.
                if (mMcuFwUpdateSeq == 1)
                {
                    if (communicateControllerDelegate != null)
                    {
                        communicateControllerDelegate.OnMcuFwUpdateInProgress((int)RESULT_FAILED);
                    }
                }
                else
                {
                    if (communicateControllerDelegate != null)
                    {
                        communicateControllerDelegate.OnMcuFwUpdatePreparationResult((int)RESULT_FAILED,
                                                                               mIsFwUpdatePreparationOk);
                    }
                }

                mMcuFwUpdateSeq = 0;
                mSendTimeoutTimer = TIMER_STOP;
                return;
            }

            switch (mMcuFwUpdateSeq)
            {
                case 0:
                    break;
                case 1:
                    if (command == CommunicateCommand.NoProcess)
                    {
                        mMcuFwUpdateSeq = 0;
                        mSendTimeoutTimer = TIMER_STOP;

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnMcuFwUpdateInProgress((int)RESULT_SUCCESS);
                        }
                    }
                    break;
                case 2:
                    if (command == CommunicateCommand.UpdatePreparationCheckPresenceIndication)
                    {
                        // A non-zero first byte means ready; an empty packet counts as not ready.
                        ReceiveFwPreparationCheckRequest();
                        mMcuFwUpdateSeq = 0;
                        mSendTimeoutTimer = TIMER_STOP;

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnMcuFwUpdatePreparationResult((int)RESULT_SUCCESS,
                                                                                   mIsFwUpdatePreparationOk);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 測定動作シーケンス
        /// </summary>
        private void DoMeasuremActionSeq(int command)
        {
            if (command == SEQRR_NACK || command == SEQRR_TIMEOUT || command == CommunicateCommand.SigNatureError)
            {
                mMeasureActionSeq = 0;
                mSendTimeoutTimer = TIMER_STOP;

                if (communicateControllerDelegate != null)
                {
                    communicateControllerDelegate.OnMeasureStartSeqFinished((int)RESULT_FAILED, mMeasureCountdown);
                }
                return;
            }

            switch (mMeasureActionSeq)
            {
                case 0:
                    break;
                case 1:
                    // The acknowledgement only stops the timer and moves to step 2.
                    if (command == CommunicateCommand.NoProcess)
                    {
                        mSendTimeoutTimer = TIMER_STOP;
                        mMeasureActionSeq++;
                    }
                    break;
                case 2:
                    if (command == CommunicateCommand.GetMeasureParameterResponse)
                    {
                        // 値保存と通知
                        ReceiveMeasureParameter();

                        // SEQ更新
                        mSendTimeoutTimer = TIMER_STOP;
                        // The parameter response is acknowledged and reported, and the step stays
                        // at 2 for the result.
                        mCommunicateProtocol.SendData(CommunicateCommand.NoProcess, null);

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnMeasureStartSeqFinished((int)RESULT_SUCCESS,
                                                                             mMeasureCountdown);
                        }
                    }

                    if (command == CommunicateCommand.GetMeasureResultResponse)
                    {
                        // The step is cleared before parsing; a result shorter than 38 bytes
                        // leaves the previous mMeasurementData, which is then reported.
                        mMeasureActionSeq = 0;
                        ReceiveMeasureResult();

                        // 応答返して終了通知
                        mCommunicateProtocol.SendData(CommunicateCommand.NoProcess, null);

                        //発消し
                        if (mIsReMeasure)
                        {
                            // In re-measure mode the result goes to SetRemeasure before the
                            // delegate sees it, and only once per ReqMeasureStart.
                            MeasurementDataController measurementDataController = new MeasurementDataController();
                            measurementDataController.SetRemeasure(mMeasurementData);

                            mIsReMeasure = false;
                        }

                        if (communicateControllerDelegate != null)
                        {
                            communicateControllerDelegate.OnMeasureActionFinished(mMeasurementData);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 本体通知
        /// </summary>
        private void DoNotificationCommand(int command)
        {
            // Each notification is acknowledged with NoProcess before the delegate is called; the
            // firmware notification is only acknowledged.
            switch (command)
            {
                case CommunicateCommand.SetCoverStatusNotification:
                    ReceiveCoverStatusNotification();
                    mCommunicateProtocol.SendData(CommunicateCommand.NoProcess, null);
                    if (communicateControllerDelegate != null)
                    {
                        communicateControllerDelegate.OnNotificationCoverStatusChanged(mIsCoverOpen);
                    }
                    break;
                case CommunicateCommand.SetDeviceDetectNotification:
                    ReceiveDeviceDetectNotification();
                    mCommunicateProtocol.SendData(CommunicateCommand.NoProcess, null);
                    if (communicateControllerDelegate != null)
                    {
                        communicateControllerDelegate.OnNotificationDeviceDetectChanged(mIsDeviceDetect);
                    }
                    break;
                case CommunicateCommand.SetFirmUpdataliyNotification:
                    mCommunicateProtocol.SendData(CommunicateCommand.NoProcess, null);
                    break;
                case CommunicateCommand.SetErrNotification:
                    ReceiveErrorNotification();
                    mCommunicateProtocol.SendData(CommunicateCommand.NoProcess, null);
                    if (communicateControllerDelegate != null)
                    {
                        communicateControllerDelegate.OnNotificationErrorOccurred(mErrorInformation);
                    }
                    break;
                case CommunicateCommand.EndCoverWatchRequest:
                    mCommunicateProtocol.SendData(CommunicateCommand.NoProcess, null);
                    if (communicateControllerDelegate != null)
                    {
                        communicateControllerDelegate.OnNotificationCoverWatchEnded();
                    }
                    break;
                case CommunicateCommand.EndDeviceWatchRequest:
                    mCommunicateProtocol.SendData(CommunicateCommand.NoProcess, null);
                    if (communicateControllerDelegate != null)
                    {
                        communicateControllerDelegate.OnNotificationDeviceWatchEnded();
                    }
                    break;
                case CommunicateCommand.SetMeaIsCancelNotification:
                    mCommunicateProtocol.SendData(CommunicateCommand.NoProcess, null);
                    if (communicateControllerDelegate != null)
                    {
                        communicateControllerDelegate.OnNotificationMeasureCanceled();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// テスト種転送要求シーケンス
        /// </summary>
        private void DoTestCourseSeq(int command)
        {
            // Errors stop the upload at whatever record was reached and report failure.
            if (command == SEQRR_NACK || command == SEQRR_TIMEOUT || command == CommunicateCommand.SigNatureError)
            {
                mTestCourseSeq = 0;
                mSendTimeoutTimer = -1;

                if (CheckDelegateMethodIsImplemented())
                {
                    communicateControllerDelegate.OnTestCourseSetResult((int)RESULT_FAILED);
                }
                return;
            }
            // Only acknowledgements advance the upload; any other command is ignored.
            if (command == CommunicateCommand.NoProcess)
            {
                bool isEnd = false;
                // Each acknowledgement stops the timer; only sending a further course rearms it.
                mSendTimeoutTimer = TIMER_STOP;
                switch (mTestCourseSeq)
                {
                    case 1:
                        // Next point index: with 3 points, after index 1 the check 3 <= 1 + 1
                        // fails, and after index 2 the check 3 <= 2 + 1 marks it as last.
                        mMeasurementPointSendCount++;
                        if (mSendMeasurementPointList.Count > mMeasurementPointSendCount)
                        {
                            if (mSendMeasurementPointList.Count <= mMeasurementPointSendCount + 1)
                            {
                                isEnd = true;
                            }
                            SendMeasurementPointBWriteRequest(mMeasurementPointSendCount + 1, mSendMeasurementPointList[mMeasurementPointSendCount], isEnd);
                        }
                        else
                        {
                            // All points are done: the first course is sent and the step moves to
                            // 2; the course list must be non-empty here.
                            mTestCourseSendCount = 0;
                            if (mSendTestCourseList.Count == 1)
                            {
                                isEnd = true;
                            }

                            SendTestCourseDataBWriteRequest(mTestCourseSendCount + 1, mSendTestCourseList[mTestCourseSendCount], isEnd);
                            mTestCourseSeq++;
                        }
                        break;
                    case 2:
                        mTestCourseSendCount++;
                        if (mSendTestCourseList.Count > mTestCourseSendCount)
                        {
                            mSendTimeoutTimer = SEQ_TIMEOUT_TIME;
                            if (mSendTestCourseList.Count <= mTestCourseSendCount + 1)
                            {
                                isEnd = true;
                            }
                            SendTestCourseDataBWriteRequest(mTestCourseSendCount + 1, mSendTestCourseList[mTestCourseSendCount], isEnd);
                            return;
                        }
                        else
                        {
                            // All courses acknowledged, so success is reported.
                            mTestCourseSeq = 0;

                            if (CheckDelegateMethodIsImplemented())
                            {
                                communicateControllerDelegate.OnTestCourseSetResult((int)RESULT_SUCCESS);
                            }
                        }
                        break;
                    case TIMER_STOP:
                        mTestCourseSeq = 0;
                        if (CheckDelegateMethodIsImplemented())
                        {
                            communicateControllerDelegate.OnTestCourseSetResult((int)RESULT_SUCCESS);
                        }
                        break;
                    // An unexpected step value ends the upload as failed.
                    default:
                        mTestCourseSeq = 0;
                        if (CheckDelegateMethodIsImplemented())
                        {
                            communicateControllerDelegate.OnTestCourseSetResult((int)RESULT_FAILED);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 過去測定データ取込可能数要求シーケンス
        /// </summary>
        private void DoPastDataCountSeq(int command)
        {
            if (command == SEQRR_NACK || command == SEQRR_TIMEOUT || command == CommunicateCommand.SigNatureError)
            {
                mPastDataCountSeq = 0;
                mSendTimeoutTimer = -1;

                if (communicateControllerDelegate != null)
                {
                    communicateControllerDelegate.OnPastDataCountSeqFinished(RESULT_FAILED, mPastDataCount);
                }
                return;
            }

            // Only the count indication finishes this sequence; other commands are ignored.
            if (mPastDataCountSeq == 1 && command == CommunicateCommand.GetPastMeasureResultNumberIndication)
            {
                ReceivePastDataNumber();         // 取込可能数の取得
                mSendTimeoutTimer = TIMER_STOP;
                mPastDataCountSeq = 0;

                if (communicateControllerDelegate != null)
                {
                    communicateControllerDelegate.OnPastDataCountSeqFinished(RESULT_SUCCESS, mPastDataCount);
                }
            }
        }

        // 受信値（本体パラメータ）取得メソッド群
        // 温度補償Indication
        private void ReceiveTemperatureCompensationIndication()
        {
            // A packet shorter than one byte, or a value other than 0 or 1, leaves the previous
            // state.
            if (!HasReceiveLength(1))
            {
                return;
            }

            if (mReceivePacket[0].Equals((byte)0x00))
            {
                mIsTemperatureCompensation = false;
                return;
            }

            if (mReceivePacket[0].Equals((byte)0x01))
            {
                mIsTemperatureCompensation = true;
            }
        }
        // 表示+ボタン
        private void ReceiveEcoModeIndication()
        {
            if (!HasReceiveLength(1))
            {
                return;
            }
            if (mReceivePacket[0].Equals((byte)0x00))
            {
                mIsEcoMode = false;
                return;
            }
            if (mReceivePacket[0].Equals((byte)0x01))
            {
                mIsEcoMode = true;
            }
        }
        private void ReceiveContrastParameter()
        {
            if (!HasReceiveLength(1))
            {
                return;
            }
            // Stored as 0 to 255.
            mContrastParameter = mReceivePacket[0];
        }
        private void ReceiveCapacitanceSensitiveLevel()
        {
            if (!HasReceiveLength(1))
            {
                return;
            }
            mCapacitanceSensitiveLevel = mReceivePacket[0];
        }
        // 時間+表示
        private void ReceiveMeasurementTimeStateIndication()
        {
            if (!HasReceiveLength(1))
            {
                return;
            }

            if (mReceivePacket[0].Equals((byte)0x00))
            {
                mIsDateDisplay = false;
                return;
            }

            if (mReceivePacket[0].Equals((byte)0x01))
            {
                mIsDateDisplay = true;
            }
        }
        private void ReceiveDatetimeDisplayDormatStateIndication()
        {
            if (!HasReceiveLength(1))
            {
                return;
            }
            mDisplayFormat = mReceivePacket[0];
        }

        /// <summary>
        /// Two big-endian 16-bit values: bytes 0-1 into mFwVersion, 2-3 into mBleVersion, so 02 13
        /// 01 05 gives 0x0213 and 0x0105. Returns false for fewer than 4 bytes or a BLE value of
        /// 0xFFFF, which handshake step 3 answers with a resend.
        /// </summary>
        private bool ReceiveFwVersionIndication()
        {
            if (!HasReceiveLength(4))
            {
                return false;
            }

            var data = mReceivePacket;

            mFwVersion = data[0] << 8;
            mFwVersion = mFwVersion | data[1];
            mFwVersion = mFwVersion & 0xFFFF;

            mBleVersion = data[2] << 8;
            mBleVersion = mBleVersion | data[3];
            mBleVersion = mBleVersion & 0xFFFF;

            if (mBleVersion == 0xFFFF)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs at least 18 bytes: bytes 0-13 as ASCII text for the serial number and bytes 16-17
        /// as big-endian parameter version; bytes 14-15 are not read.
        /// </summary>
        private void ReceiveProductParameterResultIndication()
        {
            if (!HasReceiveLength(18))
            {
                return;
            }

            var ModelArray = new Byte[14];
            Array.Copy(mReceivePacket, ModelArray, 14);
            mSerialNo = System.Text.Encoding.ASCII.GetString(ModelArray);

            mParameterVersion = mReceivePacket[16] << 8;
            mParameterVersion = mParameterVersion | mReceivePacket[17];
            mParameterVersion = mParameterVersion & 0xFFFF;
        }

        // 本体検出
        private void ReceiveDeviceDetect()
        {
            if (!HasReceiveLength(1))
            {
                return;
            }

            if (mReceivePacket[0].Equals((byte)0x00))
            {
                mIsDeviceDetect = false;
                return;
            }

            mIsDeviceDetect = true;
            return;
        }

        // 蓋状態
        private void ReceiveCoverStatus()
        {
            if (!HasReceiveLength(1))
            {
                return;
            }

            if (mReceivePacket[0].Equals((byte)0x00))
            {
                mIsCoverOpen = false;
                return;
            }

            mIsCoverOpen = true;
            return;
        }

        // セルフテスト情報取得
        private void ReceiveSelfTestParameter()
        {
            if (!HasReceiveLength(2))
            {
                return;
            }

            var data = mReceivePacket;

            // Big-endian: bytes 01 2C give 300.
            mSelfTestCountdown = data[0] << 8;
            mSelfTestCountdown = mSelfTestCountdown | data[1];
            mSelfTestCountdown = mSelfTestCountdown & 0xFFFF;

        }

        // セルフテスト結果
        private void ReceiveSelfTestResult()
        {
            // A result that is too short counts as a failed test; byte 6 must be exactly 0 to
            // pass.
            if (!HasReceiveLength(7))
            {
                mIsSelfTestOk = false;
                return;
            }
            if (mReceivePacket[6].Equals((byte)0x00))
            {
                mIsSelfTestOk = true;
                return;
            }
            mIsSelfTestOk = false;
        }

        // セルフテスト清掃情報取得 
        private void ReceiveSelfTestCleaningParameter()
        {
            if (!HasReceiveLength(2))
            {
                return;
            }

            var data = mReceivePacket;

            mClearningCountdown = data[0] << 8;
            mClearningCountdown = mClearningCountdown | data[1];
            mClearningCountdown = mClearningCountdown & 0xFFFF;

        }

        // 測定開始情報Response
        private void ReceiveMeasureParameter()
        {
            if (!HasReceiveLength(2))
            {
                return;
            }
            var data = mReceivePacket;
            mMeasureCountdown = data[0] << 8;
            mMeasureCountdown = mMeasureCountdown | data[1];
            mMeasureCountdown = mMeasureCountdown & 0xFFFF;
        }

        // 測定実行結果Response
        private void ReceiveMeasureResult()
        {
            // Fixed offsets in the live result: 0-4 date, 5-7 zero value, 8-11 span, 15-18 value,
            // 28-31 temperature, 37 state; the other bytes are not read.
            if (!HasReceiveLength(38))
            {
                return;
            }

            var mesureData  = new Byte[5];
            var zeroData    = new Byte[3];
            var spanData    = new Byte[4];
            var valueData   = new Byte[4];
            var tempData    = new Byte[4];
            var stateData   = new Byte[1];

            // 測定用データにデータを格納
            Array.Copy(mReceivePacket, 0, mesureData, 0, 5);
            Array.Copy(mReceivePacket, 5, zeroData, 0, 3);
            Array.Copy(mReceivePacket, 8, spanData, 0, 4);
            Array.Copy(mReceivePacket, 15, valueData, 0, 4);
            Array.Copy(mReceivePacket, 28, tempData, 0, 4);
            Array.Copy(mReceivePacket, 37, stateData, 0, 1);

            // 測定結果のインスタンスを作る
            mMeasurementData = null;
            mMeasurementData = new MeasurementData();

            // byte[]データから格納していく
            mMeasurementData.MeasureDate = Data5byteToTimeStampDateTime(mesureData);        // 測定日時
            mMeasurementData.ZeroCalibrationValue = Data3byteToUint(zeroData);              // 基準値
            mMeasurementData.SpanCalibrationValue = Data4byteToFloat(spanData);             // スパン値
            mMeasurementData.Value = Data4byteToFloat(valueData);                           // 相対輝度値
            mMeasurementData.Temperature = Data4byteToFloat(tempData);                      // 補正済み温度
            mMeasurementData.StateFlg = stateData[0];                                       // 測定ステータス

            // 測定番号（*ファーム[020]指定
            if (UtilCheckVersion.JudgeMeasureNoVersion(mFwVersion) && HasReceiveLength(41)) { 
                // Bytes 39-40 are read only when the firmware check passes and the packet has at
                // least 41 bytes; otherwise MeasureNo keeps its default.
                var measureNoData = new Byte[2];

                Array.Copy(mReceivePacket, 39, measureNoData, 0, 2);

                mMeasurementData.MeasureNo = Data2byteToUint(measureNoData);                    // 測定番号
            }
        }

        // 蓋状態通知
        private void ReceiveCoverStatusNotification()
        {
            if (!HasReceiveLength(1))
            {
                return;
            }

            if (mReceivePacket[0].Equals((byte)0x00))
            {
                mIsCoverOpen = false;
                return;
            }

            mIsCoverOpen = true;
            return;
        }

        // 本体検出通知
        private void ReceiveDeviceDetectNotification()
        {
            if (!HasReceiveLength(1))
            {
                return;
            }

            if (mReceivePacket[0].Equals((byte)0x00))
            {
                mIsDeviceDetect = false;
                return;
            }

            mIsDeviceDetect = true;
            return;
        }

        // エラー通知
        private void ReceiveErrorNotification()
        {
            if (!HasReceiveLength(1))
            {
                return;
            }
            var data = mReceivePacket;
            mErrorInformation = data[0];
        }

        // 過去測定データ
        private void ReceivePastDataNumber()
        {
            if (!HasReceiveLength(2))
            {
                return;
            }
            var data = mReceivePacket;
            mPastDataCount = data[0] << 8;
            mPastDataCount = mPastDataCount | data[1];
            mPastDataCount = mPastDataCount & 0xFFFF;
        }
        /// <summary>
        /// Stored records carry 2 leading bytes before the fields, so every offset is shifted by
        /// BaseItem; the fields from BaseItem+39 to BaseItem+58 need 61 bytes and the firmware
        /// check.
        /// </summary>
        private void ReceivePastMeasureResult()
        {
            var mesureData  = new Byte[5];
            var zeroData    = new Byte[3];
            var spanData    = new Byte[4];
            var valueData   = new Byte[4];
            var tempData    = new Byte[4];
            var stateData   = new Byte[1];
            var measureNoData = new Byte[2];
            var pointIdData = new Byte[4];  // R2.3追加
            var refValue1Data = new Byte[4];
            var refValue2Data = new Byte[4];
            var courseSeqData = new Byte[4];    // R2.3追加
            var stepNoData = new Byte[1];       // R2.3追加
            var stateFlag2Data = new Byte[1];   // R2.3追加

            var BaseItem = 2;

            // Fewer than 39 bytes leaves mPastData from the previous record, which is still passed
            // to the delegate.
            if (!HasReceiveLength(BaseItem + 37))
            {
                return;
            }

            // 測定用データにデータを格納
            Array.Copy(mReceivePacket, BaseItem + 0, mesureData, 0, 5);
            Array.Copy(mReceivePacket, BaseItem + 5, zeroData, 0, 3);
            Array.Copy(mReceivePacket, BaseItem + 8, spanData, 0, 4);
            Array.Copy(mReceivePacket, BaseItem + 15, valueData, 0, 4);
            Array.Copy(mReceivePacket, BaseItem + 28, tempData, 0, 4);
            Array.Copy(mReceivePacket, BaseItem + 36, stateData, 0, 1);

            // 測定結果のインスタンスを作る
            mPastData = null;
            mPastData = new MeasurementData();

            // byte[]データから格納していく
            mPastData.MeasureDate = Data5byteToTimeStampDateTime(mesureData);        // 測定日時
            mPastData.ZeroCalibrationValue = Data3byteToUint(zeroData);              // 基準
            mPastData.SpanCalibrationValue = Data4byteToFloat(spanData);             // スパン
            mPastData.Value = Data4byteToFloat(valueData);                           // 相対
            mPastData.Temperature = Data4byteToFloat(tempData);                      // 補正済み温度
            mPastData.StateFlg = stateData[0];                                       // ステータス

            // 測定番号（*ファーム[020]指定
            if (UtilCheckVersion.JudgeMeasureNoVersion(mFwVersion) && HasReceiveLength(BaseItem + 59)) { 

                Array.Copy(mReceivePacket, BaseItem + 39, measureNoData, 0, 2);
                Array.Copy(mReceivePacket, BaseItem + 41, pointIdData, 0, 4);
                Array.Copy(mReceivePacket, BaseItem + 45, refValue1Data, 0, 4);
                Array.Copy(mReceivePacket, BaseItem + 49, refValue2Data, 0, 4);
                Array.Copy(mReceivePacket, BaseItem + 53, courseSeqData, 0, 4);
                Array.Copy(mReceivePacket, BaseItem + 57, stepNoData, 0, 1);
                Array.Copy(mReceivePacket, BaseItem + 58, stateFlag2Data, 0, 1);

                mPastData.MeasureNo = Data2byteToUint(measureNoData);                    // 測定番号

                // Big-endian unsigned values cast to int; values above int.MaxValue become
                // negative.
                mPastData.PointID = (int)Data4byteToUint(pointIdData);
                mPastData.RefValue1 = Data4byteToFloat(refValue1Data);                   // 基準値1
                mPastData.RefValue2 = Data4byteToFloat(refValue2Data);                   // 基準値2
                mPastData.CourseSeq = (int)Data4byteToUint(courseSeqData);
                mPastData.StepNo = stepNoData[0];                                        // ステップNo
                mPastData.StateFlag2 = stateFlag2Data[0];                                // 測定ステータス2
            }
        }

        // ファーム更新設定要求
        private void ReceiveFwPreparationCheckRequest()
        {
            if (!HasReceiveLength(1))
            {
                mIsFwUpdatePreparationOk = false;
                return;
            }

            if (mReceivePacket[0].Equals((byte)0x00))
            {
                mIsFwUpdatePreparationOk = false;
                return;
            }

            mIsFwUpdatePreparationOk = true;
            return;
        }

        //テスト種転送
        private void SendTestCourseDataBWriteRequest(int courseNo, TestCourse course, bool isEnd)
        {
            // Fixed 218-byte record prefilled with 0xFF: byte 0 course number, bytes from 1 the
            // point numbers, 201-204 TestCourseSeqNo big-endian, 205-216 name, 217 last flag.
            // Unused point slots stay 0xFF, and at most 200 point numbers fit before index 201.
            var output = Enumerable.Repeat((byte)0xFF, 218).ToArray();
            var i = 0;

            output[i++] = (byte)courseNo; //テスト種番号 

            for (int j = 0; j < course.MeasurementPointNoList.Count; j++)
            {
                // Point numbers are the 1-based positions set by SetMeasurementPointDataNo,
                // truncated to one byte.
                output[i++] = (byte)course.MeasurementPointNoList[j];
            }

            i = 201;

            output[i++] = devideIntTo4byte(course.TestCourseSeqNo)[0];
            output[i++] = devideIntTo4byte(course.TestCourseSeqNo)[1];
            output[i++] = devideIntTo4byte(course.TestCourseSeqNo)[2];
            output[i++] = devideIntTo4byte(course.TestCourseSeqNo)[3];


            // テスト種の表示名
            byte[] displayTestName = Enumerable.Repeat((byte)0x20, 12).ToArray();
            // The name is space-padded to 12 bytes; ASCII encoding replaces non-ASCII characters,
            // and a name longer than 12 bytes would index past the padding array.
            var byteArrayDisplayName = System.Text.Encoding.ASCII.GetBytes(course.DisplayName);

            for (int l = 0; l < byteArrayDisplayName.Length; l++)
            {
                displayTestName[l] = byteArrayDisplayName[l];
            }

            for (int k = 0; k < displayTestName.Length; k++)
            {
                output[i++] = displayTestName[k];
            }

            if (isEnd)
            {
                output[i++] = 0x01;
            }
            else
            {
                output[i++] = 0x00;
            }

            mCommunicateProtocol.SendData(CommunicateCommand.SetTestCourseRequest, output);

        }

        //測定点情報転送
        private void SendMeasurementPointBWriteRequest(int dataNo, MeasurementPoint point, bool isEnd)
        {
            // 26-byte record prefilled with spaces: byte 0 data number, 1-4 ServerID big-endian,
            // 5-16 name, 17-20 RefValue1, 21-24 RefValue2, 25 last flag. A name of up to 12 ASCII
            // bytes fits before the float fields.
            var output = Enumerable.Repeat((byte)0x20, 26).ToArray();
            var i = 0;

            output[i++] = (byte)dataNo;//データ番号
            output[i++] = devideIntTo4byte(point.ServerID)[0];
            output[i++] = devideIntTo4byte(point.ServerID)[1];
            output[i++] = devideIntTo4byte(point.ServerID)[2];
            output[i++] = devideIntTo4byte(point.ServerID)[3];
            var byteArrayDisplayName = System.Text.Encoding.ASCII.GetBytes(point.DisplayName);

            for (int j = 0; j < byteArrayDisplayName.Length; j++)
            {
                output[i++] = byteArrayDisplayName[j];
            }

            // The float fields start at a fixed offset whatever the name length; unused name bytes
            // stay spaces.
            i = 17;

            output[i++] = devideFloatTo4byte(point.RefValue1)[0];
            output[i++] = devideFloatTo4byte(point.RefValue1)[1];
            output[i++] = devideFloatTo4byte(point.RefValue1)[2];
            output[i++] = devideFloatTo4byte(point.RefValue1)[3];

            output[i++] = devideFloatTo4byte(point.RefValue2)[0];
            output[i++] = devideFloatTo4byte(point.RefValue2)[1];
            output[i++] = devideFloatTo4byte(point.RefValue2)[2];
            output[i++] = devideFloatTo4byte(point.RefValue2)[3];


            if (isEnd)
            {
                output[i++] = 0x01;
            }
            else
            {
                output[i++] = 0x00;
            }

            mCommunicateProtocol.SendData(CommunicateCommand.SetMeasurement, output);
        }

        /// <summary>
        /// 機器に送信するための測定点情報のデータ番号を設定する。
        /// </summary>
        private void SetMeasurementPointDataNo()
        {
            // Numbers are 1-based positions in mSendMeasurementPointList: with points of RowID 7,
            // 3 and 9 and a course listing 9 then 7, the course gets [3, 1].
            int dataNo = 1;

            // Existing number lists are cleared first; a course with no points keeps its cleared
            // list.
            foreach (TestCourse course in mSendTestCourseList)
            {
                if (course.MeasurementPointNoList != null)
                {
                    course.MeasurementPointNoList.Clear();
                }
            }
            foreach (TestCourse course in mSendTestCourseList)
            {
                List<int> dataNoList = new List<int>();
                for (int j = 0; j < course.MeasurementPointList.Count; j++)
                {
                    dataNo = 1;
                    foreach (MeasurementPoint point in mSendMeasurementPointList)
                    {
                        // Every match adds an entry, so a RowID that appears twice among the
                        // points adds two numbers.
                        if (course.MeasurementPointList[j].Point.RowID == point.RowID)
                        {
                            dataNoList.Add(dataNo);
                        }
                        dataNo++;
                    }
                    course.MeasurementPointNoList = dataNoList;
                }
            }
        }

        // 受信データが指定長以上あるか
        private bool HasReceiveLength(int length)
        {
            // False for a null packet, as before any frame has arrived.
            return mReceivePacket != null && mReceivePacket.Length >= length;
        }

        // byte配列を16進文字列にする
        private string ToHexString(byte[] data)
        {
            var builder = new System.Text.StringBuilder();
            if (data != null)
            {
                foreach (var b in data)
                {
                    builder.Append(b.ToString("X2"));
                }
            }
            return builder.ToString();
        }

        // 通知先が設定されているか
        private bool CheckDelegateMethodIsImplemented()
        {
            if (communicateControllerDelegate == null)
            {
                return false;
            }
            return true;
        }

        // 5byteの日時データを日時文字列にする
        private string Data5byteToTimeStampDateTime(byte[] data)
        {
            // Bit layout: byte 0 years after 2000; byte 1 month in the high nibble and the upper 4
            // day bits in the low nibble; byte 2 the lower 2 day bits on top and the hour in the
            // low 6 bits; then minute and second. Byte 1 0x53 and byte 2 0x49 give month 5, day (3
            // << 2) | 1 = 13, hour 9.
            var dateParts = new Byte[6];    // 年・月・日・時・分・秒

            dateParts[0] = data[0];                                     // 年
            dateParts[1] = (byte)((data[1] >> 4) & 0x0F);               // 月
            var dayHigh = (byte)(data[1] & 0x0F);
            var dayLow = (byte)((data[2] >> 6) & 0x03);
            dateParts[2] = (byte)(((dayHigh << 2) & 0x3C) | dayLow);    // 日
            dateParts[3] = (byte)(data[2] & 0x3F);                      // 時
            dateParts[4] = data[3];                                     // 分
            dateParts[5] = data[4];                                     // 秒

            var localDateTime = UtilDate.GetDateTimeString(Convert.ToInt32(dateParts[0]) + 2000,
                                                           Convert.ToInt32(dateParts[1]),
                                                           Convert.ToInt32(dateParts[2]),
                                                           Convert.ToInt32(dateParts[3]),
                                                           Convert.ToInt32(dateParts[4]),
                                                           Convert.ToInt32(dateParts[5]));
            // The device time is treated as local, and the UTC string from
            // ConvertToUtcTimeFromLocalTime is what callers store.
            return UtilDate.ConvertToUtcTimeFromLocalTime(localDateTime, UtilDate.FORMAT_YYYYMMDDHHMMSS);
        }

        // 現在のローカル日時をコマンド用の5byteにする
        private byte[] LocalTimeTo5ByteCommandFormat()
        {
            // Inverse packing of Data5byteToTimeStampDateTime from the six parts UtilDate returns:
            // month 5, day 13 and hour 9 become 0x53 and 0x49.
            var now = UtilDate.GetGregorianLocalNowByteArray();
            var output = new Byte[5];

            output[0] = now[0];
            output[1] = (byte)(((now[1] << 4) & 0xF0) | ((now[2] >> 2) & 0x0F));
            output[2] = (byte)(((now[2] << 6) & 0xC0) | (now[3] & 0x3F));
            output[3] = now[4];
            output[4] = now[5];

            return output;
        }

        /// <summary>
        /// Big-endian 24-bit value: 01 00 02 gives 65538.
        /// </summary>
        private uint Data3byteToUint(byte[] data)
        {
            return (((uint)data[0] << 16) | ((uint)data[1] << 8) | data[2]) & 0xFFFFFF;
        }

        /// <summary>
        /// Big-endian 32-bit unsigned value: 00 00 01 00 gives 256.
        /// </summary>
        private uint Data4byteToUint(byte[] data)
        {
            return ((uint)data[0] << 24) | ((uint)data[1] << 16) | ((uint)data[2] << 8) | data[3];
        }

        /// <summary>
        /// Device floats are big-endian; on a little-endian platform the passed array is reversed
        /// in place, so each buffer converts correctly only once, which is why the callers pass
        /// fresh copies.
        /// </summary>
        private float Data4byteToFloat(byte[] data)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(data);
            }
            return BitConverter.ToSingle(data, 0);
        }

        /// <summary>
        /// Big-endian split: 258 becomes 00 00 01 02.
        /// </summary>
        private byte[] devideIntTo4byte(int data)
        {
            return new byte[] { (byte)(data >> 24), (byte)(data >> 16), (byte)(data >> 8), (byte)data };
        }

        /// <summary>
        /// Reverses unconditionally; on a little-endian platform 1.0f becomes 3F 80 00 00.
        /// </summary>
        private byte[] devideFloatTo4byte(float data)
        {
            var output = BitConverter.GetBytes(data);
            Array.Reverse(output);
            return output;
        }

        /// <summary>
        /// Big-endian 16-bit value: 01 2C gives 300.
        /// </summary>
        private uint Data2byteToUint(byte[] data)
        {
            return (((uint)data[0] << 8) | data[1]) & 0xFFFFFF;
        }

        // タイムアウト監視タイマ開始
        public void StartTimeoutTimer()
        {
            // Any earlier timer is invalidated first, so only one tick source runs.
            StopTimeoutTimer();
            mIntervalTimer = NSTimer.scheduledTimerWithTimeInterval(1d, this, new Action<NSTimer>(OnSendTimeout), null, true);
            mIntervalTimer.start();
        }

        public void StopTimeoutTimer()
        {
            if (mIntervalTimer != null)
            {
                mIntervalTimer.invalidate();
                mIntervalTimer = null;
            }
        }

        /// <summary>
        /// Counts only when armed: at 0 every active sequence gets SEQRR_TIMEOUT, and the next tick
        /// moves the counter to -1, equal to TIMER_STOP, so a timeout fires once unless a request
        /// rearms it.
        /// </summary>
        public void OnSendTimeout(NSTimer timer)
        {
            if (mSendTimeoutTimer != TIMER_STOP)
            {
                mSendTimeoutTimer--;
                if (mSendTimeoutTimer == 0)
                {
                    Common.Log("Timeput Timer Event");
                    DoCommunicateSeq(SEQRR_TIMEOUT);
                }
            }
        }

        // 再送タイマ開始
        public void StartResendTimeoutTimer()
        {
            // Restarting replaces any pending resend, so at most one resend timer exists.
            StopResendTimeoutTimer();
            mResendTimeoutTimer = RESEND_TIMEOUT_TIME;
            mResendTimer = NSTimer.scheduledTimerWithTimeInterval(1d, this, new Action<NSTimer>(OnResendTimeout), null, true);
            mResendTimer.start();
        }

        public void StopResendTimeoutTimer()
        {
            if (mResendTimer != null)
            {
                mResendTimer.invalidate();
                mResendTimer = null;
            }
        }

        /// <summary>
        /// Re-sends the version request once per start, and the reply is handled again by handshake
        /// step 3; the timer keeps ticking idle until StopResendTimeoutTimer.
        /// </summary>
        public void OnResendTimeout(NSTimer timer)
        {
            if (mResendTimeoutTimer != TIMER_STOP)
            {
                mResendTimeoutTimer--;
                if (mResendTimeoutTimer == 0)
                {
                    Common.Log("FWバージョン要求再送");
                    mCommunicateProtocol.SendData(CommunicateCommand.GetSoftwareVersionRequest, null);
                }
            }
        }

        // 通知デリゲート
        public interface CommunicateControllerDeligate
        {
            /// <summary>
            /// Callbacks for the upper layer; for result-style methods the first argument is
            /// RESULT_SUCCESS or RESULT_FAILED.
            /// </summary>
            void OnConnectSeqFinished(int result, int fwVersion, int bleVersion, int parameterVersion);
            void OnSettingSelfTestStartSeqFinished(int result, int countdown);
            void OnSettingSelfTestResult(bool isSelfTestOk);
            void OnSettingSelfTestCleaningStartSeqFinished(int result, int countdown);
            void OnNotificationCoverStatusChanged(bool isCoverOpen);
            void OnNotificationDeviceDetectChanged(bool isDeviceDetect);

            void OnSettingTempratureCompensationSeqFinished(int result, bool isTemperatureCompensation);
            void OnSettingDisplayButtonSeqFinished(int result, bool isEcoMode, int contrastParameter, int capacitanceSensitiveLevel);
            void OnSettingDateTimeSeqFinished(int result, bool isDateDisplay, int displayFormat);
            void OnMeasurementDataEraseSeqFinished(int result);
            void OnMeasureStartSeqFinished(int result, int measureCountdown);
            /// <summary>
            /// Receives the live result after the acknowledgement has been sent and any re-measure
            /// handling is done.
            /// </summary>
            void OnMeasureActionFinished(MeasurementData measurementData);
            void OnMcuFwUpdateInProgress(int result);
            void OnMcuFwUpdatePreparationResult(int result, bool isPreparationOk);
            void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount);
            /// <summary>
            /// Called once per stored record while synchronization streams them.
            /// </summary>
            void OnDataSynchronizationDataReceived(MeasurementData pastData);
            /// <summary>
            /// Raised only when records were streaming and a timeout or signature error occurred.
            /// </summary>
            void OnDataSynchronizationErrorFinished();
            void OnNotificationErrorOccurred(int error);
            void OnDisconnected();
            void OnNotificationCoverWatchEnded();
            void OnNotificationDeviceWatchEnded();
            void OnNotificationMeasureCanceled();
            void OnTestCourseSetResult(int result);
            void OnPastDataCountSeqFinished(int result, int pastDataCount);

        }

    }
}
