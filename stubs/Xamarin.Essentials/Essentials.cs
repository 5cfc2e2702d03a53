// Stand-in for Xamarin.Essentials (the served netstandard build throws for every platform call): own code with the
// members the app calls. On the phone stand-in the camera permission is granted when asked: the user accepts.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class AppInfo
    {
        static Version Version => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);
        public static string VersionString => Version.ToString(3);
        public static string BuildString => Math.Max(Version.Revision, 0).ToString();
    }

    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;
    }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class Camera : BasePermission { }

        static readonly Dictionary<Type, PermissionStatus> statuses = new Dictionary<Type, PermissionStatus>();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (statuses) return Task.FromResult(statuses.TryGetValue(typeof(TPermission), out var s) ? s : PermissionStatus.Unknown);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (statuses) statuses[typeof(TPermission)] = PermissionStatus.Granted;
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}
