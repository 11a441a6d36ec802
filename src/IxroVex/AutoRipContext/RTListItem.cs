using System;
using System.Windows;

namespace IxroVex.AutoRipContext
{
	/// <summary>
	/// store one static or dynamic list item
	/// </summary>
	public class RTListItem : SolneTor.ItemDisplayData
	{
		/// <summary>
		/// visible for dynamic items
		/// </summary>
		public virtual string Target
		{
			get
			{
				// Base items have no target; the setter discards the value, so only subclasses
				// that override Target keep one.
				return string.Empty; 
			}
			set 
			{ 
			}
		}

		/// <summary>
		/// Name of the item; visible for static and dynamic items
		/// </summary>
		public virtual string Name
		{
			get
			{
				return string.Empty;
			}
			set
			{
			}
		}

		public virtual bool IsNavigable
		{
			get
			{
				return true;
			}
		}

		public virtual bool IsVisible
		{
			get
			{
				return true;
			}
			set
			{
			}
		}

		public virtual string Context
		{
			get;
			set;
		}

		public virtual bool IsWishHunting
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public virtual bool IsDownloading
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
	}

	/// <summary>
	/// static item of the context view list; name of the name is controlled by the navigation list view position
	/// </summary>
	public class RTListStaticItem : RTListItem
	{
		private string name;
		private int count;

		/// <summary>
		/// dummy ctor for the HomeView
		/// </summary>
		public RTListStaticItem()
			: this(eRadioViewNavigationType.normal)
		{
		}

		public RTListStaticItem(eRadioViewNavigationType tp)
		{
			Type = tp;
		}

		public RTListStaticItem(jData.Static st)
			: this()
		{
			// Assigned to the field, so no Name change is raised during construction.
			this.name = st.Text;
		}

		public override string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					Notify("Name");
				}
			}
		}

		public override bool IsNavigable
		{
			// Static items are never navigable, whatever their Type.
			get
			{
				return false;
			}
		}

		public eRadioViewNavigationType Type { get; set; }

		public int Count
		{
			get { return count; }
			set
			{
				if (count != value)
				{
					count = value;
					// Name is raised too, so bindings that show the name are refreshed when only
					// the count changes.
					Notify("Count");
					Notify("Name");
				}
			}
		}
	}
}
