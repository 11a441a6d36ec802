/*
 * Callback type with no arguments and no result, handed in through
 * SetMergeCollectionFinishedDelegate.
 */
namespace IxroVex.TormeraSync.GenericSync
{
    public delegate void MergeCollectionFinishedDelegate();
}
