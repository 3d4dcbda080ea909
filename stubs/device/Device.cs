// Plain stand-in for the measuring device: what it holds (settings, stored results, the test
// courses and firmware it was sent) and how it answers each frame of the program.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace DeviceStub
{
    class Device
    {
        // Command numbers (the program's CommunicateCommand). A read request X is answered by X + 1.
        const int Ack = 0x0000, Nack = 0x0001;
        const int MeasureStart = 0x0100, MeasureParameter = 0x0101, MeasureResult = 0x0102;
        const int SelfTestStart = 0x0140, SelfTestParameter = 0x0141, SelfTestResult = 0x0142;
        const int CleaningStart = 0x0146, CleaningParameter = 0x0147;
        const int PastCountRequest = 0x0200, PastRequest = 0x0202, PastResponse = 0x0203;
        const int VersionRequest = 0x03D2, ClockSet = 0x0410, Erase = 0x0460, ManufacturerId = 0x0470;
        const int FirmwareBlock = 0x04F0, FirmwareControl = 0x04F1, FirmwareReadyRequest = 0x04F2;
        const int ProductParameter = 0x0500, TotalInformation = 0x0520, SettingBlock = 0x0540;
        const int ErrorHistory = 0x0523, SelfTestHistory = 0x0526;
        const int PointWrite = 0x05F5, CourseWrite = 0x05F8;

        // Setting write command -> read command; the read is answered with the stored byte.
        static readonly Dictionary<int, int> SettingOfWrite = new Dictionary<int, int>
        {
            { 0x0430, 0x0431 },     // temperature compensation
            { 0x0440, 0x0441 },     // date/time display
            { 0x0490, 0x0491 },     // date/time format
            { 0x0450, 0x0451 },     // eco mode
            { 0x0402, 0x0400 },     // contrast
            { 0x0335, 0x0332 },     // capacitance sensor level
        };

        // Seconds a measurement, a self-test and a cleaning take.
        const int MeasureSeconds = 1, SelfTestSeconds = 1, CleaningSeconds = 1;
        // Measurements after which the self-test asks for a cleaning.
        const int CleaningInterval = 100;
        // Largest value in range.
        const float MaxValue = 999999;
        // History entries (5-byte time and a code) per history block.
        const int EntriesPerBlock = 4;

        class Result
        {
            public DateTime Date;
            public int Zero, MeasureNo, PointId, CourseSeq;
            public float Span, Value, Temperature, Ref1, Ref2;
            public byte State, Step;
        }

        class Point
        {
            public int ServerId;
            public string Name;
            public float Ref1, Ref2;
        }

        class Course
        {
            public List<int> PointNos;
            public int SeqNo;
            public string Name;
        }

        enum Pending { None, PastRecords, MeasureParameter, MeasureResult, SelfTestResult }

        readonly Pty mPty;
        readonly Random mRandom = new Random(1);
        readonly float? mFixedValue;
        readonly string mSerialNo = "DS000000000001";
        int mFwVersion = 0x0150, mBleVersion = 0x0100, mParameterVersion = 0x0102;
        TimeSpan mClockOffset = TimeSpan.Zero;
        // Read command -> setting; the setting block lists them in command order.
        readonly SortedDictionary<int, byte> mSettings = new SortedDictionary<int, byte>
        {
            { 0x0431, 1 }, { 0x0441, 1 }, { 0x0491, 0 }, { 0x0451, 0 }, { 0x0400, 5 }, { 0x0332, 2 },
        };
        readonly List<Result> mResults = new List<Result>();
        readonly List<byte[]> mErrorHistory = new List<byte[]>();
        readonly List<byte[]> mSelfTestHistory = new List<byte[]>();
        int mMeasureCount;
        int mSinceCleaning;
        readonly SortedDictionary<int, Point> mPoints = new SortedDictionary<int, Point>();
        readonly SortedDictionary<int, Course> mCourses = new SortedDictionary<int, Course>();
        List<byte> mFirmware;
        int mNewFwVersion, mNextBlock;
        Pending mPending;
        readonly Queue<Result> mPastQueue = new Queue<Result>();
        int mPastIndex;
        Result mMeasuring;
        byte[] mLastSent;
        int mReceivedCount, mSentCount;

        /// <summary>
        /// Faults to show: NACK the first NackFirst frames received; send frame number BadCrc with
        /// a wrong CRC; after SilentAfter frames received (-1: never), answer nothing.
        /// </summary>
        public int NackFirst, BadCrc, SilentAfter = -1;

        public Device(Pty pty, int seedResults, float? fixedValue)
        {
            mPty = pty;
            mFixedValue = fixedValue;
            for (int i = 0; i < seedResults; i++)
            {
                mResults.Add(TakeMeasurement(Now().AddHours(i - seedResults)));
            }
        }

        /// <summary>
        /// Answers frames until the pseudo-terminal fails.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                bool read = Frame.Read(mPty, out int command, out byte[] payload);
                mReceivedCount++;
                if (SilentAfter >= 0 && mReceivedCount > SilentAfter)
                {
                    Log($"recv {command:X4}, not answered");
                    continue;
                }
                if (mReceivedCount <= NackFirst)
                {
                    Log($"recv {command:X4}, refused");
                    Send(Nack);
                    continue;
                }
                if (!read)
                {
                    Log("recv bad frame");
                    mErrorHistory.Add(Entry(1));
                    Send(Nack);
                    continue;
                }
                Log($"recv {command:X4} [{Convert.ToHexString(payload)}]");
                Handle(command, payload);
            }
        }

        void Handle(int command, byte[] p)
        {
            if (SettingOfWrite.TryGetValue(command, out int read))
            {
                if (p.Length < 1)
                {
                    Send(Nack);
                    return;
                }
                mSettings[read] = p[0];
                Send(Ack);
                return;
            }
            if (mSettings.TryGetValue(command, out byte setting))
            {
                Send(command + 1, setting);
                return;
            }

            switch (command)
            {
                case Ack:
                    OnAck();
                    break;
                case Nack:
                    if (mLastSent != null)
                    {
                        Write(mLastSent);
                    }
                    break;
                case ManufacturerId:
                    Send(Ack);
                    break;
                case VersionRequest:
                    Send(command + 1, Be16(mFwVersion).Concat(Be16(mBleVersion)).ToArray());
                    break;
                case ProductParameter:
                    Send(command + 1, Encoding.ASCII.GetBytes(mSerialNo.PadRight(14)[..14])
                        .Concat(new byte[2]).Concat(Be16(mParameterVersion)).ToArray());
                    break;
                case TotalInformation:
                    Send(command + 1, Be32(mMeasureCount).Concat(Be16(mResults.Count))
                        .Concat(Be16(mSelfTestHistory.Count)).Concat(Be16(mErrorHistory.Count)).ToArray());
                    break;
                case SettingBlock:
                    Send(command + 1, mSettings.Values.ToArray());
                    break;
                case ErrorHistory:
                    Send(command + 1, HistoryBlock(mErrorHistory, p));
                    break;
                case SelfTestHistory:
                    Send(command + 1, HistoryBlock(mSelfTestHistory, p));
                    break;
                case ClockSet:
                    if (p.Length < 5)
                    {
                        Send(Nack);
                        break;
                    }
                    mClockOffset = FromDate5(p) - DateTime.Now;
                    Send(Ack);
                    break;
                case PastCountRequest:
                    Send(command + 1, Be16(mResults.Count));
                    break;
                case PastRequest:
                    mPastQueue.Clear();
                    mResults.ForEach(mPastQueue.Enqueue);
                    mPastIndex = 0;
                    SendNextPastRecord();
                    break;
                case Erase:
                    mResults.Clear();
                    Send(Ack);
                    break;
                case MeasureStart:
                    Send(Ack);
                    Thread.Sleep(100);
                    mPending = Pending.MeasureParameter;
                    Send(MeasureParameter, Be16(MeasureSeconds));
                    break;
                case SelfTestStart:
                    Send(SelfTestParameter, Be16(SelfTestSeconds));
                    Thread.Sleep(SelfTestSeconds * 1000);
                    // Bytes 0 and 6: 0 = passed; 1 = lens needs cleaning. Bytes 1-5: parts, all 0.
                    byte verdict = (byte)(mSinceCleaning > CleaningInterval ? 1 : 0);
                    mSelfTestHistory.Add(Entry(verdict));
                    mPending = Pending.SelfTestResult;
                    Send(SelfTestResult, verdict, 0, 0, 0, 0, 0, verdict);
                    break;
                case CleaningStart:
                    mSinceCleaning = 0;
                    Send(CleaningParameter, Be16(CleaningSeconds));
                    break;
                case PointWrite:
                    StorePoint(p);
                    break;
                case CourseWrite:
                    StoreCourse(p);
                    break;
                case FirmwareControl:
                    FirmwareControlRequest(p);
                    break;
                case FirmwareReadyRequest:
                    Send(command + 1, (byte)(mFirmware != null ? 1 : 0));
                    break;
                case FirmwareBlock:
                    StoreFirmwareBlock(p);
                    break;
                default:
                    Send(Nack);
                    break;
            }
        }

        /// <summary>
        /// The program's acknowledgement moves on whatever the device is pushing.
        /// </summary>
        void OnAck()
        {
            switch (mPending)
            {
                case Pending.PastRecords:
                    SendNextPastRecord();
                    break;
                case Pending.MeasureParameter:
                    Thread.Sleep(MeasureSeconds * 1000);
                    mMeasuring = TakeMeasurement(Now());
                    mResults.Add(mMeasuring);
                    Log($"measured value {mMeasuring.Value} no {mMeasuring.MeasureNo}");
                    mPending = Pending.MeasureResult;
                    Send(MeasureResult, ResultBytes(mMeasuring, false));
                    break;
                default:
                    mPending = Pending.None;
                    break;
            }
        }

        void SendNextPastRecord()
        {
            if (mPastQueue.Count == 0)
            {
                mPending = Pending.None;
                return;
            }
            mPending = Pending.PastRecords;
            mPastIndex++;
            Send(PastResponse, Be16(mPastIndex).Concat(ResultBytes(mPastQueue.Dequeue(), true)).ToArray());
        }

        Result TakeMeasurement(DateTime date)
        {
            mMeasureCount++;
            mSinceCleaning++;
            var result = new Result
            {
                Date = date,
                MeasureNo = mMeasureCount,
                Zero = 100 + mRandom.Next(100),
                Span = 1.0f,
                Value = mFixedValue ?? mRandom.Next(10000),
                Temperature = 20 + mRandom.Next(100) / 10f,
            };
            // State: 0x04 / 0x06 value raised / lowered by the temperature compensation (set, and
            // not at 25 degrees), 0x80 value over the range.
            if (mSettings[0x0431] == 1 && result.Temperature != 25)
            {
                result.State = (byte)(result.Temperature < 25 ? 0x04 : 0x06);
            }
            if (result.Value > MaxValue)
            {
                result.State |= 0x80;
            }

            // With test courses stored, measurements go round the stored points in order.
            if (mPoints.Count > 0)
            {
                var (no, point) = mPoints.ElementAt((mMeasureCount - 1) % mPoints.Count);
                result.PointId = point.ServerId;
                result.Ref1 = point.Ref1;
                result.Ref2 = point.Ref2;
                var course = mCourses.Values.FirstOrDefault(c => c.PointNos.Contains(no));
                if (course != null)
                {
                    result.CourseSeq = course.SeqNo;
                    result.Step = (byte)(course.PointNos.IndexOf(no) + 1);
                }
            }
            return result;
        }

        /// <summary>
        /// A measurement result: 41 bytes with the state at 37 (live result), or 59 bytes with
        /// the state at 36 and the test-course fields (stored result, after a 2-byte record number).
        /// </summary>
        static byte[] ResultBytes(Result r, bool past)
        {
            var b = new byte[past ? 59 : 41];
            Date5(r.Date).CopyTo(b, 0);
            Be32(r.Zero)[1..].CopyTo(b, 5);
            Float(r.Span).CopyTo(b, 8);
            Float(r.Value).CopyTo(b, 15);
            Float(r.Temperature).CopyTo(b, 28);
            b[past ? 36 : 37] = r.State;
            Be16(r.MeasureNo).CopyTo(b, 39);
            if (past)
            {
                Be32(r.PointId).CopyTo(b, 41);
                Float(r.Ref1).CopyTo(b, 45);
                Float(r.Ref2).CopyTo(b, 49);
                Be32(r.CourseSeq).CopyTo(b, 53);
                b[57] = r.Step;
            }
            return b;
        }

        /// <summary>
        /// Point frame: data no, server id (4), name (12), reference values (4 + 4), last flag.
        /// Data no 1 starts a new transfer and replaces the stored points and courses.
        /// </summary>
        void StorePoint(byte[] p)
        {
            if (p.Length < 26 || p[0] == 0)
            {
                Send(Nack);
                return;
            }
            if (p[0] == 1)
            {
                mPoints.Clear();
                mCourses.Clear();
            }
            mPoints[p[0]] = new Point
            {
                ServerId = ReadBe32(p, 1),
                Name = Encoding.ASCII.GetString(p, 5, 12).TrimEnd(),
                Ref1 = ReadFloat(p, 17),
                Ref2 = ReadFloat(p, 21),
            };
            Log($"point {p[0]}: id {mPoints[p[0]].ServerId} '{mPoints[p[0]].Name}' {mPoints[p[0]].Ref1}/{mPoints[p[0]].Ref2}");
            Send(Ack);
        }

        /// <summary>
        /// Course frame: course no, 200 point data numbers (0xFF = none), sequence no (4), name (12),
        /// last flag.
        /// </summary>
        void StoreCourse(byte[] p)
        {
            if (p.Length < 218 || p[0] == 0)
            {
                Send(Nack);
                return;
            }
            mCourses[p[0]] = new Course
            {
                PointNos = p[1..201].TakeWhile(n => n != 0xFF).Select(n => (int)n).ToList(),
                SeqNo = ReadBe32(p, 201),
                Name = Encoding.ASCII.GetString(p, 205, 12).TrimEnd(),
            };
            Log($"course {p[0]}: seq {mCourses[p[0]].SeqNo} '{mCourses[p[0]].Name}' points {string.Join(",", mCourses[p[0]].PointNos)}");
            Send(Ack);
        }

        /// <summary>
        /// Control 01 verH verL starts an update; control 00 crcH crcL ends it when the CRC matches
        /// the received image (whose end lies in the last block, which is zero-padded).
        /// </summary>
        void FirmwareControlRequest(byte[] p)
        {
            if (p.Length < 3)
            {
                Send(Nack);
                return;
            }
            if (p[0] == 1)
            {
                mNewFwVersion = (p[1] << 8) | p[2];
                mFirmware = new List<byte>();
                mNextBlock = 0;
                Send(Ack);
                return;
            }

            int expected = (p[1] << 8) | p[2];
            if (mFirmware != null && ImageCrcMatches(mFirmware.ToArray(), expected))
            {
                Log($"firmware {mFirmware.Count} bytes in {mNextBlock} blocks, version {mNewFwVersion:X4}");
                mFwVersion = mNewFwVersion;
                mFirmware = null;
                Send(Ack);
                return;
            }
            mErrorHistory.Add(Entry(2));
            Send(Nack);
        }

        static bool ImageCrcMatches(byte[] image, int expected)
        {
            int lastStart = Math.Max(0, image.Length - 512);
            int crc = Frame.Crc16(image, 0, lastStart);
            if (image.Length == 0 && crc == expected)
            {
                return true;
            }
            for (int i = lastStart; i < image.Length; i++)
            {
                crc = Frame.Crc16(image, i, 1, crc);
                if (crc == expected)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Block: number (2), its ones' complement (2), 512 bytes. Blocks come in order from 0; a
        /// repeated block is acknowledged again without being stored twice.
        /// </summary>
        void StoreFirmwareBlock(byte[] p)
        {
            int block = p.Length == 516 ? (p[0] << 8) | p[1] : -1;
            if (mFirmware == null || block < 0 || (p[2] ^ p[0]) != 0xFF || (p[3] ^ p[1]) != 0xFF
                || (block != mNextBlock && block != mNextBlock - 1))
            {
                Send(Nack);
                return;
            }
            if (block == mNextBlock)
            {
                mFirmware.AddRange(p[4..]);
                mNextBlock++;
            }
            Send(Ack);
        }

        /// <summary>
        /// History block n (little-endian 4 bytes in the request): the block number, then entries
        /// (n - 1) * 4 to n * 4 - 1, 6 bytes each, 0xFF where there is none.
        /// </summary>
        static byte[] HistoryBlock(List<byte[]> history, byte[] p)
        {
            int block = p.Length >= 4 ? BitConverter.ToInt32(p, 0) : 1;
            var b = Enumerable.Repeat((byte)0xFF, 1 + EntriesPerBlock * 6).ToArray();
            b[0] = (byte)block;
            for (int i = 0; i < EntriesPerBlock; i++)
            {
                int index = (block - 1) * EntriesPerBlock + i;
                if (index >= 0 && index < history.Count)
                {
                    history[index].CopyTo(b, 1 + i * 6);
                }
            }
            return b;
        }

        byte[] Entry(byte code)
        {
            return Date5(Now()).Append(code).ToArray();
        }

        DateTime Now()
        {
            return DateTime.Now + mClockOffset;
        }

        void Send(int command, params byte[] payload)
        {
            Log($"send {command:X4} [{Convert.ToHexString(payload)}]");
            mLastSent = Frame.Build(command, payload);
            if (++mSentCount == BadCrc)
            {
                Log("with a wrong CRC");
                var bad = (byte[])mLastSent.Clone();
                bad[^1] ^= 0xFF;
                Write(bad);
                return;
            }
            Write(mLastSent);
        }

        void Write(byte[] frame)
        {
            mPty.Write(frame);
        }

        static void Log(string text)
        {
            Console.Error.WriteLine(text);
        }

        // 5-byte time: year - 2000, month << 4 | day >> 2, (day & 3) << 6 | hour, minute, second.
        static byte[] Date5(DateTime d)
        {
            return new[]
            {
                (byte)(d.Year - 2000),
                (byte)((d.Month << 4) | (d.Day >> 2)),
                (byte)(((d.Day & 3) << 6) | d.Hour),
                (byte)d.Minute,
                (byte)d.Second,
            };
        }

        static DateTime FromDate5(byte[] b)
        {
            return new DateTime(2000 + b[0], b[1] >> 4, ((b[1] & 0x0F) << 2) | (b[2] >> 6), b[2] & 0x3F, b[3], b[4]);
        }

        static byte[] Be16(int v)
        {
            return new[] { (byte)(v >> 8), (byte)v };
        }

        static byte[] Be32(int v)
        {
            return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        static int ReadBe32(byte[] b, int offset)
        {
            return (b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3];
        }

        static byte[] Float(float v)
        {
            var b = BitConverter.GetBytes(v);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(b);
            }
            return b;
        }

        static float ReadFloat(byte[] b, int offset)
        {
            var f = b[offset..(offset + 4)];
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(f);
            }
            return BitConverter.ToSingle(f, 0);
        }
    }
}
