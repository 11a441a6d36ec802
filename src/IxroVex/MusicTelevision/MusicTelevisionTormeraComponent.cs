/*
 * Adapts the music-television business logic to the host's component interface. The constructor
 * only stores the config and player helper. initializeBussinessLogic then creates the business
 * logic synchronously on the UI thread, so UIDispatcher.Init must have run first, or the
 * Dispatcher getter throws. Until that call, getBusinessLogic and getComponentThreadSafeOperations
 * return null. Afterwards each call to the latter returns a new data loader wrapping the same
 * business logic. The remaining interface members do nothing.
 */
using System;
using System.Windows.Threading;
using BelsaTra.Utils;

namespace MusicTelevision
{
    public class MusicTelevisionTormeraComponent : ManagedInterfaces.ITormeraComponent
    {
        ManagedInterfaces.IMusicTelevisionConfig mtvConfig;
        ManagedInterfaces.IGlobalPlayerCLIHelper gpCLI;
        MusicTelevisionBusinessLogic businessLogic;

        public MusicTelevisionTormeraComponent(ManagedInterfaces.IMusicTelevisionConfig mtvConfig, ManagedInterfaces.IGlobalPlayerCLIHelper gpCLI)
        {
            this.mtvConfig = mtvConfig;
            this.gpCLI = gpCLI;
        }

        #region ITormeraComponent Members

        void ManagedInterfaces.ITormeraComponent.initializeComponent(ManagedInterfaces.ITormeraSettings tormeraSettings)
        {
            // unused
        }

        void ManagedInterfaces.ITormeraComponent.getInterfaces(ManagedInterfaces.InterfacesCollector collector)
        {
            // unused
        }

        bool ManagedInterfaces.ITormeraComponent.initializeBussinessLogic(ManagedInterfaces.ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
        {
            // the business logic keeps the dispatcher of the thread that creates it: the UI thread
            UIDispatcher.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
            {
                businessLogic = new MusicTelevisionBusinessLogic(mtvConfig, gpCLI);
            }));
            // Reached only when the constructor succeeded; an exception thrown on the UI thread
            // surfaces from Invoke instead of a false result.
            return true;
        }

        void ManagedInterfaces.ITormeraComponent.onNotificationFromKernel(ManagedInterfaces.ETormeraNotifications notification)
        {
            // unused
        }

        void ManagedInterfaces.ITormeraComponent.uninitializeComponent()
        {
            // unused
        }

        ManagedInterfaces.IComponentThreadSafeOperations ManagedInterfaces.ITormeraComponent.getComponentThreadSafeOperations()
        {
            return businessLogic != null ? new MusicTelevisionDataLoader(businessLogic) : null;
        }
        #endregion

        public MusicTelevisionBusinessLogic getBusinessLogic()
        {
            return businessLogic;
        }
    }
}
