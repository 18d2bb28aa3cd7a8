/*
 * Builds a serializable fault record from a CoreException, copying its code, subsystem, message
 * and stack trace and logging the fault at Debug level.
 */
namespace Mirovex.Core.Interface.Data
{
    using Mirovex.Core.NLog;
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class CoreFault
    {
        public CoreFault(CoreException ex)
        {
            // ex must not be null.
            Code = ex.Code;
            Subsystem = ex.Subsystem;
            Message = ex.Message;
            // A code with no ErrorCode member is logged as the bare number instead of
            // "number:name".
            string errorCode = Enum.IsDefined(typeof(ErrorCode), Code) ? CoreException.FormatErrorCode((ErrorCode)Code) : Code.ToString();
            CoreLogger.WriteToLog("Server", LogLevel.Debug, "CoreException", errorCode, CoreException.FormatSubsystemCode((SubsystemCode)Subsystem), "", Message);
            StackTrace = ex.StackTrace;
        }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public int Subsystem { get; set; }
        [DataMember]
        public int Code { get; set; }
        [DataMember]
        public string StackTrace { get; set; }
    }
}
