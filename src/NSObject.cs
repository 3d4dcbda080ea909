/*
 * Maps small helpers onto .NET: constants, console logging, sleeping, byte copying and filling,
 * text conversion, a repeating timer and a run loop that starts one. NSTimer wraps
 * System.Timers.Timer and calls its action from the Elapsed event. NSRunLoop.addTimer starts a
 * timer, and run can also trigger that timer once on the calling thread.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows;

namespace LumitesterSC
{
    public class NSObject {
        public const int DISPATCH_QUEUE_SERIAL = 0;
        public const int NSASCIIStringEncoding = 0;
        public const int NSUTF8StringEncoding = 1;
        public const int UIApplicationDidBecomeActiveNotification = 0;
        public const int UIApplicationDidEnterBackgroundNotification = 1;
        public const int NSRunLoopCommonModes = 0;
        public NSObject init() {
            return this;
        }
        public String description() {
            return ToString();
        }

        public object dispatch_queue_create(string s, int i) {
            return new object();
        }
        /// <summary>
        /// fmt uses .NET composite placeholders such as {0}, as Console.WriteLine expects.
        /// </summary>
        public static void NSLog(string fmt, params object[] param) {
            Console.WriteLine(fmt, param);
        }

        /// <summary>
        /// a is in seconds, and the millisecond count is truncated, so 0.0005 sleeps 0 ms.
        /// </summary>
        public void sleep(double a) {
            System.Threading.Thread.Sleep((int)(a * 1000));
        }
        /// <summary>
        /// Each memcpy overload copies len bytes one at a time and swallows any exception: if dest
        /// is 3 long and len is 5, bytes 0 to 2 are written and the rest is skipped without error.
        /// </summary>
        public void memcpy(byte[] dest, byte[] src, int len) {
            try {
                for (int i = 0; i < len; i++) {
                    dest[i] = src[i];
                }
            } catch (Exception) {
            }
        }
        public void memcpy(byte[] dest, int offset, NSData src, int len) {
            try {
                for (int i = 0; i < len; i++) {
                    dest[i + offset] = src[i];
                }
            } catch (Exception) {
            }
        }
        public void memcpy(byte[] dest, int offset, byte[] src, int len) {
            try {
                for (int i = 0; i < len; i++) {
                    dest[i + offset] = src[i];
                }
            } catch (Exception) {
            }
        }
        public void memcpy(byte[] dest, byte[] src, int offset, int len) {
            try {
                for (int i = 0; i < len; i++) {
                    dest[i] = src[i + offset];
                }
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Unlike memcpy, memset has no catch, so a len past the array end throws
        /// IndexOutOfRangeException after filling what fits.
        /// </summary>
        public void memset(uint[] data, uint value, int len) {
            for (int i = 0; i < len; i++) {
                data[i] = value;
            }
        }
        public void memset(byte[] data, byte value, int len) {
            for (int i = 0; i < len; i++) {
                data[i] = value;
            }
        }

    }


    public class NSString {
        public static String stringWithCString(String str, int dummy) {
            return str;
        }
        /// <summary>
        /// Only encode equal to NSASCIIStringEncoding picks ASCII; any other value decodes as
        /// UTF-8.
        /// </summary>
        public static String initWithData(NSData data, int encode) {
            if (encode == NSObject.NSASCIIStringEncoding) {
                return System.Text.Encoding.ASCII.GetString(data.data);
            } else {
                return System.Text.Encoding.UTF8.GetString(data.data);
            }
        }
        public static String stringWithFormat(String fmt, params object[] param) {
            return String.Format(fmt, param);
        }
    }

    public class NSTimer {
        private System.Timers.Timer timer;
        private Action<NSTimer> action;
        private bool isValidate;

        /// <summary>
        /// time is in seconds. System.Timers.Timer repeats by default, so action runs on every
        /// interval until invalidate is called, on a thread-pool thread rather than the caller's. A
        /// time of zero or less throws ArgumentException when Interval is set.
        /// </summary>
        public NSTimer(double time, Action<NSTimer> action) {
            this.action = action;
            timer = new System.Timers.Timer();
            timer.Elapsed += onTime;
            timer.Interval = time * 1000; //s -> ms
        }
        /// <summary>
        /// isValidate makes start and invalidate idempotent: a second start does nothing until
        /// invalidate is called.
        /// </summary>
        public void start() {
            if (!isValidate) {
                timer.Start();
                isValidate = true;
            }
        }
        /// <summary>
        /// Runs action at once on the calling thread, whether or not the timer is started.
        /// </summary>
        public void fire() {
            action(this);
        }

        public void invalidate() {
            if (isValidate) {
                timer.Stop();
                isValidate = false;
            }
        }
        public void onTime(System.Object sender, ElapsedEventArgs e) {
            action(this);
        }
        public bool isValid() {
            return isValidate;
        }
        /// <summary>
        /// obj, user_info and flg are ignored, and neither factory starts the timer; start or
        /// NSRunLoop.addTimer must be called for it to run.
        /// </summary>
        public static NSTimer timerWithTimeInterval(double time, object obj,
                Action<NSTimer> action, object user_info, bool flg)
        {
            return new NSTimer(time, action);
        }
        public static NSTimer scheduledTimerWithTimeInterval(double time, object obj,
                Action<NSTimer> action, object user_info, bool flg)
        {
            return new NSTimer(time, action);
        }
    }

    class NSRunLoop {
        private NSTimer timer;
        /// <summary>
        /// Each call returns a new run loop, so main and current share nothing.
        /// </summary>
        public static NSRunLoop mainRunLoop() {
            return new NSRunLoop();
        }
        public static NSRunLoop currentRunLoop() {
            return new NSRunLoop();
        }

        /// <summary>
        /// mode is ignored; the timer is kept and started.
        /// </summary>
        public NSRunLoop addTimer(NSTimer timer, Int32 mode) {
            this.timer = timer;
            timer.start();
            return this;
        }

        /// <summary>
        /// Invokes the kept timer's action once on this thread; addTimer must come first, or timer
        /// is null.
        /// </summary>
        public void run() {
            timer.onTime(null, null);
        }

    }

}
