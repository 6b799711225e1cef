/*
 * Child helpers for the scripts: the direct children of a Transform or a GameObject, and a named
 * child of a GameObject (inactive ones included, as Transform.Find finds them).
 */
using UnityEngine;

public static class TransformExtensionMethods {

	public static Transform[] Children(this Transform parent) {
		Transform[] children = new Transform[parent.childCount];
		for (int i = 0; i < children.Length; i++) {
			children[i] = parent.GetChild(i);
		}
		return children;
	}

	public static GameObject[] Children(this GameObject parent) {
		Transform[] childTransforms = parent.transform.Children();
		GameObject[] children = new GameObject[childTransforms.Length];
		for (int i = 0; i < children.Length; i++) {
			children[i] = childTransforms[i].gameObject;
		}
		return children;
	}

	public static GameObject FindChild(this GameObject parent, string name) {
		Transform child = parent.transform.Find(name);
		return child != null ? child.gameObject : null;
	}
}
