/*
 * Keeps device resources in a list and looks one up by device address.
 */
using System.Collections.Generic;

namespace Daltalix.Hardware.Communication
{
public class ResourcesPool: List<DeviceResource>
{
  public DeviceResource GetResource(string address)
  {
    foreach (DeviceResource resource in this)
    {
      if (resource.DeviceAddress == address)
        return resource;
    }
    // Null when no resource matches; with duplicate addresses the first match wins.
    return null;
  }
  
  public ResourcesPool(): base()
  {
  }
}
}
