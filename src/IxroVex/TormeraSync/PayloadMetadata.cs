using System;
using System.Reflection;

namespace IxroVex.TormeraSync
{
	/*
	 * PayloadMetadata
	 * This is an abstract class that should be overridden by devs for each type of content to be synced.
	 * The Payload metadata is everything that the manager works with w/o knowing what's in the payload (cookies of Quota are an example of payload)
	 */
	public abstract class PayloadMetadata<TPayload>
	{
		public delegate string IdGeneratorDelegate(TPayload payload);
		public IdGeneratorDelegate GenerateId;
		abstract protected string _GenerateId(TPayload payload);

		public delegate bool IsDeletedDelegate(TPayload payload);
		public IsDeletedDelegate IsDeleted;
		abstract protected bool _IsDeleted(TPayload payload);

		public delegate void SetDeletedDelegate(TPayload payload);
		public SetDeletedDelegate SetDeleted;
		abstract protected void _SetDeleted(TPayload payload);

		public delegate string GroupByPropertyDelegate(TPayload payload);
		public GroupByPropertyDelegate GroupByProperty;
		abstract protected string _GroupByProperty(TPayload payload);

		public delegate PropertyInfo GroupByPropertyInfoDelegate(TPayload payload);
		public GroupByPropertyInfoDelegate GroupByPropertyInfo;
		abstract protected PropertyInfo _GroupByPropertyInfo(TPayload payload);

		public delegate void SetSyncIdDelegate(TPayload payload, String id);
		public SetSyncIdDelegate SetSyncId;
		abstract protected void _SetSyncId(TPayload payload, String id);

		public PayloadMetadata()
		{
			GenerateId = _GenerateId;
			IsDeleted = _IsDeleted;
			SetDeleted = _SetDeleted;
			GroupByProperty = _GroupByProperty;
			GroupByPropertyInfo = _GroupByPropertyInfo;
			SetSyncId = _SetSyncId;
		}
	}
}
