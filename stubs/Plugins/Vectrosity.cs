// Stand-in for Vectrosity: a VectorLine keeps its points and width; nothing is drawn, the device reports
// the line drawn and removed.
using UnityEngine;

namespace Vectrosity
{
    public enum Joins { Fill, Weld, None }

    public class VectorLine
    {
        public Vector3[] points3;
        public Color color;
        public Joins joins = Joins.None;
        public float maxWeldDistance;
        public float lineWidth = 1f;

        public static VectorLine SetLine3D(Color color, params Vector3[] points)
        {
            Device.Show("line: " + points.Length + " points " + ((Color32)color).ToHex());
            return new VectorLine { points3 = points, color = color };
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line == null) return;
            Device.Show("line: removed");
            line = null;
        }
    }
}
