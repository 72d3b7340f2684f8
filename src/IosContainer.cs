/*
 * Calling Init destroys the GameObject this component is on, together with its components.
 */
using UnityEngine;

public class IosContainer : MonoBehaviour
{
    public void Init()
    {
        Destroy(gameObject);
    }
}
