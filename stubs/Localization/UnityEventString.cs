// Stand-in for the Localization package's UnityEventString (UnityEngine.Localization.Events), written from the calls the project makes.
using System;
using UnityEngine.Events;

namespace UnityEngine.Localization.Events
{
    [Serializable]
    public class UnityEventString : UnityEvent<string>
    {
    }
}
