using System.Collections.Generic;
using ManagedInterfaces;

namespace IxroVex
{
    public class TormeraActionsMaster : ITormeraActionsMaster
    {
        private Dictionary<ETabButtonsSelection, SynchronisedActionsList> allActions;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TormeraActionsMaster()
        {
            allActions = new Dictionary<ETabButtonsSelection, SynchronisedActionsList>();
        }

        /// <summary>
        /// Registers an active action.
        /// </summary>
        /// <param name="actionType">The tab button this action refers to.</param>
        /// <param name="loggableName">The loggable name of the action.</param>
        public virtual ITormeraAction registerActiveAction(ETabButtonsSelection actionType, string loggableName)
        {
            return getActionsList(actionType).addNewAction(true);
        }

        /// <summary>
        /// Registers a passive action.
        /// </summary>
        /// <param name="actionType">The tab button this action refers to.</param>
        /// <param name="loggableName">The loggable name of the action.</param>
        public virtual ITormeraAction registerPassiveAction(ETabButtonsSelection actionType, string loggableName)
        {
            return getActionsList(actionType).addNewAction(false);
        }

        /// <summary>
        /// Gets the active/passive action subsystem for a specified tab button.
        /// </summary>
        /// <param name="type">The tab button for which to get active/passive action subsystem.</param>
        /// <returns>The desired active/passive actions subsystem.</returns>
        private SynchronisedActionsList getActionsList(ETabButtonsSelection type)
        {
            SynchronisedActionsList list = null;
            // The lock makes lookup and lazy creation atomic, so concurrent callers for one tab
            // get the same list instance.
            System.Threading.Monitor.Enter(allActions);
            if (allActions.ContainsKey(type))
            {
                list = allActions[type];
            }
            else
            {
                // One list is created per tab the first time it is requested, seeded with that
                // tab's icon states.
                list = new SynchronisedActionsList(AllActionsActivityStatesHandler.Instance.getTabIconStates(type));
                allActions.Add(type, list);
            }
            System.Threading.Monitor.Exit(allActions);
            return list;
        }
    }
}
