/*
 * Supplies sync metadata for Device objects to PayloadMetadata. The sync ID is read from and
 * stored on the device itself. A device is never reported or marked as deleted, and no grouping is
 * given, with an empty string and a null PropertyInfo.
 */
using System.Reflection;

namespace IxroVex.TormeraSync
{
  internal class DeviceMetadata : PayloadMetadata<Device>
  {
    protected override string _GenerateId(Device device)
    {
      return device.getSyncID();
    }

    protected override bool _IsDeleted(Device device)
    {
      return false;
    }

    protected override void _SetDeleted(Device device)
    {
      // Doesn't get deleted by user.
    }

    protected override string _GroupByProperty(Device device)
    {
      return string.Empty;
    }
    protected override PropertyInfo _GroupByPropertyInfo(Device device)
    {
      return null;
    }

    protected override void _SetSyncId(Device device, string id)
    {
      device.setSyncID(id);
    }
  }
}
