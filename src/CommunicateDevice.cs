/*
 * Wraps SerialCommunication and turns its four callbacks into calls on a
 * CommunicateDeviceDelegate. The constructor registers onDeviceConnected, onDeviceDisconnected,
 * onConnectFailed and onReceiveData with SerialCommunication.SharedManager. The caller then sets
 * communigateDeviceDelegate, lists ports with GetConnectableDevice and opens one with
 * ConnectDeviceRequest. Connect, disconnect and failure events reach the delegate only when it is
 * set, while received data is passed straight on. SharedManager hands out one lazily created
 * instance, though the public constructor also allows separate ones.
 */
using System;
using System.Collections.Generic;
namespace LumitesterSC
{
    /// <summary>
    /// シリアル通信をするクラス。
    /// </summary>
    class CommunicateDevice
    {
        private SerialCommunication mSerialCommunication;
        private static CommunicateDevice mCommunicateDevice;

        /// <summary>
        /// シリアル通信の結果を通知するメソッドを定義したインタフェース。
        /// </summary>
        public interface CommunicateDeviceDelegate
        {
            /// <summary>
            /// シリアル通信の接続成功時通知メソッド
            /// </summary>
            /// <param name="isSuccess"></param>
            void onConnect(bool isSuccess);
            /// <summary>
            /// シリアル通信がつながっていない時に通知するメソッド
            /// </summary>
            void onConnectFailed();

            /// <summary>
            /// シリアル通信でデータを受け取った時のメソッド
            /// </summary>
            /// <param name="data">受け取ったデータが格納されたバイト配列</param>
            void onDataReceived(byte[] data);
        }

        public CommunicateDeviceDelegate communigateDeviceDelegate;

        /// <summary>
        /// Creates the instance on the first call and returns that same instance afterwards.
        /// </summary>
        public static CommunicateDevice SharedManager()
        {
            if (mCommunicateDevice == null)
            {
                mCommunicateDevice = new CommunicateDevice();
            }
            return mCommunicateDevice;
        }

        /// <summary>
        /// コンストラクタ。
        /// SerialCommunicationをシングルトンで生成している。
        /// </summary>
        public CommunicateDevice()
        {
            mSerialCommunication = SerialCommunication.SharedManager(
                new Action(onDeviceConnected), 
                new Action(onDeviceDisconnected),
                new Action(onConnectFailed),
                new Action<Byte[]>(onReceiveData)
                );
        }

        /// <summary>
        /// 接続できる端末を表示するメソッド。
        /// 端末情報はPC側が保持しているので、PCにシリアル通信ケーブルやBluetoothが認識されていないと取得できない。
        /// </summary>
        public List<string> GetConnectableDevice()
        {
            // 接続できる端末情報の取得
            List<string> portNameList = null;
            // Calls GetSerialPort again and again until it returns a list, so the calling thread
            // waits as long as it keeps returning null.
            while(portNameList == null)
            {
                portNameList = mSerialCommunication.GetSerialPort();
            }

            return portNameList;
        }

        /// <summary>
        /// 実際に機器に接続するためのメソッド。
        /// </summary>
        /// <param name="deviceName">取得した端末情報からどれに接続させるか</param>
        public bool ConnectDeviceRequest(string deviceName)
        {
            try
            {
                // A true result only means Open returned without throwing; the connection state
                // arrives separately through the callbacks registered in the constructor.
                mSerialCommunication.Open(deviceName);
            }
            catch(Exception e)
            {
                // ポートが開いていない時のエラー
                Common.Log(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// シリアル通信で機器と接続されているか否かを返すメソッド
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            return mSerialCommunication.IsConnected();
        }

        /// <summary>
        /// シリアル通信で開いているポートを閉じるメソッド
        /// </summary>
        public void CloseSerialPort()
        {
            mSerialCommunication.CloseSerialPort();
        }

        /// <summary>
        /// シリアル通信で開いているポートを閉じた後に、
        /// 新しくスレッドを立てるためにインスタンスを破棄するメソッド
        /// </summary>
        public void DisposeSerialPort()
        {
            mSerialCommunication.DisposeSerialPort();
        }

        /// <summary>
        /// 端末に対してデータを送信するメソッド
        /// </summary>
        /// <param name="sendBuffer">送りたいデータ。バイト配列にして渡す。</param>
        public bool sendData(byte[] sendBuffer)
        {
            return mSerialCommunication.Write(sendBuffer);
        }

        /// <summary>
        /// 端末まで接続された時の処理
        /// </summary>
        private void onDeviceConnected()
        {
            if (checkDelegateMethodIsImplemented())
            {
                Common.Log("CommunicateDevice:接続成功");
                communigateDeviceDelegate.onConnect(true);
            }
        }
        
        /// <summary>
        /// 端末と切断された時の処理
        /// </summary>
        private void onDeviceDisconnected()
        {
            if (checkDelegateMethodIsImplemented())
            {
                Common.Log("CommunicateDevice:切断");
                // A disconnect is reported as onConnect(false), so delegates tell connect from
                // disconnect by the flag.
                communigateDeviceDelegate.onConnect(false);
            }
        }

        /// <summary>
        /// 端末と接続できなかった時の処理
        /// </summary>
        private void onConnectFailed()
        {
            if (checkDelegateMethodIsImplemented())
            {
                Common.Log("CommunicateDevice:接続失敗");
                communigateDeviceDelegate.onConnectFailed();
            }
        }

        /// <summary>
        /// 端末からデータを受け取った時の処理
        /// </summary>
        /// <param name="buffer">受け取ったデータが入ったバイト配列</param>
        private void onReceiveData(byte[] buffer)
        {
            // The delegate must be set before any data arrives, because this callback calls it
            // directly.
            communigateDeviceDelegate.onDataReceived(buffer);
        }

        /// <summary>
        /// インタフェースメソッド(CommunicateDeviceDelegate)を実装しているかを確認するするメソッド。
        /// </summary>
        /// <returns>実装してあるか否かを返す</returns>
        private bool checkDelegateMethodIsImplemented()
        {
            if (communigateDeviceDelegate == null)
            {
                return false;
            }
            return true;
        }
    }
}
