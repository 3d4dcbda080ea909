/*
 * Wraps one System.IO.Ports.SerialPort as a shared instance and reports events through the four
 * callbacks passed the first time SharedManager is called. Open reconfigures the port (9600 baud,
 * no parity), opens it and calls either the connected or the failed callback. Each DataReceived
 * event is handled by OnDataReceived, which reads byte by byte until a whole frame has arrived and
 * then passes it to the receive callback. Write throws away unread input before sending, so bytes
 * left over from an earlier exchange do not mix with the next reply. GetSerialPort lists port
 * captions through the WMI class Win32_SerialPort.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;
using System.Management;

namespace LumitesterSC
{
  internal class SerialCommunication
  {
  /// <summary>
    /// 共有インスタンス取得.
    /// </summary>
    public static SerialCommunication SharedManager(Action onConnectedDelegate, Action onDisconnectedDelegate, Action onConnectFailedDelegate, Action<byte[]> onReceiveDelegate)
    {
      // Only the first call builds the instance, and the callbacks passed on later calls are
      // ignored.
      if (mSerialCommunication == null)
      {
        mSerialCommunication = new SerialCommunication(onConnectedDelegate, onDisconnectedDelegate, onConnectFailedDelegate, onReceiveDelegate);
      }

      return mSerialCommunication;
    }

    private string mPortName = string.Empty;


    /// <summary>
    /// コンストラクタ.
    /// </summary>
    public SerialCommunication(Action onConnectedDelegate, Action onDisconnectedDelegate, Action onConnectFailedDelegate, Action<byte[]> onReceiveDelegate)
    {
      // The callbacks are stored as given and called directly by Open and OnDataReceived.
      mOnConnectedDelegate = onConnectedDelegate;
      mOnDisconnectedDelegate = onDisconnectedDelegate;
      mOnConnectFailedDelegate = onConnectFailedDelegate;
      mOnReceiveDelegate = onReceiveDelegate;
    }


    /// <summary>
    /// シリアルポートクラスの初期化.
    /// </summary>
    private void InitSerialCom(string portName)
    {

      // シリアルポートインスタンス化
      if (mSerialPort == null || !mSerialPort.IsOpen)
      {
        // A new SerialPort is made only when none exists or the current one is not open; an open
        // port is kept and then closed below.
        mSerialPort = new SerialPort();
      }

      // SerialPort refuses to change PortName while open, so the port is closed before it is
      // reconfigured.
      Close();


      try
      {
        mSerialPort.PortName = portName;
        mSerialPort.BaudRate = 9600;
        mSerialPort.Parity = Parity.None;
        mSerialPort.WriteTimeout = 500;
        mSerialPort.ReadTimeout = 10000;
        mSerialPort.DataReceived -= OnDataReceived;
        // Removing the handler before adding it keeps a single subscription when an existing port
        // object is reconfigured.
        mSerialPort.DataReceived += OnDataReceived;
      }
      catch (Exception e)
      {

        // A failed setting is only logged, and Open still goes on to try opening the port.
        Common.Log(e.ToString());
      }

    }
    

    /// <summary>
    /// USB-VCP通信の開始.
    /// </summary>
    public void Open(string portName)
    {

      InitSerialCom(portName);

      try
      {
        // Blocks the calling thread for 500 ms before every open attempt.
        Thread.Sleep(500);

        if (!mSerialPort.IsOpen)
        {
          mSerialPort.Open();
        }

        if (mSerialPort.IsOpen)
        {
          // 通信の開始に成功した場合
          mOnConnectedDelegate();
          Common.Log("SerialCommunication:Port OPEN");
        }
        else
        {
          // 通信の開始に失敗した場合
          mOnConnectFailedDelegate();
          Common.Log("SerialCommunication:Port CLOSE");
        }
      }
      catch (Exception e)
      {
        // An exception while opening, such as a missing or busy port, is logged and reported
        // through the failed callback. One thrown by the connected callback is only logged.
        Common.Log(e.ToString());
        if (!mSerialPort.IsOpen)
        {
          mOnConnectFailedDelegate();
        }
      }

    }

    /// <summary>
    /// USB-VCP通信の終了.
    /// </summary>
    private void Close()
    {

      try
      {
        if (mSerialPort != null)
        {
          if (mSerialPort.IsOpen)
          {
            // Pending input and output are discarded so that no leftover bytes remain when the
            // port is reopened.
            mSerialPort.DiscardInBuffer();
            mSerialPort.DiscardOutBuffer();
            mSerialPort.Close();
          }
        }
      }
      catch (Exception)
      {
        Common.Log("USBポートクローズ例外");
      }
    }

    /// <summary>
    /// 使用中のUSBポートを停止します
    /// </summary>
    private void Dispose()
    {
      // USBポートをクローズします
      Close();

      // When no port was ever created, the resulting exception is caught and logged. A disposed
      // port reports IsOpen false, so the next Open builds a new SerialPort.
      try
      {
        // すべてのリソース解放
        mSerialPort.Dispose();
      }
      catch (Exception e)
      {
        Common.Log(e.ToString());
      }
    }

    /// <summary>
    /// 命令の送信処理.
    /// </summary>
    public bool Write(byte[] buffer)
    {
      try
      {
        // A null buffer throws here, and the catch below turns that into a false return.
        int length = buffer.Length;

        if (mSerialPort == null)
        {
          Common.Log("USB Closed");
          return false;
        }

        // シリアルポートがOPENしているかを判定
        if (!mSerialPort.IsOpen)
        {
          return false;
        }

        // 受信バッファのデータを読み捨て
        mSerialPort.DiscardInBuffer();

        // BitConverter.ToString logs the bytes as hyphen-separated hex, for example "01-0A-FF".
        Common.Log("SEND:" + BitConverter.ToString(buffer, 0, buffer.Length));
        mSerialPort.Write(buffer, 0, length);
      }
      catch (Exception e)
      {
        Common.Log(e.ToString());
        return false;
      }

      // True only means the port accepted the bytes, not that the device replied.
      return true;
    }

    /// <summary>
    /// ポート一覧を取得する.
    /// </summary>
    public List<string> GetSerialPort()
    {
      List<string> serialPortNameList = new List<string>();
      // ポート名以外構造が無いので該当するポートを直接持ってくるのはよくわからないので
      // WMIのキー「Win32_SerialPort」から呼び出す。
      ManagementClass mc = new ManagementClass("Win32_SerialPort");

      // Each WMI instance contributes its Caption property, in enumeration order.
      foreach (ManagementObject ManObject in mc.GetInstances())
      {
        // 有効なポートを全部ADD
        serialPortNameList.Add(ManObject.GetPropertyValue("Caption").ToString());
        Common.Log(ManObject.GetPropertyValue("Caption").ToString());
      }

      return serialPortNameList;
    }

    /// <summary>
    /// 受信割り込みハンドラ.
    /// </summary>
    private void OnDataReceived(object sebder, SerialDataReceivedEventArgs e)
    {
      try
      {
        // A frame is built fresh for each DataReceived event.
        List<byte> tempBuffer = new List<byte>();

        bool existLength = false;
        int responseLength = 0;

        // Polls BytesToRead in a loop and does not return until the expected number of bytes has
        // been read.
        while (true)
        {
          // シリアルポートの受信データの量が1以上の時
          if (mSerialPort.BytesToRead > 0)
          {
            // 受信データを1バイト受信
            byte buffer = (byte)mSerialPort.ReadByte();

            // 受信バッファに受信データを保存
            tempBuffer.Add(buffer);

            // 長さが決まっていない場合
            if (!existLength)
            {
              // The length cannot be computed until three bytes are present.
              if (tempBuffer.Count >= 3)
              {
                // 電文の長さを取得
                responseLength = Common.GetResponseLength(tempBuffer.ToArray());
                // The three bytes already read are added to the parsed length. Example: if
                // GetResponseLength returns 5, the loop stops once 8 bytes are held.
                responseLength += 3;
                existLength = true;
              }
              else
              {
                continue;
              }
            }

            // 電文長さを満たしている場合
            if (tempBuffer.Count >= responseLength)
            {
              // The check runs after every byte, so no more than responseLength bytes are taken
              // from the port for this frame.
              break;
            }
          }
        }

        // 受信したデータを取得する
        byte[] responseData = tempBuffer.ToArray();

        Common.Log("RECV:" + BitConverter.ToString(responseData, 0, responseData.Length));
        // Runs on the SerialPort event thread, not the UI thread.
        mOnReceiveDelegate(responseData);
      }
      catch (Exception exception)
      {
        // Any exception, including one thrown by the receive callback, is logged and the partial
        // frame is dropped.
        Common.Log(exception.ToString());
      }
    }
    // シリアルポートクラスのインスタンス
    private SerialPort mSerialPort;
    private Action mOnConnectedDelegate;
    private Action mOnConnectFailedDelegate;
    private Action<byte[]> mOnReceiveDelegate;
    private Action mOnDisconnectedDelegate;
    private static SerialCommunication mSerialCommunication;

    /// <summary>
    /// 通信状態取得処理.
    /// </summary>
    public bool IsConnected()
    {
      // Stays false when no SerialPort has been created yet.
      bool isConnected = false;
      if (mSerialPort != null)
      {
        // シリアルポートがOPENしているかを判定
        if (mSerialPort.IsOpen)
        {
          isConnected = true;
        }
        else
        {
          isConnected = false;
        }
      }

      return isConnected;
    }


    /// <summary>
    /// 使用中のUSBポートを停止します
    /// </summary>
    public void CloseSerialPort()
    {

      // USBポートをクローズします
      Close();
    }

    /// <summary>
    /// 使用中のUSBポートを停止します
    /// </summary>
    public void DisposeSerialPort()
    {

      // すべてのリソース解放
      Dispose();
    }
  }
}
