/*
 * Sets the mine room and crate sprites at Start to the entries whose mineral matches the
 * controller's current mineral.
 */
using System;
using UnityEngine;

public class MineralMine : MonoBehaviour
{
	[SerializeField] private SpriteRenderer room = null;
	[SerializeField] private SpriteRenderer crate = null;
	[SerializeField] private MineralSprite[] roomSprite = null;
	[SerializeField] private MineralSprite[] crateSprite = null;
	private void Start()
	{
		// The first match in each array is used.
		room.sprite = Array.Find(roomSprite, (MineralSprite target) => { return target.mineral == Controller.instance.GetMineral; }).sprite;
		crate.sprite = Array.Find(crateSprite, (MineralSprite target) => { return target.mineral == Controller.instance.GetMineral; }).sprite;
	}
}
