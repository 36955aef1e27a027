using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace dorviVo.App.Utils
{
    /// <summary>
    /// An observable collection that can add many items with one change notification.
    /// </summary>
    public class SmartObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Adds the items and raises one Reset.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
