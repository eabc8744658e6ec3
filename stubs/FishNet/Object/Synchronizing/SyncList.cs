/* Stand-in for the FishNet networking library: SyncList<T>, a list the server writes. In host mode
 * the server and the local client share the one list; each change raises OnChange with asServer
 * true at once on the server and, at the next network tick, with asServer false on the local
 * client when the object is started there. */
using System.Collections.Generic;

namespace FishNet.Object.Synchronizing
{
    public enum SyncListOperation { Add, Set, RemoveAt, Clear }

    public class SyncList<T> : ISyncType
    {
        public delegate void SyncListChanged(SyncListOperation op, int index, T oldItem, T newItem, bool asServer);

        private readonly List<T> _items = new List<T>();
        private NetworkBehaviour _owner;

        public event SyncListChanged OnChange;

        void ISyncType.Initialize(NetworkBehaviour owner) { _owner = owner; }

        public int Count => _items.Count;

        public T this[int index]
        {
            get => _items[index];
            set
            {
                T old = _items[index];
                _items[index] = value;
                Changed(SyncListOperation.Set, index, old, value);
            }
        }

        public void Add(T item)
        {
            _items.Add(item);
            Changed(SyncListOperation.Add, _items.Count - 1, default, item);
        }

        public void RemoveAt(int index)
        {
            T old = _items[index];
            _items.RemoveAt(index);
            Changed(SyncListOperation.RemoveAt, index, old, default);
        }

        public void Clear()
        {
            _items.Clear();
            Changed(SyncListOperation.Clear, -1, default, default);
        }

        private void Changed(SyncListOperation op, int index, T oldItem, T newItem)
        {
            if (_owner is null || !_owner.IsServerInitialized) return;
            OnChange?.Invoke(op, index, oldItem, newItem, true);
            NetworkBehaviour owner = _owner;
            owner.NetworkManager.Send(() =>
            {
                if (owner.IsClientInitialized) OnChange?.Invoke(op, index, oldItem, newItem, false);
            });
        }
    }
}
