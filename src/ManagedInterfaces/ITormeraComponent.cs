namespace ManagedInterfaces
{
    /// <summary>
    /// A library component that the host loads, starts and stops.
    /// </summary>
    public interface ITormeraComponent
    {
        void initializeComponent(ITormeraSettings tormeraSettings);
        void getInterfaces(InterfacesCollector collector);
        bool initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE);
        void onNotificationFromKernel(ETormeraNotifications notification);
        void uninitializeComponent();
        /// <summary>Work the host runs on its worker thread; null when the component has none.</summary>
        IComponentThreadSafeOperations getComponentThreadSafeOperations();
    }
}
