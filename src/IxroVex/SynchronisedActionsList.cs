/*
 * Tracks running actions in two groups, active and passive, and turns their state into a single
 * LED state on a tab icon. Actions are created and registered here, and they are expected to
 * trigger onActionStatusChanged when their status changes. Lists are guarded by a lock on this
 * instance.
 */
using System.Collections.Generic;

using ManagedInterfaces;

namespace IxroVex
{
    public class SynchronisedActionsList
    {
        public SynchronisedActionsList(ITabIconStates tabIconStates)
        {
            this.tabIconStates = tabIconStates;

            activeActionsList = new List<TormeraAction>();
            passiveActionsList = new List<TormeraAction>();
        }

        /// <summary>
        /// True puts the action in the active list and false in the passive list; the action is
        /// created with a reference back to this list.
        /// </summary>
        public TormeraAction addNewAction(bool activeOrPassive)
        {
            // Create a new action
            TormeraAction action = new TormeraAction(this);
            
            // add the action
            System.Threading.Monitor.Enter(this);
            if (activeOrPassive)
            {
                activeActionsList.Add(action);
            }
            else
            {
                passiveActionsList.Add(action);
            }
            System.Threading.Monitor.Exit(this);

            return action;
        }

        /// <summary>
        /// Removes the action from both lists; removal from a list that lacks it does nothing.
        /// </summary>
        public void RemoveAction(TormeraAction action)
        {
            System.Threading.Monitor.Enter(this);

            activeActionsList.Remove(action);
            passiveActionsList.Remove(action);

            System.Threading.Monitor.Exit(this);
        }

        /// <summary>
        /// Active actions take precedence: any running active action gives redCycle, and only when
        /// none are running is the passive list checked for blueCycle; otherwise the state is idle.
        /// The LED is set after the lock is released.
        /// </summary>
        public void onActionStatusChanged()
        {
            ELedState tabLed = ELedState.idle;
            System.Threading.Monitor.Enter(this);

            // check if there is active operation
            foreach (TormeraAction action in activeActionsList)
            {
                if (action.isRunning())
                {
                    // found an active operation
                    tabLed = ELedState.redCycle;
                    break;
                }
            }

            if (tabLed == ELedState.idle)
            {
                // check if there is passive operation
                foreach (TormeraAction action in passiveActionsList)
                {
                    if (action.isRunning())
                    {
                        // found a passive operation
                        tabLed = ELedState.blueCycle;
                        break;
                    }
                }
            }
            System.Threading.Monitor.Exit(this);


            // set led state
            tabIconStates.LedState = tabLed;
        }

        // private members
        ITabIconStates tabIconStates;
        List<TormeraAction> activeActionsList;
        List<TormeraAction> passiveActionsList;
    }
}
