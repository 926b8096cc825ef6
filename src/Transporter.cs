using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One transporter of the warehouse: walks to the elevator's top station, loads what the elevator
/// brought up, walks back and pays it in as the player's cash, then loops while a manager is
/// assigned.
/// </summary>
public class Transporter : MonoBehaviour
{
    private Warehouse warehouse = null;
    private Vector3 gatheringPoint = Vector3.zero; // The warehouse, where the load is paid in.
    private Vector3 exploitedPoint = Vector3.zero; // The elevator's top station, where it is loaded.
    private Vector3 restingPosition = Vector3.zero; // Where it waits while no manager is assigned.
    private Transform myselfTransform = null;
    private bool isIdle = true;

    private void Awake()
    {
        myselfTransform = transform;
        // The spawn position is kept as the place it rests at between taps.
        restingPosition = myselfTransform.position;
    }

    public void Initialize(Warehouse warehouse)
    {
        this.warehouse = warehouse;
        gatheringPoint = warehouse.GatheringPoint;
        exploitedPoint = warehouse.ExploitedPoint;
    }

    public void StartTransport()
    {
        isIdle = false;
        StartCoroutine(Transport());
    }

    /// <summary>
    /// One trip. It restarts itself as a new coroutine instead of looping, so there is only ever
    /// one trip running per transporter for as long as StartTransport is only called on idle ones.
    /// </summary>
    private IEnumerator Transport()
    {
        double load = 0;
        // Load and loading speed follow the transporter skin, as the warehouse popup shows them.
        float skinEffective = Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Transporter);

        // Exact equality works because MoveTowards lands exactly on its target.
        while (myselfTransform.position != exploitedPoint)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, exploitedPoint, Time.deltaTime * WalkingSpeed);
            yield return null;
        }

        double capacity = warehouse.Property.loadPerTransporter * warehouse.Boosts.loadExpansion * skinEffective;
        if (Elevator.instance.Property.cash > 0)
        {
            yield return new WaitForSeconds((float)(Math.Min(Elevator.instance.Property.cash, capacity) / LoadingSpeed(skinEffective)));

            // Read again after the wait: another transporter may have taken some meanwhile, or the
            // cabin brought more.
            load = Math.Min(Elevator.instance.Property.cash, capacity);
            Elevator.instance.SetCash(-load);
        }

        while (myselfTransform.position != gatheringPoint)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, gatheringPoint, Time.deltaTime * WalkingSpeed);
            yield return null;
        }

        // Unloading takes as long as loading: a trip counts two loadings (GetTotalPerformance loop
        // 2), and the cash is paid once it is done.
        if (load > 0)
        {
            yield return new WaitForSeconds((float)(load / LoadingSpeed(skinEffective)));
            warehouse.Cash(load);
        }

        if (warehouse.Profiles == null)
        {
            while (myselfTransform.position != restingPosition)
            {
                myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, restingPosition, Time.deltaTime * WalkingSpeed);
                yield return null;
            }
            // Checked again because a manager may have been assigned during the walk back.
            if (warehouse.Profiles == null)
            {
                isIdle = true;
                warehouse.IdleTransporter();
            }
            else
            {
                StartCoroutine(Transport());
            }
        }
        else
        {
            StartCoroutine(Transport());
        }
    }

    /// <summary>Read every frame, so a walking boost that starts or ends mid-walk applies at once.</summary>
    private float WalkingSpeed
    {
        get { return warehouse.Property.walkingSpeed * warehouse.Boosts.walkingSpeed; }
    }

    private double LoadingSpeed(float skinEffective)
    {
        return warehouse.Property.loadingSpeed * warehouse.Boosts.loadingSpeed * skinEffective;
    }

    public bool IsIdle
    {
        get { return isIdle; }
    }
}
