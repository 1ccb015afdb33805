/*
 * Draws editor gizmos: a line with a two-stroke arrowhead, and a wire sphere drawn in a given
 * colour. ColorUtils builds a colour from 0..255 RGB values and an alpha on 0..1.
 */
using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// Editor drawing helpers.
    /// </summary>
    public static class GizmoUtils
    {
        public static void DrawArrowForGizmo(Vector3 position, Vector3 direction, float headLength = 0.25f, float headAngle = 20f)
        {
            Gizmos.DrawLine(position, position + direction);

            // Turned 180 degrees plus or minus headAngle from the arrow's own heading, the two
            // strokes point back from the tip at 20 degrees each by default.
            var look = Quaternion.LookRotation(direction);
            var right = look * Quaternion.Euler(0f, 180f + headAngle, 0f) * Vector3.forward;
            var left = look * Quaternion.Euler(0f, 180f - headAngle, 0f) * Vector3.forward;
            Gizmos.DrawLine(position + direction, position + direction + right * headLength);
            Gizmos.DrawLine(position + direction, position + direction + left * headLength);
        }

        public static void DrawWireSphere(Vector3 position, float radius, Color color)
        {
            Gizmos.color = color;
            Gizmos.DrawWireSphere(position, radius);
        }
    }

    public static class ColorUtils
    {
        /// <summary>
        /// Red, green and blue on 0..255, alpha on 0..1.
        /// </summary>
        public static Color GetColor(float r, float g, float b, float a)
        {
            // For example, (255, 128, 0, 1) gives (1, about 0.502, 0, 1).
            return new Color(r / 255f, g / 255f, b / 255f, a);
        }
    }
}
