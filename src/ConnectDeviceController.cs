/*
 * Opens a serial connection to every listed port whose name contains "USB". The constructor first
 * uses one CommunicateDevice to list the connectable ports. For each USB match it then creates a
 * new CommunicateDevice, registers itself as that device's delegate and connects it. The three
 * delegate methods receive connect, failure and data notifications and do nothing with them.
 */
using LumitesterSC;
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    /// <summary>
    /// 
    /// シリアル通信のバッファにインタフェースを持つCommunicateDeviceを使って、デバイスと通信するクラス。
    /// 
    /// </summary>
    class ConnectDeviceController:CommunicateDevice.CommunicateDeviceDelegate
    {
        private List<string> mConnectableDeviceList;
        private CommunicateDevice mCommunicateDevice;

        /// <summary>
        /// コンストラクタ。
        /// 1. USBが刺さっているデバイス情報を取得。
        /// 2. 刺さっているデバイスが使用できるように代わりのクラスのConnectDeviceRequest()を呼び出す。
        /// </summary>
        public ConnectDeviceController()
        {
            // 初期化と接続できる端末の取得
            mCommunicateDevice = new CommunicateDevice();
            mConnectableDeviceList = mCommunicateDevice.GetConnectableDevice();

            string USB_DEVICE = "USB";
            // i counts every entry, matching or not, and picks the OS port name at the same
            // position from SerialPort.GetPortNames, so both lists must be in the same order.
            int i = 0;
            foreach (string portName in mConnectableDeviceList)
            {
                // The IndexOf match is case-sensitive.
                if(portName.IndexOf(USB_DEVICE)>=0)
                {
                    // USB接続のデバイスを取得
                    string[] serialPortNames = System.IO.Ports.SerialPort.GetPortNames();
                    // インスタンス生成
                    mCommunicateDevice = new CommunicateDevice();
                    // Set before connecting, so that the connection callbacks reach this object.
                    mCommunicateDevice.communigateDeviceDelegate = this;
                    // 接続で通信を開始
                    mCommunicateDevice.ConnectDeviceRequest(serialPortNames[i]);
                }
                i++;
            }
        }

        /// <summary>
        /// 
        /// シリアル通信の接続できた時に通知されるメソッドを定義したメソッドを実装。
        /// 
        /// </summary>
        /// <param name="isSuccess">接続成功時にtrue</param>
        public void onConnect(bool isSuccess)
        {
        }

        /// <summary>
        /// シリアル通信で端末からデータを受け取った時に来るメソッド
        /// </summary>
        /// <param name="data">バイト配列で届く</param>
        public void onDataReceived(byte[] data)
        {
        }

        /// <summary>
        /// シリアル通信で接続できなかった時に通知されるメソッド
        /// </summary>
        public void onConnectFailed()
        {
        }
    }
}
