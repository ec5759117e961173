/*
 * Holds one process-wide observable flag recording whether the camera is already taken by another
 * application, so bound UI can react to changes through INotifyPropertyChanged. The static
 * constructor creates the single instance and the private constructor blocks any other.
 */
using System.ComponentModel;

namespace solrarel
{
    public sealed class UICameraAlreadyInUseByOtherApps : INotifyPropertyChanged
    {
        static UICameraAlreadyInUseByOtherApps()
        {
            _instance = new UICameraAlreadyInUseByOtherApps();
        }

        public static UICameraAlreadyInUseByOtherApps Instance
        {
            get { return _instance; }
        }

        private static UICameraAlreadyInUseByOtherApps _instance;

        public event PropertyChangedEventHandler PropertyChanged;


        public bool IsCameraInUse
        {
            get { return _isCameraInUse; }
            set
            {
                // Only a real change raises PropertyChanged, so setting true twice notifies
                // listeners once.
                if (value != this._isCameraInUse)
                {
                    this._isCameraInUse = value;
                    NotifyPropertyChanged("IsCameraInUse");
                }
            }
        }
        private bool _isCameraInUse = false;


        private UICameraAlreadyInUseByOtherApps() { }

        private void NotifyPropertyChanged(string propertyName)
        {
            // The event field is null while no handler is subscribed, so raising it unchecked
            // would throw.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
