// Stand-in for an interstitial ad service, used by serverManager: loads and "shows" an ad by logging.
using UnityEngine;

namespace Ads
{
    public class InterstitialAd
    {
        private readonly string unitId;
        private bool loaded;

        public InterstitialAd(string unitId)
        {
            this.unitId = unitId;
        }

        public void Load()
        {
            loaded = true;
            Debug.Log("ad loaded: " + unitId);
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            Debug.Log("ad shown: " + unitId);
            loaded = false;
        }
    }
}
