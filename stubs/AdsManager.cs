// Stand-in for the ad service, which can't be had here: no ad is fetched or shown, ShowAds only
// logs that one was.
using UnityEngine;

public class AdsManager : MonoBehaviour
{
    public static AdsManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    public void ShowAds()
    {
        Debug.Log("ad shown");
    }
}
