/*
 * Holds a coroutine that waits four seconds and then activates the child objects named Loader and
 * LoadingText.
 */
using UnityEngine;
using System.Collections;

public class DiscoverSceneLoader : MonoBehaviour
{

	void Start ()
	{
		StartCoroutine(ViewLoaderRoutine());
	}

	private IEnumerator ViewLoaderRoutine()
	{
		yield return new WaitForSeconds(4);

		this.transform.Find("Loader").gameObject.SetActive(true);
		this.transform.Find("LoadingText").gameObject.SetActive(true);
	}
}
