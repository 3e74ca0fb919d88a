// Stand-in for Plugin.Permissions: the phone's user answers each request. The answer is Granted
// unless a test sets another in Answers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
    }

    public class SmsPermission : BasePermission
    {
    }

    public class CameraPermission : BasePermission
    {
    }

    public class PermissionsImplementation
    {
        public Dictionary<Type, PermissionStatus> Answers { get; } = new Dictionary<Type, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(Answers.TryGetValue(typeof(T), out var status) ? status : PermissionStatus.Granted);

        /// <summary>
        /// Shows no prompt and gives the stored answer or Granted, whereas the real plugin asks the
        /// user.
        /// </summary>
        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() =>
            CheckPermissionStatusAsync<T>();
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }
}
