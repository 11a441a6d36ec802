namespace IxroVex.TormeraSync
{
    /// <summary>
    /// Returns true when payload a sorts before payload b.
    /// </summary>
    public delegate bool PayloadComparer<T>(T a, T b);
}
