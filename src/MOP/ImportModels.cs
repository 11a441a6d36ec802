/*
 * View model holding import/export enablement for normal use and for drag-and-drop, plus the text,
 * short text and tooltip shown for import and for export. Every setter goes through SetAndNotify
 * with its own property name, so bindings refresh when a value is set through the property.
 */
using ManagedInterfaces;
using System.Windows;
using System;

namespace MOP
{
	public class MoImportExportViewModel : BindableObject
	{
		#region basic operations
		/// <summary>
		/// The fields are protected, so subclasses can write them directly, which skips the change
		/// notification.
		/// </summary>
		protected EImportExport importExportEnabled;
		public EImportExport ImportExportEnabled
		{
			get
			{
				return importExportEnabled;
			}
			set
			{
				SetAndNotify(ref importExportEnabled, value, "ImportExportEnabled");
			}
		}

		protected EImportExport importExportEnabledDragDrop;
		public EImportExport ImportExportEnabledDragDrop
		{
			get
			{
				return importExportEnabledDragDrop;
			}
			set
			{
				SetAndNotify(ref importExportEnabledDragDrop, value, "ImportExportEnabledDragDrop");
			}
		}
		#endregion

		#region visible features
		/// <summary>
		/// Text fields start as empty strings rather than null, so bindings show nothing before the
		/// first set.
		/// </summary>
		protected string importText = String.Empty;
		public string ImportText
		{
			get
			{
				return importText;
			}
			set
			{
				SetAndNotify(ref importText, value, "ImportText");
			}
		}

		protected string importSmallText = String.Empty;
		public string ImportSmallText
		{
			get
			{
				return importSmallText;
			}
			set
			{
				SetAndNotify(ref importSmallText, value, "ImportSmallText");
			}
		}

		protected string importTooltip = String.Empty;
		public string ImportTooltip
		{
			get
			{
				return importTooltip;
			}
			set
			{
				SetAndNotify(ref importTooltip, value, "ImportTooltip");
			}
		}

		protected string exportText = String.Empty;
		public string ExportText
		{
			get
			{
				return exportText;
			}
			set
			{
				SetAndNotify(ref exportText, value, "ExportText");
			}
		}

		protected string exportSmallText = String.Empty;
		public string ExportSmallText
		{
			get
			{
				return exportSmallText;
			}
			set
			{
				SetAndNotify(ref exportSmallText, value, "ExportSmallText");
			}
		}

		protected string exportTooltip = String.Empty;
		public string ExportTooltip
		{
			get
			{
				return exportTooltip;
			}
			set
			{
				SetAndNotify(ref exportTooltip, value, "ExportTooltip");
			}
		}
		#endregion
	}
}
