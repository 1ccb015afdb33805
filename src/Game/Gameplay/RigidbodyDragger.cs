/*
 * Scans every NPC in the scene except the one that owns this dragger, keeps the nearest drag point
 * of the requested type, then moves that point's transform onto this Position on each update;
 * StopDrag, or a search that finds no match, ends the drag.
 */
using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// Drags the closest other NPC by one of its drag points: the point follows this transform
    /// every frame until the drag stops.
    /// </summary>
    public class RigidbodyDragger : BaseBehaviour
    {
        private DragPoint m_DraggedPoint;

        #region Public Methods

        public void StartDragClosestNPC(DragPoint.EDragPoint type)
        {
            var owner = GetComponentInParent<NPC>();
            var closestDistance = float.MaxValue;

            // Cleared before the search, so if no other NPC has a drag point of this type, the
            // previous drag ends instead of carrying on.
            m_DraggedPoint = null;

            foreach (var npc in FindObjectsOfType<NPC>())
            {
                if (npc == owner) continue;

                var dragPoint = npc.GetDragPoint(type);
                if (dragPoint == null) continue;

                var distance = Vector3.Distance(Position, dragPoint.Position);
                // Strict comparison: when two points are equally close, the one found first keeps
                // the drag.
                if (distance >= closestDistance) continue;

                closestDistance = distance;
                m_DraggedPoint = dragPoint;
            }
        }

        public void StopDrag()
        {
            m_DraggedPoint = null;
        }

        #endregion

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (m_DraggedPoint == null) return;

            m_DraggedPoint.transform.position = Position;
        }
    }
}
