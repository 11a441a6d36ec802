/*
 * Holds the main window's view state in one shared bindable instance. The current GUI state
 * decides which areas are visible: the area flags are computed from it, and its setter raises
 * change notifications for them. The tab selection setter rewrites four panel flags at once, each
 * of which notifies on its own. The product name shown in the window depends on a brand flag.
 */
using System;
using System.Windows;
using ManagedInterfaces;

namespace IxroVex
{
    public class MainWndStatus : BindableObject
    {
        /// <summary>
        /// The only instance; it is created by the static constructor, and the private constructor
        /// below prevents any other.
        /// </summary>
        public static MainWndStatus Instance { get; private set; }
        static MainWndStatus()
        {
            MainWndStatus.Instance = new MainWndStatus();
        }

        private EGuiState currentGuiState = EGuiState.GuiStateNormal;
        public EGuiState CurrentGuiState
        {
            get
            {
                return currentGuiState;
            }
            set
            {
                // No notification is raised for CurrentGuiState itself, only for the five
                // properties computed from it.
                if (currentGuiState != value)
                {
                    currentGuiState = value;
                    Notify(() => IsTabsAreaVisible);
                    Notify(() => IsMPAreaVisible);
                    Notify(() => IsTormeraLogoVisible);
                    Notify(() => AreHideMPAndHideTabsButtonsVisible);
                    Notify(() => IsMPTabsSplitterVisible);
                }
            }
        }

        private bool isMaximized = false;
        public bool IsMaximized
        {
            get
            {
                return isMaximized;
            }
            set
            {
                if (isMaximized != value)
                {
                    isMaximized = value;
                    Notify(() => IsMaximized);
                    // The button visibility depends on this flag as well as on the GUI state, so
                    // it is notified here too.
                    Notify(() => AreHideMPAndHideTabsButtonsVisible);
                }
            }
        }

        /// <summary>
        /// Hidden in the item display and tabs states. For example, GuiStateTabs gives: logo false,
        /// tabs area true, MP area false, splitter false.
        /// </summary>
        public bool IsTormeraLogoVisible
        {
            get
            {
                return currentGuiState != EGuiState.GuiStateItemDisplay && currentGuiState != EGuiState.GuiStateTabs;
            }
        }


        public bool AreHideMPAndHideTabsButtonsVisible
        {
            get
            {
                // True only in the normal state and only while the window is not maximized.
                return currentGuiState == EGuiState.GuiStateNormal && !isMaximized;
            }
        }

        private bool isLeftPanelVisible = true;
        public bool IsLeftPanelVisible
        {
            get
            {
                return isLeftPanelVisible;
            }
            set
            {
                if (isLeftPanelVisible != value)
                {
                    isLeftPanelVisible = value;
                    Notify(() => IsLeftPanelVisible);
                }
            }
        }

        public bool IsTabsAreaVisible
        {
            get
            {
                return currentGuiState != EGuiState.GuiStateItemDisplay;
            }
        }

        public bool IsMPAreaVisible
        {
            get
            {
                // In GuiStateItemDisplay this area is the only one of the three that stays
                // visible.
                return currentGuiState == EGuiState.GuiStateNormal || currentGuiState == EGuiState.GuiStateItemDisplay;
            }
        }

        public bool IsMPTabsSplitterVisible
        {
            get
            {
                return currentGuiState == EGuiState.GuiStateNormal;
            }
        }


        //MainWindow
        public Double HeightOfTabItemDisplay { get; set; }
        /// <summary>
        /// These size and position values are plain properties that raise no notification.
        /// </summary>
        public Double HeightOfMPItemDisplay { get; set; }
        public Double PercentSplitterMP { get; set; }
        public Rect MainWndRect { get; set; }
        public Rect MainWndItemDisplayOnlyRect { get; set; }

