/*
 * Bindable model of one user's link to one device, with flags for confirmation, refusal,
 * ownership, technician role and service-parameter access. Each flag setter raises its own change
 * plus those of the values computed from it. ConfirmedString and DeviceUserEnums are announced on
 * every flag change, and IsOwner also announces IsNotOwner and FontColor. ConfirmedString joins
 * localized labels from ResourceHelper.GetText into one status line. DeviceUserEnumObject pairs a
 * display name with a DeviceUserEnum value for lists of choices.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using alraBex.Helpers;

namespace alraBex.ViewModels
{
    /// <summary>
    /// Setters pass property names explicitly instead of relying on CallerMemberName, because each
    /// one announces several properties.
    /// </summary>
    public class DeviceUser : INotifyPropertyChanged
    {
        private bool isConfirmed;
        private bool isRefused;
        private bool _isOwner;
        private bool _isParameterAccesEnabled;
        private bool _isParameterAccessRejected;
        private bool _isTechnican;
        public string UserDeviceId { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string UserId { get; set; }
        public string UserEmail { get; set; }

        public bool IsConfirmed
        {
            get => isConfirmed;

            set
            {
                isConfirmed = value;
                NotifyPropertyChanged(nameof(IsConfirmed));
                NotifyPropertyChanged(nameof(ConfirmedString));
                // DeviceUserEnums does not depend on the flags here. Raising its name only makes
                // bindings re-read the current collection instance.
                NotifyPropertyChanged(nameof(DeviceUserEnums));
            }
        }
        public bool IsRefused
        {
            get => isRefused;

            set
            {
                isRefused = value;
                NotifyPropertyChanged(nameof(IsRefused));
                NotifyPropertyChanged(nameof(ConfirmedString));
                NotifyPropertyChanged(nameof(DeviceUserEnums));
            }
        }

        public bool IsOwner
        {
            get => _isOwner;

            set
            {
                _isOwner = value;
                NotifyPropertyChanged(nameof(IsOwner));
                NotifyPropertyChanged(nameof(IsNotOwner));
                // FontColor is computed from IsOwner, so without this notification the text color
                // would not update when ownership changes.
                NotifyPropertyChanged(nameof(FontColor));
                NotifyPropertyChanged(nameof(ConfirmedString));
                NotifyPropertyChanged(nameof(DeviceUserEnums));
            }
        }

        /// <summary>
        /// Raised with IsOwner, as is FontColor.
        /// </summary>
        public bool IsNotOwner
        {
            get => !IsOwner;
        }

        public bool IsParameterAccesEnabled
        {
            get => _isParameterAccesEnabled;

            set
            {
                _isParameterAccesEnabled = value;
                NotifyPropertyChanged(nameof(IsParameterAccesEnabled));
                NotifyPropertyChanged(nameof(ConfirmedString));
                NotifyPropertyChanged(nameof(DeviceUserEnums));
            }
        }

        public bool IsParameterAccessRejected
        {
            get => _isParameterAccessRejected;

            set
            {
                _isParameterAccessRejected = value;
                NotifyPropertyChanged(nameof(IsParameterAccessRejected));
                NotifyPropertyChanged(nameof(ConfirmedString));
                NotifyPropertyChanged(nameof(DeviceUserEnums));
            }
        }

        public bool IsTechnican
        {
            get => _isTechnican;

            set
            {
                _isTechnican = value;
                NotifyPropertyChanged(nameof(IsTechnican));
                NotifyPropertyChanged(nameof(ConfirmedString));
                NotifyPropertyChanged(nameof(DeviceUserEnums));
            }
        }

        /// <summary>
        /// Plain auto-property: assigning a new collection raises no event by itself. Only the flag
        /// setters announce it.
        /// </summary>
        public ObservableCollection<DeviceUserEnumObject> DeviceUserEnums { get; set; }

        public string ConfirmedString
        {
            get
            {
                // Refused takes precedence over confirmation. A confirmed user adds nothing at
                // this step, and anyone else starts as "Unconfirmed".
                string confirmedString = IsRefused ? ResourceHelper.GetText("Refused") : IsConfirmed ? string.Empty : ResourceHelper.GetText("Unconfirmed");
                // Each later label is prefixed with ", " only when text already precedes it. For
                // example, an unconfirmed owner with service access gives "Unconfirmed, Owner,
                // Service access" (localized).
                confirmedString += IsOwner ? (string.IsNullOrEmpty(confirmedString) ? "" : ", ") + ResourceHelper.GetText("Owner") : "";
                confirmedString += IsTechnican ? (string.IsNullOrEmpty(confirmedString) ? "" : ", ") + ResourceHelper.GetText("Service technican") : "";
                confirmedString += IsParameterAccesEnabled ? (string.IsNullOrEmpty(confirmedString) ? "" : ", ") + ResourceHelper.GetText("Service access") : "";
                confirmedString += IsParameterAccessRejected ? (string.IsNullOrEmpty(confirmedString) ? "" : ", ") + ResourceHelper.GetText("Service access Denied") : "";
                // A confirmed user with no other flag leaves the text empty, so it falls back to
                // the "User" label.
                if (string.IsNullOrEmpty(confirmedString))
                {
                    confirmedString = ResourceHelper.GetText("User");
                }
                return confirmedString;
            }
        }

        /// <summary>
        /// Owners are drawn in black (#000000) and everyone else in grey (#666666).
        /// </summary>
        public Color FontColor => IsOwner ? Color.FromHex("#000000") : Color.FromHex("#666666");

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
    /// <summary>
    /// Plain pair of a display name and a DeviceUserEnum value, with no change notification.
    /// </summary>
    public class DeviceUserEnumObject
    {
        public string DeviceUserEnumFriendlyName { get; set; }
        public DeviceUserEnum DeviceUserEnum { get; set; }
    }
}
