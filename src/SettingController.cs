/*
 * Sits between UI pages and the device link. It sets itself as the communicateControllerDelegate
 * of the shared CommunicateController, sends raw setting and self-test commands, and passes the
 * controller's callbacks (measurement, sync, cover and device-detect notifications, errors) on to
 * the page held in mDelegate. Settings are read through a chain of request and reply commands,
 * driven from onDataReceive while mIsDeviceSettingGetting is set; writes are staged in a cloned
 * DeviceSetting until the device acknowledges them. Firmware update is a state machine in
 * mUpdateSeq that advances one step per successful controller reply: version announce, readiness
 * polling, 512-byte blocks, then a CRC. Account operations wrap the user database manager's
 * asynchronous calls in one-shot handlers and report through OnResponseReceived.
 */
using static LumitesterSC.CommunicateController;
using CsvHelper;
using CsvHelper.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Resources;
using ZXing;
using ZXing.QrCode;

namespace LumitesterSC
{
    /// <summary>
    /// Used as a shared controller, not as a shown window. The Window base supplies the Dispatcher
    /// that puts overlay and progress windows on the UI thread.
    /// </summary>
    class SettingController : Window, CommunicateControllerDeligate
    {
        private UserInformationDatabaseManager mUserDBManager;
        private ApiManager mApiManager;
        private UserInformation mUserInfo;
        /// <summary>
        /// Instance created lazily by SharedManager and returned on every later call.
        /// </summary>
        private static SettingController mSettingController;
        private CommunicateController mCommunicateController;

        /// <summary>
        /// Receives setting reads and writes and the self-test countdown; onDataReceive reaches it
        /// through mCallback and skips it when mCallback is null.
        /// </summary>
        public interface SettingControllerCallback
        {
            void onGetDeviceSetting(DeviceSetting setting);
            void onSettingUpdateComplete(DeviceSetting setting);
            void onGetSelftestCountDown(int count);
        }

        /// <summary>
        /// Lets the current page get the controller events after this class has logged them,
        /// filtered them or updated its own timer and overlays.
        /// </summary>
        public interface SettingControllerDelegate
        {
            void OnMeasureStartSeqFinished(int result, int measureCountdown);
            void OnSetCountdown(int countdown);
            void ShowResultView(MeasurementData measurementData);
            void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount);
            void OnDataSynchronizationDataReceived(MeasurementData pastData);
            void OnDataSynchronizationErrorFinished();
            void OnChangePasswordFinished(bool result, string errorMessage);
            void OnUpdateUserFinished(bool result, string errorMessage);
            void OnReissuePasswordFinished(bool result, string errorMessage);
            void OnDeleteUserFinished(bool result, string apiErrorCode);
            void OnDisconnected();
            void DisplayLumitesterError(int errorcode);
            void CloseLumitesterError();
            void OnMeasureCanceled();
            void OnPastDataCountSeqFinished(bool result, int pastDataCount);
        }

        /// <summary>
        /// Setting and self-test commands go straight to this device object with sendData, not
        /// through CommunicateController.
        /// </summary>
        private CommunicateDevice mCommunicateDevice;
        private System.Runtime.Remoting.Contexts.Context context;
        SettingControllerCallback mCallback;
        /// <summary>
        /// While true, onDataReceive passes every incoming packet to ExecuteDeviceSettingGet
        /// instead of its own command switch.
        /// </summary>
        bool mIsDeviceSettingGetting;
        /// <summary>
        /// mDeviceSetting holds the values last confirmed by the device; mDeviceSettingTmp holds a
        /// clone with one changed value, waiting for the device's acknowledgement.
        /// </summary>
        DeviceSetting mDeviceSetting;
        DeviceSetting mDeviceSettingTmp;
        /// <summary>
        /// Raised by the account methods with a success flag and a message; the message is empty on
        /// success.
        /// </summary>
        public event System.Action<bool, string> OnResponseReceived;
        /// <summary>
        /// Countdown sentinel. OnTimerInterval does not decrement it, and pages receive it through
        /// OnSetCountdown when the countdown is stopped.
        /// </summary>
        private const int TIMER_STOP = -1;
        private const int RESULT_SUCCESS = 0;
        private const int RESULT_ERROR = 1;

        //カバーオープン
        bool mIsCoverOpen = false;

        bool mIsDeviceDetect = false;
        bool mIsDisplayCoverErr = false;
        bool mIsDiaplayDeviceErr = false;

        bool mIsCoverWatching = false;
        /// <summary>
        /// The two Display flags keep at most one cover overlay and one device overlay open;
        /// ReqMeasureStart and the cancel handler clear them.
        /// </summary>
        bool mIsCoverErrDisplay = false;
        bool mIsDeviceWatching = false;
        bool mIsDeviceErrDisplay = false;

        private bool mIsReMeasureReq = false;
        private int mMeasureCountdown;
        private int mCountdown;

        //ファームウェア
        private int mBleFwVersion;
        private int mMcuFwVersion;
        /// <summary>
        /// Version taken from the firmware file name; -1 means not parsed yet, and
        /// CheckMcuFwVersion then reports no update.
        /// </summary>
        private int mMcuFwFileVersion;
        private const string MCU_FW_FILE_NAME = "Lumitester_0204.bin";
        private bool mIsMcuFwUpdate;
        /// <summary>
        /// The decrypted firmware image, or null when reading or decrypting failed.
        /// </summary>
        private byte[] mMcuFwFile;
        /// <summary>
        /// mMcuFwFileIndex is the byte offset of the block just sent, and mMcuFwBlockNo is the
        /// number written into each block header. Both grow by one block per acknowledgement.
        /// </summary>
        private int mMcuFwFileIndex;
        private int mMcuFwBlockNo;
        private OpenFileDialog mDlgUpdateFw;
        private MeasurementPoint mMeasurementPoint;
        NSTimer mIntervalTimer;
        CoverCloseWindow mCoverCloseWindow;
        DeviceDetectWindow mDeviceDetectWindow;
        /// <summary>
        /// Update state: 0 idle, 1 start, 2 waiting for readiness, 3 sending blocks, 4 CRC sent.
        /// FwUpdateSeq and OnMcuFwUpdatePreparationResult move between the states.
        /// </summary>
        private int mUpdateSeq = 0;
        /// <summary>
        /// mIdx is the block index used as the copy source offset (mIdx * 512). mRemain is the
        /// number of bytes not yet sent, and mCopySize is the length of the last block copied.
        /// </summary>
        private int mIdx;
        private int mRemain;
        private int mCopySize;
        private ProgressBarWindow mProgressBarWindow;

