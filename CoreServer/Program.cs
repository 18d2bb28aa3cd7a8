/*
 * Main reads the settings and Start builds the objects in dependency order, then returns the bound
 * port. The main thread then blocks on Stopped until Stop is called. Stop closes the command
 * server and the logger before it releases Main.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using Mirovex.Core.Daq.Spi;
using Mirovex.Core.Daq.Spi.Device;
using Mirovex.Core.Instrument;
using Mirovex.Core.NLog;

namespace Mirovex.Core.Server
{
    /// <summary>
    /// The core server's start: reads its settings (--Name value on the command line, else the
    /// App.config appSettings), creates the logger, the configuration and the instrument, and
    /// serves commands over TCP until Shutdown.
    /// </summary>
    public class Program
    {
        public ConfigController Config { get; private set; }
        public InstrumentController Instrument { get; private set; }
        public SystemController System { get; private set; }
        public CommandServer Commands { get; private set; }
        public CoreLogger Logger { get; private set; }
        public SpiTransport Transport { get; private set; }
        /// <summary>
        /// Set by Stop; Main waits on it, so the process ends only after Stop has run.
        /// </summary>
        public ManualResetEvent Stopped { get; } = new ManualResetEvent(false);

        public static int Main(string[] args)
        {
            Program server = new Program();
            // Simulation and Port must both be present and well formed, or bool.Parse or int.Parse
            // throws before Start runs.
            int port = server.Start(Setting(args, "ConfigFolder"), Setting(args, "LogFolder"), bool.Parse(Setting(args, "Simulation")),
                Setting(args, "Address"), int.Parse(Setting(args, "Port")));
            // Prints the port Start returned, which differs from the configured one when the
            // configured port is 0.
            Console.WriteLine("CoreServer serving on {0}:{1}", Setting(args, "Address"), port);
            server.Stopped.WaitOne();
            return 0;
        }

        /// <summary>
        /// Creates and joins the classes, initializes the instrument and starts serving; returns
        /// the port served.
        /// </summary>
        public int Start(string configFolder, string logFolder, bool simulation, string address, int port)
        {
            // The log folder must exist before the logger writes into it.
            Directory.CreateDirectory(logFolder);
            CoreLogger logger = Logger = CoreLogger.CreateLogger(new LoggerPrefs() { LogDirectory = logFolder, LoggingLevel = LogLevel.Info }, false, true, CoreLogger.DefaultLogger);
            logger.Start(CoreLogger.DefaultLogger);
            InstrumentController.ConsoleLog = new ConsoleLogger(Path.Combine(logFolder, "console"), 1000000, 10);
            Config = new ConfigController(logger, configFolder, simulation);
            // Configuration loads before the instrument is built, because the instrument is handed
            // Config.
            Config.InitializeConfigurations(false);
            Instrument = new InstrumentController(logger, Config, new SPI(logger, Transport = new SpiTransport()));
            // SystemController receives Stop as a delegate, which gives it a way to shut the
            // server down.
            System = new SystemController(Instrument, Stop);
            // The instrument is initialized before commands are served, so no command reaches it
            // half set up.
            Instrument.InitializeInstrumentController(false);
            // Target order decides which object answers a command name present on more than one:
            // Instrument first, then Config, then System.
            Commands = new CommandServer(Instrument, Config, System);
            return Commands.Start(address, port);
        }

        public void Stop()
        {
            // The listener stops first, so no new connection is accepted while the logger shuts
            // down.
            Commands.Stop();
            Logger.Stop(CoreLogger.DefaultLogger);
            Stopped.Set();
        }

        private static string Setting(string[] args, string name)
        {
            int index = Array.IndexOf(args, "--" + name);
            // A flag followed by a value wins: with "--Port 0" the port is "0". A flag given last
            // with no value, or no flag at all, falls back to the appSettings entry of that name.
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : ConfigurationManager.AppSettings[name];
        }
    }
}
