/*
 * Holds the bindable state behind a radio and recording list view: button states, enable and
 * visibility flags, counters, favorite-list selection, social radio links and navigation. The
 * constructor sets defaults, builds two cached label nodes and four static header nodes, and
 * creates the list data context and the navigation object. Most setters store a value and call
 * Notify with the property's name only when it changes. The Update methods derive flags and counts
 * from the current navigation type and the shared RunningItems dictionary, and most of them do
 * nothing until IsMainInit is true. Track and album updates find their target by StreamId in the
 * displayed list, then in the running items, then in the global display item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using SolneTor;
using AutoRip;

namespace IxroVex.AutoRipContext
{
  public class RTDataModel : BindableObject, IRadioDataModel
  {
  /// <summary>
  /// Two label nodes built by the constructor, recording first and wishhunting second; LoadView
  /// puts them at the top of a list and UpdateSpecialNodes sets their Count and IsVisible.
  /// </summary>
  protected List<RTListLabelItem> _cachedSpecialTopNodes;
  /// <summary>
  /// One static header node for each of recording, wishhunting, lru and favorite; GetHeaderNode
  /// hands out these shared instances, so a Count set by one caller is seen by every list that
  /// holds the node.
  /// </summary>
  protected Dictionary<eRadioViewNavigationType, RTListStaticItem> _headerNodes;
  /// <summary>
  /// Running items keyed by an int; callers fill it through RunningItems, and every reader here
  /// filters it by IsWishHunting and IsDownloading.
  /// </summary>
  protected Dictionary<int, RTListItem> _runnnigServers;
  protected string _serverCountryCode = string.Empty;
  /// <summary>
  /// Exposed through IsGemaRestrictedCountry, whose setter raises no change notification.
  /// </summary>
  protected bool _gemaRestrictedCountry = false;
  /// <summary>
  /// Read by UpdateSpecialNodes to keep the wishhunting label visible even when its count is zero;
  /// its setter raises no change notification.
  /// </summary>
  protected bool _isWishHuntingActive = false;

    private AutoRip.EnumRippingButtonState rippingButtonState;
    private bool isRippingButtonEnabled;
    private RadioViewServerResponse radioViewServerResponse;

    private string massRippingTitle;
    private string _partialStartStopBtnText;

    private AutoRip.EnumOpenRecordingTimerButtonState openRecordingTimerButtonState;

    private bool isOpenStationWebSiteEnabled;

    private bool isCreaterecordingJobMenuItemEnabled;

    private bool isAddFavoritesButtonEnabled;
    private bool isDeleteFavoritesButtonEnabled;
    private bool isAddFavoritesButtonVissible;
    private bool isSettingsFavoritesButtonVissible;
    private bool isAddFavNewListEnabled;
    private bool isRemoveFavListEnabled;
    private bool isRenameFavListEnabled;
    private bool isSetCurrentFavListEnabled;
    private Dictionary<string, IEnumerable<SynchronizedStation>> allFavStations;
    private string activeFavoriteListName = null;

    private bool isSocialRadiosVisible;
    private bool isSocialRadiosEnabled;
    private bool isSocialRadiosChecked;
    /// <summary>
    /// Stays null until SocialRadioLinks is set; the name and URL getters return an empty string
    /// while it is null.
    /// </summary>
    private List<ISocialRadioLink> socialRadioLinks = null;
    private AutoRip.EnumManualRipButtonState manualRipButtonState;

    private bool isManualRipMenuEnabled;

    private bool isManualRipButtonEnabled;

    private bool isContextMenuRecordContinuouslyEnabled;
    private bool isContextMenuRecordAndCutEnabled;

    private IFeaturesValidator featuresValidator;

        /// <summary>
        /// Created in the constructor with this model; LoadView feeds it, and the track, album and
        /// pin methods search or update its list.
        /// </summary>
        private RTListDataContext ripDataContext;
        private RadioViewNavigation _navigation;
        /// <summary>
        /// Set only through CurrentRadioNavigationType; UpdateStartMassRippingButtonState reads
        /// this value, while the other Update methods read the navigation object's current node, so
        /// the two have to be kept in step by callers.
        /// </summary>
        private eRadioViewNavigationType _currentRadioNavigationType;
        private bool isFacebookButtonEnabled;


        /// <summary>
        /// Sets the start-up defaults: mass and manual recording buttons in their start states,
        /// favorite and social controls disabled or hidden, and the add-favorites button visible.
        /// </summary>
        public RTDataModel( IFeaturesValidator fv, QueryBuilder q )
        {
            this.rippingButtonState = AutoRip.EnumRippingButtonState.StartMassRecording;
            this.isRippingButtonEnabled = true;

            this.openRecordingTimerButtonState = AutoRip.EnumOpenRecordingTimerButtonState.OpenRecordingTimer;

            this.isAddFavoritesButtonEnabled = this.isDeleteFavoritesButtonEnabled = false;
            this.isAddFavoritesButtonVissible = true;
            this.isSettingsFavoritesButtonVissible = false;
            this.isCreaterecordingJobMenuItemEnabled = false;
            this.isSocialRadiosVisible = this.isSocialRadiosEnabled = this.isSocialRadiosChecked = false;

            this.activeFavoriteListName = null;

            this.isManualRipButtonEnabled = this.isManualRipMenuEnabled = false;
            this.manualRipButtonState = AutoRip.EnumManualRipButtonState.StartManualRecording;
            this.featuresValidator = fv;
            this.allFavStations = new Dictionary<string,IEnumerable<SynchronizedStation>>();

            // Passes this model to the data context so the context can refer back to it.
            ripDataContext = new RTListDataContext(this);

            _runnnigServers = new Dictionary<int, RTListItem>();
            // While this is false, UpdateFavoriteSection, UpdateSpecialNodes and the mass-ripping
            // button updates return without changing anything.
            this.IsMainInit = false;

            RTListLabelItem spl = new RTListLabelItem();
            spl.NavType = eRadioViewNavigationType.recording;
            RTListLabelItem wil = new RTListLabelItem();
            wil.NavType = eRadioViewNavigationType.wishhunting;
            _cachedSpecialTopNodes = new List<RTListLabelItem>();
            _cachedSpecialTopNodes.Add(spl);
            // Order matters only for lookup clarity; LoadView picks each node by NavType, not by
            // position.
            _cachedSpecialTopNodes.Add(wil);

            _headerNodes = new Dictionary<eRadioViewNavigationType, RTListStaticItem>();
            _headerNodes.Add(eRadioViewNavigationType.recording, new RTListStaticItem(eRadioViewNavigationType.recording));
            _headerNodes.Add(eRadioViewNavigationType.wishhunting, new RTListStaticItem(eRadioViewNavigationType.wishhunting));
            _headerNodes.Add(eRadioViewNavigationType.lru, new RTListStaticItem(eRadioViewNavigationType.lru));
            _headerNodes.Add(eRadioViewNavigationType.favorite, new RTListStaticItem(eRadioViewNavigationType.favorite));

            // Navigation is built from the query builder given to the constructor and is the
            // source of CurrentRadioNavigation.
            _navigation = new RadioViewNavigation(q);
        }

        // the RadioViewNavigation get the ServerResponse, but near all relevant DataModel values here are based on the viewresponse
        public RadioViewServerResponse ViewServerResponse
        {
            get
            {
                return radioViewServerResponse;
            }

            // On a new response the mass ripping title is refreshed through MassRippingTitle, so
            // its notification fires; the response property itself raises no notification.
            set
            {
                if (value != radioViewServerResponse)
                {
                    radioViewServerResponse = value;

                    // Uses the mass recording title when the response reports it as set and not
                    // null, otherwise the response title; for example a response with Title "Top
                    // 40" and no mass title gives MassRippingTitle "Top 40".
                    if (radioViewServerResponse.IsMassRecordingTitleSetAndNotNull)
                        this.MassRippingTitle = radioViewServerResponse.MassRecordingTitle;
                    else
                        this.MassRippingTitle = radioViewServerResponse.Title;
                }
            }
        }

        public bool IsMainInit { get; set; }

        public RTListLabelItem FavoriteManagerItem { get; set; }

        public List<int> ServerListWithHistory { get; set; }

        public List<RTListLabelItem> CachedSpecialTopNodes
        {
            get { return _cachedSpecialTopNodes; }
            set { _cachedSpecialTopNodes = value; }
        }

        public bool IsGemaRestrictedCountry
        {
            get { return _gemaRestrictedCountry; }
            set
            {
                _gemaRestrictedCountry = value;
            }
        }
        public string UserCountryCode
        {
            get { return _serverCountryCode; }
            set
            {
                if (value != _serverCountryCode)
                {
                    _serverCountryCode = value;
                }
            }
        }

        public RTListLabelItem CurrentRadioNavigation
        {
            // Reads straight through to the navigation object and can be null, which
            // UpdateFavoriteSection checks for.
            get { return _navigation.CurrentNavigation; }
        }

        public eRadioViewNavigationType CurrentRadioNavigationType
        {
            get { return _currentRadioNavigationType; }
            set
            {
                if (value != _currentRadioNavigationType)
                {
                    _currentRadioNavigationType = value;
                    Notify("CurrentRadioNavigationType");
                }
            }
        }

        public RadioViewNavigation Navigation
        {
            get { return _navigation; }
        }

        public string PartialStartStopBtnText
        {
            get
            {
                return _partialStartStopBtnText;
            }
            set
            {
                if (value != _partialStartStopBtnText)
                {
                    _partialStartStopBtnText = value;
                    Notify("PartialStartStopBtnText");
                }
            }
        }

        public AutoRip.EnumRippingButtonState RippingButtonState
        {
            get
            {
                return rippingButtonState;
            }
            set
            {
                if (value != rippingButtonState)
                {
                    rippingButtonState = value;
                    Notify("RippingButtonState");
                }
            }
        }

        public bool IsRippingButtonEnabled
        {
            get
            {
                return isRippingButtonEnabled;
            }
            set
            {
                if (value != isRippingButtonEnabled)
                {
                    isRippingButtonEnabled = value;
                    Notify("IsRippingButtonEnabled");
                }
            }
        }

        public RTListServerItem RTGlobalItemDisplay
        {
          get
          {
            // Reads the global display singleton on every access and returns null when its current
            // item is not an RTListServerItem.
            if( GlobalItemDisplayDataModel.Instance.CurrentDisplayItem is RTListServerItem)
            {
              return GlobalItemDisplayDataModel.Instance.CurrentDisplayItem as RTListServerItem;
            }
            return null;
          }
        }

        public AutoRip.EnumOpenRecordingTimerButtonState OpenRecordingTimerButtonState
        {
          get { return openRecordingTimerButtonState; }
          // Assignment and change notification are left to SetAndNotify from the base type.
          set { SetAndNotify(ref openRecordingTimerButtonState, value, "OpenRecordingTimerButtonState"); }
        }

        public bool IsFacebookButtonEnabled
        {
            get
            {
                return isFacebookButtonEnabled;
            }
            set
            {
                SetAndNotify(ref isFacebookButtonEnabled, value, "IsFacebookButtonEnabled");
            }
        }

        #region Favorite Buttons

        public bool IsAddFavoritesButtonEnabled
        {
            get
            {
                return isAddFavoritesButtonEnabled;
            }
            set
            {
                if (value != isAddFavoritesButtonEnabled)
                {
                    isAddFavoritesButtonEnabled = value;
                    Notify("IsAddFavoritesButtonEnabled");
                }
            }
        }

        public bool IsDeleteFavoritesButtonEnabled
        {
            get
            {
                return isDeleteFavoritesButtonEnabled;
            }
            set
            {
                if (value != isDeleteFavoritesButtonEnabled)
                {
                    isDeleteFavoritesButtonEnabled = value;
                    Notify("IsDeleteFavoritesButtonEnabled");
                }
            }
        }

        public bool IsAddFavoritesButtonVissible
        {
            get
            {
                return isAddFavoritesButtonVissible;
            }
            set
            {
                if (value != isAddFavoritesButtonVissible)
                {
                    isAddFavoritesButtonVissible = value;
                    Notify("IsAddFavoritesButtonVissible");
                }
            }
        }

        public bool IsSettingsFavoritesButtonVissible
        {
            get
            {
                return isSettingsFavoritesButtonVissible;
            }
            set
            {
                if (value != isSettingsFavoritesButtonVissible)
                {
                    isSettingsFavoritesButtonVissible = value;
                    Notify("IsSettingsFavoritesButtonVissible");
                }
            }
        }

        public bool IsAddFavNewListEnabled
        {
            get
            {
                return isAddFavNewListEnabled;
            }
            set
            {
                if (value != isAddFavNewListEnabled)
                {
                    isAddFavNewListEnabled = value;
                    Notify("IsAddFavNewListEnabled");
                }
            }
        }

        public bool IsRemoveFavListEnabled
        {
            get
            {
                return isRemoveFavListEnabled;
            }
            set
            {
                if (value != isRemoveFavListEnabled)
                {
                    isRemoveFavListEnabled = value;
                    Notify("IsRemoveFavListEnabled");
                }
            }
        }

        public bool IsRenameFavListEnabled
        {
            get
            {
                return isRenameFavListEnabled;
            }
            set
            {
                if (value != isRenameFavListEnabled)
                {
                    isRenameFavListEnabled = value;
                    Notify("IsRenameFavListEnabled");
                }
            }
        }

        public bool IsSetCurrentFavListEnabled
        {
            get
            {
                return isSetCurrentFavListEnabled;
            }
            set
            {
                if (value != isSetCurrentFavListEnabled)
                {
                    isSetCurrentFavListEnabled = value;
                    Notify("IsSetCurrentFavListEnabled");
                }
            }
        }

        public bool IsOpenStationWebSiteEnabled
        {
            get
            {
                return isOpenStationWebSiteEnabled;
            }
            set
            {
                if( value != isOpenStationWebSiteEnabled)
                {
                    isOpenStationWebSiteEnabled = value;
                    Notify("IsOpenStationWebSiteEnabled");
                }
            }
        }

        public bool IsCreaterecordingJobMenuItemEnabled
        {
            get
            {
                return isCreaterecordingJobMenuItemEnabled;
            }
            set
            {
                if (value != isCreaterecordingJobMenuItemEnabled)
                {
                    isCreaterecordingJobMenuItemEnabled = value;
                    Notify("IsCreaterecordingJobMenuItemEnabled");
                }
            }
        }

        #endregion

        #region Social Radios

        public bool IsSocialRadiosVisible
        {
            get { return isSocialRadiosVisible; }
            set
            {
                if( value != this.isSocialRadiosVisible )
                {
                    this.isSocialRadiosVisible = value;
                    Notify("IsSocialRadiosVisible");
                }
            }
        }

        public bool IsSocialRadiosEnabled
        {
            get { return isSocialRadiosEnabled; }
            set
            {
                if( value != this.isSocialRadiosEnabled )
                {
                    this.isSocialRadiosEnabled = value;
                    Notify("IsSocialRadiosEnabled");
                }
            }
        }

        public bool IsSocialRadiosChecked
        {
            get { return isSocialRadiosChecked; }
            set
            {
                if( value != this.isSocialRadiosChecked )
                {
                    this.isSocialRadiosChecked = value;
                    Notify("IsSocialRadiosChecked");
                }
            }
        }

        public List<ISocialRadioLink> SocialRadioLinks
        {
            get { return socialRadioLinks; }
            // Always notifies, even for the same list, and also notifies the six derived name and
            // URL properties because they are computed from this list.
            set
            {
              socialRadioLinks = value;
              Notify("SocialRadioLinks");
              Notify("SocialRadioName1");
              Notify("SocialRadioName2");
              Notify("SocialRadioName3");
              Notify("SocialRadioUrl1");
              Notify("SocialRadioUrl2");
              Notify("SocialRadioUrl3");
            }
        }

        public string SocialRadioName1
        {
          get 
          {
            // Slot 1 needs at least one link; with no list or too few links the getter returns an
            // empty string, so a list of two links gives an empty third name and URL.
            if (socialRadioLinks != null && socialRadioLinks.Count > 0)
            {
              return socialRadioLinks[0].Name;
            }
            return "";
          }
        }

        public string SocialRadioName2
        {
          get
          {
            if (socialRadioLinks != null && socialRadioLinks.Count > 1)
            {
              return socialRadioLinks[1].Name;
            }
            return "";
          }
        }

        public string SocialRadioName3
        {
          get
          {
            if (socialRadioLinks != null && socialRadioLinks.Count > 2)
            {
              return socialRadioLinks[2].Name;
            }
            return "";
          }
        }

        public string SocialRadioUrl1
        {
          get
          {
            if (socialRadioLinks != null && socialRadioLinks.Count > 0)
            {
              return socialRadioLinks[0].Url;
            }
            return "";
          }
        }

        public string SocialRadioUrl2
        {
          get
          {
            if (socialRadioLinks != null && socialRadioLinks.Count > 1)
            {
              return socialRadioLinks[1].Url;
            }
            return "";
          }
        }

        public string SocialRadioUrl3
        {
          get
          {
            if (socialRadioLinks != null && socialRadioLinks.Count > 2)
            {
              return socialRadioLinks[2].Url;
            }
            return "";
          }
        }

        #endregion

        #region --------------- MSR -----------------

        public bool IsContextMenuRecordAndCutEnabled
        {
            get
            {
                return isContextMenuRecordAndCutEnabled;
            }
            set
            {
                if (value != isContextMenuRecordAndCutEnabled)
                {
                    isContextMenuRecordAndCutEnabled = value;
                    Notify("IsContextMenuRecordAndCutEnabled");
                }
            }
        }

        public bool IsContextMenuRecordContinuouslyEnabled
        {
            get
            {
                return isContextMenuRecordContinuouslyEnabled;
            }
            set
            {
                if (value != isContextMenuRecordContinuouslyEnabled)
                {
                  isContextMenuRecordContinuouslyEnabled = value;
                  Notify("IsContextMenuRecordContinuouslyEnabled");
                }
            }
        }

        public bool IsManualRipButtonEnabled
        {
            get
            {
                return isManualRipButtonEnabled;
            }
            set
            {
                if (value != isManualRipButtonEnabled)
                {
                    isManualRipButtonEnabled = value;
                    Notify("IsManualRipButtonEnabled");
                }
            }
        }

        public AutoRip.EnumManualRipButtonState ManualRipButtonState
        {
            get
            {
                return manualRipButtonState;
            }
            set
            {
                if (value != manualRipButtonState)
                {
                  manualRipButtonState = value;
                  Notify("ManualRipButtonState");
                }
            }
        }

        public bool IsManualRipMenuEnabled
        {
            get
            {
                return isManualRipMenuEnabled;
            }
            set
            {
              if (value != isManualRipMenuEnabled)
              {
                  isManualRipMenuEnabled = value;
                  Notify("IsManualRipMenuEnabled");
              }
            }
        }

        #endregion

        /// <summary>
        /// Returns the dictionary itself, not a copy, so callers add and remove running items
        /// directly in the state this model reads.
        /// </summary>
        public Dictionary<int, RTListItem> RunningItems
        {
            get { return _runnnigServers; }
        }

        private int stationsCounter;
        public int StationsCounter
        {
          get { return stationsCounter; }

          set
          {
            if (value != stationsCounter)
            {
              stationsCounter = value;
              Notify("StationsCounter");
            }
          }
        }

        private int automaticStationsCounter;

        public int AutomaticStationsCounter
        {
            get { return automaticStationsCounter; }

            set
            {
                if (value != automaticStationsCounter)
                {
                  automaticStationsCounter = value;
                  Notify("AutomaticStationsCounter");
                }
            }
        }

        #region Favorite

        /// <summary>
        /// UpdateFavoriteSection reads its key count when the current navigation is favorite, so it
        /// has to be assigned before that call.
        /// </summary>
        public Dictionary<string, IEnumerable<SynchronizedStation>> AllFavoriteStations { get; set; }

        /// <summary>
        /// The current Favlist that is displayed.
        /// </summary>
        public string ActiveFavoriteListName
        {
            get { return activeFavoriteListName; }
            set
            {
                if (activeFavoriteListName != value)
                {
                    activeFavoriteListName = value;
                    Notify("ActiveFavoriteListName");
                }
            }
        }

        #endregion

        public RTListDataContext RipDataContext
        {
            get { return this.ripDataContext; }
        }

        public bool IsWishHuntingActive
        {
            get { return _isWishHuntingActive; }
            set
            {
                if (value != _isWishHuntingActive)
                {
                    _isWishHuntingActive = value;
                }
            }
        }

        public string MassRippingTitle
        {
            get { return massRippingTitle; }
            set
            {
                if (value != massRippingTitle)
                {
                    massRippingTitle = value;
                    Notify("MassRippingTitle");
                }
            }
        }
        /// <summary>
        /// Compared with the navigation node's name in RenameFavList and with
        /// ActiveFavoriteListName in UpdateFavoriteSection.
        /// </summary>
        public string CurrentFavoriteList { get; set; }

        /// <summary>
        /// Renames only when the current navigation is a favorite list whose name matches
        /// CurrentFavoriteList ignoring case and the history is not empty; otherwise nothing
        /// changes.
        /// </summary>
        public void RenameFavList(string newName )
        {
          if( this.CurrentRadioNavigation.NavType == eRadioViewNavigationType.favorite &&
            String.Compare(this.CurrentRadioNavigation.Name, this.CurrentFavoriteList, true ) == 0 &&
            this.Navigation.HistoryNavigationList.Count > 0 )
          {
            // The newest history entry is taken as the node for the favorite list being renamed.
            var item = this.Navigation.HistoryNavigationList[this.Navigation.HistoryNavigationList.Count - 1];
            if( item != null )
            {
              // Clears the saved text and full context so nothing derived from the old name stays
              // on the entry.
              item.SavedText = null;
              item.Name = newName;
              item.Target = newName;
              item.FullContext = null;
              // Keeps CurrentFavoriteList equal to the new name so a later rename still passes the
              // name check.
              this.CurrentFavoriteList = newName;
            }
          }
        }

        /// <summary>
        /// This is very important because this decides, whether the favorite stations button should be enabeded or not!
        /// Remember, that the UpdateFavoriteSection() method can be called very often...
        /// </summary>
        public void UpdateFavoriteSection() 
        {
            // wird schonmal aufgerufen, bevor aus der anderen Thread
            // die favliste gelesen wurde.
            if (!IsMainInit)
                return;
            // With no current navigation the type stays normal, which leaves add-favorites visible
            // and every favorite-list action disabled.
            var current = eRadioViewNavigationType.normal;
            if (this.CurrentRadioNavigation != null)
                current = this.CurrentRadioNavigation.NavType;

            this.IsSettingsFavoritesButtonVissible =
              current == eRadioViewNavigationType.favoritelist_manager ||
              current == eRadioViewNavigationType.favorite;

            // The add and settings buttons are never visible together.
            this.IsAddFavoritesButtonVissible = !this.IsSettingsFavoritesButtonVissible;

            this.IsAddFavNewListEnabled = current == eRadioViewNavigationType.favoritelist_manager ||
                    current == eRadioViewNavigationType.favorite;
            // Removing is allowed only when more than one favorite list exists; keys {"A","B"}
            // enable it, a single key "A" does not, so the last list cannot be removed.
            this.IsRemoveFavListEnabled = current == eRadioViewNavigationType.favorite && this.AllFavoriteStations.Keys.Count > 1;
              this.IsRenameFavListEnabled = current == eRadioViewNavigationType.favorite;
              // Reset on every call, then re-enabled only by the check below.
              this.IsSetCurrentFavListEnabled = false;
              // String.Compare here is case sensitive, and two nulls compare equal; with
              // ActiveFavoriteListName "Rock" and CurrentFavoriteList "Jazz" in favorite
              // navigation the button is enabled.
              if( String.Compare(this.ActiveFavoriteListName, this.CurrentFavoriteList ) != 0 )
              {
                if( current == eRadioViewNavigationType.favorite )
                  this.IsSetCurrentFavListEnabled = true; // other favlist is seleced
              }
        }

        /// <summary>
        /// Changes the caller's list in place: a missing recording label goes to index 0, then a
        /// missing wishhunting label goes to index 1, so [A, B] becomes [recording, wishhunting, A,
        /// B]; a null list goes to LoadList unchanged.
        /// </summary>
        public void LoadView(List<RTListItem> lst)
        {
            // insert special nodes into the lst before send it to the div
            if (this.CachedSpecialTopNodes != null && this.CachedSpecialTopNodes.Count > 0 && lst != null)
            {
                // The check looks at label items anywhere in the list, so a recording label
                // already present further down is not added again.
                if (lst.OfType<RTListLabelItem>().FirstOrDefault<RTListLabelItem>(s => s.NavType == eRadioViewNavigationType.recording) == null)
                    lst.Insert(0, this.CachedSpecialTopNodes.FirstOrDefault<RTListLabelItem>(c => c.NavType == eRadioViewNavigationType.recording));

                if (lst.OfType<RTListLabelItem>().FirstOrDefault<RTListLabelItem>(s => s.NavType == eRadioViewNavigationType.wishhunting) == null)
                    lst.Insert(1, this.CachedSpecialTopNodes.FirstOrDefault<RTListLabelItem>(c => c.NavType == eRadioViewNavigationType.wishhunting));
            }
            this.RipDataContext.LoadList(lst);
        }

        /// <summary>
        /// Builds a new list of running items that are downloading and not wish hunting, sets the
        /// shared recording header's Count to that number and puts the header first; three running
        /// items with two qualifying give [header with Count 2, item, item].
        /// </summary>
        public List<RTListItem> GetRecordingServersWithStaticHeader()
        {
          List<RTListItem> _runningLst = (from itm 
                                         in RunningItems.Values
                                         where itm.IsWishHunting == false && itm.IsDownloading == true
                                         select itm).ToList<RTListItem>();
          RTListStaticItem staticheader = this.GetHeaderNode( eRadioViewNavigationType.recording );

          if (staticheader != null)
          {
            staticheader.Count = _runningLst.Count;
            _runningLst.Insert(0, staticheader);
          }
          return _runningLst;
        }
        /// <summary>
        /// Same as the recording variant but keeps only downloading wish-hunting items and uses the
        /// wishhunting header.
        /// </summary>
        public List<RTListItem> GetWishHuntingServersWithStaticHeader()
        {
          List<RTListItem> _runningLst = (from itm
                                         in RunningItems.Values
                                         where itm.IsWishHunting == true && itm.IsDownloading == true
                                         select itm).ToList<RTListItem>();
          RTListStaticItem staticheader = this.GetHeaderNode( eRadioViewNavigationType.wishhunting );

          if (staticheader != null)
          {
            staticheader.Count = _runningLst.Count;
            _runningLst.Insert(0, staticheader);
          }
          return _runningLst;
        }

        /// <summary>
        /// This updates the trackname in all possible RTListServerItems.
        /// The trackname metadata is the general one, that we get when tuning-in a new server.
        /// </summary>
        /// <param name="streamID"></param>
        /// <param name="art"></param>
        /// <param name="trck"></param>
        /// <param name="flg"></param>
        public void UpdateTrackName(int streamID, string art, string trck, eTracknameFlag flg)
        {
            // now the updates
            RTListServerItem item = this.RipDataContext.TheList.OfType<RTListServerItem>()
                .Concat<RTListServerItem>(this._runnnigServers.Values.OfType<RTListServerItem>())
                .FirstOrDefault<RTListServerItem>(itm => itm.StreamId == streamID);
            
            if (item == null && this.RTGlobalItemDisplay != null && this.RTGlobalItemDisplay.StreamId == streamID)
                item = this.RTGlobalItemDisplay;

            if (item != null)
                item.UpdateArtistTitleAndTrackNameFlag(art, trck, flg);
        }

        /// <summary>
        /// This updates the album in all possible RTListServerItems.
        /// </summary>
        /// <param name="streamID"></param>
        /// <param name="coverPath"></param>
        public void UpdateAlbumOnRunnigState(int streamID, string coverPath)
        {
            // Same search order as UpdateTrackName: displayed list, then running items, first
            // StreamId match only.
            RTListServerItem item = this.RipDataContext.TheList.OfType<RTListServerItem>().Concat<RTListServerItem>(this._runnnigServers.Values.OfType<RTListServerItem>()).FirstOrDefault<RTListServerItem>(itm => itm.StreamId == streamID);

            // not in the ui list, maybe it belongs to the currentdisplayitem.
            // the currentdisplay item is an server element in recording, that was already deleted from list
            if (item == null && this.RTGlobalItemDisplay != null && this.RTGlobalItemDisplay.StreamId == streamID)
                item = this.RTGlobalItemDisplay;

            if (item != null)
                item.UpdateAlbumCoverRunningState(coverPath);
        }

#region Helper Methods -----------------------------

        // do not use in sort algorithm
        public RTListStaticItem GetHeaderNode(eRadioViewNavigationType type)
        {
            RTListStaticItem item = null;
            if (this._headerNodes.TryGetValue(type, out item))
                return item;
            return null;
        }

        /// <summary>
        /// Recomputes counts and visibility of both cached labels from RunningItems and the current
        /// navigation node, which has to be set once IsMainInit is true.
        /// </summary>
        public void UpdateSpecialNodes()
        {
            if (!IsMainInit)
                return;
            var np = this.CurrentRadioNavigation;

            var rc = this._cachedSpecialTopNodes.OfType<RTListLabelItem>().FirstOrDefault<RTListLabelItem>(itm => itm.NavType == eRadioViewNavigationType.recording);
            if (rc != null)
            {
                rc.Count = RunningItems.Values.Count(item =>
                    item.IsWishHunting == false &&
                    item.IsDownloading == true);

                // The recording label shows only when something is recording and the user is not
                // already in the recording view; a count of 0 hides it.
                rc.IsVisible = rc.Count > 0 && np.NavType != eRadioViewNavigationType.recording;
            }

            rc = this._cachedSpecialTopNodes.OfType<RTListLabelItem>().FirstOrDefault<RTListLabelItem>(itm => itm.NavType == eRadioViewNavigationType.wishhunting);
            if (rc != null)
            {
                rc.Count = RunningItems.Values.Count(item =>
                    item.IsWishHunting == true &&
                    item.IsDownloading == true);

                // The wishhunting label is hidden while its own view is open; elsewhere it shows
                // when wish hunting is active even with a count of 0, or when at least one
                // wish-hunting item is downloading.
                if (np.NavType == eRadioViewNavigationType.wishhunting)
                    rc.IsVisible = false;
                else
                {
                    if (!IsWishHuntingActive)
                      rc.IsVisible = rc.Count > 0 ? true : false;
                    else
                      rc.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Enables the mass ripping button when it is in the remove state, the response carries a
        /// mass recording title, or the navigation type is lru or favoritelist_manager, and
        /// disables it otherwise; ViewServerResponse has to be set when the button is not in the
        /// remove state.
        /// </summary>
        public void UpdateStartMassRippingButtonState()
        {
            if (!IsMainInit)
                return;

            // For example, in the start state on a normal view with no mass recording title, all
            // four tests fail and the button is disabled.
            if (this.RippingButtonState == AutoRip.EnumRippingButtonState.RemoveMassRecording ||
                this.ViewServerResponse.MassRecordingTitle != null ||
                this.CurrentRadioNavigationType == eRadioViewNavigationType.lru ||
                this.CurrentRadioNavigationType == eRadioViewNavigationType.favoritelist_manager)
            {
                this.IsRippingButtonEnabled = true;
            }
            else
            {
                this.IsRippingButtonEnabled = false;
            }
        }

        /// <summary>
        /// Resets the button to its start state first, so the recomputed enable flag is based on
        /// the start state rather than the remove state.
        /// </summary>
        public void UpdateUIHelperOnStopAutomatic()
        {
            if (!IsMainInit)
                return;

            this.RippingButtonState = AutoRip.EnumRippingButtonState.StartMassRecording;
            this.UpdateStartMassRippingButtonState();
        }

        /// <summary>
        /// Runs without the IsMainInit check and acts only on pinnable navigation nodes; IsPinned
        /// becomes true when the data context finds a pinned item for the node, and the pin button
        /// is then refreshed.
        /// </summary>
        public void UpdatePinnedButton()
        {
            if (CurrentRadioNavigation.IsPinnable)
            {
                CurrentRadioNavigation.IsPinned = (this.RipDataContext.FindPinnedItem(CurrentRadioNavigation) != null);
                RipDataContext.UpdatePinButton(CurrentRadioNavigation);
            }
        }
#endregion
    }
}
