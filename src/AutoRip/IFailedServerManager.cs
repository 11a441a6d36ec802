/*
 * Records failed server ids, answers whether one failed, and clears them.
 */
namespace AutoRip
{
    public interface IFailedServerManager
    {
        void AddFailedServer(int serverID);
        bool IsServerFailed(int serverID);
        void ClearFaliedServerList();
    }
}
