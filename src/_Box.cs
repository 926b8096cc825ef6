/*
 * Moves one box along a warehouse conveyor in a repeating trip. The box goes out to the exploited
 * point, takes up to one box load of cash from the elevator, comes back to the gathering point and
 * pays that amount into the warehouse. Initialize must run before StartTransport, because every
 * leg reads the warehouse's points, properties and boosts. Whether the warehouse's Profiles is
 * null decides if the box keeps cycling or returns to rest and reports through IdleBox.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class _Box : MonoBehaviour
{
    private _Elevator elevator;
    private _Warehouse warehouse;

    private Vector3 gatheringPoint;
    private Vector3 exploitedPoint;
    private Vector3 restingPosition;
    private Transform myselfTransform;
    private Transform animatorTransform;

    private float loadingTime;
    private float conveyorSpeed;

    private double totalCashTransfer = 0d;
    private double cashAfterTransfer;
    private double cashBeforeTransfer;

    private bool isIdle = true;

    [SerializeField]
    private GameObject mineral;
    [SerializeField]
    private GameObject cashIcon;
    [SerializeField]
    private TextMeshPro cashLabel;

    private void Awake()
    {
        myselfTransform = transform;
        // The position at Awake is the resting spot the box returns to before going idle.
        restingPosition = myselfTransform.position;
    }

    public void Initialize(_Elevator elevator, _Warehouse warehouse)
    {
        this.elevator = elevator;
        this.warehouse = warehouse;
        this.gatheringPoint = warehouse.GatheringPoint;
        this.exploitedPoint = warehouse.ExploitedPoint;
    }

    public void StartTransport()
    {
        isIdle = false;
        StartCoroutine(Transport());
    }

    private IEnumerator Transport()
    {
        // Reset on each trip, so a trip that loads nothing pays zero and waits zero at the
        // gathering point.
        totalCashTransfer = 0d;

        // Speed is read again at the start of each leg, so a boost changed mid-trip takes effect
        // on the next leg.
        conveyorSpeed = warehouse.Property.conveyorSpeed * warehouse.Boosts.conveyorSpeed;

        while (myselfTransform.position != exploitedPoint)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, exploitedPoint, Time.deltaTime * conveyorSpeed);
            yield return null;
        }

        cashBeforeTransfer = elevator.Property.cash;
        if (cashBeforeTransfer > 0d)
        {
            elevator.Collect(true);

            // With a full load of 100 and a loading speed of 20, cash of 250 gives 100 / 20 = 5 s,
            // and cash of 40 gives 40 / 20 = 2 s.
            loadingTime = cashBeforeTransfer >= warehouse.Property.loadPerBox * warehouse.Boosts.loadExpansion ? (float)(warehouse.Property.loadPerBox * warehouse.Boosts.loadExpansion / (warehouse.Property.loadingSpeed * warehouse.Boosts.loadingSpeed)) : (float)(cashBeforeTransfer / (warehouse.Property.loadingSpeed * warehouse.Boosts.loadingSpeed));

            yield return new WaitForSeconds(loadingTime);

            cashAfterTransfer = elevator.Property.cash;

            // Cash is read again after the wait and capped at one box load, so any change during
            // the wait counts.
            if (cashAfterTransfer > 0d)
            {
                totalCashTransfer = cashAfterTransfer > warehouse.Property.loadPerBox * warehouse.Boosts.loadExpansion ? warehouse.Property.loadPerBox * warehouse.Boosts.loadExpansion : cashAfterTransfer;
                elevator.SetCash(-totalCashTransfer);
                cashIcon.SetActive(true);
                cashLabel.text = Utilities.ConvertCash(totalCashTransfer);
                mineral.SetActive(true);
            }
            elevator.Collect(false);
        }

        conveyorSpeed = warehouse.Property.conveyorSpeed * warehouse.Boosts.conveyorSpeed;

        while (myselfTransform.position != gatheringPoint)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, gatheringPoint, Time.deltaTime * conveyorSpeed);
            yield return null;
        }

        // Unloading takes the carried amount divided by loading speed, which is no wait when
        // nothing was carried.
        yield return new WaitForSeconds((float)(totalCashTransfer / (warehouse.Property.loadingSpeed * warehouse.Boosts.loadingSpeed)));
        warehouse.Cash(totalCashTransfer);

        cashLabel.text = string.Empty;
        cashIcon.SetActive(false);
        mineral.SetActive(false);

        if (warehouse.Profiles == null)
        {
            conveyorSpeed = warehouse.Property.conveyorSpeed * warehouse.Boosts.conveyorSpeed;

            while (myselfTransform.position != restingPosition)
            {
                myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, restingPosition, Time.deltaTime * conveyorSpeed);
                yield return null;
            }

            // Profiles is checked again on arrival, since it can be set during the trip back; if
            // so, a new trip starts straight from rest.
            if (warehouse.Profiles == null)
            {
                isIdle = true;
                warehouse.IdleBox();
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

    public bool IsIdle
    {
        get
        {
            return isIdle;
        }
    }
}
