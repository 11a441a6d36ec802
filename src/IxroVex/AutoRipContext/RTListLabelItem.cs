/*
 * Represents one selectable label in a navigation list. It is built from a country, genre, artist
 * or label record, and it tracks the navigation path that reaches it. Each constructor fixes the
 * navigation type and target. FullContext then joins the inherited Context with the Target into a
 * path that IsPinnable and IsNavigationEqual compare. BuildFullListToMe records the chain of
 * ancestor items, which ToSyncPinnedCategory flattens into indexed breadcrumbs and
 * FromSyncPinnedCategory rebuilds. Setters raise change notifications, and the Logo getter starts
 * a single image load on first read.
 */
using System;
using System.Text;
using jData;

using System.Windows.Media.Imaging;
using System.Web;
using System.Collections.Generic;
using IxroVex.Utils;
using ManagedInterfaces;
using System.IO;
using IxroVex.TormeraSync;
using System.Linq;

namespace IxroVex.AutoRipContext
{
    /**
     * This class represents an entry in a label list.
     * 
     * Label lists are the lists containing genres, artists,
     * channels, countries, etc.
     * 
     */
    public class RTListLabelItem : RTListItem
    {
          
        ///////////////////////////////////////////////////////////////////////

        // member variables
        protected int logoWidth;
        protected int logoHeight;
        protected bool active;
        protected int count;
        protected string displayName;
        protected string name;
        protected string target;
        protected string logoName;
        protected System.Windows.Media.ImageSource logo;
        protected eRadioViewNavigationType navType;
        /// <summary>
        /// Null until FullContext first computes it; assigning null makes the next read rebuild it
        /// from Target and Context.
        /// </summary>
        protected string _fullContext; // context might not be enough, need special information how to create a new view for this target

        /// <summary>
        /// Set on the first Logo read that starts a load, so a load is attempted at most once per
        /// item, whatever its outcome.
        /// </summary>
        private bool isLogoLoadingStarted = false;
        protected bool _hasRightArrow = true;

        /// <summary>
        /// Format string with one placeholder that Logo fills with the URL-encoded logo name; the
        /// genre and country constructors switch it to the genre logo URL.
        /// </summary>
        protected string urlDownloadLogo = QueryBuilder.MAIN_LOGO_URL;
        protected bool isVisible = true;

        /// <summary>
        /// Ancestors of this item, nearest parent first, or null until BuildFullListToMe runs; for
        /// a chain A, B, C the item C holds [B, A].
        /// </summary>
        protected List<RTListLabelItem> _fullListToMe;
        public static string LogoFolder { get; set; }

        ///////////////////////////////////////////////////////////////////////

        /**
         * default constructor
         * 
         */
        public RTListLabelItem()
            : base()
        {

        }

        /**
         * special constructor
         * 
         */
        public RTListLabelItem(string name_, string target_, int count_)
            : this()
        {
            // Items made this way get the favorite type, so IsPinnable returns true for them.
            count = count_;
            active = false;
            navType = eRadioViewNavigationType.favorite;
            target = target_;
            name = name_;
        }

        /// <summary>
        /// Country records supply genre fields for the secondary name and logo. Logo skips country
        /// items, so these logo fields are not loaded there, and breadcrumbs carry CountryCode
        /// instead.
        /// </summary>
        public RTListLabelItem(Country dataCountry):this()
        {
            name = dataCountry.Name;
            count = dataCountry.Count;
            target = dataCountry.Target;
            navType = eRadioViewNavigationType.country;
            Name2 = dataCountry.GenreName;

            // Codes are stored lowercased; a null or empty code leaves CountryCode unset.
            if (!String.IsNullOrEmpty(dataCountry.CountryCode))
            {
                CountryCode = dataCountry.CountryCode.ToLower(); 
            }

            
            
            Name2 = dataCountry.GenreName;
            logoName = dataCountry.GenreLogo;
            logoHeight = dataCountry.GenreHeight;
            logoWidth = dataCountry.GenreWidth;
            urlDownloadLogo = QueryBuilder.GENRE_LOGO_URL;
        }

