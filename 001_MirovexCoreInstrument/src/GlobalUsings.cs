// InstrumentController.8 reaches the vector maths as Equations.Vector2D, the namespace of 005.
global using Equations = Mirovex.Core.Interface.Equations;
// The communication type of an IOPeripheral, as InstrumentController's LCD code names it.
global using IOPeripheralCommType = Mirovex.Core.Interface.HardwareData.IOPeripheral.CommunicationType;
