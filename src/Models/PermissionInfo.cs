/*
 * Bindable description of one app permission: name, icon, description, granted flag and the
 * Xamarin.Essentials permission object. Each setter compares against the stored value and raises
 * PropertyChanged only on a real change, so the UI can rebind without loops.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static Xamarin.Essentials.Permissions;

namespace CalroMex.Models
{
    public class PermissionInfo : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Helpers

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes a ready-made event args object, and callers build it with nameof so the name
        /// follows renames.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion INotifyPropertyChanged Helpers

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                // Static ordinal comparison; null to null is a no-op.
                if (string.Equals(name, value)) return;

                name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        private string icon;
        public string Icon
        {
            get { return icon; }
            set
            {
                if (string.Equals(icon, value)) return;

                icon = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Icon)));
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set 
            {
                if (string.Equals(description, value)) return;

                description = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        private bool isGranted;
        public bool IsGranted
        {
            get { return isGranted; }
            set 
            {
                if (isGranted == value) return;

                isGranted = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsGranted)));
            }
        }

        private BasePermission permission;
        public BasePermission Permission
        {
            get { return permission; }
            set 
            {
                // object.Equals uses the permission type's own Equals, or reference equality if it
                // has none, so a new instance of the same permission type may still notify.
                if (object.Equals(permission, value)) return;

                permission = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Permission)));
            }
        }


    }
}
