// Stand-in for Xamarin.Essentials.Connectivity: the device stand-in switches the network with SetNetworkAccess.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // Device hook: raised on the caller's thread, as the phone does on its main thread.
        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (access == NetworkAccess)
                return;
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs());
        }
    }
}
