/*
 * Callback type that takes a login flag and returns a bool, handed in through
 * SetMergeCollectionOnUserChangeDelegate.
 */
namespace IxroVex.TormeraSync.GenericSync
{
    public delegate bool MergeCollectionOnUserChangeDelegate(bool login);
}
