namespace IxroVex
{
    /// <summary>
    /// The host's file share service behind the "Anywhere" HTTP server.
    /// </summary>
    public interface ITormeraShareWrapper
    {
        bool WaitForTransferConfirmation(string shareid, string fileid, string transferid);

        /// <summary>
        /// Reports to the share service whether a transfer on the given share is in progress.
        /// </summary>
        void RegisterFileTransfer(string shareid, bool transferRunning);

        string GetFilePath(int trackId);
    }
}
