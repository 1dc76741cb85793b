// Stand-in for the engine's UnityEvent without arguments (UnityEngine.Events), written from the calls the project makes.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent()
        {
        }

        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in GetCallsSnapshot())
            {
                ((UnityAction)call)();
            }
        }
    }
}
