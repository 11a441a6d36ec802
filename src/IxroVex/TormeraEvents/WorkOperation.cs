namespace IxroVex.TormeraEvents
{
    /// <summary>One piece of work executed by the GenericWorkerThread.</summary>
    internal delegate void WorkOperation();

    /// <summary>Asked by the GenericWorkerThread for the next work; returns null when there is nothing to do.</summary>
    internal delegate WorkOperation WorkOperationFactory();
}
