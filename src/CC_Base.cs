/*
 * Base of the screen effects: gives each effect the material it sets its values on and blits the
 * frame through, made once from the effect's shader.
 */
using UnityEngine;

public class CC_Base : MonoBehaviour {
	public Shader shader;
	private Material _material;

	protected Material material {
		get {
			if (_material == null) {
				_material = new Material(shader);
			}
			return _material;
		}
	}
}
