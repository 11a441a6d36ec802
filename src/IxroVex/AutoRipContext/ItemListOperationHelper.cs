/*
 * Decides which item actions are enabled or visible for a list view. Build stores a snapshot of
 * the selection, the full item list and the item under the pointer. Each Is… predicate then reads
 * only that snapshot. Most predicates filter the selection to one concrete type, usually
 * RTListServerItem, and count items with a flag such as IsDownloading, IsListening or IsFavorite.
 * The pin predicates look only at the hit item. Every predicate is virtual, so a subclass can
 * replace any single rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex.AutoRipContext
{
	public class ItemListOperationHelper
	{
        protected List<AutoRip.IRTListServerItem> allItemList = new List<AutoRip.IRTListServerItem>();
        protected List<object> selectedItemsList = new List<object>();
        protected RTListItem hitItem = null;
        
		public ItemListOperationHelper()
		{
			
		}

        /// <summary>
        /// Call this before any predicate. Both lists are copied, so later changes to the caller's
        /// lists do not affect the answers. A null list leaves the previous snapshot in place
        /// instead of clearing it. hit is always overwritten, even with null.
        /// </summary>
        public void Build(List<object> selectItems,List<AutoRip.IRTListServerItem> allItems, RTListItem hit)
        {
            hitItem = hit;
            if (allItems != null)
                allItemList = new List<AutoRip.IRTListServerItem>(allItems);
            if (selectItems != null)
                selectedItemsList = new List<object>(selectItems);
        }
        
		public virtual bool IsStopEnable()
		{
			// Downloading server items and downloading social items both count; items of any other
			// type in the selection are ignored.
			return (selectedItemsList.OfType<RTListServerItem>().Count(item => item.IsDownloading) > 0)
				|| (selectedItemsList.OfType<RTListSocialItem>().Count(item => item.IsDownloading) > 0);
		}

		public virtual bool IsStartPlayEnable()
		{
            return (selectedItemsList.OfType<RTListServerItem>().Count(item => !item.IsListening) > 0);
        }

		public virtual bool IsStopPlayEnable()
		{
            return (selectedItemsList.OfType<RTListServerItem>().Count(item => item.IsListening) > 0);
		}

		public virtual bool IsHistoryVisible()
		{
            // Needs exactly one selected server item with history. Two such items give false, as
            // does none.
            return (selectedItemsList.OfType<RTListServerItem>().Count(item => item.HasSongHistory) == 1);
		}

		public virtual bool IsFacebookOperationEnabled()
		{
            return (selectedItemsList.OfType<RTListServerItem>().Count() > 0);
		}

		public virtual bool IsAddFavoriteEnable()
		{
            return (selectedItemsList.OfType<RTListServerItem>().Count(item => !item.IsFavorite) > 0);
		}

		public virtual bool IsDeleteFavoriteEnable()
		{
            return (selectedItemsList.OfType<RTListServerItem>().Count(item => item.IsFavorite) > 0);
		}

		public virtual bool IsMenuPinEnable()
		{
            if (hitItem == null) return false;
            RTListLabelItem itm = hitItem as RTListLabelItem;
            if (itm == null) return false;
            // A pinbar item can never be pinned again, whatever its IsPinnable says.
            if (itm is RTListPinbarItem) return false;
            if (!itm.IsPinnable) return false;
            return !itm.IsPinned;
		}

		public virtual bool IsMenuUnPinEnable()
		{
            if (hitItem == null) return false;
            RTListLabelItem itm = hitItem as RTListLabelItem;
            if (itm == null) return false;
			// A pinbar item can always be unpinned; this check runs before IsPinnable, so that
			// flag does not matter for it.
			if (itm is RTListPinbarItem) return true;
            if (!itm.IsPinnable) return false;
            return itm.IsPinned;

		}

		public virtual bool IsToggleRipButton_RipActive()
		{
            // Needs a non-empty full list and at least one selected server item that is not
            // downloading yet.
            if (allItemList != null && allItemList.Count > 0)
            {
                if (selectedItemsList.OfType<RTListServerItem>().Count(itm => !itm.IsDownloading) > 0)
                {
                    return true;
                }
            }
      
            return false;
		}

		public virtual bool IsToggleRipButton_Enabled()
		{
			if(selectedItemsList.OfType<RTListServerItem>().Count() > 0)
			{
				return true;
			}
			return false;
		}
		
		public virtual bool IsCutManualRipEnable()
		{
            return (selectedItemsList.OfType<RTListServerItem>().Count(item => !item.IsDownloading) > 0);
		}

		public virtual bool IsCountinousManualRipEnabled()
		{
            return (selectedItemsList.OfType<RTListServerItem>().Count(itm => !itm.IsDownloading) > 0);
		}

		public virtual bool IsMenuCreateRecordginJobEnable()
		{
            // Enabled only when the selection holds exactly one server item; other item types in
            // the selection are not counted.
            return (selectedItemsList.OfType<RTListServerItem>().Count() == 1);
		}

		public virtual bool IsMenuItemWebSiteEnable()
		{
            // Counts only server items with a non-empty WebSite. Exactly one must match, so two
            // selected stations with sites give false.
            return selectedItemsList.OfType<RTListServerItem>().Count(itm => !string.IsNullOrEmpty(itm.WebSite)) == 1;
		}
		
	}
}
