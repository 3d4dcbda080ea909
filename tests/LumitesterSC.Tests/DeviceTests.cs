/*
 * Runs CommunicateController against a separate device process that it reaches over a
 * pseudo-terminal, whose path reaches the program through the SerialPortName app setting. Each
 * test starts a DeviceStandIn with command-line options that shape how the device behaves and
 * connects through StartAndConnect or Connected. It then issues requests on the shared controller
 * and reads the controller's callbacks, in order, from the Observer queue, asserting their
 * arguments. Some tests also replay what a screen does with a result, saving it through
 * MeasurementDataController and reading it back. Disposing the DeviceStandIn closes the port,
 * clears the setting and ends the device process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace LumitesterSC.Tests
{
    /// <summary>
    /// The device jobs through CommunicateController (and the controllers joined to it), talking
    /// over a pseudo-terminal to the device stand-in in stubs/device.
    /// </summary>
    [Collection("Program")]
    public class DeviceTests
    {
        /// <summary>
        /// Every test logs in as this local user, so saved records carry this sequence through
        /// AppPreferences.GetLoginUserSeq.
        /// </summary>
        private const int USER_SEQ = 746;
        /// <summary>
        /// The serial number the device reports in the handshake; the import test uses it to pick
        /// out its own saved records.
        /// </summary>
        private const string SERIAL_NO = "DS000000000001";
        /// <summary>
        /// Result codes as the controller passes them as the first argument of its sequence
        /// callbacks.
        /// </summary>
        private const int RESULT_SUCCESS = 0;
        private const int RESULT_FAILED = 1;

        /// <summary>
        /// One controller instance is shared by every test, so each test points its delegate at its
        /// own Observer before it connects.
        /// </summary>
        private readonly CommunicateController mController = CommunicateController.SharedManager();
        /// <summary>
        /// xUnit builds a new class instance per test, so each test starts with an empty callback
        /// queue.
        /// </summary>
        private readonly Observer mObserver = new Observer();

        public DeviceTests()
        {
            // The login runs before each test, so the database calls below work on this user's
            // data.
            ProgramSteps.LogInLocalUser(USER_SEQ, "device");
        }

        [Fact]
        public void ConnectReadsSerialNumberAndVersions()
        {
            using (StartAndConnect())
            {
                // The callback carries the result, then the firmware, BLE and parameter versions;
                // the parameter version is also readable afterwards through ParameterVersion.
                Assert.Equal(new object[] { RESULT_SUCCESS, 0x0150, 0x0100, 0x0102 }, mObserver.Next(nameof(Observer.OnConnectSeqFinished)));
                Assert.True(mController.IsDeviceConnecting());
                Assert.Equal(SERIAL_NO, mController.SerialNo());
                Assert.Equal(0x0102, mController.ParameterVersion());
                // The device information goes to the cloud for a logged-in user; the post ends
                // (here without a server) and clears the flag.
                Assert.True(SpinWait.SpinUntil(() => !mController.IsSendingDeviceInfo(), TimeSpan.FromSeconds(20)));
            }
        }

        [Fact]
        public void ConnectToAMissingPortReportsTheFailureAndCanBeRetried()
        {
            // The setting names a path that does not exist, so opening the port has to fail.
            ProgramSteps.SetAppSetting("SerialPortName", Path.Combine(Path.GetTempPath(), "no-such-port"));
            try
            {
                mController.communicateControllerDelegate = mObserver;
                // The request itself still returns true, and the failure arrives only later as a
                // failed OnConnectSeqFinished.
                Assert.True(mController.ConnectDeviceRequest(null));
                Assert.Equal(RESULT_FAILED, mObserver.Next(nameof(Observer.OnConnectSeqFinished))[0]);
                // A second request after the failure must be accepted and fail the same way, which
                // shows the failed attempt left the controller able to try again.
                Assert.True(mController.ConnectDeviceRequest(null));
                Assert.Equal(RESULT_FAILED, mObserver.Next(nameof(Observer.OnConnectSeqFinished))[0]);
            }
            finally
            {
                // The setting is cleared even if an assert fails, so later tests in the collection
                // do not inherit the missing port.
                ProgramSteps.SetAppSetting("SerialPortName", null);
            }
        }

        [Fact]
        public void ImportSavesTheStoredResultsInTheUsersDatabase()
        {
            // The device holds three stored results, each with the value 1234.
            using (Connected("--results", "3", "--value", "1234"))
            {
                // The start callback reports the stored count, here 3, and is followed by one
                // OnDataSynchronizationDataReceived per record.
                mController.ReqDataSynchronization();
                Assert.Equal(new object[] { RESULT_SUCCESS, 3 }, mObserver.Next(nameof(Observer.OnDataSynchronizationStartSeqFinished)));

                // What SyncingWindow does with each record: stamp the user and the device, save.
                var dataController = new MeasurementDataController();
                for (int i = 0; i < 3; i++)
                {
                    // The records arrive one by one as callbacks; the loop takes exactly as many
                    // as the start callback counted.
                    var data = (MeasurementData)mObserver.Next(nameof(Observer.OnDataSynchronizationDataReceived))[0];
                    data.UserSeq = AppPreferences.GetLoginUserSeq();
                    data.SerialNo = mController.SerialNo();
                    data.Set = "";
                    data.Point = "";
                    Assert.NotNull(dataController.AddMeasurementData(data));
                }

                // The records were saved with an empty Point, so GetPointEmptyData finds them, and
                // filtering by serial number keeps rows from other devices out.
                List<MeasurementData> saved = dataController.GetPointEmptyData().Where(d => d.SerialNo == SERIAL_NO).ToList();
                // The device numbers its results from 1, and the order they are saved in is not
                // asserted, so the numbers are sorted first.
                Assert.Equal(new uint[] { 1, 2, 3 }, saved.Select(d => d.MeasureNo).OrderBy(n => n));
                Assert.All(saved, d => Assert.Equal(1234f, d.Value));
                // Stored 3, 2 and 1 hours ago, local time on the device, UTC in the database.
                foreach (var d in saved)
                {
                    // ParseDate reads the stored text as a DateTime without a kind, and the
                    // difference is taken against UtcNow because the database holds UTC.
                    var hoursAgo = DateTime.UtcNow - ParseDate(d.MeasureDate);
                    // Measure number n was stored 4 − n hours ago, so number 1 is expected at 3
                    // hours and number 3 at 1 hour; the tolerance of 0.05 hours allows three
                    // minutes.
                    Assert.InRange(hoursAgo.TotalHours - (4 - d.MeasureNo), -0.05, 0.05);
                }
            }
        }

        [Fact]
        public void RemeasureOfAPointIsJudgedFlaggedAndSaved()
        {
            // No stored results, and a new measurement reads 2500.
            using (Connected("--results", "0", "--value", "2500"))
            {
                var point = new MeasurementPoint { Set = "Kitchen", Point = "Sink", RefValue1 = 1500, RefValue2 = 3000 };

                // The start callback reports a countdown of 1, then OnMeasureActionFinished
                // delivers the measurement.
                mController.ReqMeasureStart(true);

                Assert.Equal(new object[] { RESULT_SUCCESS, 1 }, mObserver.Next(nameof(Observer.OnMeasureStartSeqFinished)));
                var data = (MeasurementData)mObserver.Next(nameof(Observer.OnMeasureActionFinished))[0];
                var dataController = new MeasurementDataController();
                // The measurement started with true is marked as a remeasure, and the mark must
                // survive saving and reading back (checked below).
                Assert.True(dataController.IsRemeasure(data));

                // What MeasuringPage does with the result.
                data.UserSeq = AppPreferences.GetLoginUserSeq();
                data.Set = point.Set;
                data.Point = point.Point;
                // With the value 2500 between the reference values 1500 and 3000, JudgeResult
                // gives "2", which is asserted after the read-back.
                data.Result = UtilMeasurement.JudgeResult(data.Value, point.RefValue1, point.RefValue2);
                data.RefValue1 = point.RefValue1;
                data.RefValue2 = point.RefValue2;
                data.SerialNo = mController.SerialNo();
                dataController.AddMeasurementData(data);

                // Assert.Single fails if any other row for this user already has the point "Sink".
                var saved = Assert.Single(dataController.GetMeasurementData(null, SearchCondition.Equal("measure_point", "Sink")));
                Assert.Equal(2500f, saved.Value);
                Assert.Equal("2", saved.Result);
                Assert.Equal(1u, saved.MeasureNo);
                Assert.True(dataController.IsRemeasure(saved));
                // Measured now by the device clock, which the handshake set.
                Assert.InRange((DateTime.UtcNow - ParseDate(saved.MeasureDate)).TotalMinutes, -2, 2);
            }
        }

        [Fact]
        public void TestCoursesGoToTheDeviceWithEachPointOnce()
        {
            using (var device = Connected())
            {
                // RowID and ServerID differ per point; the device log names points by ServerID.
                var sink = new MeasurementPoint { RowID = 1, ServerID = 5001, DisplayName = "Sink", RefValue1 = 200, RefValue2 = 400 };
                var knife = new MeasurementPoint { RowID = 2, ServerID = 5002, DisplayName = "Knife", RefValue1 = 100, RefValue2 = 300 };
                // The ServerID 0x01000003 is 16777219 in decimal, which is how the device logs it.
                var board = new MeasurementPoint { RowID = 3, ServerID = 0x01000003, DisplayName = "Board", RefValue1 = 50, RefValue2 = 150 };
                var courses = new List<TestCourse>
                {
                    Course(77, "Morning", 0, sink, knife),
                    Course(78, "Evening", 0, knife, board),
                    Course(79, "Old", TestCourseController.DELETE_FLAG_ON, sink),
                };
                // The Observer also serves as TestCourseController's delegate, so course callbacks
                // land in the same ordered queue.
                var courseController = new TestCourseController { Delegate = mObserver };
                Assert.True(courseController.IsDeviceConnected());
                // The test relies on the connected firmware passing the version check that
                // JudgeMeasureNoVersion applies; it asserts this first.
                Assert.True(UtilCheckVersion.JudgeMeasureNoVersion(courseController.GetFwVersion()));

                // SendToDevice returns true once the transfer starts; how it ends comes back
                // through the delegate.
                Assert.True(courseController.SendToDevice(courses));

                // The transfer must end with OnCommunicationSuccess before the log is checked. Log
                // lines arrive asynchronously, so AssertLogged polls.
                mObserver.Next(nameof(Observer.OnCommunicationSuccess));
                // Points are numbered on the device from 1 in the order they are first met across
                // the sent courses: Sink, Knife, then Board.
                device.AssertLogged("point 1: id 5001 'Sink' 200/400");
                device.AssertLogged("point 2: id 5002 'Knife' 100/300");
                device.AssertLogged("point 3: id 16777219 'Board' 50/150");
                // Courses are renumbered from 1 and list the device's point numbers; Knife is
                // point 2 in both courses and is sent only once.
                device.AssertLogged("course 1: seq 77 'Morning' points 1,2");
                device.AssertLogged("course 2: seq 78 'Evening' points 2,3");
                // The course with the delete flag on and a fourth copy of a point must not reach
                // the device, so two courses and three points are the whole transfer.
                Assert.DoesNotContain(device.Log, line => line.StartsWith("point 4") || line.StartsWith("course 3"));
            }
        }

        [Fact]
        public void DateTimeDisplayAndFormatAreWrittenAndReadBack()
        {
            using (Connected())
            {
                mController.GetDateTimeFormat();
                // Each date-time callback carries the full state, here date display on and format
                // 0, so each later write shows next to the unchanged value.
                Assert.Equal(new object[] { RESULT_SUCCESS, true, 0 }, mObserver.Next(nameof(Observer.OnSettingDateTimeSeqFinished)));

                mController.SetDateDisplay(false);
                // Turning the date display off leaves the format at 0, and the next write changes
                // only the format.
                Assert.Equal(new object[] { RESULT_SUCCESS, false, 0 }, mObserver.Next(nameof(Observer.OnSettingDateTimeSeqFinished)));

                mController.SetDisPlayFormat(2);
                Assert.Equal(new object[] { RESULT_SUCCESS, false, 2 }, mObserver.Next(nameof(Observer.OnSettingDateTimeSeqFinished)));
            }
        }

        [Fact]
        public void TemperatureCompensationIsWrittenAndReadBack()
        {
            using (Connected())
            {
                mController.GetTemperatureCompensation();
                // Read first to learn the device's initial state, then written and reported back
                // in the same callback.
                Assert.Equal(new object[] { RESULT_SUCCESS, true }, mObserver.Next(nameof(Observer.OnSettingTempratureCompensationSeqFinished)));

                mController.SetTemperatureCompesation(false);
                Assert.Equal(new object[] { RESULT_SUCCESS, false }, mObserver.Next(nameof(Observer.OnSettingTempratureCompensationSeqFinished)));
            }
        }

        [Fact]
        public void DisplayAndButtonSettingsAreWrittenAndReadBack()
        {
            using (Connected())
            {
                mController.GetDisplayButton();
                // The callback carries eco mode, contrast and sensitivity level together; each
                // write below changes one value and keeps the earlier ones, for example eco mode
                // stays true after contrast is set to 7.
                Assert.Equal(new object[] { RESULT_SUCCESS, false, 5, 2 }, mObserver.Next(nameof(Observer.OnSettingDisplayButtonSeqFinished)));

                mController.SetEcoMode(true);
                Assert.Equal(new object[] { RESULT_SUCCESS, true, 5, 2 }, mObserver.Next(nameof(Observer.OnSettingDisplayButtonSeqFinished)));

                mController.SetContrastParameter(7);
                Assert.Equal(new object[] { RESULT_SUCCESS, true, 7, 2 }, mObserver.Next(nameof(Observer.OnSettingDisplayButtonSeqFinished)));

                mController.SetCapacitanceSensitiveLevel(3);
                Assert.Equal(new object[] { RESULT_SUCCESS, true, 7, 3 }, mObserver.Next(nameof(Observer.OnSettingDisplayButtonSeqFinished)));
            }
        }

        [Fact]
        public void SelfTestPassesAndCleaningStarts()
        {
            using (Connected())
            {
                mController.ReqSelfTest();
                // The start callback reports a countdown of 1, and the self-test outcome follows
                // as a separate callback.
                Assert.Equal(new object[] { RESULT_SUCCESS, 1 }, mObserver.Next(nameof(Observer.OnSettingSelfTestStartSeqFinished)));
                Assert.Equal(new object[] { true }, mObserver.Next(nameof(Observer.OnSettingSelfTestResult)));

                // Cleaning is started after the self-test has reported and answers with its own
                // countdown.
                mController.ReqSelfTestClearning();
                Assert.Equal(new object[] { RESULT_SUCCESS, 1 }, mObserver.Next(nameof(Observer.OnSettingSelfTestCleaningStartSeqFinished)));
            }
        }

        [Fact]
        public void EraseEmptiesTheDevice()
        {
            // The device starts with three stored results so that erasing has something to remove.
            using (Connected("--results", "3"))
            {
                mController.ReqMeasurementDataErase();
                Assert.Equal(new object[] { RESULT_SUCCESS }, mObserver.Next(nameof(Observer.OnMeasurementDataEraseSeqFinished)));

                // Counting the stored results after the erase proves the device is empty, not only
                // that the erase was answered.
                mController.ReqPastDataCount();
                Assert.Equal(new object[] { RESULT_SUCCESS, 0 }, mObserver.Next(nameof(Observer.OnPastDataCountSeqFinished)));
            }
        }

        /// <summary>
        /// The maker's image is encrypted and not in the sources, and SettingController (a WPF
        /// window) drives the transfer; so a small test image goes in at the step after
        /// decryption, with the blocks laid out as SettingController.McuFwBlockSend lays them out.
        /// </summary>
        [Fact]
        public void FirmwareImageIsTransferredInBlocksAndCheckedByCrc()
        {
            using (var device = Connected("--results", "0"))
            {
                // UpdateFirmwarePage asks for the stored results first; with none the update starts.
                mController.ReqPastDataCount();
                // A count of 0 is the condition under which the update may begin.
                Assert.Equal(new object[] { RESULT_SUCCESS, 0 }, mObserver.Next(nameof(Observer.OnPastDataCountSeqFinished)));

                var image = new byte[1300];
                // A fixed seed makes the image and its CRC the same on every run.
                new Random(7).NextBytes(image);

                // The first control request opens the update; the device later logs its last two
                // bytes as the version 0204.
                mController.ReqMcuFwUpdateControlReq(new byte[] { 0x01, 0x02, 0x04 });
                Assert.Equal(new object[] { RESULT_SUCCESS }, mObserver.Next(nameof(Observer.OnMcuFwUpdateInProgress)));
                mController.ReqMcuFwUpdatePreparationCheckReq();
                Assert.Equal(new object[] { RESULT_SUCCESS, true }, mObserver.Next(nameof(Observer.OnMcuFwUpdatePreparationResult)));
                // 1300 bytes need three blocks of 512: blocks 0 and 1 are full, and block 2 copies
                // the last 276 bytes and leaves the rest of its 512 zero.
                for (int block = 0; block * 512 < image.Length; block++)
                {
                    var data = new byte[516];
                    // Each block starts with the block number in two bytes, high byte first; for
                    // block 1 that is 00 01.
                    data[0] = (byte)(block >> 8);
                    data[1] = (byte)block;
                    // The next two bytes are the bitwise complement of the number, so block 1
                    // carries FF FE there.
                    data[2] = (byte)~(block >> 8);
                    data[3] = (byte)~block;
                    // The payload starts at offset 4, right after the header, and Math.Min stops
                    // the copy at the end of the image.
                    Array.Copy(image, block * 512, data, 4, Math.Min(512, image.Length - block * 512));
                    mController.ReqMcuFwUpdateReq(data);
                    Assert.Equal(new object[] { RESULT_SUCCESS }, mObserver.Next(nameof(Observer.OnMcuFwUpdateInProgress)));
                }
                // The CRC covers only the 1300 image bytes, not the headers and not the zero
                // padding of the last block.
                int crc = new CrcCalcurator().GetCrc16CcitMsb(image, 0, image.Length);
                // The closing control request carries the CRC high byte first after a leading
                // 0x00.
                mController.ReqMcuFwUpdateControlReq(new byte[] { 0x00, (byte)(crc >> 8), (byte)crc });

                Assert.Equal(new object[] { RESULT_SUCCESS }, mObserver.Next(nameof(Observer.OnMcuFwUpdateInProgress)));
                // The device counts whole blocks, so three blocks of 512 make 1536 bytes, not the
                // 1300 image bytes.
                device.AssertLogged("firmware 1536 bytes in 3 blocks, version 0204");
            }
        }

        [Fact]
        public void RefusedFrameIsSentAgainThreeTimesAtMost()
        {
            using (StartAndConnect("--nack-first", "3"))
            {
                // The device refuses the first three frames and the handshake still succeeds.
                Assert.Equal(RESULT_SUCCESS, mObserver.Next(nameof(Observer.OnConnectSeqFinished))[0]);
            }
            using (StartAndConnect("--nack-first", "4"))
            {
                // With four refusals the handshake fails, which sets the limit on how often one
                // frame is sent again.
                Assert.Equal(RESULT_FAILED, mObserver.Next(nameof(Observer.OnConnectSeqFinished))[0]);
            }
        }

        [Fact]
        public void FrameWithAWrongCrcIsRefusedAndTheResentOneUsed()
        {
            // The device's second frame is the version reply.
            using (var device = StartAndConnect("--bad-crc", "2"))
            {
                Assert.Equal(new object[] { RESULT_SUCCESS, 0x0150, 0x0100, 0x0102 }, mObserver.Next(nameof(Observer.OnConnectSeqFinished)));
                // The device must have received this frame from the program, logged with an empty
                // payload in brackets.
                device.AssertLogged("recv 0001 []");
            }
        }

        [Fact]
        public void ImportEndsWithAnErrorWhenTheDeviceStopsAnswering()
        {
            // The handshake takes 31 frames; then the count request and the first record request.
            using (Connected("--results", "3", "--silent-after", "33"))
            {
                mController.ReqDataSynchronization();
                Assert.Equal(new object[] { RESULT_SUCCESS, 3 }, mObserver.Next(nameof(Observer.OnDataSynchronizationStartSeqFinished)));
                // The first record still arrives; its content is not checked here.
                mObserver.Next(nameof(Observer.OnDataSynchronizationDataReceived));

                // After the device goes silent, the import ends with the error callback and no
                // further data callbacks come before it.
                mObserver.Next(nameof(Observer.OnDataSynchronizationErrorFinished));
            }
        }

        private static TestCourse Course(int seqNo, string name, int deleteFlag, params MeasurementPoint[] points)
        {
            // Every course is marked for sending; only the delete flag tells them apart, so the
            // course test can check that a deleted course is left out.
            return new TestCourse
            {
                TestCourseSeqNo = seqNo,
                DisplayName = name,
                SendFlag = TestCourseController.SEND_FLAG_ON,
                DeleteFlag = deleteFlag,
                MeasurementPointList = points.Select(p => new TestCoursePoint { Point = p }).ToList(),
            };
        }

        private static DateTime ParseDate(string text)
        {
            // Only the first 19 characters are parsed, which leaves out whatever the stored text
            // carries after the seconds; parsing uses the invariant culture so the result does not
            // depend on the machine's locale.
            return DateTime.ParseExact(text.Substring(0, 19), UtilDate.FORMAT_YYYYMMDDHHMMSS, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Starts the device and connects, as MainPage does. The port's connected callback ends in
        /// CommunicateController.OnDeviceConnectStateChanged, which names MainPage (WPF) and cannot
        /// run here, so the handshake starts at the method it calls.
        /// </summary>
        private DeviceStandIn StartAndConnect(params string[] options)
        {
            // The device process must be running and the port setting written before the
            // controller opens the port.
            var device = new DeviceStandIn(options);
            mController.communicateControllerDelegate = mObserver;
            Assert.True(mController.ConnectDeviceRequest(null));
            // The private DoConnectSeq is called by name with the argument 1; if it is renamed,
            // GetMethod returns null and Invoke throws.
            typeof(CommunicateController).GetMethod("DoConnectSeq", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mController, new object[] { 1 });
            return device;
        }

        private DeviceStandIn Connected(params string[] options)
        {
            var device = StartAndConnect(options);
            // The handshake must have succeeded before the test's own requests begin.
            Assert.Equal(RESULT_SUCCESS, mObserver.Next(nameof(Observer.OnConnectSeqFinished))[0]);
            // The callback comes while the handshake's last acknowledgement is still being handed
            // to every sequence (DoCommunicateSeq); a request started at that moment would take it
            // as its own answer. The program's screens act only after the callback has returned.
            Thread.Sleep(200);
            return device;
        }

        /// <summary>
        /// The device stand-in process on its pseudo-terminal, named to the program by the
        /// SerialPortName app setting. Disposing closes the port and stops the process.
        /// </summary>
        private sealed class DeviceStandIn : IDisposable
        {
            private const string PORT_SETTING = "SerialPortName";
            private readonly Process mProcess;
            private readonly List<string> mLog = new List<string>();

            public DeviceStandIn(string[] options)
            {
                // StandInDll gives the path of the built device program, which is run through
                // dotnet.
                string dll = ProgramSteps.StandInDll("device", "DeviceStub");

                var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
                start.ArgumentList.Add(dll);
                // The test's options are passed to the device process unchanged, each as a
                // separate argument.
                options.ToList().ForEach(start.ArgumentList.Add);
                mProcess = Process.Start(start);
                // stderr lines arrive on another thread, so each line is added under the lock that
                // Log also takes.
                mProcess.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        lock (mLog)
                        {
                            mLog.Add(e.Data);
                        }
                    }
                };
                // Reading stderr has to start before the device writes to it, or lines are lost.
                mProcess.BeginErrorReadLine();
                // The device's first stdout line is the path of its pseudo-terminal; the
                // constructor waits up to 20 seconds for it.
                var pathLine = mProcess.StandardOutput.ReadLineAsync();
                Assert.True(pathLine.Wait(TimeSpan.FromSeconds(20)), "the device stand-in did not start");

                // The program opens whatever path this setting names, so it must be set before
                // ConnectDeviceRequest.
                ProgramSteps.SetAppSetting(PORT_SETTING, pathLine.Result);
            }

            public string[] Log
            {
                get
                {
                    lock (mLog)
                    {
                        // Returns a copy, so callers can search it while the handler goes on
                        // adding lines.
                        return mLog.ToArray();
                    }
                }
            }

            public void AssertLogged(string line)
            {
                // Polls for up to five seconds because log lines arrive after the frames that
                // cause them; on failure the message lists the whole log.
                Assert.True(SpinWait.SpinUntil(() => Log.Contains(line), TimeSpan.FromSeconds(5)), "device log lacks: " + line + "\n" + string.Join("\n", Log));
            }

            public void Dispose()
            {
                var controller = CommunicateController.SharedManager();
                // Waits up to 20 seconds for a device-information post to end before the port is
                // closed, and goes on even if it has not ended.
                SpinWait.SpinUntil(() => !controller.IsSendingDeviceInfo(), TimeSpan.FromSeconds(20));
                // The port is closed before the process is killed, and the setting is cleared so
                // no later test opens a path that no longer exists.
                controller.DisposeSerialPort();
                ProgramSteps.SetAppSetting(PORT_SETTING, null);
                // Kill ends the process; WaitForExit makes sure it has gone before the next test
                // starts another one.
                mProcess.Kill();
                mProcess.WaitForExit();
                mProcess.Dispose();
            }
        }

        /// <summary>
        /// Takes the controllers' callbacks in the order they come.
        /// </summary>
        private sealed class Observer : CommunicateController.CommunicateControllerDeligate, TestCourseController.TestCourseControllerDelegate
        {
            /// <summary>
            /// Callbacks come from the controllers' threads and are queued in arrival order; Next
            /// takes them one at a time from the front.
            /// </summary>
            private readonly BlockingCollection<(string Name, object[] Args)> mEvents = new BlockingCollection<(string Name, object[] Args)>();

            /// <summary>
            /// Waits for the next callback, which must be the named one, and returns its arguments.
            /// </summary>
            public object[] Next(string name)
            {
                // Waits up to 20 seconds for any callback and fails the test if none comes.
                Assert.True(mEvents.TryTake(out var e, TimeSpan.FromSeconds(20)), "no " + name + " within 20 s");
                // The next callback must be the expected one; an unexpected callback in between
                // fails the test rather than being skipped.
                Assert.Equal(name, e.Name);
                return e.Args;
            }

            private void Add(string name, params object[] args)
            {
                // Each callback is stored with its name and arguments, so tests compare them as
                // one object array.
                mEvents.Add((name, args));
            }

            public void OnConnectSeqFinished(int result, int fwVersion, int bleVersion, int parameterVersion) => Add(nameof(OnConnectSeqFinished), result, fwVersion, bleVersion, parameterVersion);
            public void OnSettingSelfTestStartSeqFinished(int result, int countdown) => Add(nameof(OnSettingSelfTestStartSeqFinished), result, countdown);
            public void OnSettingSelfTestResult(bool isSelfTestOk) => Add(nameof(OnSettingSelfTestResult), isSelfTestOk);
            public void OnSettingSelfTestCleaningStartSeqFinished(int result, int countdown) => Add(nameof(OnSettingSelfTestCleaningStartSeqFinished), result, countdown);
            public void OnNotificationCoverStatusChanged(bool isCoverOpen) => Add(nameof(OnNotificationCoverStatusChanged), isCoverOpen);
            public void OnNotificationDeviceDetectChanged(bool isDeviceDetect) => Add(nameof(OnNotificationDeviceDetectChanged), isDeviceDetect);
            public void OnSettingTempratureCompensationSeqFinished(int result, bool isTemperatureCompensation) => Add(nameof(OnSettingTempratureCompensationSeqFinished), result, isTemperatureCompensation);
            public void OnSettingDisplayButtonSeqFinished(int result, bool isEcoMode, int contrastParameter, int capacitanceSensitiveLevel) => Add(nameof(OnSettingDisplayButtonSeqFinished), result, isEcoMode, contrastParameter, capacitanceSensitiveLevel);
            public void OnSettingDateTimeSeqFinished(int result, bool isDateDisplay, int displayFormat) => Add(nameof(OnSettingDateTimeSeqFinished), result, isDateDisplay, displayFormat);
            public void OnMeasurementDataEraseSeqFinished(int result) => Add(nameof(OnMeasurementDataEraseSeqFinished), result);
            public void OnMeasureStartSeqFinished(int result, int measureCountdown) => Add(nameof(OnMeasureStartSeqFinished), result, measureCountdown);
            public void OnMeasureActionFinished(MeasurementData measurementData) => Add(nameof(OnMeasureActionFinished), measurementData);
            public void OnMcuFwUpdateInProgress(int result) => Add(nameof(OnMcuFwUpdateInProgress), result);
            public void OnMcuFwUpdatePreparationResult(int result, bool isPreparationOk) => Add(nameof(OnMcuFwUpdatePreparationResult), result, isPreparationOk);
            public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount) => Add(nameof(OnDataSynchronizationStartSeqFinished), result, pastDataCount);
            public void OnDataSynchronizationDataReceived(MeasurementData pastData) => Add(nameof(OnDataSynchronizationDataReceived), pastData);
            public void OnDataSynchronizationErrorFinished() => Add(nameof(OnDataSynchronizationErrorFinished));
            public void OnNotificationErrorOccurred(int error) => Add(nameof(OnNotificationErrorOccurred), error);
            public void OnDisconnected() => Add(nameof(OnDisconnected));
            public void OnNotificationCoverWatchEnded() => Add(nameof(OnNotificationCoverWatchEnded));
            public void OnNotificationDeviceWatchEnded() => Add(nameof(OnNotificationDeviceWatchEnded));
            public void OnNotificationMeasureCanceled() => Add(nameof(OnNotificationMeasureCanceled));
            public void OnTestCourseSetResult(int result) => Add(nameof(OnTestCourseSetResult), result);
            public void OnPastDataCountSeqFinished(int result, int pastDataCount) => Add(nameof(OnPastDataCountSeqFinished), result, pastDataCount);
            public void OnCommunicationSuccess() => Add(nameof(OnCommunicationSuccess));
            public void OnCommunicationFailed() => Add(nameof(OnCommunicationFailed));
            public void OnDatabaseSynchronizeFinished(bool result, string errorMessage) => Add(nameof(OnDatabaseSynchronizeFinished), result, errorMessage);
        }
    }
}
