// The stand-in phone's host program (no Android counterpart): starts the app assembly given on the
// command line with its data in the given folder, then runs the commands typed on standard input,
// one a line, printing each reply. End of input is taken as quit; the program ends when the phone
// stops (quit, the app calling exit, or a crash).
using System;
using System.Threading.Tasks;

namespace Android.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: AndroidHost <path to the app's assembly> <data folder>");
                Console.Error.WriteLine("commands: tap V | drag V VALUE | type V TEXT | back | wait MS | screen | quit");
                Console.Error.WriteLine("V: an id name of the app's Resource.Id, #tag or \"text\"; a/b finds b inside a");
                return 2;
            }
            Phone phone = new Phone(Console.Out);
            phone.Start(args[0], args[1]);
            Task<string> read = Task.Run(Console.In.ReadLine);
            while (phone.IsRunning)
            {
                if (!read.Wait(100))
                {
                    continue;
                }
                string line = read.Result;
                if (line == null)
                {
                    break;
                }
                string reply = phone.Run(line);
                if (reply.Length > 0)
                {
                    Console.WriteLine(reply);
                }
                Console.Out.Flush();
                read = Task.Run(Console.In.ReadLine);
            }
            phone.Stop();
            Console.Out.Flush();
            Environment.Exit(0);
            return 0;
        }
    }
}
