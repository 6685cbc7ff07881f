/*
 * Contract for reaching devices by index or by name, and for polling one by index.
 */
using System.Collections.Generic;

namespace GalnoNex.Infrastructure.Interface
{
    public interface IDeviceRemotingService
    {
        int Count { get; }
        List<IDevice> Devices { get; }
        
        IDevice GetDevice(int index);
        IDevice GetDevice(string DeviceName);
        void PollDevice(int index);
    }
}
