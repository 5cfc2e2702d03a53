/*
 * Display model for one device in the admin list, turning its user list and online flag into
 * bindable text and icon paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace alraBex.ViewModels
{
    public class DeviceAdminViewModel
    {
        public string DeviceId { get; set; }
        public string SerialNumber { get; set; }
        public string WifiId { get; set; }
        public IList<string> Users { get; set; }
        public IList<string> ServiceGroups { get; set; }
        public bool IsOnline { get; set; }
        public string UsersStr 
        { 
            get => Users == null ? string.Empty : string.Join(", ", Users.Select(u => u.Substring(0, u.LastIndexOf('@'))));
        }

        public string ListConnectionStateImageFile 
        { 
            get => $"resource://alraBex.Resources.svg_icons.{(!IsOnline ? "events_" : "")}{ConnectionStateString.ToLower()}.svg";
        }
        public string ConnectionStateString { get => IsOnline ? "online" : "offline"; }
        public string ConnectionStateImageFile { get => $"{ConnectionStateString}.png"; }
    }
}
