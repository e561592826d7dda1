// Stand-in for SmartConnector's common SDK types: prompts, console logging and the configuration attributes.
using System;

namespace Mongoose.Common
{
    public enum PromptSeverity
    {
        MayNotContinue
    }

    public class Prompt
    {
        public string Message { get; set; }
        public PromptSeverity Severity { get; set; }
    }

    public enum LogCategory
    {
        Processor
    }

    /// <summary>
    /// Writes one line a message to the console; the message is formatted only when arguments are given.
    /// </summary>
    public static class Logger
    {
        public static void LogError(LogCategory category, Exception exception)
        {
            Write("Error", category, exception.Message);
        }

        public static void LogError(LogCategory category, string message, params object[] args)
        {
            Write("Error", category, message, args);
        }

        public static void LogInfo(LogCategory category, string message, params object[] args)
        {
            Write("Info", category, message, args);
        }

        public static void LogInfo(string message, params object[] args)
        {
            Write("Info", null, message, args);
        }

        private static void Write(string level, LogCategory? category, string message, params object[] args)
        {
            Console.WriteLine("{0} [{1}] {2}", level, category, args.Length > 0 ? string.Format(message, args) : message);
        }
    }
}

namespace Mongoose.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EncryptedStringAttribute : Attribute
    {
    }
}

namespace Mongoose.Common.Data.Licensing
{
    public class ExtensionLicense
    {
    }
}

namespace Mongoose.Process.Data.Shared
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationDefaultsAttribute : Attribute
    {
        public ConfigurationDefaultsAttribute(string name, string description)
        {
        }
    }
}

namespace SxL.Common
{
    /// <summary>
    /// Marks a configuration class whose properties are validated with those of the processor that holds it.
    /// </summary>
    public interface ITraversable
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text)
        {
        }
    }
}

namespace SmartConnector.Utilities
{
    public enum AlarmTransitionModel
    {
        None
    }
}
