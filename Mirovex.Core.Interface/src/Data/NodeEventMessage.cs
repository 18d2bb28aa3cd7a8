/*
 * Holds one node event's class, type and ID, and renders them as a single string.
 */
using System;

namespace Mirovex.Core.Interface.Data
{
    public class NodeEventMessage
    {
        public string EventClass { get; set; }
        public int EventType { get; set; }
        public int EventID { get; set; }

        
        public NodeEventMessage(string evntClass, int type, int id)
        {
            EventClass = String.Copy(evntClass);
            EventType = type;
            EventID = id;
        }

        public override string ToString()
        {
            // Joins the parts with no separator, so class SC, type 1 and ID 2 give SC12.
            return String.Format("{0}{1}{2}", EventClass, EventType, EventID);
        }
    }
}
