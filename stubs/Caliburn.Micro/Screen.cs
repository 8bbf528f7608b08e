// Stand-in for Caliburn.Micro: only the members this program calls (screens, conductor).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Caliburn.Micro
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            NotifyOfPropertyChange(((MemberExpression) property.Body).Member.Name);
        }
    }

    /// <summary>
    /// A view model with an activation life cycle.
    /// </summary>
    public class Screen : PropertyChangedBase
    {
        public bool IsActive { get; private set; }

        /// <summary>
        /// Starts as null, and setting it raises no change notice; Caliburn.Micro's Screen starts
        /// it at the type's full name and notifies.
        /// </summary>
        public string DisplayName { get; set; }

        public void Activate()
        {
            if (IsActive) return;
            IsActive = true;
            OnActivate();
        }

        public void Deactivate()
        {
            if (!IsActive) return;
            IsActive = false;
            OnDeactivate();
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate()
        {
        }
    }

    public class Conductor<T> : Screen where T : class
    {
        public class Collection
        {
            /// <summary>
            /// Holds its items and keeps one of them active.
            /// </summary>
            public class OneActive : Conductor<T>
            {
                private readonly ObservableCollection<T> _items = new ObservableCollection<T>();
                private T _activeItem;

                public ObservableCollection<T> Items
                {
                    get { return _items; }
                }

                public T ActiveItem
                {
                    get { return _activeItem; }
                    set { ActivateItem(value); }
                }

                public void ActivateItem(T item)
                {
                    if (!_items.Contains(item)) _items.Add(item);
                    var previous = _activeItem as Screen;
                    if (previous != null && !ReferenceEquals(previous, item)) previous.Deactivate();
                    var screen = item as Screen;
                    // Activates the item even while this conductor is inactive; Caliburn.Micro
                    // activates it only when the conductor is active.
                    if (screen != null) screen.Activate();
                    _activeItem = item;
                    NotifyOfPropertyChange("ActiveItem");
                }
            }
        }
    }

    public interface IWindowManager
    {
        void ShowWindow(object rootModel);
        bool? ShowDialog(object rootModel);
    }
}
