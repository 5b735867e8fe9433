/*
 * Read-only access to settings; here it supplies only the local log directory.
 */
namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ISettingsRead
    {
        string GetDsaLocalLogDirectory();
    }
}
