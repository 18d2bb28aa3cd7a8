/*
 * Declares the contract for event handlers: a prefix pattern, parsing a raw event string,
 * generating one, and listing all events or those of one class; IOEvents fixes the prefix and
 * leaves the rest abstract.
 */
using System.Collections.Generic;

namespace Mirovex.Core.Interface.Data
{
    public abstract class NodeEventBase
    {

        public abstract string EventPrefix { get;}


        public abstract string ParseEvent(string fullEventString);

        public abstract string GenerateEventString();

        public abstract List<string> GetAllEventS();

        public abstract List<string> GetEventsForClass(string eventClass);


    }

    public abstract class IOEvents : NodeEventBase
    {
        private static Dictionary<string, string> MyEvents;

        public override string EventPrefix => "I . .+";
        public static string SomeString => "Itest";
    }
}
