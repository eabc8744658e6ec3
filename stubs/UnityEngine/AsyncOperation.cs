/* Stand-in for the Unity engine: AsyncOperation, the handle of a scene load. */
using System;

namespace UnityEngine
{
    public class AsyncOperation
    {
        private Action<AsyncOperation> _completed;

        public bool isDone { get; private set; }

        // A handler added after completion is called at once, as in the engine.
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else _completed += value; }
            remove { _completed -= value; }
        }

        internal void Complete()
        {
            isDone = true;
            _completed?.Invoke(this);
        }
    }
}
