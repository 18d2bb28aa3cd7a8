/*
 * Defines an exception that carries an error code, a subsystem and a severity, and every
 * constructor logs the message at Debug level along with the formatted codes. Static helpers wrap
 * an exception with added text, rethrow it, and format codes as "number:name" strings.
 */
namespace Mirovex.Core.Interface.Data
{
    using Mirovex.Core.NLog;
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class CoreException : Exception
    {
        [DataMember]
        public int Subsystem { get; set; }
        [DataMember]
        public int Code { get; set; }
        [DataMember]
        public ErrorSeverity Severity { get; set; }

        public CoreException(ErrorCode code, SubsystemCode sub, string msg, ErrorSeverity severity = ErrorSeverity.Low)
            : base(msg)
        {
            this.Code = (int)code;
            this.Subsystem = (int)sub;
            this.Severity = severity;
            CoreLogger.WriteToLog("Server", LogLevel.Debug, "CoreException", FormatErrorCode(code), FormatSubsystemCode(sub), "", msg);
        }

        public CoreException(ErrorCode code, SubsystemCode sub, string msg, Exception inner, ErrorSeverity severity = ErrorSeverity.Low)
            : base(msg, inner)
        {
            this.Code = (int)code;
            this.Subsystem = (int)sub;
            this.Severity = severity;
            CoreLogger.WriteToLog("Server", LogLevel.Debug, "CoreException", FormatErrorCode(code), FormatSubsystemCode(sub), "", msg);
        }

        public CoreException(ErrorCode code, SubsystemCode sub, string msg, EventIDs eventIDs,  ErrorSeverity severity = ErrorSeverity.Low)
            : base(msg)
        {
            this.Code = (int)code;
            this.Subsystem = (int)sub;
            this.Severity = severity;
            // The event ID is appended to the log category as "CoreException:" followed by the
            // enum member's name.
            CoreLogger.WriteToLog("Server", LogLevel.Debug, "CoreException:" + eventIDs.ToString(), FormatErrorCode(code), FormatSubsystemCode(sub), "", msg);
        }

        public CoreException(string msg, CoreException inner, ErrorSeverity severity = ErrorSeverity.Low)
            : base(msg, inner)
        {
            // inner must not be null. Its Code and Subsystem are copied so the outer exception
            // reports the original error, while the severity comes from the argument, Low by
            // default.
            this.Code = inner.Code;
            this.Subsystem = inner.Subsystem;
            this.Severity = severity;
            CoreLogger.WriteToLog("Server", LogLevel.Debug, "CoreException", FormatErrorCode((ErrorCode)inner.Code), FormatSubsystemCode((SubsystemCode)inner.Subsystem), "", msg);
        }

        /// <summary>
        /// Turns a standard .NET Exception into a CoreException and adds additional information
        /// to the exception message.
        /// </summary>
        public static Exception AddToException(string msg, Exception ex)
        {
            // User should have access to a CoreException wherever code is executed
            // on the host computer, but, let's be safe:
            if (ex is CoreException)
            {
                // Create a new CoreException with the more specific (in depth) exception data
                return new CoreException(msg, (CoreException)ex);
            }
            else
            {
                // Anything other than a CoreException is wrapped in a plain Exception, so callers
                // cannot rely on the result carrying a Code.
                return new Exception(msg, ex);
            }
        }

        public static void Rethrow(string msg, Exception ex)
        {
            // Always throws, and the thrown exception has ex as its InnerException.
            throw AddToException(msg, ex);
        }
        public static string FormatErrorCode(ErrorCode code)
        {
            // Gives the numeric value and the enum name joined by ':'; a value with no named
            // member prints its number twice, as "7:7".
            return string.Format("{0}:{1}", (int)code, code.ToString());
        }
        public static string FormatSubsystemCode(SubsystemCode code)
        {
            return string.Format("{0}:{1}", (int)code, code.ToString());
        }
        public static string FormatedErrorString(CoreException ex)
        {
            // Joins the code, the subsystem and the message with single spaces.
            return FormatErrorCode((ErrorCode)ex.Code) + " " + FormatSubsystemCode((SubsystemCode)ex.Subsystem) + " " + ex.Message;
        }
    }
}
