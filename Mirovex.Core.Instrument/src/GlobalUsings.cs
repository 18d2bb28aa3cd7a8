// InstrumentController.Teachpoints reaches the vector maths of Mirovex.Core.Interface as Equations.Vector2D.
global using Equations = Mirovex.Core.Interface.Equations;
// The communication type of an IOPeripheral, as InstrumentController's LCD code names it.
global using IOPeripheralCommType = Mirovex.Core.Interface.HardwareData.IOPeripheral.CommunicationType;
