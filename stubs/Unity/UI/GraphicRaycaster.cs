// Stand-in for the engine's UI GraphicRaycaster (UnityEngine.UI), written from the calls the project makes.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Finds the graphics under a pointer. Nothing is drawn, so it finds none.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        public enum BlockingObjects
        {
            None,
            TwoD,
            ThreeD,
            All
        }

        [SerializeField] private bool m_IgnoreReversedGraphics = true;
        [SerializeField] private BlockingObjects m_BlockingObjects = BlockingObjects.None;

        public bool ignoreReversedGraphics
        {
            get => m_IgnoreReversedGraphics;
            set => m_IgnoreReversedGraphics = value;
        }

        public BlockingObjects blockingObjects
        {
            get => m_BlockingObjects;
            set => m_BlockingObjects = value;
        }

        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
        }
    }
}