        public RTListLabelItem(Genre dataGenre) : this()
        {
            name = dataGenre.Name;
            count = dataGenre.Count;
            target = dataGenre.Target;
            navType = eRadioViewNavigationType.genre;
            

            if(!String.IsNullOrEmpty(dataGenre.CountryCode))
            {
                CountryCode = dataGenre.CountryCode.ToLower(); 
            }

            // Genre items show the country name as secondary text, the reverse of the country
            // constructor.
            Name2 = dataGenre.CountryName;
            logoName = dataGenre.Logo;
            logoWidth = dataGenre.W;
            logoHeight = dataGenre.H;

            urlDownloadLogo = QueryBuilder.GENRE_LOGO_URL;
        }

        public RTListLabelItem(Artist dataArtist) : this()
        {
            name = dataArtist.Name;
            target = dataArtist.Target;
            count = dataArtist.Count;
            navType = eRadioViewNavigationType.artist;
        }

        public RTListLabelItem(Label dataLabel) : this()
        {
            displayName = dataLabel.Text;
            name = dataLabel.Text;
            target = dataLabel.Target;
            logoName = dataLabel.Logo;

            // Maps the known special list targets to their navigation types; any other target
            // leaves navType as the default constructor left it.
            if(target == "favorites")
            {
                navType = eRadioViewNavigationType.favoritelist_manager;
            }
            else if(target == "recording")
            {
                navType = eRadioViewNavigationType.recording;
            }
            else if(target == "wishhunting")
            {
                navType = eRadioViewNavigationType.wishhunting;
            }
            else if(target == "wishlist")
            {
                navType = eRadioViewNavigationType.wishlist;
            }
            else if (target == "LRU")
            {
                navType = eRadioViewNavigationType.lru;
            }
            else if (target == "local")
            {
                navType = eRadioViewNavigationType.local;
            }
            IsPinned = false;
        }

        public string SavedText { get; set; }

        public bool HasRightArrow
        {
            get{
                return _hasRightArrow;
            }
            set
            {
                _hasRightArrow = value;
            }
        }

        /// <summary>
        /// Manager-style lists and the main view are never pinnable, while search, favorite,
        /// artist, genre and country items always are. For any other type, FullContext is split on
        /// the separator with empty entries dropped. Zero or several segments mean pinnable and
        /// exactly one means not, so a context plus a target (two segments) is accepted.
        /// </summary>
        public bool IsPinnable
        {
            get
            {
                if ( navType == eRadioViewNavigationType.favoritelist_manager ||
                    navType == eRadioViewNavigationType.recording ||
                    navType == eRadioViewNavigationType.wishhunting ||
                    navType == eRadioViewNavigationType.wishlist ||
                    navType == eRadioViewNavigationType.lru ||
                    navType == eRadioViewNavigationType.local ||
                    navType == eRadioViewNavigationType.main
                    )
                {
                    return false;
                }
                else if ( navType == eRadioViewNavigationType.search  ||
                          navType == eRadioViewNavigationType.favorite ||
                    navType == eRadioViewNavigationType.artist ||
                    navType == eRadioViewNavigationType.genre ||
                    navType == eRadioViewNavigationType.country
                          )
                {
                    return true;
                }

                string[] fullContextSplit = FullContext.Split(new string[] { QueryBuilder.CONTEXT_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                int items = fullContextSplit.Length;

                if (items == 0 || items > 1)
                {
                    //Stations looked through genre, country or artist
                    return true;
                }
                return false;
            }
        }

        public string CountryCode { get; set; }

        /**
         * Whether this label is the current selection.
         * 
         */
        public bool IsActive
        {
            get
            {
                return this.active;
            }
            set
            {         
                if (active != value)
                {
                    this.active = value;
                    this.Notify("IsActive");
                }       
            }
        }

        public override bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {         
                if (value != isVisible)
                {
                    this.isVisible = value;
                    this.Notify("IsVisible");
                }       
            }
        }

        /**
         * Text bound to this label.
         */
        public virtual string DisplayName
        {
            // The DisplayName notification is raised on every assignment, including one that
            // leaves the value unchanged.
            set
            {
                if (this.displayName != value)
                {
                    this.displayName = value;
                }

                this.Notify("DisplayName");
            }
            get
            {
                return this.displayName;
            }

            
        }


        public String Name2 { get; set; }

        public override string Name
        {
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.Notify("Name");
                }
            }
            get
            {
                return this.name;
            }
        }
        


