// Plain stand-in for the measuring device: opens a pseudo-terminal, prints its slave path (the
// port the program opens) as the first line on stdout, then answers the program's frames until
// it is stopped. Log lines go to stderr.
//
//   DeviceStub [--results N] [--value RLU]
//     --results N   stored results at start (default 3)
//     --value RLU   every measurement reads this value (default: drawn from a seeded random)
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
                else
                {
                    Console.Error.WriteLine("usage: DeviceStub [--results N] [--value RLU]");
                    return 2;
                }
            }

            var pty = new Pty();
            var device = new Device(pty, results, value);
            Console.Out.WriteLine(pty.SlavePath);
            Console.Out.Flush();
            device.Run();
            return 0;
        }
    }
}
