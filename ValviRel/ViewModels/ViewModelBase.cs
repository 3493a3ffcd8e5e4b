/*
 * Base for view models: RaisePropertyChanged lets subclasses tell bindings, by name, that a
 * property has changed.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ValviRel.ViewModels
{
    [DataContract]
    public class ViewModelBase : INotifyPropertyChanged
    {
        public void RaisePropertyChanged(string propertyName)
        {
            // Does nothing while no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
