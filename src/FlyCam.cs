/*
 * Scrolls the camera vertically when the player holds the mouse or touch for pressedTime seconds
 * and then drags. Each drag frame sets a target height clamped to minPosition..maxPosition, and
 * the camera eases toward it every frame; turning CanDrag off clears the drag state.
 */
using UnityEngine;

public class FlyCam : MonoBehaviour
{
    private float timer;

    [SerializeField] private bool canDrag = true;
    [SerializeField] private bool onDrag;

    [SerializeField] private float dragSpeed;
    [SerializeField] private float smoothTime;
    [SerializeField] private float cameraFixed;
    [SerializeField] private float pressedTime;

    [SerializeField] private float minPosition;
    [SerializeField] private float maxPosition;

    private Vector3 offset;
    private Vector3 target;

    private Camera mainCamera;
    private Vector3 touchPosition;
    private Transform cacheTransform;
    private RabbitEarFix rabbitEarFix;

    private void Start()
    {
        mainCamera = Camera.main;
        cacheTransform = transform;
        rabbitEarFix = GetComponent<RabbitEarFix>();

        // Orthographic size is cameraFixed divided by aspect, except that a 0.75 aspect is treated
        // as 0.5625: cameraFixed 5.625 gives size 10 there.
        if (Mathf.Approximately(mainCamera.aspect, 0.75f))
        {
            mainCamera.orthographicSize = cameraFixed / 0.5625f;
        }
        else
        {
            mainCamera.orthographicSize = cameraFixed / mainCamera.aspect;
        }
    }

    public bool CanDrag { set { canDrag = value; if (!canDrag) Reset(); } }

    private void Update()
    {
        if (!canDrag) return;

        if (!onDrag)
        {
            if (Input.GetMouseButtonDown(0))
            {
                touchPosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
                // Starts the hold timer; dragging begins only once it runs out, because releasing
                // earlier calls Reset and zeroes it.
                timer = pressedTime;
            }

            if (timer > 0)
            {
                timer -= Time.deltaTime;
                if (timer <= 0) onDrag = true;
            }
        }

        if (onDrag && Input.GetMouseButton(0))
        {
            offset = mainCamera.ScreenToWorldPoint(Input.mousePosition) - touchPosition;
            offset *= dragSpeed;

            // The camera moves opposite the finger: the world-space distance from the press point,
            // times dragSpeed, is subtracted from the current height.
            float y = Mathf.Clamp(cacheTransform.position.y - offset.y, minPosition, maxPosition);
            target = new Vector3(cacheTransform.position.x, y, cacheTransform.position.z);
        }

        if (Input.GetMouseButtonUp(0))
        {
            Reset();
        }

        // A zero target means none has been set yet. Reset keeps target, so the camera keeps
        // easing after release.
        if (target != Vector3.zero)
        {
            cacheTransform.position = Vector3.Lerp(cacheTransform.position, target, Time.deltaTime * smoothTime);
        }
    }

    private void Reset()
    {
        timer = 0;
        onDrag = false;
        offset = touchPosition = Vector3.zero;
    }
}
