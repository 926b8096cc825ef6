/*
 * At Start, and only when its mineral matches the scene's, turns on one random spark group, then
 * enables its animated children one by one after random delays.
 */
using System.Collections;
using UnityEngine;

public class MineralSpark : MonoBehaviour
{
	[SerializeField] private Mineral mineral;
	[SerializeField] private GameObject[] goldSpark = null;
	private IEnumerator Start()
	{
		if (Controller.instance.GetMineral != mineral) yield break;
		int index = Random.Range(0, goldSpark.Length);
		goldSpark[index].SetActive(true);
		// Passing true includes inactive children, which are still hidden at this point.
		Animation[] animations = goldSpark[index].GetComponentsInChildren<Animation>(true);
		for (int i = 0; i < animations.Length; i++)
		{
			yield return new WaitForSeconds(Random.Range(0.0f, 1.0f));
			animations[i].gameObject.SetActive(true);
		}
	}
}
