/*
 * Holds one rejected import row together with its validation message.
 */
using System.Windows.Media.Media3D;

namespace LumitesterSC
{
    public class ErrorInfo
    {
        public dynamic Record { get; set; }
        public string Message { get; set; }
    }
}
