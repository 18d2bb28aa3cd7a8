/*
 * Contract for packing an object into a MessageBuffer and unpacking it back; it has no modifier,
 * so it is visible only within this assembly.
 */
namespace Mirovex.Core.Interface.Data
{
    interface IMessage
    {
        MessageBuffer PackageData();
        MessageBuffer PackageData(MessageBuffer messageBuffer);
        bool UnpackageData(MessageBuffer messageBuffer);
    }
}
