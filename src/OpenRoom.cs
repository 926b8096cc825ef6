/*
 * Two private handlers: one plays the build sound and shakes the skill scroll view, the other
 * destroys this object.
 */
using UnityEngine;

public class OpenRoom : MonoBehaviour
{
    private void Shake()
    {
        Sound.instance.Play("Build");
        SkillBuilder.instance.ScrollViewShake();
    }

    private void DestroySelf()
    {
        Destroy(gameObject);
    }
}
