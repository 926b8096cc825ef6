using System.Collections;
using UnityEngine;

/// <summary>
/// One transporter of the event warehouse. Loops walk to the elevator, load its stock, carry it
/// back and unload at the warehouse, then rests only while the warehouse has no manager.
/// </summary>
public class _EventTransporter : MonoBehaviour
{
	public bool IsIdle { get { return isIdle; } }
	private bool isIdle = true;
	private Animator animator;
	private _EventElevator elevator;
	private _EventWarehouse warehouse;
	private float walkingSpeed;
	private Vector3 gatheringPoint;
	private Vector3 exploitedPoint;
	private Vector3 restingPosition;
	private Transform myselfTransform;
	private Transform animatorTransform;

	private void Awake()
	{
		myselfTransform = transform;
		// Captured in Awake, so the resting spot is where the transporter was placed.
		restingPosition = myselfTransform.position;
		animator = GetComponentInChildren<Animator>();
		animatorTransform = animator.transform;
	}

	public void Initialize(_EventWarehouse warehouse, _EventElevator elevator)
	{
		this.warehouse = warehouse;
		this.elevator = elevator;
		gatheringPoint = warehouse.GatheringPoint;
		// Keeps the transporter's own spacing and moves it left by the trip's length, so
		// transporters queue at the elevator side as they rest at the warehouse side.
		exploitedPoint = transform.position - Vector3.right * warehouse.Distance;
	}

	public void StartTransport()
	{
		isIdle = false;
		StartCoroutine(Transport());
	}

	private void Animate(string clip, float speed = 1)
	{
		if (clip == "Walk" || clip == "Carry")
			walkingSpeed = warehouse.Property.walkingSpeed * speed;

		animator.speed = speed;
		animator.Play(clip);
	}

	private IEnumerator Transport()
	{
		Animate("Walk", warehouse.Boosts.walkingSpeed);

		while (myselfTransform.position != exploitedPoint)
		{
			myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, exploitedPoint, Time.deltaTime * walkingSpeed);
			yield return null;
		}

		double capacity = warehouse.Property.loadPerTransporter * warehouse.Boosts.loadExpansion;
		double loadingSpeed = warehouse.Property.loadingSpeed * warehouse.Boosts.loadingSpeed;

		// Loading takes as long as the stock waiting at the top, up to a full load.
		Animate("Loading", warehouse.Boosts.loadingSpeed);
		yield return new WaitForSeconds((float)(System.Math.Min(elevator.Property.cash, capacity) / loadingSpeed));
		// Read again after the wait: other transporters and the cabin change the stock meanwhile.
		double load = System.Math.Min(elevator.Property.cash, capacity);
		elevator.SetCash(-load);

		// Turns to face the way back; the second turn restores it, so both must stay paired.
		animatorTransform.eulerAngles += Vector3.up * 180;
		Animate("Carry", warehouse.Boosts.walkingSpeed);

		while (myselfTransform.position != gatheringPoint)
		{
			myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, gatheringPoint, Time.deltaTime * walkingSpeed);
			yield return null;
		}

		animatorTransform.eulerAngles += Vector3.up * 180;

		// Unloading takes as long as loading did; this is the second load step of the trip.
		Animate("Loading", warehouse.Boosts.loadingSpeed);
		yield return new WaitForSeconds((float)(load / loadingSpeed));
		warehouse.Cash(load);

		if (warehouse.Profiles == null)
		{
			Animate("Walk", warehouse.Boosts.walkingSpeed);

			while (myselfTransform.position != restingPosition)
			{
				myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, restingPosition, Time.deltaTime * walkingSpeed);
				yield return null;
			}

			// Checked again on arrival: a manager may have been assigned during the walk back.
			if (warehouse.Profiles == null)
			{
				isIdle = true;
				warehouse.IdleTransporter();
				Animate("Idle");
			}
			else StartCoroutine(Transport());
		}
		else StartCoroutine(Transport());
	}
}
