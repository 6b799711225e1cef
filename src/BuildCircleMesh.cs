/*
 * Builds the arc that the loader spinner draws: a ring segment from startAngle to endAngle
 * (degrees, clockwise from the top), rebuilt whenever the angles change.
 */
using UnityEngine;

[RequireComponent (typeof (MeshFilter))]
[RequireComponent (typeof (MeshRenderer))]
public class BuildCircleMesh : MonoBehaviour {
	public float startAngle = 0;
	public float endAngle = 360;
	public float radius = 1f;
	public float innerRadius = 0.8f;
	public int segmentsPerCircle = 36;

	/// <summary>
	/// Start at -1 so that the first LateUpdate, with the default angles of 0 and 360, sees a
	/// change and builds.
	/// </summary>
	private float builtStartAngle = -1;
	private float builtEndAngle = -1;

	void LateUpdate() {
		if (startAngle != builtStartAngle || endAngle != builtEndAngle) {
			Build();
		}
	}

	void Build() {
		builtStartAngle = startAngle;
		builtEndAngle = endAngle;
		// Segment count scales with the sweep. For example, 36 per circle over 0 to 90 degrees
		// gives 9 segments. Max keeps it at least 1 when both angles are equal.
		int segments = Mathf.Max(1, Mathf.CeilToInt(segmentsPerCircle * Mathf.Abs(endAngle - startAngle) / 360f));
		// Each step has two vertices: the outer one at index 2i and the inner one at 2i+1.
		Vector3[] vertices = new Vector3[(segments + 1) * 2];
		int[] triangles = new int[segments * 6];
		for (int i = 0; i <= segments; i++) {
			float angle = Mathf.Lerp(startAngle, endAngle, (float)i / segments) * Mathf.Deg2Rad;
			// Sin for x and cos for y make angle 0 point up (0,1) and 90 point right (1,0), so
			// angles run clockwise from the top.
			Vector3 direction = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0);
			vertices[i * 2] = direction * radius;
			vertices[i * 2 + 1] = direction * innerRadius;
			if (i < segments) {
				int t = i * 6, v = i * 2;
				// Two triangles make the quad between the outer and inner vertices of step i and
				// step i+1.
				triangles[t] = v; triangles[t + 1] = v + 2; triangles[t + 2] = v + 1;
				triangles[t + 3] = v + 1; triangles[t + 4] = v + 2; triangles[t + 5] = v + 3;
			}
		}
		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
		GetComponent<MeshFilter>().mesh = mesh;
	}
}
