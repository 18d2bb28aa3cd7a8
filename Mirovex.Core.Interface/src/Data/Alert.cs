/*
 * Carries an error across a data-contract boundary as two integers and two strings, and rebuilds a
 * CoreException from them on the receiving side. The exception constructors unwrap the exception,
 * copy its codes and copy its text. The prefixed form adds text around the message, and
 * GetCoreException joins Message and Detail into a new low-severity CoreException.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    [DataContract]
    public class Alert
    {
        public Alert()
        {
            Subsystem = 10000;
            Code = 0;
            Message = String.Empty;
            Detail = String.Empty;
        }

        /// <summary>
        /// Only one TargetInvocationException layer is removed. A non-core exception keeps the
        /// default Subsystem 10000 and Code 0. Detail takes only the immediate inner exception's
        /// message, not any deeper ones.
        /// </summary>
        public Alert(Exception ex) : this()
        {
            if (ex is TargetInvocationException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            if (ex is CoreException)
            {
                CoreException ce = ex as CoreException;
                Code = (int)ce.Code;
                Subsystem = (int)ce.Subsystem;
            }

            Message = ex.Message;
            if (ex.InnerException != null)
            {
                Detail = ex.InnerException.Message;
            }
        }

        /// <summary>
        /// The chained constructor runs first, so the prefix wraps the already unwrapped message. A
        /// null prefix concatenates as empty, while a null suffix is skipped.
        /// </summary>
        public Alert(string prefix, Exception ex, string suffix = null) : this(ex)
        {
            Message = prefix + Message;
            if (suffix != null)
            {
                Message += suffix;
            }
        }

        /// <summary>
        /// Detail is added after a colon only when it is non-empty: Message "Timeout" with Detail
        /// "Socket closed" gives "Timeout: Socket closed". The integers are cast back to ErrorCode
        /// and SubsystemCode as stored, and severity is always Low.
        /// </summary>
        public CoreException GetCoreException()
        {
            String detail = Message;
            if (!String.IsNullOrEmpty(Detail))
            {
                detail += ": " + Detail;
            }

            return new CoreException((ErrorCode)Code, (SubsystemCode)Subsystem, detail, ErrorSeverity.Low);
        }

        public static CoreException GetCoreException(string prefix, Exception ex, string suffix = null)
        {
            Alert a = new Alert(prefix, ex, suffix);
            return a.GetCoreException();
        }

        [DataMember]
        public int Subsystem { get; set; }

        [DataMember]
        public int Code { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Detail { get; set; }
    }
}
