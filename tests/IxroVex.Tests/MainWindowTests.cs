/*
 * Checks the window state held by the MainWndStatus and AllActionsActivityStatesHandler
 * singletons. It covers how losing a recording device interacts with stop-all, the tab LED state
 * of active and passive actions, and which panels each tab selection shows. The kernel's
 * StopAllCount counts how often losing a device stopped everything.
 */
using System.Windows.Threading;
using BelsaTra.Utils;
using IxroVexHost;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void LostDeviceStopsAllOnlyWhileAnActionRuns()
        {
            using (var test = new TestHost())
            {
                UIDispatcher.Init(Dispatcher.CurrentDispatcher);
                var interfaces = new HostInterfaces(test.Settings);
                ITormeraKernel kernel = interfaces.getTormeraKernel();

                // With no action running, losing a device only marks the window unable to record
                // and keeps the device name; StopAll is not called.
                kernel.onDeviceBecameUnavailable("Line In");
                Assert.True(MainWndStatus.Instance.CannotRecordAnything);
                Assert.Equal("Line In", MainWndStatus.Instance.UnavailableDeviceName);
                Assert.Equal(0, interfaces.Kernel.StopAllCount);

                ITormeraAction action = interfaces.getTormeraActionsMaster().registerActiveAction(ETabButtonsSelection.Dumpster, "recording");
                action.setActionStatus(true);
                Assert.Equal(ELedState.eLedBlinking, AllActionsActivityStatesHandler.Instance.getTabIconStates(ETabButtonsSelection.Dumpster).LedState);
                Assert.True(AllActionsActivityStatesHandler.Instance.IsStopAllEnabled);
                kernel.onDeviceBecameUnavailable("Line In");
                // With an active action running, the same loss now stops everything once.
                Assert.Equal(1, interfaces.Kernel.StopAllCount);

                action.setActionStatus(false);
                Assert.False(AllActionsActivityStatesHandler.Instance.IsStopAllEnabled);
                kernel.onDeviceBecameUnavailable("Line In");
                // Once the action has stopped, stop-all is disabled and a further loss doesn't
                // call StopAll again, so the count stays 1.
                Assert.Equal(1, interfaces.Kernel.StopAllCount);

                kernel.onDeviceBecameAvailable();
                Assert.False(MainWndStatus.Instance.CannotRecordAnything);
                // The singleton handler outlives the test, so the action is unregistered.
                action.unregisterAction();
            }
        }

        [Fact]
        public void PassiveActionKeepsStopAllWithoutRunningAndUnregisterClearsIt()
        {
            UIDispatcher.Init(Dispatcher.CurrentDispatcher);
            ITormeraAction action = new TormeraActionsMaster().registerPassiveAction(ETabButtonsSelection.Wishlist, "wish hunting");
            action.setActionStatus(true);
            // A passive action shows blueCycle rather than blinking, and it enables stop-all even
            // though IsAnyActionRunning stays false.
            Assert.Equal(ELedState.blueCycle, AllActionsActivityStatesHandler.Instance.getTabIconStates(ETabButtonsSelection.Wishlist).LedState);
            Assert.True(AllActionsActivityStatesHandler.Instance.IsStopAllEnabled);
            Assert.False(AllActionsActivityStatesHandler.Instance.IsAnyActionRunning);

            action.unregisterAction();
            Assert.Equal(ELedState.idle, AllActionsActivityStatesHandler.Instance.getTabIconStates(ETabButtonsSelection.Wishlist).LedState);
            Assert.False(AllActionsActivityStatesHandler.Instance.IsStopAllEnabled);
        }

        [Fact]
        public void TabSelectionShowsTheMatchingPanels()
        {
            MainWndStatus status = MainWndStatus.Instance;

            status.CurrentTabSelection = ETabButtonsSelection.Mobile;
            Assert.True(status.IsMOTabsPanelVisible);
            Assert.False(status.IsNormalTabsPanelVisible || status.IsNoSelectionPanelVisible || status.IsPlaylistTabVisible);

            status.CurrentTabSelection = ETabButtonsSelection.NoSelection;
            // NoSelection doesn't replace the Mobile selection; the mobile panel stays visible.
            Assert.Equal(ETabButtonsSelection.Mobile, status.CurrentTabSelection);
            Assert.True(status.IsMOTabsPanelVisible);

            status.CurrentTabSelection = ETabButtonsSelection.PlaylistTab;
            Assert.True(status.IsPlaylistTabVisible);
            Assert.False(status.IsNormalTabsPanelVisible || status.IsMOTabsPanelVisible);

            status.CurrentTabSelection = ETabButtonsSelection.ButtonSelectionUndefined;
            // An undefined selection shows the normal tabs panel together with the no-selection
            // panel.
            Assert.True(status.IsNormalTabsPanelVisible && status.IsNoSelectionPanelVisible);
            Assert.False(status.IsPlaylistTabVisible || status.IsMOTabsPanelVisible);

            status.CurrentTabSelection = ETabButtonsSelection.Dumpster;
            Assert.True(status.IsNormalTabsPanelVisible);
            Assert.False(status.IsNoSelectionPanelVisible || status.IsPlaylistTabVisible || status.IsMOTabsPanelVisible);
        }
    }
}
