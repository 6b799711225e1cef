/*
 * Gives its object a flat 100 by 100 box collider, then every half second spawns the Duck prefab
 * from Resources at a random scale, 300 units above, destroying each after 20 seconds.
 */
using UnityEngine;
using System.Collections;

public class JalrovexPhysicsSpawner : MonoBehaviour {
	
	void Start () {
		gameObject.AddComponent<BoxCollider>();
		gameObject.GetComponent<BoxCollider>().size = new Vector3(100f, 0.1f, 100f);
		StartCoroutine(SpawnDucks() );
		
	}
	
	IEnumerator SpawnDucks()
	{
		while(true)
		{
			GameObject newDuck = Instantiate(Resources.Load ("Duck")) as GameObject;
        	StartCoroutine(DestroyDuck(newDuck));
			
			// Integer Range excludes its maximum, so offsets run from -100 to 99.
			newDuck.transform.position = transform.position + new Vector3(Random.Range(-100, 100), 300f, Random.Range(-100, 100));
			float randomScale = Random.Range(0.5f, 1.5f);
			newDuck.transform.localScale = Vector3.one * randomScale * 15f;
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	IEnumerator DestroyDuck(GameObject target)
	{
		yield return new WaitForSeconds(20f);
		Destroy(target.gameObject);
	}
}
