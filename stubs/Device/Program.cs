// Stand-in for the real DSP devices: the console program. Reads commands from standard input
// (save N NAME, devK save N NAME, unplug N, plug N, quit); when standard input ends it keeps
// running until quit or Ctrl+C.
//   dotnet run --project stubs/Device -- [--assets <path to TouchController/Assets/xml>]
using System;
using System.Threading;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string assets = null;
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--assets")
                    assets = args[i + 1];
            StandIn s;
            try
            {
                s = StandIn.Start(assets, Console.Out);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("stand-in device: " + e.Message);
                return 1;
            }
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; done.Set(); };
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    if (!s.Command(line))
                        break;
                if (line != null)
                    done.Set();
            }) { IsBackground = true };
            reader.Start();
            done.Wait();
            s.Stop();
            return 0;
        }
    }
}
