// The example host: loads the plug-in definitions for one of the host's processes the way the host
// does (new the PluginDefinition, Init, Init each background plug-in that targets this environment,
// Close on exit), on a site file read by the host SDK stand-in.
using System;
using System.Collections.Generic;
using System.Threading;
using VideoOS.Platform;

namespace HostExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] != "event-server" && args[0] != "admin"))
            {
                Console.WriteLine("usage: HostExample.exe event-server|admin <site.json>");
                return 2;
            }
            Configuration.Instance.LoadSite(args[1]);
            Configuration.Instance.LoadSiteItemConfigurations();
            if (args[0] == "admin")
                return AdminClient.Run();

            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Service;
            var loaded = new List<PluginDefinition>();
            loaded.Add(Load(new ObjectBackground.ObjectBackgroundPluginDef(), EnvironmentType.Service));

            // The event server runs until it is stopped (Ctrl+C or the end of standard input).
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();

            Close(loaded);
            return 0;
        }

        public static PluginDefinition Load(PluginDefinition definition, EnvironmentType environment)
        {
            definition.Init();
            foreach (var background in definition.BackgroundPlugins)
                if (background.TargetEnvironments.Contains(environment))
                    background.Init();
            return definition;
        }

        public static void Close(List<PluginDefinition> loaded)
        {
            foreach (var definition in loaded)
            {
                foreach (var background in definition.BackgroundPlugins)
                    if (background.TargetEnvironments.Contains(EnvironmentManager.Instance.EnvironmentType))
                        background.Close();
                definition.Close();
            }
        }
    }
}