        /// <summary>
        /// Cover and device-detect notifications act only while the delegate's runtime class name
        /// equals one of these three strings.
        /// </summary>
        private const string MEASURING_PAGE = "MeasuringPage";
        private const string MEASURE_START_PAGE = "MeasureStartPage";
        private const string SELFTEST_PAGE = "SelfTestPage";

        public SettingControllerDelegate mDelegate = null;

        /// <summary>
        /// Lazily creates the shared instance on first use; every caller after that gets the same
        /// object and its state.
        /// </summary>
        public static SettingController SharedManager()
        {
            if (mSettingController == null)
            {
                mSettingController = new SettingController();
            }
            return mSettingController;
        }

        /// <summary>
        /// Registers this object as the controller's delegate right away, so controller callbacks
        /// arrive here from construction on.
        /// </summary>
        public SettingController()
        {
            mCommunicateController = CommunicateController.SharedManager();
            mCommunicateController.communicateControllerDelegate = this;
            mDeviceSetting = new DeviceSetting();
            mUserDBManager = new UserInformationDatabaseManager();
            mApiManager = ApiManager.SharedManager();
            mUserInfo = new UserInformation();
        }

        /// <summary>
        /// SetDelegate and ResetDelegate attach this object to the shared controller and detach it
        /// again, so another receiver can take the callbacks.
        /// </summary>
        public void SetDelegate()
        {
            mCommunicateController.communicateControllerDelegate = this;
        }

        public void ResetDelegate()
        {
            mCommunicateController.communicateControllerDelegate = null;
        }

        /// <summary>
        /// Starts the settings read chain with command 1073; the replies carry it on in
        /// ExecuteDeviceSettingGet. Returns false only when the first send fails.
        /// </summary>
        public bool GetDeviceSettingRequest()
        {
            CommunicationCommander commander = new CommunicationCommander();
            byte[] cmd = commander.GetCommand(1073, null);
            bool result = true;
            // The flag is raised before the send so that the reply is routed to
            // ExecuteDeviceSettingGet; a failed send lowers it again.
            mIsDeviceSettingGetting = true;
            if (!mCommunicateDevice.sendData(cmd))
            {
                result = false;
                mIsDeviceSettingGetting = false;
            }
            return result;
        }

        public DeviceSetting GetDeviceSetting() { return mDeviceSetting; }

