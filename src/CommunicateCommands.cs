/*
 * Builds binary command frames for the device and maps command numbers to prepared request
 * objects. Each request class derives from Command and sets only mCommand in its constructor.
 * MakeCommand then wraps a payload as a header byte, two length bytes, two command bytes, the
 * payload and a two-byte CRC. CommandInformation creates one instance of each request class when
 * it is constructed and groups them by number range into six dictionaries. GetCommand picks the
 * dictionary from the range a number falls in.
 */
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    /// <summary>
    /// Base for the request types. A subclass sets mCommand, and callers pass the payload to
    /// MakeCommand, which refills the other fields on each call. One instance reused for several
    /// frames therefore keeps only the values of its last call.
    /// </summary>
    class Command
    {
        /// <summary>
        /// Written into frame bytes 1-2. It is the payload length plus 4, which counts the two
        /// command bytes and the two CRC bytes but not the header or the length field itself.
        /// </summary>
        protected int mLength;
        /// <summary>
        /// Two-byte command number, written high byte first into frame bytes 3-4; it stays zero
        /// unless a subclass constructor sets it.
        /// </summary>
        protected int mCommand;
        /// <summary>
        /// Copy of the caller's payload taken element by element, so later changes to the caller's
        /// array do not alter it.
        /// </summary>
        protected byte[] mPacket;
        /// <summary>
        /// CRC from the last MakeCommand call; only its low 16 bits reach the frame.
        /// </summary>
        protected int mCrc;
        protected byte[] mCommandBuffer;
        /// <summary>
        /// First byte of every frame built by MakeCommand; the CRC calculation starts after it.
        /// </summary>
        protected byte mHeader = 0xa5;

        /// <summary>
        /// <para>クラス概要 ：イニシャライザ</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        public Command()
        {
        }

        /// <summary>
        /// <para>メソッド名 ：MakeCommand</para>
        /// <para>メソッド概要 ：コマンド作成</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        /// <param name="packet"></param>
        /// <returns></returns>
        public byte[] MakeCommand(byte[] packet)
        {

            //CRCの計算に使用
            CrcCalcurator crcCalcurator = new CrcCalcurator();

            // A null packet counts as an empty payload, so the frame is only the 7 fixed bytes,
            // with a length field of 4.
            int packLen = 0;    //コマンドパケットの長さ

            //コマンドパケットの長さをパケットを用いて算出
            if (packet != null)
            {
                packLen = packet.Length;
            }

            //コマンドパケットの容量をパケットの長さを用いて確保
            mPacket = new byte[packLen];
            //パケットのデータをコマンドパケットにコピー
            for (int i = 0; i < packLen; i++)
            {
                mPacket[i] = packet[i];
            }

            //コマンドをバッファする変数の容量を確保
            mCommandBuffer = new byte[mPacket.Length + 7];

            //レングス情報（コマンド以下のデータ長）を計算
            mLength = mPacket.Length + 4;

            //生成したコマンドに、ヘッダ・レングス・コマンドをセット
            mCommandBuffer[0] = mHeader;
            // Lengths are split big-endian and cast to byte, so only the low 16 bits are sent, and
            // a payload above 65531 bytes does not fit the field. Example: a 3-byte payload gives
            // mLength 7, written as 0x00 0x07, in a 10-byte frame.
            mCommandBuffer[1] = (byte)(mLength >> 8);
            mCommandBuffer[2] = (byte)(mLength & 0xff);
            // Example: CapacitanceSwitchChangeRequest, with 0x0334, writes 0x03 and then 0x34.
            mCommandBuffer[3] = (byte)(mCommand >> 8);
            mCommandBuffer[4] = (byte)(mCommand & 0xff);


            // The payload starts at index 5, right after the command bytes, which leaves the last
            // two bytes free for the CRC.
            Array.Copy(mPacket, 0, mCommandBuffer, 5, mPacket.Length);
            // The calculation starts at offset 1, so the header is left out. It runs while the two
            // CRC bytes are still zero and takes Length - 2 as its second bound.
            mCrc = crcCalcurator.GetCrc16CcitMsb(mCommandBuffer, 1, mCommandBuffer.Length - 2);
            //生成したコマンドに、CRCをセット
            mCommandBuffer[mCommandBuffer.Length - 2] = (byte)(mCrc >> 8);
            // The CRC goes into the last two bytes, high byte first; the cast keeps only the low 8
            // bits for the final byte.
            mCommandBuffer[mCommandBuffer.Length - 1] = (byte)mCrc;

            //生成したコマンドデータを呼び出し元に返信
            return mCommandBuffer;

        }

        /// <summary>
        /// <para>メソッド名 ：GetCommandBuffer</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        /// <returns></returns>
        public byte[] GetCommandBuffer()
        {
            return null;
        }
    }

    /// <summary>
    /// <para>クラス名 ：AckIndication</para>
    /// <para>クラス概要 ：ACK情報クラス。</para>
    /// <para>作成日 ：2014-03-05</para>
    /// </summary>
    class AckIndication : Command
    {
        /// <summary>
        /// 0x0000 is also the key under which CommandInformation stores this class in the common
        /// map.
        /// </summary>
        public AckIndication()
        {
            //コマンドにACK情報を書き込み
            mCommand = 0x0000;
        }
    }
    /// <summary>
    /// <para>クラス名 ：CapacitanceSwitchChangeRequest</para>
    /// <para>クラス概要 ：静電容量スイッチ設定変更要求クラス。</para>
    /// <para>作成日 ：2014-03-05</para>
    /// </summary> 
    class CapacitanceSwitchChangeRequest : Command
    {
        /// <summary>
        /// Matches key 0x0334 in the inspection map of CommandInformation.
        /// </summary>
        public CapacitanceSwitchChangeRequest()
        {
            //コマンドに静電容量スイッチ設定変更要求情報を書き込み
            mCommand = 0x0334;
        }
    }

    /// <summary>
    /// <para>クラス名 ：CapacitanceSwitchCheckRequest</para>
    /// <para>クラス概要 ：静電容量スイッチ設定確認情報クラス。</para>
    /// <para>作成日 ：2014-03-05</para>
    /// </summary> 

    class CapacitanceSwitchCheckRequest : Command
    {
        /// <summary>
        /// Matches key 0x0332 in the inspection map of CommandInformation.
        /// </summary>
        public CapacitanceSwitchCheckRequest()
        {
            //コマンドに静電容量スイッチ設定確認要求情報を書き込み
            mCommand = 0x0332;
        }
    }

    /// <summary>
    /// <para>クラス名 ：CommandInformation</para>
    /// <para>クラス概要 ：コマンド一覧クラス。</para>
    /// <para>作成日 ：2014-03-05</para>
    /// </summary> 
    class CommandInformation
    {
        //共通コマンドコレクション
        private Dictionary<int, object> mCommonCommandMap;
        //測定コマンドコレクション
        private Dictionary<int, object> mMeasureCommandMap;
        //過去データコマンドコレクション
        private Dictionary<int, object> mPastCommandMap;
        //点検コマンドコレクション
        private Dictionary<int, object> mInspectionCommandMap;
        //機能設定コマンドコレクション
        private Dictionary<int, object> mFunctionCommandMap;
        //データ読出/書込コマンドコレクション
        private Dictionary<int, object> mDataRwCommandMap;

        /// <summary>
        /// <para>メソッド名 ：CommandInformation</para>
        /// <para>クラス概要 ：イニシャライザ</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        public CommandInformation()
        {
            //全種類のコマンドコレクションを生成
            MakeCommonMap();
            // Each Make method creates its own dictionary, so the order of the calls does not
            // matter. All six must run here, though, because GetCommand indexes the maps without
            // null checks.
            MakseMeasureMap();
            MakePastDataMap();
            MakeInspectionDataMap();
            MakeFunctionDataMap();
            MakeDataRwMap();
        }

        /// <summary>
        /// <para>メソッド名 ：GetCommand</para>
        /// <para>メソッド概要 ：コマンドを取得する</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary>        
        /// <param name="no"></param>
        /// <returns></returns>
        public object GetCommand(int no)
        {
            //共通コマンドの場合
            if ((0x0000 <= no) && (no <= 0x0001))
            {
                // The ranges are checked in ascending order and do not overlap. A number inside a
                // range that has no key in that map, such as 0x0101 or 0x0600, makes the
                // Dictionary indexer throw KeyNotFoundException instead of returning null. The
                // same stored instance is returned on every call for a key.
                return mCommonCommandMap[no];
            }
            //測定コマンドの場合
            else if ((0x0100 <= no) && (no <= 0x0146))
            {
                // Example: 0x0140 falls in 0x0100-0x0146 and returns the SelfTestRequest made at
                // construction.
                return mMeasureCommandMap[no];
            }
            //過去データコマンドの場合
            else if ((0x0200 <= no) && (no <= 0x0203))
            {
                return mPastCommandMap[no];
            }
            //点検コマンドの場合
            else if ((0x0320 <= no) && (no <= 0x03FF))
            {
                // Numbers from 0x0204 to 0x031F match no range and reach the null branch.
                return mInspectionCommandMap[no];
            }
            //機能設定コマンドの場合
            else if ((0x0400 <= no) && (no <= 0x04FF))
            {
                return mFunctionCommandMap[no];
            }
            //データ読出/書き込みの場合
            else if ((0x0500 <= no) && (no <= 0x0600))
            {
                return mDataRwCommandMap[no];
            }
            //上記データ以外の場合はnullを返答
            else
            {
                // Numbers outside every range, including negative ones, return null. Callers
                // receive object and have to cast the result themselves.
                return null;
            }
        }

        /// <summary>
        /// <para>メソッド名 ：MakeCommonMap</para>
        /// <para>メソッド概要 ：共通コマンドコレクションを作成する</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        private void MakeCommonMap()
        {
            mCommonCommandMap = new Dictionary<int, object>();
            // Dictionary.Add throws ArgumentException on a duplicate key, so each number may
            // appear only once per map.
            mCommonCommandMap.Add(0x0000, new AckIndication());
            mCommonCommandMap.Add(0x0001, new NackIndication());
        }

        /// <summary>
        /// <para>メソッド名 ：MakseMeasureMap</para>
        /// <para>メソッド概要 ：測定コマンドコレクションを作成する</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        private void MakseMeasureMap()
        {
            mMeasureCommandMap = new Dictionary<int, object>();
            // Keys here must lie in 0x0100-0x0146. A key outside that range is stored but never
            // looked up in this map.
            mMeasureCommandMap.Add(0x0100, new NormalMeasureRequest());
            mMeasureCommandMap.Add(0x0140, new SelfTestRequest());
            mMeasureCommandMap.Add(0x0146, new CleaningRequest());
        }

        /// <summary>
        /// <para>メソッド名 ：MakePastDataMap</para>
        /// <para>メソッド概要 ：過去データコマンドコレクションを作成する</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        private void MakePastDataMap()
        {
            mPastCommandMap = new Dictionary<int, object>();
            mPastCommandMap.Add(0x0200, new PastDataNumberRequest());
            mPastCommandMap.Add(0x0202, new PastDataSendRequest());
        }

        /// <summary>
        /// <para>メソッド名 ：MakeInspectionDataMap</para>
        /// <para>メソッド概要 ：点検コマンドコレクションを作成する</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        private void MakeInspectionDataMap()
        {
            mInspectionCommandMap = new Dictionary<int, object>();
            // Keys here must lie in 0x0320-0x03FF to be reachable through GetCommand.
            mInspectionCommandMap.Add(0x0320, new DeviceDetectionRequest());
            mInspectionCommandMap.Add(0x0332, new CapacitanceSwitchCheckRequest());
            mInspectionCommandMap.Add(0x0334, new CapacitanceSwitchChangeRequest());
            mInspectionCommandMap.Add(0x0335, new CapacitanceSwitchSensitiveChangeRequest());
            mInspectionCommandMap.Add(0x03A0, new CoverStatusRequest());
            mInspectionCommandMap.Add(0x03D2, new FwVersionRequest());
        }

        /// <summary>
        /// <para>メソッド名 ：MakeFunctionDataMap</para>
        /// <para>メソッド概要 ：機能設定コマンドコレクションを作成する</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        private void MakeFunctionDataMap()
        {
            mFunctionCommandMap = new Dictionary<int, object>();
            // Keys here must lie in 0x0400-0x04FF to be reachable through GetCommand.
            mFunctionCommandMap.Add(0x0400, new ContrastParameterCheckRequest());
            mFunctionCommandMap.Add(0x0402, new ContrastParameterChangeRequest());
            mFunctionCommandMap.Add(0x0410, new DateTimeUpdateRequest());
            mFunctionCommandMap.Add(0x0430, new TemperatureCompensationChangeRequest());
            mFunctionCommandMap.Add(0x0431, new TemperatureCompensationCheckRequest());
            mFunctionCommandMap.Add(0x0440, new MeasurementTimeChangeRequest());
            mFunctionCommandMap.Add(0x0441, new MeasurementTimeCheckRequest());
            mFunctionCommandMap.Add(0x0450, new EcoModeChangeRequest());
            mFunctionCommandMap.Add(0x0451, new EcoModeCheckRequest());
            mFunctionCommandMap.Add(0x0460, new MeasurementDataEraceRequest());
            mFunctionCommandMap.Add(0x0470, new UsbModeChangeRequest());
            mFunctionCommandMap.Add(0x0490, new DateTimeFormatChangeRequest());
            mFunctionCommandMap.Add(0x0491, new DateTimeFormatCheckRequest());
            mFunctionCommandMap.Add(0x04F0, new FirmwareUpdateRequest());
            mFunctionCommandMap.Add(0x04F1, new FirmwareUpdateCtrlRequest());
            mFunctionCommandMap.Add(0x04F2, new FirmwareUpdataPreparationCheck());
        }

        /// <summary>
        /// <para>メソッド名 ：MakeDataRwMap</para>
        /// <para>メソッド概要 ：データ読出/書込 コマンドコレクションを作成する</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        private void MakeDataRwMap()
        {
            mDataRwCommandMap = new Dictionary<int, object>();
            // Keys here must lie in 0x0500-0x0600 to be reachable through GetCommand.
            mDataRwCommandMap.Add(0x0500, new ProductParameterReadRequest());
            mDataRwCommandMap.Add(0x0520, new ManagementDataReadRequest());
            mDataRwCommandMap.Add(0x0523, new ErrorHistoryReadRequest());
            mDataRwCommandMap.Add(0x0526, new SelfTestHistoryReadRequest());
            mDataRwCommandMap.Add(0x0540, new DeviceSettingBReadRequest());
            mDataRwCommandMap.Add(0x05F3, new MeasurementPointBReadingRequest());
            mDataRwCommandMap.Add(0x05F5, new MeasurementPointBWritingRequest());
            mDataRwCommandMap.Add(0x05F6, new PlanDataBReadingRequest());
            mDataRwCommandMap.Add(0x05F8, new PlanDataBWritingRequest());
        }  
    }
}