        public int Count
        {
            set
            {

                // A changed count also raises Name, so anything bound to Name is refreshed along
                // with Count.
                if (this.count != value)
                {
                    this.count = value;
                    this.Notify("Count");        
                    this.Notify("Name");        
                }
            }
            get
            {
                return this.count;
            }
        }

        public override string Target
        {
            get
            {
                return this.target;
            }
            set
            {
                // Assigning Target neither notifies nor clears a cached FullContext, so a context
                // already computed keeps the old target.
                target = value;
            }
        }

        public eRadioViewNavigationType NavType
        {
            get
            {
                return navType;
            }
            set
            {
                if (value != navType)
                {
                    navType = value;
                    this.Notify("NavType");
                }
            }

        }

        public string LogoFileName
        {
            private set
            {
                if (this.logoName != value)
                {
                    this.logoName = value;
                }
            }

            get
            {
                return this.logoName;
            }
        }


        public System.Windows.Media.ImageSource Logo
        {
            get
            {
                //check if !isLoadingStarted
                if (!isLogoLoadingStarted && !String.IsNullOrEmpty(logoName) && this.navType != eRadioViewNavigationType.country)
                {
                    // The flag is set before the load call, so every later read returns the stored
                    // logo without retrying. Country items and items without a logo name never
                    // load.
                    isLogoLoadingStarted = true;
                    string fileName = String.Empty;

                    // If the cache folder and logo name cannot be combined, fileName stays empty
                    // and TryLoad is still called with the download URL.
                    try
                    {
                        fileName = Path.Combine(CachedImage.CacheFolder, logoName);
                    }
                    catch (Exception)
                    {
                    }

                    // The returned image is stored now; when the callback runs, LogoLoaded assigns
                    // through the setter so bindings get a Logo notification.
                    logo = CachedImageLoader.TryLoad(fileName, String.Format(urlDownloadLogo, HttpUtility.UrlEncode(logoName)), LogoLoaded);
                }

                return logo;
            }

            set
            {
                if (value != this.logo)
                {
                    this.logo = value;
                    this.Notify("Logo");
                }
            }

        }

        public String FullContext
        {
            get
            {
                // Computed once and cached. A Target starting with the separator is already a full
                // path and is used as is, and an empty target falls back to Context. Otherwise,
                // Context "X" and Target "Y" give "X", the separator, then "Y", with no extra
                // separator when Context already ends with one.
                if (_fullContext == null)
                {
                    if (!String.IsNullOrEmpty(Target) && Target.StartsWith(QueryBuilder.CONTEXT_SEPARATOR))
                    {
                        _fullContext = Target;
                    }
                    else if (String.IsNullOrEmpty(target))
                    {
                        _fullContext = Context;
                    }
                    else
                    {
                        //Build new context = context(previous) + target(new)
                        StringBuilder builder = new StringBuilder(Context);
                        if(!String.IsNullOrEmpty(Context) && !Context.EndsWith(QueryBuilder.CONTEXT_SEPARATOR))
                        {
                            builder.Append(QueryBuilder.CONTEXT_SEPARATOR);
                        }
                        _fullContext = builder.Append(Target).ToString();
                    }
                }
                return _fullContext;
            }
            set
            {
                _fullContext = value;
            }
        }

        /**
        * @brief Callback for logo download
        * 
        * 
        */
        private void LogoLoaded(System.Windows.Media.Imaging.BitmapImage bitmapImage)
        {
            Logo = bitmapImage;
        }

        public bool IsPinned { get; set; }

        /// <summary>
        /// Items match when their types and full context paths are equal, regardless of names,
        /// counts or logos; the argument must not be null.
        /// </summary>
        public bool IsNavigationEqual(RTListLabelItem lbl)
        {
            if( this.NavType == lbl.navType &&
                this.FullContext == lbl.FullContext)
            {
                return true;
            }
            return false;
        }

        public List<RTListLabelItem> FullListToMe
        {
            get { return _fullListToMe; }
        }

        /// <summary>
        /// Starts a fresh list with the parent, then appends the parent's own ancestors, so the
        /// list runs nearest first: for parent B whose list is [A], this gives [B, A].
        /// </summary>
        public void BuildFullListToMe(RTListLabelItem parent)
        {
            _fullListToMe = new List<RTListLabelItem>();
            _fullListToMe.Add(parent);

            //this can arrive through RemoveMe - if the first item is deleted
            if (parent.FullListToMe != null && parent != this)
                _fullListToMe.AddRange(parent.FullListToMe);
        }

