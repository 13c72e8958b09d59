// The host's part of a data exchange, and no more: it loads the exchanger named on the command
// line from the plug-in assembly, gives it a console logger, asks it for its context (from the
// settings file, or from the remaining arguments for a database exchanger) and runs it.
//   dotnet run --project example -- <exchanger class name> [<settings file>] [Key=Value ...]
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using Syrofen.DataIntegration;
using Syrofen.Support.OOP.Configuration;
using Syrofen.Support.OOP.Logging;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: <exchanger class name> [<settings file>] [Key=Value ...]");
            return 2;
        }

        Assembly plugIn = Assembly.Load("Syrofen.DataIntegration.Water");
        Type type = plugIn.GetTypes().FirstOrDefault(t => (t.Name == args[0] || t.FullName == args[0]) && typeof(IDataExchanger).IsAssignableFrom(t) && !t.IsAbstract);
        if (type == null)
        {
            Console.Error.WriteLine("No data exchanger '" + args[0] + "' in " + plugIn.GetName().Name + ".");
            return 2;
        }

        IDataExchanger exchanger = (IDataExchanger)Activator.CreateInstance(type, true);
        OutputLevel level;
        exchanger.Logger = new ActionLogger(Console.Out, Enum.TryParse(Environment.GetEnvironmentVariable("LOG_LEVEL"), true, out level) ? level : OutputLevel.Verbose);

        bool hasSettings = args.Length > 1 && File.Exists(args[1]);
        IConfigurationReader settings = hasSettings ? new ConfigurationReader(args[1]) : null;
        object context = exchanger.NewDataExchangeContext(settings, args.Skip(hasSettings ? 2 : 1).ToArray());

        bool success = exchanger.BeforeDoDataExchange(context) && exchanger.DoDataExchange(context);
        Console.WriteLine(type.Name + (success ? " succeeded." : " failed."));
        return success ? 0 : 1;
    }
}
