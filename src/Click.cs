/*
 * Shows a tap effect in the world where a short click or touch is released. Presses held for
 * touchTime or longer show nothing. Effects are pooled: an inactive one is moved and reactivated,
 * and a new one is instantiated and added to the pool only when all are active.
 */
using UnityEngine;
using System.Collections.Generic;

public class Click : MonoBehaviour 
{
    private bool touch = false;
    private float time = 0;
    private List<GameObject> pool;

    [SerializeField]
    private float touchTime;
    [SerializeField]
    private GameObject effect;

    private void Start() 
    {
        pool = new List<GameObject>();    
    }

    private void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            touch = true;
        }

        if(touch)
        {
            // Time builds up from the press, and the release check compares it with touchTime
            // before resetting it.
            time += Time.deltaTime;
        }

        if(Input.GetMouseButtonUp(0))
        {
            if(time < touchTime)
            {
                Spawn();
            }
            time = 0;
            touch = false;
        }
    }

    private void Spawn()
    {
        Vector3 position = Input.mousePosition;
        // ScreenToWorldPoint needs a depth, here 10 units in front of the camera, and z is then
        // flattened to 0.
        position.z = 10f;
        position = Camera.main.ScreenToWorldPoint(position);
        position.z = 0f;

        GameObject tapEffect = pool.Find(target => target.activeInHierarchy == false);

        if(tapEffect != null)
        {
            tapEffect.transform.position = position;
            tapEffect.SetActive(true);
        }
        else
        {
            tapEffect = Instantiate(effect, position, Quaternion.identity);
            pool.Add(tapEffect);
        }
    }
}