        /// <summary>
        /// Text prefers SavedText, so an item restored from sync keeps its saved text, then Name,
        /// then an empty string. Logo carries the country code for country items and the logo file
        /// name otherwise, and FromSyncBreadcrumbItem reads it back the same way.
        /// </summary>
        protected IxroVex.TormeraSync.BreadcrumbItem ToSyncBreadcrumbItem()
        {
            var syncBreadcrumb = new BreadcrumbItem();
            syncBreadcrumb.TypeNumber = (int)NavType;
            syncBreadcrumb.context = FullContext;

            if (SavedText != null)
            {
                syncBreadcrumb.text = SavedText;
            }
            else
            {
                if (Name != null)
                {
                    syncBreadcrumb.text = Name;
                }
                else
                {
                    syncBreadcrumb.text = "";
                }
                
            }

            if (NavType == eRadioViewNavigationType.country)
            {
                syncBreadcrumb.Logo = CountryCode;
            }else
            {
                syncBreadcrumb.Logo = LogoFileName;
            }

            return syncBreadcrumb;
        }

        public IxroVex.TormeraSync.PinnedCategory ToSyncPinnedCategory()
        {
            var category = new PinnedCategory();

            var localList = new List<RTListLabelItem>();

            if (this.FullListToMe != null)
                localList.AddRange(this.FullListToMe);

            
            // FullListToMe runs nearest first, so reversing a copy puts the root first without
            // touching the item's own list.
            localList.Reverse();

            BreadcrumbItem syncItem = null;
            int index = 0;

            foreach (var item in localList)
            {
                syncItem = item.ToSyncBreadcrumbItem();
                syncItem.index = index;
                category.content.Add(syncItem);
                index++;
            }
            syncItem = ToSyncBreadcrumbItem();
            // The loop already moved index one past the last ancestor, so this step leaves a gap:
            // with ancestors at 0 and 1 this item gets 3, and with none it gets 1.
            // FromSyncPinnedCategory sorts by index, so only the order matters.
            index++;

            syncItem.index = index;
            category.content.Add(syncItem);

            return category;
        }

        /// <summary>
        /// Rebuilds the chain from breadcrumbs sorted by index and returns the deepest item, or
        /// null for an empty category; each item's ancestor list comes from the previous item.
        /// </summary>
        public static RTListLabelItem FromSyncPinnedCategory(PinnedCategory pinnedCategory)
        {
            var orderedBreadCrumb = pinnedCategory.content.OrderBy(breadcrumb => breadcrumb.index).ToList();

            RTListLabelItem parent = null;
            RTListLabelItem item = null;

            foreach (IxroVex.TormeraSync.BreadcrumbItem breadcrumb in orderedBreadCrumb)
            {
                item = FromSyncBreadcrumbItem(breadcrumb);

                if (parent != null)
                {
                    item.BuildFullListToMe(parent);
                }
                
                parent = item;
            }
            return item;
        }

        /// <summary>
        /// Reverses ToSyncBreadcrumbItem: the stored full context goes into Context, and with
        /// Target empty FullContext reads it back unchanged.
        /// </summary>
        public static RTListLabelItem FromSyncBreadcrumbItem(BreadcrumbItem breadcrumbItem)
        {
            var breadcrumb = new RTListLabelItem();
            breadcrumb.NavType = (eRadioViewNavigationType)breadcrumbItem.TypeNumber;
            breadcrumb.Context = breadcrumbItem.context;
            breadcrumb.SavedText = breadcrumbItem.text;

            // Favorite and search items keep their path in Target instead, with Context and the
            // cached context cleared, so FullContext rebuilds from Target alone.
            if(breadcrumb.NavType == eRadioViewNavigationType.favorite || breadcrumb.NavType == eRadioViewNavigationType.search)
            {
                breadcrumb.Target = breadcrumb.Context;
                breadcrumb.Context = null;
                breadcrumb._fullContext = null;
            }

            if (breadcrumb.NavType == eRadioViewNavigationType.country)
            {
                breadcrumb.CountryCode = breadcrumbItem.Logo;
            }
            else
            {
                breadcrumb.LogoFileName = breadcrumbItem.Logo;
            }

            return breadcrumb;
        }
    }

}
