using UnityEngine;

namespace Mediators.DataObjects
{
    /// <summary>
    /// Base of the chart components that draw a graph; the concrete chart is set in the scene.
    /// </summary>
    public abstract class GraphComponentBase : MonoBehaviour
    {
    }
}
