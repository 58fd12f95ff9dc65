/*
 * Publishes the most recently awakened instance as Instance, deactivates each offer object on
 * DisableAllAds, and passes a fixed PayPal payment link to Application.OpenURL.
 */
using UnityEngine;

public class BuyManager : MonoBehaviour
{
    public static BuyManager Instance;
    public GameObject[] Offers;

    void Awake()
    {
        Instance = this;
    }

    public void DisableAllAds()
    {
        foreach (GameObject offer in Offers)
            offer.SetActive(false);
    }

    public void OpenPayPal()
    {
        Application.OpenURL("https://www.paypal.com/cgi-bin/webscr?cmd=_xclick&business=sales%40vendor.example");
    }
}
