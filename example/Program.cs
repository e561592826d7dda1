// The start: does SmartConnector's part for this extension (its configuration, its runs, its EWS server) and no more.
using BRARETIA.SmartConnector.EcowattApiExtension;
using Mongoose.Ews.Server.Data;
using Newtonsoft.Json;
using System;
using System.IO;

namespace EcowattHost
{
    public static class Program
    {
        /// <summary>
        /// EcowattHost.exe settings.json: runs the processor now and again on each Enter, until the input ends.
        /// </summary>
        public static void Main(string[] args)
        {
            // StartServer builds the EWS service host from this type, so it must be set before the
            // first processor runs.
            EwsServerDataAdapter.ServiceHostType = typeof(EcowattEwsServiceHost);
            // The settings text is read once and applied to a fresh processor on every run, so
            // later edits to the file are seen only after a restart.
            string settings = File.ReadAllText(args[0]);
            do
            {
                try
                {
                    using (var processor = new EcowattMonitorExtension())
                    {
                        // With DefaultValueHandling.Populate, properties missing from the JSON are
                        // set to their DefaultValue attribute values instead of being left unset.
                        JsonConvert.PopulateObject(settings, processor, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Populate });
                        foreach (var prompt in processor.Execute())
                        {
                            Console.WriteLine("Prompt ({0}): {1}", prompt.Severity, prompt.Message);
                        }

                        var server = processor.EcowattEwsServer;
                        // ConnectExisting throws when no server of that name was registered, as
                        // after a run stopped by validation prompts. The catch prints the
                        // exception and the loop still offers another run.
                        using (var adapter = EwsServerDataAdapter.ConnectExisting(server.ServerName, server.Username, server.Password))
                        {
                            foreach (var item in adapter.ValueItems)
                            {
                                Console.WriteLine("{0} = {1}", item.AlternateId, item.Value);
                            }
                            foreach (var alarm in adapter.AlarmItems)
                            {
                                Console.WriteLine("{0}: {1} {2}", alarm.AlternateId, alarm.State, alarm.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                // ReadLine gives null only when the input ends, and that stops the loop. An empty
                // line starts another run.
                Console.WriteLine("Press Enter to run the processor again.");
            }
            while (Console.ReadLine() != null);
        }
    }
}
