/*
 * One labeled detail value with its category. Only Value raises change notification, so Label,
 * Category, CategoryKey and DetailId must be set before the object is bound.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace alraBex.ViewModels
{
    public class InfoDetailViewModel : INotifyPropertyChanged
    {
        private string _value;

        public long DetailId { get; set; }

        public string Label { get; set; }

        public string Category { get; set; }
        public string CategoryKey { get; set; }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // CallerMemberName supplies "Value", so a view bound to Value refreshes when it is
                // updated in place.
                NotifyPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    
}
