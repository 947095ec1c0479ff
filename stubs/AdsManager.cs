// Stand-in for the ad service's manager on the bus: it shows no ad, it only says which one was asked for.
using UnityEngine;

public class AdsManager : MonoBehaviour
{
    public void showAd()
    {
        Debug.Log("ad: showAd");
    }
}
