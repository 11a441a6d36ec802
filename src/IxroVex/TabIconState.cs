/*
 * Holds the LED activity state of one tab. A changed value notifies bindings and reports the tab
 * type and new state to the shared AllActionsActivityStatesHandler.
 */
using ManagedInterfaces;

namespace IxroVex
{
    public class TabIconState : BindableObject, ITabIconStates
    {
        private ETabButtonsSelection tabType;

        public TabIconState(ETabButtonsSelection type)
        {
            this.tabType = type;
            // Set through the field, so the initial NoActivity state is neither notified nor
            // reported.
            this.ledState = ELedState.NoActivity;
        }

        private ELedState ledState;
        public ELedState LedState
        {
            get { return ledState; }
            set
            {
                // Equal values are ignored, so the handler sees only real state changes.
                if (ledState != value)
                {
                    ledState = value;
                    Notify("LedState");
                    AllActionsActivityStatesHandler.Instance.onTabActivityStatusChanged(this.tabType, ledState);
                }
            }
        }
    }
}
