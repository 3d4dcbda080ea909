// Plain stand-in for the measuring device: opens a pseudo-terminal, prints its slave path (the
// port the program opens) as the first line on stdout, then answers the program's frames until
// it is stopped. Log lines go to stderr.
//
//   DeviceStub [--results N] [--value RLU] [--nack-first N] [--bad-crc N] [--silent-after N]
//     --results N       stored results at start (default 3)
//     --value RLU       every measurement reads this value (default: drawn from a seeded random)
//     --nack-first N    answers the first N frames it receives with NACK
//     --bad-crc N       sends its N-th frame once with a wrong CRC (a NACK gets the right one)
//     --silent-after N  answers nothing after the N-th frame it receives
using System;
using System.Globalization;

namespace DeviceStub
{
    static class Program
    {
        static int Main(string[] args)
        {
            int results = 3;
            float? value = null;
            int nackFirst = 0, badCrc = 0, silentAfter = -1;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--results" && i + 1 < args.Length)
                {
                    results = int.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else if (args[i] == "--value" && i + 1 < args.Length)
                {
                    value = float.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else if (args[i] == "--nack-first" && i + 1 < args.Length)
                {
                    nackFirst = int.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else if (args[i] == "--bad-crc" && i + 1 < args.Length)
                {
                    badCrc = int.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else if (args[i] == "--silent-after" && i + 1 < args.Length)
                {
                    silentAfter = int.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else
                {
                    Console.Error.WriteLine("usage: DeviceStub [--results N] [--value RLU] [--nack-first N] [--bad-crc N] [--silent-after N]");
                    return 2;
                }
            }

            var pty = new Pty();
            var device = new Device(pty, results, value) { NackFirst = nackFirst, BadCrc = badCrc, SilentAfter = silentAfter };
            Console.Out.WriteLine(pty.SlavePath);
            Console.Out.Flush();
            device.Run();
            return 0;
        }
    }
}
