/*
 * Static helper that filters a device list by DeviceType into a new list, keeping the original
 * order; no match gives an empty list.
 */
using System.Collections.Generic;

namespace GalnoNex.Infrastructure.Interface
{
    //helpful functions for a list of devices
    public static class DeviceList
    {
        public static List<IDevice> FindByDeviceType(List<IDevice> search, DeviceType type)
        {
            List<IDevice> found = new List<IDevice>();
            foreach (IDevice d in search)
            {
                if (d.DeviceClass == type)
                    found.Add(d);
            }

            return found;
        }
    }
}
