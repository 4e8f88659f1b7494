// Stand-in for the Silverlight out-of-browser launcher (sllauncher): the program a user starts. It
// starts the application as the chosen start has it, then reads commands, one a line, from standard
// input and prints the screen as text. A message box or file dialog reads its answer from the next line.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;

namespace Launcher
{
    public static class Program
    {
        private const string Usage =
            "Usage: Launcher [--no-elevation | --browser | --browser-installed] [--home DIR] [--activation PORT]\n" +
            "  --activation PORT starts the refusing activation stand-in at 127.0.0.1:PORT (0: any) and points the setting at it.\n" +
            "Commands: show, click NAME [ctrl|shift], dblclick NAME, rclick NAME, type NAME TEXT, key NAME KEY [ctrl|shift],\n" +
            "  select NAME ITEM|#INDEX [add] (text: select NAME START LENGTH), check NAME, drop NAME FILE..., drag NAME FROM TO,\n" +
            "  close, wait SECONDS, quit. NAME is an element's name or the text it shows (OUTER/NAME: a name inside OUTER);\n" +
            "  quote words with spaces.";

        public static int Main(string[] args)
        {
            Start start = Start.OutOfBrowser;
            string activation = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--no-elevation": start = Start.OutOfBrowserWithoutElevation; break;
                    case "--browser": start = Start.InBrowserNotInstalled; break;
                    case "--browser-installed": start = Start.InBrowserInstalled; break;
                    case "--home":
                        string home = Path.GetFullPath(args[++i]);
                        Directory.CreateDirectory(home);
                        Environment.SetEnvironmentVariable("HOME", home);
                        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
                        break;
                    case "--activation": activation = args[++i]; break;
                    default:
                        Console.WriteLine(Usage);
                        return 2;
                }
            }

            if (activation != null)
            {
                string address = ActivationService.Address(ActivationService.Start(int.Parse(activation)));
                IsolatedStorageSettings.ApplicationSettings["activationService"] = address;
                IsolatedStorageSettings.ApplicationSettings.Save();
                Console.WriteLine("Activation stand-in (refuses every code) at " + address);
            }

            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            Func<string> next = () => lines.TryTake(out string l, Timeout.Infinite) ? l : null;
            Session session = new Session(new Host(start, next, Console.WriteLine));
            session.Start();
            Console.WriteLine("Started. Type show to see the screen, quit to end.");

            while (!session.IsClosed)
            {
                if (!lines.TryTake(out string line, 50))
                {
                    if (lines.IsCompleted) break;
                    session.Settle(20, 200);
                    continue;
                }
                line = line.Trim();
                if (line.Length == 0) continue;
                Console.WriteLine("> " + line);
                if (line == "quit") break;
                try
                {
                    if (line.StartsWith("wait"))
                    {
                        session.Wait(double.Parse(line.Substring(4).Trim(), System.Globalization.CultureInfo.InvariantCulture));
                        continue;
                    }
                    string output = session.Execute(line);
                    if (output.Length > 0) Console.Write(output);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("! " + (ex.InnerException ?? ex).Message);
                }
            }
            Console.WriteLine(session.IsClosed ? "The program has ended." : "Bye.");
            return 0;
        }
    }
}
