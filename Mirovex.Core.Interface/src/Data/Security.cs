namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Privilege of a named property (NamedPropertyMapEntry.PrivilegeId).
    /// </summary>
    public enum Security
    {
        Normal,
        Admin,
        Internal
    }
}
