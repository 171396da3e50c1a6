// Stand-in for the scratch-card asset (namespace ScratchMe): ScratchImage uncovers an image where it is
// scratched; here it records the pointer positions between pointer down and up.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ScratchMe
{
    public class ScratchImage : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        /// <summary>Every position scratched (down, drags, up), in order.</summary>
        [System.NonSerialized] public readonly List<Vector2> ScratchedPositions = new List<Vector2>();
        public bool IsScratching { get; private set; }

        public void OnPointerDown(PointerEventData eventData) { IsScratching = true; ScratchedPositions.Add(eventData.position); }
        public void OnDrag(PointerEventData eventData) { if (IsScratching) ScratchedPositions.Add(eventData.position); }
        public void OnPointerUp(PointerEventData eventData) { if (IsScratching) ScratchedPositions.Add(eventData.position); IsScratching = false; }
    }
}
