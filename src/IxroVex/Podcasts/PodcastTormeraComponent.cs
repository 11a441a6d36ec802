/*
 * Adapts the podcast feature to the ITormeraComponent lifecycle. Only business-logic
 * initialization and uninitialization do work: the first creates a PodcastBusinessLogic from the
 * supplied interfaces, and the second uninitializes it if it exists. getBusinessLogic returns null
 * until initializeBussinessLogic has run.
 */
namespace Podcast
{
    public class PodcastTormeraComponent : ManagedInterfaces.ITormeraComponent
    {
        PodcastBusinessLogic businessLogic;

        #region ITormeraComponent Members

        void ManagedInterfaces.ITormeraComponent.initializeComponent(ManagedInterfaces.ITormeraSettings tormeraSettings)
        {
            // unused
        }

        void ManagedInterfaces.ITormeraComponent.getInterfaces(ManagedInterfaces.InterfacesCollector collector)
        {
            // unused
        }

        /// <summary>
        /// The only lifecycle call that creates state; it always reports success.
        /// </summary>
        bool ManagedInterfaces.ITormeraComponent.initializeBussinessLogic(ManagedInterfaces.ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
        {
            businessLogic = new PodcastBusinessLogic(tormeraInterfaces);
            return true;
        }

        void ManagedInterfaces.ITormeraComponent.onNotificationFromKernel(ManagedInterfaces.ETormeraNotifications notification)
        {
            // unused
        }

        /// <summary>
        /// The null check makes uninitialization harmless if business-logic initialization never
        /// ran.
        /// </summary>
        void ManagedInterfaces.ITormeraComponent.uninitializeComponent()
        {
            if (businessLogic != null)
            {
                businessLogic.Unitialize();
            }
        }

        /// <summary>
        /// No thread-safe operations are provided to the kernel.
        /// </summary>
        ManagedInterfaces.IComponentThreadSafeOperations ManagedInterfaces.ITormeraComponent.getComponentThreadSafeOperations()
        {
            return null;
        }
        #endregion

        public PodcastBusinessLogic getBusinessLogic()
        {
            return businessLogic;
        }
    }
}
