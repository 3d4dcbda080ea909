/*
 * Maps an error code, given as the int value of an ERROR_TYPE member, to a localized resource
 * message; NONE and any unknown value give an empty string.
 */
using System;

namespace LumitesterSC
{
    internal class UtilGetErrorMessage
    {
        public enum ERROR_TYPE
        {
            NONE,               // 正常終了
            E00001,
            E00002,         
        }

        public static String GetErrorMessage(int errorCodeEnum)
        {
            var errorMessage = string.Empty;

            switch (errorCodeEnum)
            {
                // Enum members count from 0, so 1 yields WD_ERR_18 and 2 yields WD_ERR_03.
                case (int)ERROR_TYPE.E00001:
                    errorMessage = Common.GetResource("WD_ERR_18");
                    break;
                case (int)ERROR_TYPE.E00002:
                    errorMessage = Common.GetResource("WD_ERR_03");
                    break;
                case (int)ERROR_TYPE.NONE:
                default:
                    break;
            }
            return errorMessage;
        }
    }
}
