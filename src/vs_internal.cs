/*
 * Copies the main camera's background colour to a child camera and keeps only the newest instance,
 * destroying any earlier one's object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class vs_internal : MonoBehaviour
{
    public static vs_internal instance;
    void Awake()
    {
        GetComponentInChildren<Camera>().backgroundColor = Camera.main.backgroundColor;

        if (instance == null)
        {
            instance = this;
            return;
        }
        Destroy(instance.gameObject);
        instance = this;
    }
}
