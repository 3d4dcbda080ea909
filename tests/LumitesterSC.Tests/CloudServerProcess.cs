using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LumitesterSC.Tests
{
    /// <summary>
    /// The cloud replacement (stubs/cloud-server, in-memory mode) for the whole test run. It starts
    /// when the test assembly loads, before any test can touch ApiManager, whose server address is
    /// read once from the CloudServerUrl app setting; it is stopped when the test run ends.
    /// </summary>
    internal static class CloudServerProcess
    {
        private const string URL_KEY = "CloudServerUrl";
        private const string LISTENING = "listening on ";
        private const string OUTBOX = "outbox ";
        private static readonly TimeSpan START_WAIT = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan MAIL_WAIT = TimeSpan.FromSeconds(10);

        private static Process mProcess;
        private static readonly List<JsonElement> mOutbox = new List<JsonElement>();
        private static readonly HashSet<int> mTaken = new HashSet<int>();

        /// <summary>The server's base address, or null when it did not start.</summary>
        public static string Url { get; private set; }

        /// <summary>Why the server did not start (null when it did).</summary>
        public static string StartError { get; private set; }

        [ModuleInitializer]
        internal static void Start()
        {
            try
            {
                string dll = ProgramSteps.StandInDll("cloud-server", "CloudServer");
                var start = new ProcessStartInfo("dotnet")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };
                start.ArgumentList.Add(dll);
                start.ArgumentList.Add("--urls");
                start.ArgumentList.Add("http://127.0.0.1:0");
                mProcess = Process.Start(start);
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => Stop();
                AppDomain.CurrentDomain.UnhandledException += (sender, e) => Stop();
                mProcess.StandardError.ReadToEndAsync();

                // Read here, not in a handler: code of this assembly on another thread waits until
                // this module initializer has returned.
                while (Url == null)
                {
                    var line = mProcess.StandardOutput.ReadLineAsync();
                    if (!line.Wait(START_WAIT) || line.Result == null)
                    {
                        StartError = "the cloud server did not report its address";
                        return;
                    }
                    if (line.Result.StartsWith(LISTENING))
                    {
                        Url = line.Result.Substring(LISTENING.Length).Split(' ')[0];
                    }
                }
                new Thread(ReadOutput) { IsBackground = true }.Start();

                ProgramSteps.SetAppSetting(URL_KEY, Url + "/lsc/r-api-sp-01");
            }
            catch (Exception ex)
            {
                StartError = ex.ToString();
            }
        }

        /// <summary>
        /// The text of the next mail of this kind ("password", "invitation") sent to the address
        /// that no earlier call has taken.
        /// </summary>
        public static string TakeMail(string to, string kind)
        {
            var deadline = DateTime.UtcNow + MAIL_WAIT;
            lock (mOutbox)
            {
                while (true)
                {
                    for (int i = 0; i < mOutbox.Count; i++)
                    {
                        if (!mTaken.Contains(i) && mOutbox[i].GetProperty("to").GetString() == to && mOutbox[i].GetProperty("kind").GetString() == kind)
                        {
                            mTaken.Add(i);
                            return mOutbox[i].GetProperty("text").GetString();
                        }
                    }
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException("no " + kind + " mail to " + to);
                    }
                    Monitor.Wait(mOutbox, left);
                }
            }
        }

        /// <summary>
        /// One call made as another device of the user would make it: the rows as the JSON body,
        /// the user in the UserSeq and Password headers. Returns the reply envelope.
        /// </summary>
        public static async Task<JsonElement> Post(string apiNo, int userSeq, string password, string rows)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, Url + "/lsc/r-api-sp-01");
                request.Headers.Add("APINo", apiNo);
                request.Headers.Add("UserSeq", userSeq.ToString());
                request.Headers.Add("Password", password);
                request.Content = new StringContent(rows, Encoding.UTF8, "application/json");
                var response = await client.SendAsync(request);
                return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.Clone();
            }
        }

        /// <summary>Collects the outbox lines the server prints.</summary>
        private static void ReadOutput()
        {
            string line;
            while ((line = mProcess.StandardOutput.ReadLine()) != null)
            {
                if (line.StartsWith(OUTBOX))
                {
                    lock (mOutbox)
                    {
                        mOutbox.Add(JsonDocument.Parse(line.Substring(OUTBOX.Length)).RootElement.Clone());
                        Monitor.PulseAll(mOutbox);
                    }
                }
            }
        }

        private static void Stop()
        {
            try
            {
                mProcess.Kill();
            }
            catch (Exception)
            {
                // Already gone.
            }
        }
    }
}
