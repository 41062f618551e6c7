// Stand-in for the CAD host's part of the start: it loads the add-in the way the host does and runs one command.
using System;
using SpaceClaim.Api.V251;

namespace Host
{
    /// <summary>
    /// Creates the add-in's start class, calls Connect, GetCustomUI and Initialize, executes the command named on the
    /// command line (if any), then calls Disconnect.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var plugin = new SelsaTo.SelsaToPlugin();
            if (!plugin.Connect())
            {
                Console.WriteLine("Connect failed");
                return 1;
            }
            string ribbon = plugin.GetCustomUI();
            Console.WriteLine("Ribbon: {0} characters", ribbon == null ? 0 : ribbon.Length);
            plugin.Initialize();
            if (args.Length > 0)
            {
                Command command = Command.GetCommand(args[0]);
                if (command == null)
                {
                    Console.WriteLine("No command " + args[0]);
                    plugin.Disconnect();
                    return 2;
                }
                Console.WriteLine("{0}: enabled {1}", args[0], command.IsEnabled);
                command.Execute();
            }
            plugin.Disconnect();
            Console.WriteLine("Disconnected");
            return 0;
        }
    }
}
