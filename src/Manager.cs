/*
 * Sets myInstance to the most recently awakened instance and, on DisableAllAds, deactivates each
 * object in Ads.
 */
using UnityEngine;

namespace VelsaTra
{
    public class Manager : MonoBehaviour
    {
        public static Manager myInstance;
        public bool ads = true;
        public bool AllowQuit;
        public GameObject[] Ads;

        void Awake()
        {
            myInstance = this;
        }

        public void DisableAllAds()
        {
            foreach (GameObject ad in Ads)
                ad.SetActive(false);
        }
    }
}
