/*
 * Moves a cash pickup in two legs and credits its amount when it arrives. Initialize stores the
 * amount and targets and sets step to 1. Step 1 eases toward a fixed point, and step 2 follows the
 * lastTarget transform as it moves. Within 0.2 units of lastTarget the cash goes to Controller and
 * the object is deactivated. Step 0 leaves the object idle.
 */
using UnityEngine;

public class CashItem : MonoBehaviour
{
    private int step;
    private double cash;
    private float speed;
    private Vector3 firstTarget;
    private Transform lastTarget;

    [SerializeField]
    private float lastSpeed;
    [SerializeField]
    private float firstSpeed;

    public void Initialize(double cash, Vector3 firstTarget, Transform lastTarget)
    {
        this.cash = cash;
        this.lastTarget = lastTarget;
        this.firstTarget = firstTarget;
        this.speed = firstSpeed;
        this.step = 1;
    }

    private void Update()
    {
        if(step == 0)
        {
            return;
        }

        if(step == 1)
        {
            // Slerp by deltaTime times speed covers a fraction of the remaining gap each frame, so
            // the motion slows near the target and the 0.2 threshold ends the leg.
            transform.position = Vector3.Slerp(transform.position, firstTarget, Time.deltaTime * speed);
            if(Vector3.Distance(transform.position, firstTarget) < 0.2f)
            {
                speed = lastSpeed;
                step = 2;
            }
        }
        else if(step == 2)
        {
            transform.position = Vector3.Slerp(transform.position, lastTarget.position, Time.deltaTime * speed);
            if(Vector3.Distance(transform.position, lastTarget.position) < 0.2f)
            {
                // Step is reset before deactivation, so the cash is credited once unless
                // Initialize is called again.
                step = 0;
                Controller.instance.SetCash(cash);
                Sound.instance.Play("Cash");
                gameObject.SetActive(false);
            }
        }
    }
}
