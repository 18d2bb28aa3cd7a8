/*
 * Builds name-keyed caches of IO ports, leak sensors, digital inputs, analog outputs and analog
 * sensors from the IO node configuration, the IO port configuration and the fluidics controller.
 * Each public getter fills its cache on demand through a Populate method. That method walks every
 * non-null node, pairs each non-null peripheral with its node's address and stubbed flag, and adds
 * it by name. Because PeripheralCache.Add ignores a name that is already present, the order of
 * sources inside each Populate method decides which entry wins on a duplicate name. Except for
 * digital inputs, a cache is built once and then kept, so later changes to the configuration
 * objects are not picked up.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Mirovex.Core.Interface.HardwareData
{
    [System.Serializable]
    [System.Runtime.Serialization.DataContract]
    public class HardwareDataCache
    {
        //=================================================== Members ============================================================== 

        PeripheralCache<IOPort> IOPorts;
        /// <summary>
        /// These cache fields stay null until their getters first build them, and null is the only
        /// "not built yet" marker the getters test.
        /// </summary>
        PeripheralCache<LeakSensor> LeakSensors;
        PeripheralCache<DigitalSensor> DigitalInputs;
        PeripheralCache<AnalogOutput> _analogOutputs;
        PeripheralCache<AnalogSensor> _analogSensors;
        //======================================= Public Methods Accessors ===========================================================

        public PeripheralCache<LeakSensor> GetLeaksSensors(FluidicsController fluidicsController, 
            IONodeParameters iONodeParameters)
        {
            // Built once: the first call fills the cache, and later calls return that same cache
            // even when passed different arguments. Either argument may be null, because the
            // populate step checks both.
            if (LeakSensors == null)
            {
                PopulateLeakSensorPeripheralCache(fluidicsController, iONodeParameters);
            }
            return LeakSensors;
        }

        /// <summary>
        /// Unlike the other getters, this rebuilds the digital input cache from scratch on every
        /// call, so each call returns a new cache reflecting the arguments given. ioParameters and
        /// ioNodeParameters must be non-null; fluidicsIO may be null.
        /// </summary>
        public PeripheralCache<DigitalSensor> GetDigitalInputs(IOParameters ioParameters, 
            IONodeParameters iONodeParameters, FluidicsPneumaticsIO fluidicsIO)
        {
            PopulateDigitalInputPeripheralCache(ioParameters, 
                iONodeParameters, fluidicsIO);
            return DigitalInputs;
        }

        public PeripheralCache<IOPort> GetIOPorts(IOParameters ioParameters, 
            IONodeParameters iONodeParameters, FluidicsPneumaticsIO fluidicsIO)
        {
            // The cache is built only when all three sources are present. If any is null and
            // nothing was built before, the caller gets null, and a later call with all three
            // builds it.
            if (IOPorts == null && ioParameters != null && iONodeParameters != null && fluidicsIO != null)
            {
                PopulateIOPortPeripheralCache(ioParameters, iONodeParameters, fluidicsIO);
            }
            return IOPorts;
        }

        public PeripheralCache<AnalogOutput> GetAnalogOutputs(IONodeParameters ioNodeParameters)
        {
            // A null ioNodeParameters before the first build returns null rather than an empty
            // cache.
            if (_analogOutputs == null && ioNodeParameters != null)
            {
                PopulateAnalogOutputPeripheralCache(ioNodeParameters);
            }
            return _analogOutputs;
        }

        public PeripheralCache<AnalogSensor> GetAnalogSensors(IONodeParameters ioNodeParameters)
        {
            // Same once-only rule as analog outputs: a null argument before the first build yields
            // null.
            if (_analogSensors == null && ioNodeParameters != null)
            {
                PopulateAnalogSensorPeripheralCache(ioNodeParameters);
            }
            return _analogSensors;
        }

        #region private methods

        //=============================================================== Methods ==================================================
        #region populate caches
        private void PopulateIOPortPeripheralCache(IOParameters ioParameters, 
            IONodeParameters ioNodeParameters,
            FluidicsPneumaticsIO fluidicsIO)
        {
            // Sources are added in this order, and Add keeps the first entry for a name. For
            // example, if io.cfg defines port "P1" and a node also has digital input "P1", the
            // io.cfg port stays and the node's input is dropped.
            IOPorts = new PeripheralCache<IOPort>();
            // Stubbed IO ports are defined in the io.cfg file
            if (ioParameters.IOPorts != null)
            {
                AddIOPortsToPeripheralCache(ioParameters.IOPorts);
            }

            // Add all the digital inputs in in the ionodes.cfg file
            if (ioNodeParameters.IONodes != null)
            {
                foreach (var ioNode in ioNodeParameters.IONodes.Where(node => node != null))
                {
                    // Each node's digital inputs are turned into DIGITAL_IN ports carrying that
                    // node's CanBus, ID, node type and stubbed flag.
                    AddDigitalInputsAsIOPortsToPeripheralCache(ioNode.DigitalInputs, ioNode.Address, ioNode.Stubbed);
                }
            }

            //Add all the digital inputs for the system controller node
            if (fluidicsIO.FluidicsController != null)
            {
                // The fluidics controller's inputs come last, so they only fill names not already
                // taken by io.cfg ports or IO node inputs.
                AddDigitalInputsAsIOPortsToPeripheralCache(fluidicsIO.FluidicsController.DigitalInputs, fluidicsIO.FluidicsController.Address, fluidicsIO.FluidicsController.Stubbed);
            }
        }

        /// <summary>
        /// Null ports in the configured list are skipped.
        /// </summary>
        private void AddIOPortsToPeripheralCache(List<IOPort> ioPorts)
        {
            foreach (var ioPort in ioPorts.Where(port => port != null))
            {
                AddIOPortToPeripheralCache(ioPort);
            }
        }

        private void AddDigitalInputsAsIOPortsToPeripheralCache(List<DigitalSensor> digitalInputs, 
            NodeAddress address, bool stubbed)
        {
            foreach (var input in digitalInputs.Where(input => input != null))
            {
                AddDigitalInputAsIOPortToPeripheralCache(input, address, stubbed);
            }
        }

        private void AddDigitalInputAsIOPortToPeripheralCache(DigitalSensor digitalInput, 
            NodeAddress address, bool stubbed)
        {
            IOPort ioPort = CreateIOPortFromDigitalInput(digitalInput, address, stubbed);
            AddIOPortToPeripheralCache(ioPort);
        }

        private void AddIOPortToPeripheralCache(IOPort ioPort)
        {
            // Keys on the port's own Name and takes Address and Stubbed from the port itself,
            // whereas the sensor paths take them from the owning node.
            IOPorts.Add(ioPort.Name, ioPort.Address, ioPort, ioPort.Stubbed);
        }

        private IOPort CreateIOPortFromDigitalInput(DigitalSensor digitalInput, NodeAddress address, bool stubbed)
        {
            // The port is stubbed if either its node or the input is. For example, a live node
            // (false) with a stubbed input (true) gives a stubbed port.
            bool isStubbed = stubbed || digitalInput.Stubbed;
            // The address fields come from the node address and IOPortID from the input's ID; a
            // true simulated state becomes StubbedInputValue 1, and false becomes 0.
            IOPort ioPort = new IOPort
            {
                CanBus = address.CanBus,
                ID = address.NodeId,
                NodeType = address.NodeType,
                Name = digitalInput.Name,
                Stubbed = isStubbed,
                IOType = IOType.DIGITAL_IN,
                IOPortID = digitalInput.ID,
                StubbedInputValue = digitalInput.SimulatedState ? 1 : 0
            };
            return ioPort;
        }

        private void PopulateDigitalInputPeripheralCache(IOParameters ioParameters, 
            IONodeParameters ioNodeParameters, FluidicsPneumaticsIO fluidicsIO)
        {
            // Always a fresh cache, so names are deduplicated within this build only. The order is
            // node inputs, then io.cfg ports typed DIGITAL_IN, then the fluidics controller, and
            // the first entry for a name is kept.
            DigitalInputs = new PeripheralCache<DigitalSensor>();
            if(ioNodeParameters.IONodes != null)
            {
                foreach (var ioNode in ioNodeParameters.IONodes.Where(node => node != null))
                {
                    AddDigitalInputsToPeripheralCache(ioNode.DigitalInputs, ioNode.Address, ioNode.Stubbed);
                }
            }

            if(ioParameters.IOPorts != null)
            {
                foreach (var ioPort in ioParameters.IOPorts.Where(port => port != null))
                {
                    // Only ports typed DIGITAL_IN become digital sensors; ports of other types are
                    // left out of this cache.
                    if (IOPortConfiguredAsDigitalInput(ioPort))
                    {
                        AddIOPortAsDigitalInputToPeripheralCache(ioPort);
                    }
                }
            }

            // The fluidics source is optional here, unlike in the IO port build.
            if(fluidicsIO != null && fluidicsIO.FluidicsController != null)
            {
                AddDigitalInputsToPeripheralCache(
                    fluidicsIO.FluidicsController.DigitalInputs, 
                    fluidicsIO.FluidicsController.Address, 
                    fluidicsIO.FluidicsController.Stubbed
                    );
            }
        }

        private void AddIOPortAsDigitalInputToPeripheralCache(IOPort ioPort)
        {
            DigitalSensor digitalInput = CreateDigitalSensorFromIOPort(ioPort);
            // The new sensor carries only the port's name and IOPortID; the address and stubbed
            // flag are stored in the cache entry, taken from the port.
            DigitalInputs.Add(ioPort.Name, ioPort.Address, digitalInput, ioPort.Stubbed);
        }

        private DigitalSensor CreateDigitalSensorFromIOPort(IOPort ioPort)
        {
            return new DigitalSensor(ioPort.Name, ioPort.IOPortID);
        }


        private bool IOPortConfiguredAsDigitalInput(IOPort ioPort)
        {
            return IOType.DIGITAL_IN == ioPort.IOType;
        }


        private void AddDigitalInputsToPeripheralCache(List<DigitalSensor> digitalSensors, 
            NodeAddress address, bool stubbed)
        {
            foreach (var sensor in digitalSensors.Where(sensor => sensor != null))
            {
                AddDigitalInputToPeripheralCache(sensor, address, stubbed);
            }
        }
        private void AddDigitalInputToPeripheralCache(DigitalSensor digitalInput, 
            NodeAddress address, bool stubbed)
        {
            // Stubbed comes from the node alone here; the sensor's own Stubbed flag is not
            // combined in as it is when IO ports are built.
            DigitalInputs.Add(digitalInput.Name, address, digitalInput, stubbed);
        }

        private void PopulateAnalogOutputPeripheralCache(IONodeParameters ioNodeParameters)
        {
            // Nodes whose AnalogOutputs list is null are filtered out, so only non-null lists
            // reach the add loop.
            _analogOutputs = new PeripheralCache<AnalogOutput>();
            if (ioNodeParameters.IONodes != null)
            {
                // Null entries in IONodes are skipped, as in the loops for other kinds.
                foreach (IONode ioNode in ioNodeParameters.IONodes.Where(node => node != null && node.AnalogOutputs != null))
                {
                    AddAnalogOutputsToPeripheralCache(ioNode.AnalogOutputs, ioNode.Address, ioNode.Stubbed);
                }
            }
        }

        private void AddAnalogOutputsToPeripheralCache(List<AnalogOutput> analogOutputs, 
            NodeAddress address, bool stubbed)
        {
            foreach (var output in analogOutputs.Where(output => output != null))
            {
                AddAnalogOutputToPeripheralCache(output, address, stubbed);
            }
        }

        private void PopulateAnalogSensorPeripheralCache(IONodeParameters ioNodeParameters)
        {
            // Built the same way as analog outputs: null nodes and nodes without a sensor list are
            // skipped, and each sensor is stored with its node's address and stubbed flag.
            _analogSensors = new PeripheralCache<AnalogSensor>();
            if (ioNodeParameters.IONodes != null)
            {
                foreach (IONode ioNode in ioNodeParameters.IONodes.Where(node => node != null && node.AnalogSensors != null))
                {
                    AddAnalogSensorsToPeripheralCache(ioNode.AnalogSensors, ioNode.Address, ioNode.Stubbed);
                }
            }
        }

        private void AddAnalogOutputToPeripheralCache(AnalogOutput analogOutput, 
            NodeAddress address, bool stubbed)
        {
            _analogOutputs.Add(analogOutput.Name, address, analogOutput, stubbed);
        }

        private void AddAnalogSensorsToPeripheralCache(List<AnalogSensor> analogSensors, 
            NodeAddress address, bool stubbed)
        {
            // Null sensor entries are skipped rather than failing the whole build.
            foreach (AnalogSensor analogSensor in analogSensors.Where(sensor => sensor != null))
            {
                AddAnalogSensorToPeripheralCache(analogSensor, address, stubbed);
            }
        }

        private void AddAnalogSensorToPeripheralCache(AnalogSensor analogSensor, 
            NodeAddress address, bool stubbed)
        {
            _analogSensors.Add(analogSensor.Name, address, analogSensor, stubbed);
        }

        private void PopulateLeakSensorPeripheralCache(FluidicsController fluidicsController, 
            IONodeParameters ioNodeParameters)
        {
            // Controller leak sensors go in first, so a node leak sensor with the same name is
            // ignored. Both sources are optional, and when both are null the result is an empty
            // cache rather than null.
            LeakSensors = new PeripheralCache<LeakSensor>();
            if (fluidicsController?.LeakSensors != null) 
            {
                AddLeakSensorsToPeripheralCache(fluidicsController.LeakSensors, fluidicsController.Address, fluidicsController.Stubbed);
            }

            if (ioNodeParameters?.IONodes != null)
            {
                foreach (var ioNode in ioNodeParameters.IONodes.Where(node => node != null && node.LeakSensors != null)) 
                {
                    AddLeakSensorsToPeripheralCache(ioNode.LeakSensors, ioNode.Address, ioNode.Stubbed);
                }
            }
        }

        private void AddLeakSensorsToPeripheralCache(List<LeakSensor> leakSensors, 
            NodeAddress address, bool stubbed)
        {
            foreach (var leakSensor in leakSensors.Where(sensor => sensor != null)) 
            {
                AddLeakSensorToPeripheralCache(leakSensor, address, stubbed);
            }
        }

        private void AddLeakSensorToPeripheralCache(LeakSensor leakSensor, 
            NodeAddress address, bool stubbed)
        {
            // The bool returned by Add is ignored, so a duplicate name is dropped without notice.
            LeakSensors.Add(leakSensor.Name, address, leakSensor, stubbed);
        }
        #endregion //populate caches
        #endregion //private methods
    }
}
