// The device: the short program that does the phone's part. It boots the app and reads one
// command per line from standard input (or from the file named as its argument); after each
// command it lets the app settle and prints the screen. The app's own log goes to standard error.
using System;
using System.IO;

namespace Device
{
    static class Program
    {
        static int Main(string[] args)
        {
            var screen = Console.Out;
            Console.SetOut(Console.Error);
            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            var device = new Handset();
            screen.WriteLine(device.Boot());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                screen.WriteLine("> " + line.Trim());
                screen.WriteLine(device.Command(line));
            }
            device.Quit();
            return 0;
        }
    }
}