        /// <summary>
        /// Every Update method works the same way: it sends a one-byte command and, only after a
        /// successful send, stages a clone with the new value. The clone is committed when
        /// onDataReceive sees command 0.
        /// </summary>
        public bool UpdateTemperatureCompensation(byte data)
        {
            CommunicationCommander commander = new CommunicationCommander();
            byte[] convertData = new byte[1];
            bool ret = true;
            convertData[0] = data;
            byte[] cmd = commander.GetCommand(1072, convertData);

            if (mCommunicateDevice.sendData(cmd))
            {
                // Cloning keeps mDeviceSetting unchanged until the device acknowledges, so a
                // rejected or missing reply leaves the confirmed values in place.
                mDeviceSettingTmp = (DeviceSetting)mDeviceSetting.Clone();
                mDeviceSettingTmp.SetTemperatureCompensation(Convert.ToBoolean(data));
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Unlike temperature compensation and eco mode, the raw byte is stored here, not converted
        /// to bool.
        /// </summary>
        public bool UpdateCapacitanceSwitch(byte data)
        {
            CommunicationCommander commander = new CommunicationCommander();
            byte[] convertData = new byte[1];
            bool ret = true;
            convertData[0] = data;
            byte[] cmd = commander.GetCommand(818, convertData);

            if (mCommunicateDevice.sendData(cmd))
            {
                mDeviceSettingTmp = (DeviceSetting)mDeviceSetting.Clone();
                mDeviceSettingTmp.SetCapacitanceSwitch(data);
            }
            else
            {
                ret = false;
            }
            return ret;
        }


        /// <summary>
        /// Convert.ToBoolean turns any nonzero byte into true, so 0 turns eco mode off and 1 or any
        /// other value turns it on.
        /// </summary>
        public bool UpdateEcoMode(byte data)
        {
            CommunicationCommander commander = new CommunicationCommander();
            byte[] convertData = new byte[1];
            bool ret = true;
            convertData[0] = data;
            byte[] cmd = commander.GetCommand(1104, convertData);

            if (mCommunicateDevice.sendData(cmd))
            {
                mDeviceSettingTmp = (DeviceSetting)mDeviceSetting.Clone();
                mDeviceSettingTmp.SetEcoMode(Convert.ToBoolean(data));
            }
            else
            {
                ret = false;
            }
            return ret;
        }


        /// <summary>
        /// After a successful send, the following replies are dispatched by the switch in
        /// onDataReceive.
        /// </summary>
        public bool StartSelftest()
        {
            CommunicationCommander commander = new CommunicationCommander();
            byte[] cmd = commander.GetCommand(320, null);

            bool ret = true;
            if (mCommunicateDevice.sendData(cmd))
            {
                // Clearing the flag makes the self-test replies (321, 322) reach the command
                // switch in onDataReceive, not the settings chain.
                mIsDeviceSettingGetting = false;
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Stores the raw byte as the display value, staged like the other Update methods.
        /// </summary>
        public bool UpdateDisplayValue(byte data)
        {
            CommunicationCommander commander = new CommunicationCommander();
            byte[] convertData = new byte[1];
            bool ret = true;
            convertData[0] = data;
            byte[] cmd = commander.GetCommand(1027, convertData);

            if (mCommunicateDevice.sendData(cmd))
            {
                mDeviceSettingTmp = (DeviceSetting)mDeviceSetting.Clone();
                mDeviceSettingTmp.SetDisplayValue(data);
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        public string SerialNo()
        {
            return mCommunicateController.SerialNo();
        }

        public int ParameterVersion()
        {
            return mCommunicateController.ParameterVersion();
        }

        /// <summary>
        /// Central receive path for raw device packets: it either continues the settings read chain
        /// or decodes the command number and acts on it.
        /// </summary>
        public void onDataReceive(byte[] data)
        {
            CommunicationCommander commander = new CommunicationCommander();
            if (mIsDeviceSettingGetting == true)
            {
                this.ExecuteDeviceSettingGet(data);
                return;
            }

            byte[] length = new byte[1];
            int command;
            command = commander.CheckCommand(data, ref length);
            switch (command)
            {
                // Command 0 is treated as the acknowledgement of a staged write. The pending clone
                // replaces the confirmed setting, and the callback gets the result.
                case 0:
                    // The copy happens only when the staged values differ; the callback is made
                    // either way.
                    if (!mDeviceSetting.Equals(mDeviceSettingTmp))
                    {
                        mDeviceSetting = (DeviceSetting)mDeviceSettingTmp.Clone();
                    }
                    if (mCallback != null)
                    {
                        mCallback.onSettingUpdateComplete(mDeviceSetting);
                    }
                    break;
                // Self-test countdown: the first two payload bytes form a big-endian number passed
                // to the callback.
                case 321:
                    List<byte> res = commander.GetCommandPacket(command, data);
                    int temp;
                    // Example: payload bytes 0x01 and 0x2C give (0x01 << 8) + 0x2C = 300.
                    temp = ((res[0] << 8) & 0xFF00) + res[1];
                    if (mCallback != null)
                    {
                        mCallback.onGetSelftestCountDown(temp);
                    }
                    break;
                case 322:
                    List<byte> response = commander.GetCommandPacket(command, data);
                    byte resultStatus = response[0];
                    byte electrodeState = response[1];
                    byte opticalLensState = response[2];
                    byte glassPlateState = response[3];
                    byte glassPlateGap = response[4];
                    byte mirrorState = response[5];
                    byte humidity = response[6];
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each reply stores one setting and picks the next request: 1074 to 1105, 1106 to 1024,
        /// 1025 to 818, 819 to 1169, and 1170 ends the chain by clearing the flag.
        /// </summary>
        private void ExecuteDeviceSettingGet(byte[] data)
        {
            CommunicationCommander commander = new CommunicationCommander();
            byte[] originalLength = null;
            // The reply's command number is worked out with CheckCommand and used both to extract
            // the payload and to select the case below.
            List<byte> response = commander.GetCommandPacket(commander.CheckCommand(data, ref originalLength), data);
            int command;
            command = commander.CheckCommand(data, ref originalLength);
            byte[] nextCommand = null;
            switch (command)
            {
                case 1074:
                    mDeviceSetting.SetTemperatureCompensation(Convert.ToBoolean(response[0]));
                    nextCommand = commander.GetCommand(1105, null);
                    break;
                case 1106:
                    mDeviceSetting.SetEcoMode(Convert.ToBoolean(response[0]));
                    nextCommand = commander.GetCommand(1024, null);
                    break;
                case 1025:
                    mDeviceSetting.SetDisplayValue(Convert.ToByte(response[0]));
                    nextCommand = commander.GetCommand(818, null);
                    break;
                case 819:
                    mDeviceSetting.SetCapacitanceSwitch(Convert.ToByte(response[0]));
                    nextCommand = commander.GetCommand(1169, null);
                    // The flag stays set while the last request goes out, so that reply is
                    // also handled by this method.
                    mIsDeviceSettingGetting = true;
                    break;
                case 1170:
                    mDeviceSetting.SetDateTimerDisplayMode(Convert.ToByte(response[0]));
                    mIsDeviceSettingGetting = false;
                    Common.Log("本体設定取得完了");
                    break;
                // An unexpected reply sends nothing further, and the flag stays as it was.
                default:
                    break;
            }
            // If a follow-up request cannot be sent, the chain is abandoned and the flag cleared,
            // so later packets go back to the normal switch.
            if ((nextCommand != null) && (!mCommunicateDevice.sendData(nextCommand)))
            {
                Common.Log("コマンド送信失敗");
                mIsDeviceSettingGetting = false;
            }
        }

        public bool IsDeviceConnected()
        {
            return mCommunicateController.IsDeviceConnected();
        }

        public bool IsDeviceConnecting()
        {
            return mCommunicateController.IsDeviceConnecting();
        }

        /// <summary>
        /// Takes the controller callbacks back before starting a measurement, and clears the
        /// overlay guards so that a new cover or device error can show again.
        /// </summary>
        public void ReqMeasureStart(bool isReMeasure)
        {
            mCommunicateController.communicateControllerDelegate = this;
            mCommunicateController.ReqMeasureStart(isReMeasure);
            mIsCoverErrDisplay = false;
            mIsDeviceErrDisplay = false;
        }

        /// <summary>
        /// Records the re-measure request and takes back the controller callbacks; no command is
        /// sent here.
        /// </summary>
        public void ReMeasureReq()
        {
            mIsReMeasureReq = true;
            mCommunicateController.communicateControllerDelegate = this;
        }

        /// <summary>
        /// On success, the countdown reported by the device seeds mCountdown, the page is told, and
        /// the one-second timer starts.
        /// </summary>
        public void OnMeasureStartSeqFinished(int result, int measureCountdown)
        {
            if (result == RESULT_SUCCESS)
            {
                mMeasureCountdown = measureCountdown;
                mCountdown = mMeasureCountdown;
                Common.Log("カウントダウン値 = " + Convert.ToString(mCountdown));
                if (mDelegate != null)
                {
                    mDelegate.OnMeasureStartSeqFinished(result, measureCountdown);
                }
                // StartTimeoutTimer also pushes the starting countdown to the page, so the page
                // sees the initial value before the first tick.
                StartTimeoutTimer();
            }
            else
            {
                // The error dialog and the failure notice appear only when a page is attached;
                // with no delegate the failure is silent.
                if (mDelegate != null)
                {
                    Common.ShowError(Common.GetResource("WD_COMM_STATE_03"));
                    mDelegate.OnMeasureStartSeqFinished(result, 0);
                }
            }
        }

        public void OnMeasureActionFinished(MeasurementData measureData)
        {
            if (mDelegate != null)
            {
                mDelegate.ShowResultView(measureData);
            }
        }

        /// <summary>
        /// Copies set, point and photo from the current measurement point into the data, and sets
        /// Result by comparing Value with the two reference values.
        /// </summary>
        private MeasurementData MakeMeasurementData(MeasurementData data)
        {
            data.Set = mMeasurementPoint.Set;
            data.Point = mMeasurementPoint.Point;
            data.Photo = mMeasurementPoint.Photo;

            string resultFlag = "0";
            // Example with RefValue1 = 200 and RefValue2 = 500: a value of 150 gives "0", 300
            // gives "1", and 600 gives "2". Values equal to RefValue1 count as "0", and values
            // equal to RefValue2 count as "1".
            if (data.Value <= mMeasurementPoint.RefValue1) { resultFlag = "0"; }
            else if (data.Value > mMeasurementPoint.RefValue2) { resultFlag = "2"; }
            else { resultFlag = "1"; }
            data.Result = resultFlag;

            data.RefValue1 = mMeasurementPoint.RefValue1;
            data.RefValue2 = mMeasurementPoint.RefValue2;

            return data;
        }

        /// <summary>
        /// Starts a past-data sync in the controller and then makes this object the receiver of its
        /// callbacks.
        /// </summary>
        public void ReqDataSynchronization()
        {
            mCommunicateController.ReqDataSynchronization();
            mCommunicateController.communicateControllerDelegate = this;
        }

        public void ReqDataSynchronizationFinish()
        {
            mCommunicateController.ReqDataSynchronizationFinish();
        }

        /// <summary>
        /// Returns true only when the bundled firmware image has a parseable version newer than the
        /// stored device version. It resets the file version to -1 first, so a failed parse means
        /// no update.
        /// </summary>
        public bool CheckFwVersion()
        {
            mDlgUpdateFw = new OpenFileDialog();
            bool ret = true;

            mMcuFwFileVersion = -1;
            this.ReadMcuFwFile();
            mIsMcuFwUpdate = false;
            this.CheckMcuFwVersion();
            if (!mIsMcuFwUpdate)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Caches the device firmware version; CheckMcuFwVersion compares against this cache, so
        /// call this first or the comparison uses 0.
        /// </summary>
        public int GetMcuFwVersion()
        {
            mMcuFwVersion = mCommunicateController.GetMcuFwVersion();
            return mMcuFwVersion;
        }

        public int GetBleFwVersion()
        {
            mBleFwVersion = mCommunicateController.GetBleFwVersion();
            return mBleFwVersion;
        }

        public int GetMcuFileVersion()
        {
            return mMcuFwFileVersion;
        }

        /// <summary>
        /// Loads the embedded firmware resource and decrypts it. Either step failing leaves
        /// mMcuFwFile null.
        /// </summary>
        public void ReadMcuFwFile()
        {
            byte[] encryptedData = ReadTypeFiles();
            mMcuFwFile = this.decryptData(encryptedData);
        }

        /// <summary>
        /// Sets mIsMcuFwUpdate only for a strictly newer file version; equal or older versions, and
        /// an unparsed version (below 0), leave it unchanged.
        /// </summary>
        public void CheckMcuFwVersion()
        {
            if (mMcuFwFileVersion < 0)
            {
                return;
            }

            if (mMcuFwFileVersion > mMcuFwVersion)
            {
                mIsMcuFwUpdate = true;
                return;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// After the user confirms, reclaims the controller callbacks and starts state 1. If no
        /// image is loaded, state 1 falls back to idle and the method returns before any progress
        /// window opens.
        /// </summary>
        public void ReqMcuFwUpdateReq()
        {
            if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_07")))
            {
                mCommunicateController = CommunicateController.SharedManager();
                mCommunicateController.communicateControllerDelegate = this;
                this.mUpdateSeq = 1;
                this.FwUpdateSeq();
                if (mMcuFwFile == null)
                {
                    return;
                }

                // ShowDialog is modal; the update goes on through controller callbacks while the
                // progress window is open.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    mProgressBarWindow = new ProgressBarWindow(mMcuFwFile.Length);
                    try { mProgressBarWindow.ShowDialog(); } catch (Exception e) { Common.Log(e.ToString()); }
                }));
            }
        }

        public void ReqPastDataCount()
        {
            mCommunicateController.communicateControllerDelegate = this;
            mCommunicateController.ReqPastDataCount();
        }

        public void McuFwUpdateStart()
        {
            this.McuFwVerSend();
        }

        /// <summary>
        /// Parses the version from the four characters after the name prefix and reads the embedded
        /// file bytes. Any exception is logged and yields null.
        /// </summary>
        private byte[] ReadTypeFiles()
        {
            byte[] ret;
            try
            {
                string[] fileSplitStringArray = { "\\" };
                string[] fieldSplitStringArray = { "Lumitester_" };
                string[] postSplitStringArray = { ".bin" };
                // The name is split on a backslash, then on the prefix, then on the extension. For
                // the constant this leaves "0204" in post[0].
                string[] preSplit = SettingController.MCU_FW_FILE_NAME.Split(fileSplitStringArray, StringSplitOptions.None);
                string filename = preSplit[preSplit.Length - 1];
                string[] postSplit = filename.Split(fieldSplitStringArray, StringSplitOptions.None);
                string[] post = postSplit[postSplit.Length - 1].Split(postSplitStringArray, StringSplitOptions.None);
                string[] ret_temp = new string[4] { "0", "0", "0", "0" };

                // Each character becomes one hex nibble. Starting from -1 and reading "0204", the
                // value becomes 0xFFFF0204 after four shifts and adds.
                for (int i = 0; i < 4; i++)
                {
                    mMcuFwFileVersion <<= 4;
                    ret_temp[i] = post[0].Substring(i, 1);
                    mMcuFwFileVersion += UtilParse.TryParseInt(ret_temp[i]);
                }
                // The mask removes the upper bits left by the -1 seed: 0xFFFF0204 becomes 0x0204,
                // which is 516.
                mMcuFwFileVersion &= 0xFFFF;
                string assemblyLocation = string.Empty;
                string bodyLocation = "/View/Main/Setting/UpdateFirmware/FW_UPDATE_FILES/";
                // The file is loaded as a WPF application resource from the relative pack path. An
                // exception here comes after the version is already set, so the version can be
                // valid while the returned data is null.
                StreamResourceInfo sri = System.Windows.Application.GetResourceStream(new Uri(assemblyLocation + bodyLocation + SettingController.MCU_FW_FILE_NAME, UriKind.Relative));
                Stream s = sri.Stream;
                using (Stream file = s)
                {
                    ret = ReadBinaryData(file);
                }
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Copies the whole stream into memory in chunks of up to 202752 bytes, and stops when Read
        /// returns 0.
        /// </summary>
        public static byte[] ReadBinaryData(Stream st)
        {
            byte[] data = new byte[202752];
            byte[] ret;
            using (MemoryStream ms = new MemoryStream())
            {
                while (true)
                {
                    int readSize = st.Read(data, 0, data.Length);
                    if (readSize <= 0)
                    {
                        break;
                    }
                    ms.Write(data, 0, readSize);
                }
                ret = ms.ToArray();
            }
            return ret;
        }

        /// <summary>
        /// The guard is checked before dispatching but set inside the dispatched action, on the UI
        /// thread.
        /// </summary>
        private void DisplayCoverError()
        {
            if (mIsCoverErrDisplay)
            {
                return;
            }

            this.Dispatcher.Invoke((Action)(() =>
            {
                mIsCoverErrDisplay = true;
                mCoverCloseWindow = new CoverCloseWindow();
                mCoverCloseWindow.Text = Common.GetResource("WD_NOTIFY_01");
                try { mCoverCloseWindow.Show(); } catch (Exception e) { Common.Log(e.ToString()); }
            }));
        }

        /// <summary>
        /// Resets the guard only when a window was open, so a stale true flag stays set if the
        /// window reference is already null.
        /// </summary>
        private void CloseCoverError()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (mCoverCloseWindow != null)
                {
                    mCoverCloseWindow.Close();
                    mCoverCloseWindow = null;
                    mIsCoverErrDisplay = false;
                }
            }));
        }

        private void DisplayDeviceError()
        {
            if (mIsDeviceErrDisplay)
            {
                return;
            }

            this.Dispatcher.Invoke((Action)(() =>
            {
                mIsDeviceErrDisplay = true;
                mDeviceDetectWindow = new DeviceDetectWindow();
                mDeviceDetectWindow.Text = Common.GetResource("WD_NOTIFY_02");
                try { mDeviceDetectWindow.Show(); } catch (Exception e) { Common.Log(e.ToString()); }
            }));
        }

        private void CloseDeviceError()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (mDeviceDetectWindow != null)
                {
                    mDeviceDetectWindow.Close();
                    mDeviceDetectWindow = null;
                    mIsDeviceErrDisplay = false;
                }
            }));
        }

        /// <summary>
        /// Runs one step for each successful reply passed on by OnMcuFwUpdateInProgress. In state 2
        /// it asks again whether the device is ready, and states 0 and others do nothing.
        /// </summary>
        private void FwUpdateSeq()
        {
            switch (mUpdateSeq)
            {
                case 0:
                    break;
                case 1:
                    if (mMcuFwFile == null)
                    {
                        mUpdateSeq = 0;
                        break;
                    }
                    mUpdateSeq = 2;
                    this.McuFwUpdateStart();
                    break;
                case 2:
                    this.McuFwUpdatePreparationCheck();
                    break;
                case 3:
                    {
                        // Advances past the block just acknowledged. Example with a 1300-byte
                        // image: offsets 512 and 1024 lead to more blocks (512 bytes, then 276),
                        // and offset 1536 is at or past 1300, so the CRC is sent.
                        mMcuFwFileIndex += 512;
                        mMcuFwBlockNo++;
                        if (mMcuFwFileIndex >= mMcuFwFile.Length)
                        {
                            mRemain = 0;
                            this.McuFwCrcSend();
                            mUpdateSeq++;
                            break;
                        }
                        mIdx++;
                        // mCopySize still holds the previous block's length here, so mRemain drops
                        // by the bytes already sent before the next block is sized.
                        mRemain -= mCopySize;
                        this.McuFwBlockSend();
                        break;
                    }
                case 4:
                    {
                        // The true argument marks the progress bar as finished, and the state
                        // returns to idle.
                        mProgressBarWindow.SetProgressBar(mMcuFwFile.Length - mRemain, true);
                        mUpdateSeq = 0;
                        Common.Log("<MCU F/W>更新完了");
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Control message with flag byte 0x01 followed by the file version, high byte first. For
        /// 0x0204 this sends 01 02 04.
        /// </summary>
        private void McuFwVerSend()
        {
            byte[] data = new byte[3];
            byte info = 0x01;
            data[0] = info;
            data[1] = (byte)((mMcuFwFileVersion & 0xFF00) >> 8);
            data[2] = (byte)((mMcuFwFileVersion & 0xFF));
            mCommunicateController.ReqMcuFwUpdateControlReq(data);
        }

        private void McuFwUpdatePreparationCheck()
        {
            mCommunicateController.ReqMcuFwUpdatePreparationCheckReq();
        }

        /// <summary>
        /// Builds a 516-byte packet: a 4-byte header, then up to 512 image bytes. When the last
        /// block is short, the unused tail stays zero.
        /// </summary>
        private void McuFwBlockSend()
        {
            // The progress bar shows bytes sent before this block, so it trails by one block until
            // the CRC step.
            mProgressBarWindow.SetProgressBar(mMcuFwFile.Length - mRemain);
            byte[] data = new byte[512 + 4];
            if (mRemain < 512)
            {
                mCopySize = mRemain;
            }
            else
            {
                mCopySize = 512;
            }

            // The block number is sent high byte first, followed by the bitwise complement of each
            // byte. Block 1 gives 00 01 FF FE.
            data[0] = (byte)((mMcuFwBlockNo >> 8));
            data[1] = (byte)(mMcuFwBlockNo & 0xFF);
            data[2] = (byte)(~(mMcuFwBlockNo >> 8));
            data[3] = (byte)(~mMcuFwBlockNo & 0xFF);
            Array.Copy(mMcuFwFile, mIdx * 512, data, 4, mCopySize);
            mCommunicateController.ReqMcuFwUpdateReq(data);
        }

        /// <summary>
        /// Sends flag byte 0x00 and the CRC-16 of the whole decrypted image, high byte first, to
        /// close the transfer.
        /// </summary>
        private void McuFwCrcSend()
        {
            mProgressBarWindow.SetProgressBar(mMcuFwFile.Length - mRemain);
            byte[] data = new byte[3];
            CrcCalcurator crctesw = new CrcCalcurator();

            ushort crc = (ushort)crctesw.GetCrc16CcitMsb(mMcuFwFile, 0, mMcuFwFile.Length);
            data[0] = 0x00;
            data[1] = (byte)(crc >> 8);
            data[2] = (byte)(crc & 0xFF);
            mCommunicateController.ReqMcuFwUpdateControlReq(data);
        }

        /// <summary>
        /// Returns the AES-decrypted bytes. Null input, or a decryption exception (which is
        /// logged), gives null.
        /// </summary>
        public byte[] decryptData(byte[] encryptedData)
        {
            try
            {
                Aes128 accessAes = new Aes128();
                if (encryptedData == null)
                {
                    return null;
                }
                byte[] decryptedData = accessAes.Decrypt(encryptedData);
                return decryptedData;
            }
            catch (Exception e)
            {
                Common.AddLog("FW decrypt failed...", e.ToString());
            }
            return null;

        }

        public void DisplayLumitesterError(int errorcode)
        {
            if (mDelegate != null)
            {
                mDelegate.DisplayLumitesterError(errorcode);
            }
        }

        public void CloseLumitesterError()
        {
            if (mDelegate != null)
            {
                mDelegate.CloseLumitesterError();
            }
        }

        /// <summary>
        /// Any successful reply moves the update state machine forward by one step. A failure shows
        /// an error and closes the progress window but leaves mUpdateSeq as it is.
        /// </summary>
        public void OnMcuFwUpdateInProgress(int result)
        {
            if (result == RESULT_SUCCESS)
            {
                FwUpdateSeq();
            }
            else
            {
                Common.ShowError(Common.GetResource("WD_ERR_12"));
                this.Dispatcher.Invoke((Action)(() =>
                {
                    mProgressBarWindow.Close();
                }));
            }
        }

        /// <summary>
        /// Acts only in state 2. When the device is ready, the block counters are reset and block 0
        /// goes out; otherwise the readiness check is repeated.
        /// </summary>
        public void OnMcuFwUpdatePreparationResult(int result, bool isPreparationOk)
        {
            if (result == RESULT_SUCCESS)
            {
                if (mUpdateSeq == 2)
                {
                    if (isPreparationOk)
                    {
                        Common.Log("F/W更新準備 = 完了!!");
                        mUpdateSeq++;
                        mMcuFwFileIndex = 0;
                        mMcuFwBlockNo = 0;
                        mIdx = 0;
                        mRemain = mMcuFwFile.Length;
                        McuFwBlockSend();
                    }
                    else
                    {
                        Common.Log("F/W更新準備 = 未完了!!");
                        // Waits one second before asking again, which blocks the calling thread;
                        // polling goes on until the device is ready or reports an error.
                        System.Threading.Thread.Sleep(1000);
                        McuFwUpdatePreparationCheck();
                    }
                }
            }
            else
            {
                Common.ShowError(Common.GetResource("WD_ERR_12"));
                this.Dispatcher.Invoke((Action)(() =>
                {
                    mProgressBarWindow.Close();
                }));
            }
        }

        /// <summary>
        /// Logs the outcome and passes the result and past-data count to the page unchanged.
        /// </summary>
        public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount)
        {
            if (result == RESULT_SUCCESS)
            {
                Common.Log("同期開始要求:成功;");
            }
            else if (result == RESULT_ERROR)
            {
                Common.Log("同期開始要求:失敗");
            }

            if (mDelegate != null)
            {
                mDelegate.OnDataSynchronizationStartSeqFinished(result, pastDataCount);
            }
        }
        public void OnDataSynchronizationErrorFinished()
        {
            mDelegate.OnDataSynchronizationErrorFinished();
        }
        public void OnDataSynchronizationDataReceived(MeasurementData pastData)
        {
            if (mDelegate != null)
            {
                mDelegate.OnDataSynchronizationDataReceived(pastData);
            }
        }

        /// <summary>
        /// Acts only while a measuring, measure-start or self-test page is the delegate. An opened
        /// cover stops the countdown, reports TIMER_STOP and shows the cover overlay; a closed
        /// cover is only logged.
        /// </summary>
        public void OnNotificationCoverStatusChanged(bool isCoverOpen)
        {
            if (mDelegate != null)
            {
                string deriveType = mDelegate.GetType().Name;
                if (deriveType.Equals(MEASURING_PAGE) || deriveType.Equals(MEASURE_START_PAGE) || deriveType.Equals(SELFTEST_PAGE))
                {
                    mIsCoverWatching = true;
                    if (isCoverOpen)
                    {
                        Common.Log("蓋開検知!!");
                        mIsCoverOpen = true;
                        mCountdown = TIMER_STOP;
                        mDelegate.OnSetCountdown(mCountdown);
                        this.StopTimeoutTimer();
                        this.DisplayCoverError();
                    }
                    else
                    {
                        Common.Log("蓋閉検知!!");
                    }
                }
            }
        }

        /// <summary>
        /// Runs entirely on the UI thread. Loss of detection stops the countdown and shows the
        /// device overlay, while detection is only logged.
        /// </summary>
        public void OnNotificationDeviceDetectChanged(bool isDeviceDetect)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (mDelegate != null)
                {
                    string deriveType = mDelegate.GetType().Name;
                    if (deriveType.Equals(MEASURING_PAGE) || deriveType.Equals(MEASURE_START_PAGE) || deriveType.Equals(SELFTEST_PAGE))
                    {
                        if (isDeviceDetect)
                        {
                            Common.Log("試薬取り出して");
                        }
                        else
                        {
                            Common.Log("試薬挿入して");
                            mCountdown = TIMER_STOP;
                            mDelegate.OnSetCountdown(mCountdown);
                            this.StopTimeoutTimer();
                            this.DisplayDeviceError();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// The end of watching only closes the cover overlay; the countdown is not restarted.
        /// </summary>
        public void OnNotificationCoverWatchEnded()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                Common.Log("蓋開閉検知解除");
                this.CloseCoverError();
            }));
        }

        public void OnNotificationDeviceWatchEnded()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                Common.Log("デバイス検知解除");
                this.CloseDeviceError();
            }));
        }

        /// <summary>
        /// An error code of 0 means the error has cleared, so the page is told to close its error
        /// display.
        /// </summary>
        public void OnNotificationErrorOccurred(int errorInformation)
        {
            if (errorInformation != 0)
            {
                this.DisplayLumitesterError(errorInformation);
            }
            else
            {
                this.CloseLumitesterError();
            }
        }

        /// <summary>
        /// Stops the countdown and aborts any firmware update in progress (closing its progress
        /// window and setting the state to idle). It then closes both overlays, refreshes the main
        /// page image and tells the page.
        /// </summary>
        public void OnDisconnected()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                this.StopTimeoutTimer();
                Common.ShowError(Common.GetResource("WD_COMM_STATE_05"));
                if (mUpdateSeq != 0)
                {
                    if (mProgressBarWindow != null)
                    {
                        mProgressBarWindow.Close();
                    }
                    mUpdateSeq = 0;
                }
                this.CloseCoverError();
                this.CloseDeviceError();
                MainPage.SharedManager().DisplayDeviceImage();
                if (mDelegate != null)
                {
                    mDelegate.OnDisconnected();
                }
            }));
        }


        public void ReqSelfTestCleaning()
        {
            mCommunicateController.ReqSelfTestClearning();
        }

        /// <summary>
        /// Stops any running timer first, so only one one-second timer drives mCountdown at a time.
        /// </summary>
        public void StartTimeoutTimer()
        {
            if (mIntervalTimer != null)
            {
                this.StopTimeoutTimer();
            }

            mIntervalTimer = NSTimer.scheduledTimerWithTimeInterval(1.0f, this, this.OnTimerInterval, null, true);
            mIntervalTimer.start();
            if (mDelegate != null)
            {
                mDelegate.OnSetCountdown(mCountdown);
            }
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
        /// Example: starting at 3, the ticks report 2, 1 and 0. At 0 the value becomes TIMER_STOP
        /// and the timer stops. While the value is TIMER_STOP it is reported without being
        /// decremented.
        /// </summary>
        public void OnTimerInterval(NSTimer timer)
        {
            if (mCountdown != TIMER_STOP)
            {
                mCountdown--;
            }
            Common.Log("カウントダウン値 = " + Convert.ToString(mCountdown));

            if (mDelegate != null)
            {
                mDelegate.OnSetCountdown(mCountdown);
            }

            if (mCountdown == 0)
            {
                mCountdown = TIMER_STOP;
                this.StopTimeoutTimer();
            }
        }

        /// <summary>
        /// Closes the windows directly, without the Close helpers, because it already runs on the
        /// dispatcher. Overlays and flags are reset only when a page is attached.
        /// </summary>
        public void OnNotificationMeasureCanceled()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (mDelegate != null)
                {
                    if (mDeviceDetectWindow != null)
                    {
                        mDeviceDetectWindow.Close();
                        mDeviceDetectWindow = null;
                    }

                    if (mCoverCloseWindow != null)
                    {
                        mCoverCloseWindow.Close();
                        mCoverCloseWindow = null;
                    }
                    mDelegate.OnMeasureCanceled();
                    mIsDeviceErrDisplay = false;
                    mIsDeviceWatching = false;
                    mIsCoverErrDisplay = false;
                    mIsCoverWatching = false;
                }
            }));
        }

        /// <summary>
        /// Reads the login user sequence from preferences; the record itself comes from the user
        /// database manager.
        /// </summary>
        public UserInformation GetLoginUserInformation()
        {
            int loginUserSeq = AppPreferences.GetLoginUserSeq();
            SearchCondition.Equal("user_seq", loginUserSeq);
            UserInformation userInformation = mUserDBManager.GetLoginUserInformation();
            return userInformation;
        }

        /// <summary>
        /// On success, an administrator session also gets a saved measurer entry (name from UserID)
        /// before the user record is saved locally. A failed local save reports the generic error
        /// resource.
        /// </summary>
        public void UpdateUserInformation(UserInformation userInformation)
        {
            // The handler starts as null so the lambda can refer to itself and unsubscribe on its
            // first call; repeated requests therefore never stack handlers.
            Action<bool, string> handler = null;
            handler = (result, apiErrorCode) =>
            {
                mUserDBManager.OnUpdateUserFinished -= handler;
                if (result)
                {
                    MeasurerController measurerContoller = new MeasurerController();
                    if (measurerContoller.IsNowAdministrator())
                    {
                        SavedMeasurer measurer = new SavedMeasurer();
                        measurer.MeasurerName = userInformation.UserID;
                        measurer.UserSeq = userInformation.UserSeq;
                        SavedMeasurerController saveMeasurerController = new SavedMeasurerController();
                        saveMeasurerController.SaveMeasurer(measurer);
                    }

                    bool saveResult = mUserDBManager.SaveUserInformation(userInformation);
                    if (saveResult == true)
                    {
                        OnResponseReceived(true, "");
                    }
                    else
                    {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
                else
                {
                    // A non-empty API message is passed on; otherwise the generic error resource
                    // is used.
                    string retStr = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (retStr.Length > 0)
                    {
                        OnResponseReceived(false, retStr);
                    }
                    else
                    {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
            };
            mUserDBManager.OnUpdateUserFinished += handler;
            mUserDBManager.UpdateUser(userInformation);
        }

        /// <summary>
        /// Uses the same one-shot handler pattern but listens on the manager's OnResponseReceived
        /// event, not OnUpdateUserFinished.
        /// </summary>
        public void ChangePassword(UserInformation userInformation, string newPassword)
        {
            Action<bool, string> handler = null;
            handler = (result, apiErrorCode) =>
            {
                mUserDBManager.OnResponseReceived -= handler;
                if (result)
                {
                    OnResponseReceived(true, "");
                }
                else
                {
                    string retStr = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (!retStr.Equals(string.Empty))
                    {
                        OnResponseReceived(false, retStr);
                    }
                    else
                    {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
            };
            mUserDBManager.OnResponseReceived += handler;
            mUserDBManager.ChangePassword(userInformation, newPassword);
        }

        /// <summary>
        /// On failure: an integer error code of 0 gives the WD_ERR_02 message, any other non-empty
        /// code gives the API message, and an empty code gives the generic error resource.
        /// </summary>
        public void ReissuePassword(string mailAddress)
        {
            Action<bool, string> handler = null;
            handler = (result, apiErrorCode) =>
            {
                mUserDBManager.OnResponseReceived -= handler;
                if (result)
                {
                    OnResponseReceived(true, "");
                }
                else
                {
                    string retStr = ApiManager.GetApiErrorMessage(apiErrorCode);
                    int errorCode = ApiManager.GetIntApiErrorCode(apiErrorCode);
                    if (errorCode == 0)
                    {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_02"));
                    }
                    else if (!apiErrorCode.Equals(""))
                    {
                        OnResponseReceived(false, retStr);
                    }
                    else
                    {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
            };
            mUserDBManager.OnResponseReceived += handler;
            mUserDBManager.ReissuePassword(mailAddress);
        }

        /// <summary>
        /// Resets the database user and stores NO_USER as the login sequence; the return value is
        /// the result of that preference save.
        /// </summary>
        public bool Logout()
        {
            Database.ResetUser();
            return AppPreferences.SaveLoginUserSeq(Common.NO_USER);
        }

        /// <summary>
        /// Reports the deletion result through OnResponseReceived, with the same message choice as
        /// ChangePassword.
        /// </summary>
        public void DeleteAccount(UserInformation userInformation)
        {
            Action<bool, string> handler = null;
            handler = (result, apiErrorCode) =>
            {
                mUserDBManager.OnResponseReceived -= handler;
                if (result)
                {
                    OnResponseReceived(true, "");
                }
                else
                {
                    string retStr = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (!retStr.Equals(string.Empty))
                    {
                        OnResponseReceived(false, retStr);
                    }
                    else
                    {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
            };
            mUserDBManager.OnResponseReceived += handler;
            mUserDBManager.DeleteAccount(userInformation);
        }

        /// <summary>
        /// These controller callbacks belong to the delegate interface, but this class does nothing
        /// when they arrive.
        /// </summary>
        public void OnConnectSeqFinished(int result, int fwVersion, int bleVersion, int parameterVersion)
        {
        }

        public void OnSettingSelfTestStartSeqFinished(int result, int countdown)
        {
        }

        public void OnSettingSelfTestResult(bool isSelfTestOk)
        {
        }

        public void OnSettingSelfTestCleaningStartSeqFinished(int result, int countdown)
        {
        }

        public void OnSettingTempratureCompensationSeqFinished(int result, bool isTemperatureCompensation)
        {
        }

        public void OnSettingDisplayButtonSeqFinished(int result, bool isEcoMode, int contrastParameter, int capacitanceSensitiveLevel)
        {
        }

        public void OnSettingDateTimeSeqFinished(int result, bool isDateDisplay, int displayFormat)
        {
        }

        public void OnMeasurementDataEraseSeqFinished(int result)
        {
        }

        public void OnTestCourseSetResult(int result)
        {
        }

        /// <summary>
        /// Turns the controller's integer result into a bool for the page: 0 is success with the
        /// count, and anything else is failure with a count of 0.
        /// </summary>
        public void OnPastDataCountSeqFinished(int result, int pastDataCount)
        {
            if (result == 0)
            {
                mDelegate.OnPastDataCountSeqFinished(true, pastDataCount);
            }
            else
            {
                mDelegate.OnPastDataCountSeqFinished(false, 0);
            }
        }
    }

}
