/*
 * Holds main-window UI state as bindable flags and tooltip strings. Most properties pass their own
 * name to the base class's SetAndNotify. Device visibility is kept in two fields and exposed
 * through five derived properties. setVisibleDevices is the only way to change it and raises
 * change notifications for all five together. The fields are protected, so a subclass can change
 * them without any notification.
 */
using System.Xml.Serialization;
using ManagedInterfaces;
using Microsoft.Win32;
using System.Windows.Threading;
using BelsaTra.Utils;

namespace MOP
{
    /// <summary>
    /// encapsulates current state "inside MainWindow" of Tormera, such as which tab is active etc.
    /// </summary>
    public class MoUIStateViewModel : BindableObject
    {
        /// <summary>
        /// Defaults: only the first device visible, and middle view, logical and files tabs, two
        /// file lists and the Anywhere feature on; everything else starts false, null or the enum's
        /// default.
        /// </summary>
        protected bool isFirstDeviceVisible = true;
        protected bool isSecondDeviceVisible;
        protected bool isDevicesTabVisible;
        protected bool showMiddleView = true;
        protected bool isLogicalTab = true;
        protected bool isFilesTab = true;
        protected bool showTwoFileLists = true;
        protected bool isAnywhereFeatureEnabled = true;
        protected EAnywhereStatus anywhereStatus;
        protected string anywhereLedTooltip;
        protected bool isDeleteEnabled;
        protected bool isEditToolsEnabled;
        protected bool showExtendedFilters;
        protected bool existChangedTags;
        protected bool isViewFilterActive;
        protected bool isFilterEyeActive;
        protected bool isAppendToPlaylistEnabled;
        protected string appendToPlaylistTooltip;

        /// <summary>
        /// Each derived property depends on both fields, so all five names are raised when either
        /// changes, and equal input raises nothing. Passing false twice is accepted and makes all
        /// three combination getters false.
        /// </summary>
        public void setVisibleDevices(bool isFirstDeviceVisible, bool isSecondDeviceVisible)
        {
            if (this.isFirstDeviceVisible != isFirstDeviceVisible || this.isSecondDeviceVisible != isSecondDeviceVisible)
            {
                this.isFirstDeviceVisible = isFirstDeviceVisible;
                this.isSecondDeviceVisible = isSecondDeviceVisible;
                Notify("IsVisibleFirstDevice");
                Notify("IsVisibleSecondDevice");
                Notify("IsVisibleFirstDeviceOnly");
                Notify("IsVisibleSecondDeviceOnly");
                Notify("IsVisibleBothDevices");
            }
        }

        /// <summary>
        /// Read-only; change it through setVisibleDevices or the three combination setters below.
        /// </summary>
        public bool IsVisibleFirstDevice { get { return isFirstDeviceVisible; }}
	
	    public bool IsVisibleSecondDevice { get { return isSecondDeviceVisible; }}
	    
	    /// <summary>
	    /// Assigning false is ignored; only true selects this combination. Example: with both
	    /// devices visible, setting IsVisibleSecondDeviceOnly to true calls
	    /// setVisibleDevices(false, true), which raises all five names.
	    /// </summary>
	    public bool IsVisibleFirstDeviceOnly
        { 
		    get { return isFirstDeviceVisible && !isSecondDeviceVisible; }
		    set { if( value ) setVisibleDevices( true, false ); }
	    }
	    
	    public bool IsVisibleSecondDeviceOnly
        { 
		    get { return !isFirstDeviceVisible && isSecondDeviceVisible; }
		    set { if( value ) setVisibleDevices( false, true ); }
	    }

	    /// <summary>
	    /// Setting true makes both devices visible; no property here selects neither.
	    /// </summary>
	    public bool IsVisibleBothDevices
        { 
		    get { return isFirstDeviceVisible && isSecondDeviceVisible; }
		    set { if( value ) setVisibleDevices( true, true ); }
	    }

	    /// <summary>
	    /// This and the remaining properties pass their own name to SetAndNotify and have no other
	    /// side effects in this class.
	    /// </summary>
	    public bool IsDevicesTabVisible
        {
		    get { return isDevicesTabVisible; }
		    set { SetAndNotify(ref isDevicesTabVisible, value, "IsDevicesTabVisible"); }
	    }

        public bool ShowMiddleView
        {
            get { return showMiddleView; }
            set { SetAndNotify(ref showMiddleView, value, "ShowMiddleView"); }
        }

        public bool IsLogicalTab
        {
            get { return isLogicalTab; }
            set { SetAndNotify(ref isLogicalTab, value, "IsLogicalTab"); }
        }

        public bool IsFilesTab
        {
            get { return isFilesTab; }
            set { SetAndNotify(ref isFilesTab, value, "IsFilesTab"); }
        }

        public bool ShowTwoFileLists
        {
            get { return showTwoFileLists; }
            set { SetAndNotify(ref showTwoFileLists, value, "ShowTwoFileLists"); }
        }

        public bool IsAnywhereFeatureEnabled
        {
            get { return isAnywhereFeatureEnabled; }
            set { SetAndNotify(ref isAnywhereFeatureEnabled, value, "IsAnywhereFeatureEnabled"); }
        }

        /// <summary>
        /// Holds the enum's zero value until first set.
        /// </summary>
        public EAnywhereStatus AnywhereStatus 
        {
            get { return anywhereStatus; }
            set { SetAndNotify(ref anywhereStatus, value, "AnywhereStatus"); }
        }

        /// <summary>
        /// Starts null until first set.
        /// </summary>
        public string AnywhereLedTooltip 
        {
            get { return anywhereLedTooltip; }
            set { SetAndNotify(ref anywhereLedTooltip, value, "AnywhereLedTooltip"); }
        }

	    public bool IsDeleteEnabled
	    {
		    get { return isDeleteEnabled; }
		    set { SetAndNotify(ref isDeleteEnabled, value, "IsDeleteEnabled"); }
	    }
	
	    public bool IsEditToolsEnabled
        {
		    get { return isEditToolsEnabled; }
		    set { SetAndNotify(ref isEditToolsEnabled, value, "IsEditToolsEnabled"); }
	    }

	    public bool ShowExtendedFilters
        { 
		    get { return showExtendedFilters; }
		    set { SetAndNotify(ref showExtendedFilters, value, "ShowExtendedFilters"); }
	    }

	    public bool ExistChangedTags
        {
		    get { return existChangedTags; }
		    set { SetAndNotify(ref existChangedTags, value, "ExistChangedTags"); }
	    }

	    public bool IsViewFilterActive
        { 
		    get { return isViewFilterActive; }
		    set { SetAndNotify(ref isViewFilterActive, value, "IsViewFilterActive"); }
	    }

	    public bool IsFilterEyeActive
        {
		    get { return isFilterEyeActive;	}
		    set { SetAndNotify(ref isFilterEyeActive, value, "IsFilterEyeActive"); }
	    }

        public bool IsAppendToPlaylistEnabled
        {
            get { return isAppendToPlaylistEnabled; }
            set { SetAndNotify(ref isAppendToPlaylistEnabled, value, "IsAppendToPlaylistEnabled"); }
        }

        /// <summary>
        /// Starts null until first set.
        /// </summary>
        public string AppendToPlaylistTooltip
        {
            get { return appendToPlaylistTooltip; }
            set { SetAndNotify(ref appendToPlaylistTooltip, value, "AppendToPlaylistTooltip"); }
        }
    }
}
