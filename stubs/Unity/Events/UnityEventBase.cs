// Stand-in for the engine's UnityEventBase (UnityEngine.Events), written from the calls the project makes.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Keeps the runtime listeners of an event. There are no persistent (inspector) listeners, and the
    /// runtime ones are not serialized, so an instantiated copy starts without them as in the engine.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> calls;

        private List<Delegate> Calls => calls ?? (calls = new List<Delegate>());

        protected void AddCall(Delegate call)
        {
            if (call != null)
            {
                Calls.Add(call);
            }
        }

        // Removes every registration of the same target and method, as the engine does.
        protected void RemoveCall(Delegate call)
        {
            if (call != null)
            {
                Calls.RemoveAll(d => d.Equals(call));
            }
        }

        // Invoke walks this copy, so listeners may add or remove listeners while the event runs.
        protected Delegate[] GetCallsSnapshot()
        {
            return calls == null ? Array.Empty<Delegate>() : calls.ToArray();
        }

        public void RemoveAllListeners()
        {
            calls?.Clear();
        }

        public int GetPersistentEventCount()
        {
            return 0;
        }
    }
}
