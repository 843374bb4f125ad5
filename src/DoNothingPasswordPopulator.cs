/*
 * Implements password population as a no-op, so the connection info passes through unchanged.
 */
namespace ZalriLio.SQLQueryKeeper
{
    public sealed class DoNothingPasswordPopulator : IPasswordPopulator
    {
        public void PopulatePassword(ZalrilioUIConnectionInfo connectionInfo)
        {
        }
    }
}
