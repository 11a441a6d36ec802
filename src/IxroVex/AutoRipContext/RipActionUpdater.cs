/*
 * Registers one active and one passive action for the Dumpster tab under "autorip", and the same
 * pair for the Wishlist tab under "wish-hunting", as soon as it is constructed. Callers then
 * switch each action's status through write-only boolean properties. Unregister releases all four
 * handles.
 */
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
	public class RipActionUpdater
	{
		ITormeraAction _ripActive;
		ITormeraAction _ripPassive;
		ITormeraAction _wishActive;
		ITormeraAction _wishPassive;

		public RipActionUpdater(ITormeraActionsMaster actionMaster)
		{
			_ripActive = actionMaster.registerActiveAction(ETabButtonsSelection.Dumpster, "autorip");
			_ripPassive = actionMaster.registerPassiveAction(ETabButtonsSelection.Dumpster, "autorip");
			_wishActive = actionMaster.registerActiveAction(ETabButtonsSelection.Wishlist, "wish-hunting");
			_wishPassive = actionMaster.registerPassiveAction(ETabButtonsSelection.Wishlist, "wish-hunting");
		}

		public void Unregister()
		{
			_ripActive.unregisterAction();
			_ripPassive.unregisterAction();
			_wishActive.unregisterAction();
			_wishPassive.unregisterAction();
		}

		/// <summary>
		/// Each setter forwards the value straight to setActionStatus; there is no getter, so the
		/// last value is not kept here.
		/// </summary>
		public bool RipActive { set { _ripActive.setActionStatus(value); } }
		public bool RipPassive { set { _ripPassive.setActionStatus(value); } }
		public bool WishActive { set { _wishActive.setActionStatus(value); } }
		public bool WishPassive { set { _wishPassive.setActionStatus(value); } }

	}
}
