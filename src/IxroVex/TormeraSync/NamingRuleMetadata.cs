/*
 * Supplies the sync metadata hooks for naming rules. The item ID is the rule's own sync ID and is
 * written back through setSyncID. Rules are never reported as deleted, marking one deleted does
 * nothing, and no grouping property is used.
 */
using System.Reflection;

using log4net;

namespace IxroVex.TormeraSync
{
    internal class NamingRuleMetadata : PayloadMetadata<NamingRule>
    {
        protected override string _GenerateId(NamingRule rule)
        {
            return rule.getSyncID();
        }

        protected override bool _IsDeleted(NamingRule rule)
        {
            return false; 
        }

        protected override void _SetDeleted(NamingRule rule)
        {
            return;
        }

        protected override string _GroupByProperty(NamingRule rule)
        {
            return string.Empty;
        }

        protected override PropertyInfo _GroupByPropertyInfo(NamingRule rule)
        {
            return null;
        }

        protected override void _SetSyncId(NamingRule rule, string id)
        {
            rule.setSyncID(id);
        }
    }
}
