/*
 * Holds six device settings as plain values, with a getter and a setter for each and a Clone that
 * copies them into a new instance. No setter checks ranges, so any int or bool is stored exactly
 * as given. The setter for mDateTimeFormat is the method named GetDataTimeFormat(int).
 */
using System;

namespace LumitesterSC {
    /// <summary>
    ///　デバイス設定を保持するクラス
    /// </summary>
    class DeviceSetting:ICloneable {

        //日時表示モード
        private int mDateTimeDisplayMode;
        //日時表示形式設定形式
        private int mDateTimeFormat;
        //環境温度補正
        private bool mTemperatureCompensation;
        //静電容量有線スイッチ
        private int mCapacitanceSwitch;
        //省エネモード
        private bool mEcoMode;
        //表示値
        private int mDisplayValue;


        #region public method

        /// <summary>
        /// GetDateTimerDisplayMode
        /// </summary>
        /// <returns>日時表示モード</returns>
        public int GetDateTimerDisplayMode() {
            // Returns the stored value unchanged; none of the getters derive or convert anything.
            return mDateTimeDisplayMode;
        }

        /// <summary>
        /// GetDateTimeFormat
        /// </summary>
        /// <returns>日時表示形式設定形式</returns>
        public int GetDateTimeFormat() {
            return mDateTimeFormat;
        }

        /// <summary>
        /// GetTemperatureCompensation
        /// </summary>
        /// <returns>環境温度補正</returns>
        public bool GetTemperatureCompensation() {
            return mTemperatureCompensation;
        }

        /// <summary>
        /// GetCapacitanceSwitch
        /// </summary>
        /// <returns>静電容量有スイッチ</returns>
        public int GetCapacitanceSwitch() {
            return mCapacitanceSwitch;
        }

        /// <summary>
        /// GetEcoMode
        /// </summary>
        /// <returns>省エネモード</returns>
        public bool GetEcoMode() {
            return mEcoMode;
        }

        /// <summary>
        /// GetDisplayValue
        /// </summary>
        /// <returns>表示値</returns>
        public int GetDisplayValue() {
            return mDisplayValue;
        }

        /// <summary>
        /// SetDateTimerDisplayMode
        /// </summary>
        /// <param name="dateTimerDisplayMode">日時表示モード</param>
        public void SetDateTimerDisplayMode( int dateTimerDisplayMode) {
            // Accepts any int; no mapping to device codes happens here.
            mDateTimeDisplayMode = dateTimerDisplayMode;
        }

        /// <summary>
        /// SetDataTimeFormat
        /// </summary>
        /// <param name="deteTimeFormat">日時表示形式設定形式</param>

        public void GetDataTimeFormat( int deteTimeFormat) {
            // Despite its name, this stores deteTimeFormat into mDateTimeFormat, and
            // GetDateTimeFormat() reads it back.
            mDateTimeFormat = deteTimeFormat;
        }

        /// <summary>
        /// SetTemperatureCompensation
        /// </summary>
        /// <param name="temperatureCompensation">環境温度補正</param>
        public void SetTemperatureCompensation(bool temperatureCompensation) {
            // Stored as given and returned unchanged by GetTemperatureCompensation.
            mTemperatureCompensation = temperatureCompensation;
        }

        /// <summary>
        /// SetCapacitanceSwitch
        /// </summary>
        /// <param name="capacitanceSwitch">静電容量有線スイッチ</param>
        public void SetCapacitanceSwitch(int capacitanceSwitch) {
            mCapacitanceSwitch = capacitanceSwitch;
        }

        /// <summary>
        /// SetEcoMode
        /// </summary>
        /// <param name="ecoMode">省エネモード</param>
        public void SetEcoMode(bool ecoMode) {
            mEcoMode = ecoMode;
        }

        /// <summary>
        /// SetDisplayValue
        /// </summary>
        /// <param name="displayValue">表示値</param>
        public void SetDisplayValue(int displayValue) {
            mDisplayValue = displayValue;
        }


        #endregion
   

        /// <summary>
        /// Copies all six fields into a new DeviceSetting. They are value types, so later changes
        /// to the copy do not affect this instance. The result is typed as object, so callers cast
        /// it back to DeviceSetting.
        /// </summary>
        public virtual object Clone() {
                // Created with default values (0 and false) before the fields are copied over.
                DeviceSetting device = new DeviceSetting();

                try {
                    device.mCapacitanceSwitch = mCapacitanceSwitch;
                    device.mDateTimeFormat = mDateTimeFormat;
                    device.mDateTimeDisplayMode =  mDateTimeDisplayMode;
                    device.mDisplayValue = mDisplayValue;
                    device.mEcoMode = mEcoMode;
                    device.mTemperatureCompensation = mTemperatureCompensation;
  
                } catch {
                }
                return device;
            }
    }
}
