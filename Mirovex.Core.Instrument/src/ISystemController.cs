using Mirovex.Core.Interface;

namespace Mirovex.Core.Instrument
{
  /// <summary>
  /// The server described by the <see cref="ISystemController"/> interface is responsible for allowing a user (usually the [[GUI]]) to control the operation of the entire hardware systems (sometimes described as the system manager).
  /// This server has responsibility for:
  /// *	Shutting down the entire control systems
  /// *	Dealing with changes to hardware
  /// </summary>
  public interface ISystemController : ISystemCoreServer
  {
    /// <summary>
    /// Password and key arrive already encrypted; these members only pass them on.
    /// </summary>
    bool Login(string userName, string encryptedPassword, string encryptedKey);
    bool Logout(string userName, string encryptedPassword, string encryptedKey);
    /// <summary>
    /// Restart and Shutdown report success as a bool, not by throwing.
    /// </summary>
    bool Restart();
    bool Shutdown();
  }
}
