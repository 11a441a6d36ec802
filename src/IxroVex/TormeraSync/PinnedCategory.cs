/*
 * A pinned category is an ordered list of breadcrumb items. Two categories are equal when their
 * lists hold equal items in the same order, and the hash is folded in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace IxroVex.TormeraSync
{
    public class PinnedCategory: IEquatable<PinnedCategory>
    {
        public List<BreadcrumbItem> content { get; set; }
        
        public PinnedCategory()
        {
            this.content = new List<BreadcrumbItem>();
        }

        public virtual bool Equals(PinnedCategory obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Uses BreadcrumbItem's own equality item by item. The lists must match in length and
            // order.
            return content.SequenceEqual(obj.content);
        }
        public override bool Equals(System.Object obj)
        {
            return obj is PinnedCategory &&
                this.Equals(obj as PinnedCategory);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than ^, so an empty list hashes to 0, one item h gives
            // h, and items a, b give (a*397)^b. Order therefore changes the hash.
            return this.content.Aggregate(0, (hashCode, item) =>
                       hashCode * 397 ^ item.GetHashCode());
        }
    }
}
