/*
 * Supplies sync metadata for a PinnedCategory. Its id is the MD5 hash of the context of the last
 * content entry. A pinned category is never reported or marked as deleted, has no grouping
 * property, and ignores the sync id it is given.
 */
using System;
using System.Reflection;
using System.Linq;
using BelsaTra.Utils;

namespace IxroVex.TormeraSync
{
class PinnedCategoryMetadata : PayloadMetadata<PinnedCategory>
{
	protected override String _GenerateId(PinnedCategory pinnedCategory)
	{
		// The content must have at least one entry, because Last() throws
		// InvalidOperationException on an empty sequence.
		return GenUtils.CalculateMD5Hash(pinnedCategory.content.Last().context);
	}

	protected override Boolean _IsDeleted(PinnedCategory pinnedCategory)
	{
		return false;
	}

	protected override void _SetDeleted(PinnedCategory pinnedCategory)
	{
		// Absolutely no reason to set anything deleted in PinnedCategory, just drop it in this case
	}

	protected override string _GroupByProperty(PinnedCategory pinnedCategory)
	{
		return string.Empty;
	}

	protected override PropertyInfo _GroupByPropertyInfo(PinnedCategory pinnedCategory)
	{
		return null;
	}

	protected override void _SetSyncId(PinnedCategory pinnedCategory, string id)
	{
	}
}
}
