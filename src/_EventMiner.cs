/*
 * Runs one miner's work cycle as a coroutine. StartMining marks it busy and starts Mining, which
 * walks to the dig point, waits a dig time, carries the load back and adds workerCapacity to the
 * shaft's cash. Initialize must run before StartMining, because Animate reads the shaft's
 * properties and boosts. Without a manager the miner walks back to its starting spot and reports
 * idle through IdleMiner; otherwise it starts another cycle.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// One miner of an event shaft. Loops walk to the rock face, dig, carry the load back, then rests
/// only while the shaft has no manager.
/// </summary>
public class _EventMiner : MonoBehaviour
{
	public bool IsIdle { get { return isIdle; } }
	private bool isIdle = true;
	private Animator animator;
	private _EventMineShaft mineShaft;
	private float miningTime;
	private float walkingSpeed;
	private Vector3 gatheringPoint;
	private Vector3 exploitedPoint;
	private Vector3 restingPosition;
	private Transform myselfTransform;
	private Transform animatorTransform;

	private void Awake()
	{
		myselfTransform = transform;
		// Captured in Awake, so the resting spot is where the miner was placed.
		restingPosition = myselfTransform.position;
		animator = GetComponentInChildren<Animator>();
		animatorTransform = animator.transform;
	}

	public void Initialize(_EventMineShaft mineShaft)
	{
		this.mineShaft = mineShaft;
		gatheringPoint = mineShaft.GatheringPoint;
		// Keeps the miner's own offset and shifts it by the shaft's width. Example: a miner at x=1
		// with points at x=0 and x=5 digs at x=6.
		exploitedPoint = transform.position + Vector3.right * (mineShaft.ExploitedPoint.x - mineShaft.GatheringPoint.x);
	}

	public void StartMining()
	{
		isIdle = false;
		StartCoroutine(Mining());
	}

	private void Animate(string clip, float speed = 1)
	{
		switch (clip)
		{
			case "Walk":
			case "Collect":
				walkingSpeed = mineShaft.Property.walkingSpeed * speed;
				break;
			case "Digging":
				// Example: capacity 10, miningSpeed 2 and boost 2 give a 2.5 second dig.
				miningTime = (float)(mineShaft.Property.workerCapacity / (mineShaft.Property.miningSpeed * speed));
				break;
		}

		animator.speed = speed;
		animator.Play(clip);
	}

	private IEnumerator Mining()
	{
		Animate("Walk", mineShaft.Boosts.walkingSpeed);

		while (myselfTransform.position != exploitedPoint)
		{
			myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, exploitedPoint, Time.deltaTime * walkingSpeed);
			yield return null;
		}

		Animate("Digging", mineShaft.Boosts.miningSpeed);
		yield return new WaitForSeconds(miningTime);
		// Turns to face the way back; the turn after the return restores it, so both must stay
		// paired.
		animatorTransform.eulerAngles += Vector3.up * 180;
		Animate("Collect", mineShaft.Boosts.walkingSpeed);

		while (myselfTransform.position != gatheringPoint)
		{
			myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, gatheringPoint, Time.deltaTime * walkingSpeed);
			yield return null;
		}

		animatorTransform.eulerAngles += Vector3.up * 180;
		mineShaft.SetCash(mineShaft.Property.workerCapacity);

		if (mineShaft.Profiles == null)
		{
			Animate("Walk", mineShaft.Boosts.walkingSpeed);

			while (myselfTransform.position != restingPosition)
			{
				myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, restingPosition, Time.deltaTime * walkingSpeed);
				yield return null;
			}

			// Checked again on arrival, because a manager may have been assigned during the walk
			// back.
			if (mineShaft.Profiles == null)
			{
				isIdle = true;
				mineShaft.IdleMiner();
				Animate("Idle");
			}
			else StartCoroutine(Mining());
		}
		else StartCoroutine(Mining());
	}
}