        //CenterTabs
        private ETabButtonsSelection currentTabSelection = ETabButtonsSelection.ButtonSelectionUndefined;
        public ETabButtonsSelection CurrentTabSelection
        {
            get
            {
                return currentTabSelection;
            }
            set
            {
                // NoSelection is ignored completely: neither the stored selection nor the panel
                // flags change.
                if (ETabButtonsSelection.NoSelection == value)
                {
                    // NoSelection never visible
                    return;
                }

                // The panel flags are written on every set, even when the value equals the current
                // one. Mobile, TormeraOne and EBookReader show only the MO panel. Undefined shows
                // the normal panel with the no-selection panel, PlaylistTab shows only the
                // playlist tab, and any other value shows only the normal panel.
                switch (value)
                {
                    case ETabButtonsSelection.Mobile:
                    case ETabButtonsSelection.TormeraOne:
                    case ETabButtonsSelection.EBookReader:
                        IsNormalTabsPanelVisible = false;
                        IsNoSelectionPanelVisible = false;
                        IsPlaylistTabVisible = false;
                        IsMOTabsPanelVisible = true;
                        break;
                    case ETabButtonsSelection.ButtonSelectionUndefined:
                        IsNormalTabsPanelVisible = true;
                        IsNoSelectionPanelVisible = true;
                        IsPlaylistTabVisible = false;
                        IsMOTabsPanelVisible = false;
                        break;
                    case ETabButtonsSelection.PlaylistTab:
                        IsNormalTabsPanelVisible = false;
                        IsNoSelectionPanelVisible = false;
                        IsPlaylistTabVisible = true;
                        IsMOTabsPanelVisible = false;
                        break;
                    default:
                        IsNormalTabsPanelVisible = true;
                        IsNoSelectionPanelVisible = false;
                        IsPlaylistTabVisible = false;
                        IsMOTabsPanelVisible = false;
                        break;
                }

                // The panels have already been updated above, so only the selection notification
                // depends on a change.
                if (currentTabSelection != value)
                {
                    currentTabSelection = value;
                    Notify(() => CurrentTabSelection);
                }
            }
        }

        /// <summary>
        /// All four panel flags start true until CurrentTabSelection first sets them. Each flag
        /// notifies only when its own value changes.
        /// </summary>
        private bool isNoSelectionPanelVisible = true;
        public bool IsNoSelectionPanelVisible
        {
            get
            {
                return isNoSelectionPanelVisible;
            }
            set
            {
                if (isNoSelectionPanelVisible != value)
                {
                    isNoSelectionPanelVisible = value;
                    Notify(() => IsNoSelectionPanelVisible);
                }
            }
        }

        private bool isNormalTabsPanelVisible = true;
        public bool IsNormalTabsPanelVisible
        {
            get
            {
                return isNormalTabsPanelVisible;
            }
            set
            {
                if (isNormalTabsPanelVisible != value)
                {
                    isNormalTabsPanelVisible = value;
                    Notify(() => IsNormalTabsPanelVisible);
                }
            }
        }

        private bool isMOTabsPanelVisible = true;
        public bool IsMOTabsPanelVisible
        {
            get
            {
                return isMOTabsPanelVisible;
            }
            set
            {
                if (isMOTabsPanelVisible != value)
                {
                    isMOTabsPanelVisible = value;
                    Notify(() => IsMOTabsPanelVisible);
                }
            }
        }

        private bool isPlaylistTabVisible = true;
        public bool IsPlaylistTabVisible
        {
            get
            {
                return isPlaylistTabVisible;
            }
            set
            {
                if (isPlaylistTabVisible != value)
                {
                    isPlaylistTabVisible = value;
                    Notify(() => IsPlaylistTabVisible);
                }
            }
        }

        private bool cannotRecordAnything = false;
        public bool CannotRecordAnything
        {
            get
            {
                return cannotRecordAnything;
            }
            set
            {
                if (cannotRecordAnything != value)
                {
                    cannotRecordAnything = value;
                    Notify(() => CannotRecordAnything);
                }
            }
        }

        private string unavailableDeviceName = String.Empty;
        public string UnavailableDeviceName
        {
            get
            {
                return unavailableDeviceName;
            }
            set
            {
                if (unavailableDeviceName != value)
                {
                    unavailableDeviceName = value;
                    Notify(() => UnavailableDeviceName);
                }
            }
        }

        private bool isCobiVersion = false;
        public bool IsCobiVersion
        {
            get
            {
                return isCobiVersion;
            }
            set
            {
                // SetAndNotify does the same compare, assign and notify as the hand-written
                // setters above.
                SetAndNotify(ref isCobiVersion, value, () => IsCobiVersion);
            }
        }

		// true if the "XStream Xtra" brand should be used
		public bool IsDvdNextVersion { get; set; }

		/// <summary>
		/// Private so that Instance stays the only object; the brand flag starts false.
		/// </summary>
		private MainWndStatus()
		{
			IsDvdNextVersion = false;
		}

	    /// <summary>
	    /// Computed from IsDvdNextVersion, which raises no notification, so bindings to this name
	    /// do not update when the flag changes.
	    /// </summary>
	    public string AppNameForGui
	    {
            get
            {
				if (IsDvdNextVersion)
					return "XStream Xtra";

                return "Tormera One";
            }
	    }
    }
}
