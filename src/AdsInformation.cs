/*
 * Keeps the most recently awakened instance in Instance and deactivates every object in Ads on
 * request.
 */
using UnityEngine;

public class AdsInformation : MonoBehaviour
{
    public static AdsInformation Instance;
    public GameObject[] Ads;

    void Awake()
    {
        Instance = this;
    }

    public void DisableAllAds()
    {
        foreach (GameObject ad in Ads)
            ad.SetActive(false);
    }
}
