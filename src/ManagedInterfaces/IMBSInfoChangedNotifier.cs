namespace ManagedInterfaces
{
    /// <summary>
    /// The host's listener of changed device (MBS) information.
    /// </summary>
    public interface IMBSInfoChangedNotifier
    {
        void mbsInfoChanged(string devId, string changes, string senderUUID);
    }
}
