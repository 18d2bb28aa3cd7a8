using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.Data
{
    ///! @ingroup enums
    ///! Generic command responses from the Mirovex core engine.
    [DataContract]
    public enum CommandResponse
    {
        /// <summary>
        /// False and True report the result of a command; Ok only says that the command was
        /// started.
        /// </summary>
        [EnumMember]False,  ///! Command could not be performed.
        [EnumMember]True,   ///! Command successfully performed.
        [EnumMember]Ok,     ///! Command successfully invoked.
        [EnumMember]Busy,   ///! Command requested was busy and did not invoke command.
        [EnumMember]Error,  ///! There was an error with the engine taking the command to invoke.
        [EnumMember]Null,   ///! No command was given to the engine.
        [EnumMember]Timeout,
        [EnumMember]Invalid,
        [EnumMember]OK = Ok,
        [EnumMember]Success = Ok,
        [EnumMember]Ack = Ok,
        [EnumMember]ackData = Ok,
        [EnumMember]Data = Ok,
        [EnumMember]AsyncSend = Ok,
        [EnumMember]Failed = False
    };
}
