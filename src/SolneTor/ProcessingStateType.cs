namespace SolneTor
{
    /// <summary>
    /// post-processing state of an item: recordedAndPrepared = recorded and in the media library
    /// </summary>
    public enum ProcessingStateType
    {
        /// <summary>
        /// As the first member, notProcessing is the default value of an unset field of this type.
        /// </summary>
        notProcessing,
        recordedAndPrepared
    }
}
