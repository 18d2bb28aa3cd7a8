/*
 * Stores peripherals by name together with the address and stubbed flag of the node that hosts
 * them. PeripheralData is the per-entry record, whose address and flag are fixed at construction.
 * PeripheralCache wraps a dictionary of these records. Its lookups return defaults instead of
 * throwing when a name is missing, and its Add keeps the first entry for each name.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using NLog;

namespace Mirovex.Core.Interface.HardwareData
{
    // PeripheralData holds information about a peripheral that a system controller controller
    // needs to initialize and maintain communcations to it.
    [System.Serializable]
    [DataContract]
    public class PeripheralData<T>
    {
        public T Periferal { get; set; }
        /// <summary>
        /// The address and stubbed flag can only be set by the constructor, while the peripheral
        /// itself can be replaced.
        /// </summary>
        public NodeAddress NodeAddress { get; private set; }
        public bool Stubbed { get; private set; }
        public PeripheralData(T periferal, NodeAddress nodeAddress, bool stubbed) 
        {
            Periferal = periferal;
            NodeAddress = nodeAddress;
            Stubbed = stubbed;
        }
    }

    // PeripheralCache is a dictionary string and PeripheralData indexed by the periferal name
    // This class is used so that a Pneumatics controller can optain all seted of periferal names then
    // duplicat a set of periferal names etc. to determine what periferals are shared with fluidics.
    // Used in the PneumaticController
    [System.Serializable]
    [DataContract]
    public class PeripheralCache<T>
    {
        /// <summary>
        /// Keys use the default string comparison, so names are case-sensitive. A null name passed
        /// to any lookup or to Add throws from ContainsKey.
        /// </summary>
        public Dictionary<string, PeripheralData<T>> Periferals { get; set; }
        public PeripheralCache()
        {
            Periferals = new Dictionary<string, PeripheralData<T>>();
        }

        public T GetPeripheral(string peripheralName)
        {
            // A missing name gives default(T), which is null for class types.
            T peripheral = default(T);
            if (Periferals.ContainsKey(peripheralName))
            {
                peripheral = Periferals[peripheralName].Periferal;
            }
            return peripheral;
        }

        public T GetPeripheral(string peripheralName, out NodeAddress nodeAddress, out bool stubbed)
        {
            T peripheral = default(T);
            // Outputs are reset first, so a miss yields null and false.
            nodeAddress = null;
            stubbed = false;

            PeripheralData<T> peripheralData = GetPeripheralData(peripheralName);
            if(peripheralData != null)
            {
                peripheral = peripheralData.Periferal;
                nodeAddress = peripheralData.NodeAddress;
                stubbed = peripheralData.Stubbed;
            }

            return peripheral;
        }

        public List<T> GetPeripherals()
        {
            // Returns a new list of the stored peripherals in the dictionary's enumeration order.
            return Periferals.Values.ToList().Select((PeripheralData<T> t) => t.Periferal).ToList();
        }

        public List<string> GetPeripheralNames()
        {
            // Returns a new list, so later adds or a Reset do not change lists already handed out.
            return Periferals.Keys.ToList();
        }

        public List<PeripheralData<T>> GetPeripheralData()
        {
            return Periferals.Values.ToList();
        }

        public PeripheralData<T> GetPeripheralData(string peripheralName)
        {
            PeripheralData<T> periphData = null;
            if (Periferals.ContainsKey(peripheralName))
            {
                periphData = Periferals[peripheralName];
            }
            return periphData;
        }

        public NodeAddress GetNodeAddress(string peripheralName)
        {
            NodeAddress nodeAddress = null;
            if (Periferals.ContainsKey(peripheralName))
            {
                nodeAddress = Periferals[peripheralName].NodeAddress;
            }
            return nodeAddress;
        }

        public bool GetStubbed(string peripheralName)
        {
            bool stubbed = false;
            if (Periferals.ContainsKey(peripheralName))
            {
                stubbed = Periferals[peripheralName].Stubbed;
            }
            return stubbed;
        }
        /// <summary>
        /// Returns false and leaves the existing entry unchanged when the name is already present.
        /// For example, adding "Valve1" twice keeps the first node address and stubbed flag.
        /// </summary>
        public bool Add(string peripheralName, NodeAddress nodeAddress, T peripheral, bool stubbed)
        {
            bool added = false;
            // Add if it is not already there
            if (!Periferals.ContainsKey(peripheralName))
            {
                added = true;
                Periferals.Add(peripheralName, new PeripheralData<T>(peripheral, nodeAddress, stubbed));
            }
            return added;
        }

        public void Reset()
        {
            // Empties this cache in place, so anyone holding a reference to it sees it empty.
            Periferals.Clear();
        }
    }
}
