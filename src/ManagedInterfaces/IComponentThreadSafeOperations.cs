namespace ManagedInterfaces
{
    public interface IComponentThreadSafeOperations
    {
        /// <summary>Called by the host on its worker thread.</summary>
        void InitOrUpdateComponentDataOnMyThread();
    }
}
