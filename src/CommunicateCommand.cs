namespace LumitesterSC
{
    /// <summary>
    /// Command numbers of the device frames (the 16-bit field after the length). A read request X
    /// is answered by X + 1, a request with a countdown and a result by X + 1 and X + 2. The
    /// values are constants because CommunicateController uses some of them as case labels.
    /// </summary>
    static class CommunicateCommand
    {
        /// <summary>
        /// Acknowledgement, sent by both sides. Command 0x0001 is the negative acknowledgement,
        /// which CommunicateProtocol handles by number.
        /// </summary>
        public const int NoProcess = 0x0000;

        /// <summary>
        /// Not a device command: CommunicationCommander.CheckCommand returns it for a frame whose
        /// first byte is not 0xA5.
        /// </summary>
        public const int SigNatureError = -3;

        // 測定
        public const int SetMeasureStartRequest = 0x0100;
        public const int GetMeasureParameterResponse = 0x0101;
        public const int GetMeasureResultResponse = 0x0102;
        public const int SetMeaIsCancelNotification = 0x0103;
        public const int SetSelfTestStartRequest = 0x0140;
        public const int GetSelfTestParameterResponse = 0x0141;
        public const int GetSelfTestResultResponse = 0x0142;
        public const int SetSelfTestCleaningStartRequest = 0x0146;
        public const int GetSelfTestCleaningParameterResponse = 0x0147;

        // 過去データ
        public const int GetPastMeasureResultNumberRequest = 0x0200;
        public const int GetPastMeasureResultNumberIndication = 0x0201;
        public const int GetPastMeasureResultRequest = 0x0202;
        public const int GetPastMeasureResultResponse = 0x0203;

        // 点検・通知
        public const int SetDeviceDetectNotification = 0x0321;
        public const int EndDeviceWatchRequest = 0x0322;
        public const int GetCapacitanceSensitiveLevelRequest = 0x0332;
        public const int GetCapacitanceSensitiveLevelIndication = 0x0333;
        public const int SetCapacitanceSensitiveLevelRequest = 0x0335;
        public const int SetCoverStatusNotification = 0x03A1;
        public const int EndCoverWatchRequest = 0x03A2;
        public const int GetSoftwareVersionRequest = 0x03D2;
        public const int GetSoftwareVersionIndication = 0x03D3;
        public const int SetErrNotification = 0x03E1;

        // 機能設定
        public const int GetContrastParameterRequest = 0x0400;
        public const int GetContrastParameterIndication = 0x0401;
        public const int SetContrastParameterRequest = 0x0402;
        public const int SetTemperatureCompensationRequest = 0x0430;
        public const int GetTemperatureCompensationRequest = 0x0431;
        public const int GetTemperatureCompensationIndication = 0x0432;
        public const int SetMeasurementTimeStateRequest = 0x0440;
        public const int GetMeasurementTimeStateRequest = 0x0441;
        public const int GetMeasurementTimeStateIndication = 0x0442;
        public const int SetEcoModeRequest = 0x0450;
        public const int GetEcoModeRequest = 0x0451;
        public const int GetEcoModeIndication = 0x0452;
        public const int SetFactoryDefaultRequest = 0x0460;
        public const int ConfirmManufacturerIDRequest = 0x0470;
        public const int SetDatetimeDisplayDormatRequest = 0x0490;
        public const int GetDatetimeDisplayDormatStateRequest = 0x0491;
        public const int GetDatetimeDisplayDormatStateIndication = 0x0492;

        // ファーム更新
        public const int SetFirmUpdataliyStartRequest = 0x04F0;
        public const int SetFirmUpdateControlRequest = 0x04F1;
        public const int UpdatePreparationCheckPresence = 0x04F2;
        public const int UpdatePreparationCheckPresenceIndication = 0x04F3;
        public const int SetFirmUpdataliyNotification = 0x04F4;

        // データ読出/書込
        public const int GetProdParamRequest = 0x0500;
        public const int ProdParamResultIndication = 0x0501;
        public const int GetDeviceTotalInformationRequest = 0x0520;
        public const int GetDeviceTotalInformationIndication = 0x0521;
        public const int GetErrHistoryBlockRequest = 0x0523;
        public const int GetErrHistoryBlockIndication = 0x0524;
        public const int GetSelfTestHistoryBlockRequest = 0x0526;
        public const int GetSelfTestHistoryBlockIndication = 0x0527;
        public const int GetDeviceSettingBlockRequest = 0x0540;
        public const int GetDeviceSettingBlockIndication = 0x0541;
        public const int SetMeasurement = 0x05F5;
        public const int SetTestCourseRequest = 0x05F8;
    }
}
