// Stand-in for the Plugin.Permissions package (not served here): only the members LorraZo calls;
// the device stand-in sets the user's answer through CrossPermissions.Answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(CrossPermissions.Answer);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => CrossPermissions.Answer));

        public bool OpenAppSettings()
        {
            Console.WriteLine("[settings] app settings");
            return true;
        }
    }

    public static class CrossPermissions
    {
        // Device hook: what the user has answered.
        public static PermissionStatus Answer { get; set; } = PermissionStatus.Granted;

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }
}
