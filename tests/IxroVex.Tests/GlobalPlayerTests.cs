/*
 * Reads PowerManagement's private requesters set by reflection to check who keeps sleep prevented.
 * An active action that runs adds the AllActionsActivityStatesHandler name, and unregistering it
 * removes that name. The second preventSleep(false) for a name already gone leaves the set empty
 * without failing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using BelsaTra.Utils;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    // PlayerDataModel and the Music TV classes need WPF types (GlobalPlayerControlsDataModel, ItemDisplayData):
    // they are built here, not run.
    public class GlobalPlayerTests
    {
        [Fact]
        public void SleepIsPreventedWhileAnyRequesterAsks()
        {
            var requesters = (HashSet<string>)typeof(PowerManagement).GetField("requesters", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PowerManagement.Instance);
            UIDispatcher.Init(Dispatcher.CurrentDispatcher);
            ITormeraAction action = new TormeraActionsMaster().registerActiveAction(ETabButtonsSelection.Dumpster, "recording");
            action.setActionStatus(true);
            PowerManagement.Instance.preventSleep(true, "ItemPlayerBase_1");
            Assert.Equal(new[] { "AllActionsActivityStatesHandler", "ItemPlayerBase_1" }, requesters.OrderBy(r => r));

            action.unregisterAction();
            Assert.Equal(new[] { "ItemPlayerBase_1" }, requesters);
            PowerManagement.Instance.preventSleep(false, "ItemPlayerBase_1");
            PowerManagement.Instance.preventSleep(false, "ItemPlayerBase_1");
            Assert.Empty(requesters);
        }
    }
}
