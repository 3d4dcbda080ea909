namespace LumitesterSC
{
    /// <summary>
    /// 共通定数
    /// </summary>
    static class Consts
    {
        /// <summary>
        /// Result of a device sequence reported as success (CommunicateController's RESULT_SUCCESS).
        /// </summary>
        public const int COMMUNICATION_RESULT_OK = 0;
    }
}
