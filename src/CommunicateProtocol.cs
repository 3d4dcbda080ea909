/*
 * Links the application to the serial device layer: it opens a port, frames outgoing commands and
 * sorts incoming frames before handing them to a listener. The instance registers itself as the
 * delegate of the shared CommunicateDevice, receives its data and connection callbacks, and
 * forwards them to communicateProtocolDelegate. SendData keeps the last frame so that a NACK from
 * the device can trigger up to three resends before an error is reported.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO.Ports;
using System.Linq;

namespace LumitesterSC
{
    class CommunicateProtocol:CommunicateDevice.CommunicateDeviceDelegate
    {
        //シーケンシャルアクセス
        private static CommunicateProtocol mCommunicateProtocol;
        // インスタンスのコンテナ
        private CommunicateDevice mCommunicateDevice;
        private  bool mIsSending = false;
        private byte[] mSendBufferForRetry;
        /// <summary>
        /// Number of resends allowed after NACKs for one SendData call.
        /// </summary>
        private static int SEND_RETRY_COUNT = 3;
        private int mSendRetryCounter = 0;
        private List<string> mConnectableDeviceList;

        //通信プロトコルデリゲート
        public CommunicateProtocolDelegate communicateProtocolDelegate;
        /// <summary>
        /// <para>メソッド名 ：SharedManager</para>
        /// <para>メソッド概要 ：インスタンスを返す</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        /// <returns></returns>
        public static CommunicateProtocol SharedManager()
        {
            // Creates the shared instance lazily on the first call. The constructor is public, so
            // other instances can still be made, and each one takes over the device's delegate
            // slot.
            if (mCommunicateProtocol == null)
            {
                mCommunicateProtocol = new CommunicateProtocol();
            }
            return mCommunicateProtocol;
        }
        


        public CommunicateProtocol()
        {
            mCommunicateDevice = CommunicateDevice.SharedManager();
            // The device calls back into this object, so the last CommunicateProtocol constructed
            // is the one that receives data.
            mCommunicateDevice.communigateDeviceDelegate = this;
        }

        public bool ConnectDeviceRequest(string deviceName)
        {
            bool result;
            // A port named in the application settings is opened without searching the system.
            string settingPortName = ConfigurationManager.AppSettings["SerialPortName"];
            // An empty or missing setting falls through to the search below.
            if (!string.IsNullOrEmpty(settingPortName))
            {
                return mCommunicateDevice.ConnectDeviceRequest(settingPortName);
            }
            //接続可能なデバイスをシステムから確認（lumitester検索）
            mConnectableDeviceList = mCommunicateDevice.GetConnectableDevice();

            // The parameter value is replaced, so the search always looks for entries containing
            // "Lumitester".
            deviceName = "Lumitester";
            int index = 0;

            // システムで利用可能なポートを調査
            string[] names = SerialPort.GetPortNames();

            // The position of the match in the device list indexes the GetPortNames array, so this
            // check keeps names[index] in range. Fewer port names than devices means failure.
            if (names.Length < mConnectableDeviceList.Count)
            {
                //"index範囲外";
                Common.Log("index範囲外");
                result = false;
                return result;
            }

            // 利用可能なポートをループ
            foreach (string port in mConnectableDeviceList)
            {
                // 指定されたデバイス名なら
                if (port.IndexOf(deviceName) >= 0)
                { 
		    // Example: a device list of ["X", "Lumitester (Y)"] matches at index 1 and opens
		    // names[1], the port at the same position.
		    result = mCommunicateDevice.ConnectDeviceRequest(names[index]);
                    return result;
                }
                index++;
            }

            result = false;

            return result;
        }

        public void DisconnectDeviceRequest()
        {

        }

        public bool IsConnected()
        {

            return mCommunicateDevice.IsConnected();

        }

        public void CloseSerialPort()
        {

            mCommunicateDevice.CloseSerialPort();
        }

        public void DisposeSerialPort()
        {

            mCommunicateDevice.DisposeSerialPort();
        }

        /// <summary>
        /// <para>メソッド名 ：SendData</para>
        /// <para>メソッド概要 ：送信データを生成</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        /// <param name="comand"></param>
        /// <param name="sendBuffer"></param>
        /// <returns></returns>
        public bool SendData(int comand, byte[] sendBuffer)
        {
            CommunicationCommander commander = new CommunicationCommander();
            byte[] cmd = (commander.GetCommand(comand, sendBuffer));
            mSendBufferForRetry = cmd;
            // Resetting the counter on each call gives every new frame its own three resends.
            mSendRetryCounter = SEND_RETRY_COUNT;
            mIsSending = true;
            return Send(mSendBufferForRetry);//送信する
        }
        
        /// <summary>
        /// <para>メソッド名 ：Send</para>
        /// <para>メソッド概要 ：送信処理</para>
        /// <para>作成日 ：2014-03-05</para>
        /// </summary> 
        /// <param name="data"></param>
        /// <returns></returns>
        private bool Send(byte[] data)
        { 
            return this.mCommunicateDevice.sendData(data);
        }


        public void onDataReceived(byte[] data)
        {
            CommunicationCommander commander = new CommunicationCommander();
            byte[] devBuf = null; 

            short command = commander.CheckCommand(data, ref devBuf);
            // A result of -1 from CheckCommand drops the frame without a reply.
            if (command == -1)
            {
                return;
            }
            else if (command == -2)
            {
                // A result of -2 is answered with command 1, the NACK key in CommandInformation,
                // with no payload. Going through SendData replaces the stored retry frame and
                // counter with this NACK frame.
                SendData(1, null);
                return;
            }
            else if (command == 1)
            {
                if (mIsSending)
                {
                    // Trace: a counter of 3 allows resends on the first three NACKs (3→2→1→0). The
                    // fourth NACK reaches the else branch, so one frame goes out at most four
                    // times.
                    if (mSendRetryCounter != 0)
                    {
                        mSendRetryCounter --;
                        Send(mSendBufferForRetry);
                        return;
                    }
                    else
                    {
                        // After the last resend, the listener receives command -1 with the devBuf
                        // that CheckCommand filled.
                        mIsSending = false;
                        //エラー応答を返答する必要あり
                        communicateProtocolDelegate.OnDataReceive(-1, devBuf);
                    }
                }
                // A NACK that arrives while nothing is being sent is ignored.
                return;
            }
            // All other command values, including ACK 0, reach the listener.
            // communicateProtocolDelegate must be set before data or connection events arrive,
            // because none of these forwarding calls checks for null.
            communicateProtocolDelegate.OnDataReceive(command,devBuf);
        }

        public void onConnect(bool isSuccess)
        {
            communicateProtocolDelegate.OnDeviceConnectStateChanged(isSuccess);
        }

        public void onConnectFailed()
        {
            communicateProtocolDelegate.onConnectFailed();
        }

        public interface CommunicateProtocolDelegate
        {
            ////コマンド受信通知
            /// <summary>
            /// <para>メソッド名 ：OnDataReceive</para>
            /// <para>メソッド概要 ：データ受信を返す</para>
            /// <para>作成日 ：2014-03-05</para>
            /// </summary> 
            /// <param name="command"></param>
            /// <param name="data"></param>
            void OnDataReceive(int command, byte[] data);
            //接続状態を通知
            /// <summary>
            /// <para>メソッド名 ：OnDeviceConnectStateChanged</para>
            /// <para>メソッド概要 ：デバイスのステータスを返す</para>
            /// <para>作成日 ：2014-03-05</para>
            /// </summary> 
            /// <param name="isConnected"></param>
            void OnDeviceConnectStateChanged(bool isConnected);
            void onConnectFailed();
        }
    }
}
