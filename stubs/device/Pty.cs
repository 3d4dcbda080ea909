// Plain stand-in for the measuring device: the pseudo-terminal it talks through (Linux libc).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DeviceStub
{
    /// <summary>
    /// The master side of a pseudo-terminal pair. The program opens the slave path as its serial
    /// port; this side reads and writes raw bytes.
    /// </summary>
    class Pty
    {
        const int O_RDWR = 2;
        const int O_NOCTTY = 0x100;
        const int TCSANOW = 0;
        const int EINTR = 4;

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int ptsname_r(int fd, byte[] buf, nuint buflen);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern nint read(int fd, byte[] buf, nint count);
        [DllImport("libc", SetLastError = true)] static extern nint write(int fd, byte[] buf, nint count);

        readonly int mMaster;

        /// <summary>
        /// Path of the slave side, e.g. /dev/pts/3.
        /// </summary>
        public string SlavePath { get; }

        public Pty()
        {
            mMaster = Check(posix_openpt(O_RDWR | O_NOCTTY), "posix_openpt");
            Check(grantpt(mMaster), "grantpt");
            Check(unlockpt(mMaster), "unlockpt");
            var name = new byte[128];
            if (ptsname_r(mMaster, name, (nuint)name.Length) != 0)
            {
                throw new InvalidOperationException("ptsname_r failed");
            }
            SlavePath = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));

            // Raw mode, no echo (on Linux the master's termios calls act on the slave).
            var termios = new byte[256];
            Check(tcgetattr(mMaster, termios), "tcgetattr");
            cfmakeraw(termios);
            Check(tcsetattr(mMaster, TCSANOW, termios), "tcsetattr");

            // Keeping one slave descriptor open (never read) stops the master from failing with
            // EIO while the program has the port closed, so the program can open it again.
            Check(open(SlavePath, O_RDWR | O_NOCTTY), "open " + SlavePath);
        }

        /// <summary>
        /// Reads exactly count bytes into buffer; blocks until they are there.
        /// </summary>
        public void ReadExactly(byte[] buffer, int offset, int count)
        {
            var chunk = new byte[count];
            while (count > 0)
            {
                nint n = read(mMaster, chunk, count);
                if (n < 0 && Marshal.GetLastPInvokeError() == EINTR)
                {
                    continue;
                }
                if (n <= 0)
                {
                    throw new InvalidOperationException("read failed: " + Marshal.GetLastPInvokeError());
                }
                Array.Copy(chunk, 0, buffer, offset, (int)n);
                offset += (int)n;
                count -= (int)n;
            }
        }

        public void Write(byte[] data)
        {
            var rest = data;
            while (rest.Length > 0)
            {
                nint n = write(mMaster, rest, rest.Length);
                if (n < 0 && Marshal.GetLastPInvokeError() == EINTR)
                {
                    continue;
                }
                if (n <= 0)
                {
                    throw new InvalidOperationException("write failed: " + Marshal.GetLastPInvokeError());
                }
                rest = rest[(int)n..];
            }
        }

        static int Check(int result, string what)
        {
            if (result < 0)
            {
                throw new InvalidOperationException(what + " failed: " + Marshal.GetLastPInvokeError());
            }
            return result;
        }
    }
}
