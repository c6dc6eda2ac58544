/*
 * Wraps Unity Ads for plain and rewarded video ads. Awake initializes the SDK once, and each show
 * method either plays an ad or, if none is ready, starts initialization when online. The rewarded
 * path reports its outcome through RewardAdsResult, which is the only place the reward is granted
 * through the shared UI reference.
 */
using UnityEngine;
using UnityEngine.Advertisements;
public class Ads : MonoBehaviour
{
    public UI ui;
    private void Awake()
    {
        if (!Advertisement.isInitialized)
        {
            Advertisement.Initialize("YOUR_GAME_ID");
        }
    }
    /// <summary>
    /// Any reachability other than NotReachable, whether carrier data or local network, counts as
    /// online.
    /// </summary>
    public bool InternetStatus()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            return true;
        }
        else
            return false;
    }
    /// <summary>
    /// The rewarded placement must be ready and the device online at the same time.
    /// </summary>
    public bool HaveReward()
    {
        if (Advertisement.IsReady("rewardedVideo") && InternetStatus())
        {
            return true;
        }
        else
            return false;
    }
    /// <summary>
    /// The return value tells whether an ad can be expected, not whether one played. Once online,
    /// it returns true even when nothing is shown and only initialization is started. It returns
    /// false only when no ad is ready and the device is offline.
    /// </summary>
    public bool ShowReward()
    {
        var options = new ShowOptions { resultCallback = RewardAdsResult };
        if (Advertisement.IsReady("rewardedVideo"))
        {
            Advertisement.Show("rewardedVideo", options);
            return true;
        }
        else
        {
            if (InternetStatus() && !Advertisement.isInitialized)
            {
                Advertisement.Initialize("YOUR_GAME_ID");
                return true;
            }
            else if (InternetStatus() && Advertisement.isInitialized)
            {
                return true;
            }
            else
                return false;
        }
    }
    /// <summary>
    /// Only a finished view grants the award; skipped and failed views end without any effect.
    /// </summary>
    public void RewardAdsResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                ui.GetAdsAward();
                break;
            case ShowResult.Skipped:
                break;

            case ShowResult.Failed:
                break;
        }
    }
    /// <summary>
    /// Uses the same return rules as ShowReward, but on the "video" placement with no result
    /// callback, so no reward follows.
    /// </summary>
    public bool ShowAds()
    {
        if (Advertisement.IsReady("video"))
        {
            Advertisement.Show("video");
            return true;
        }
        else
        {
            if (InternetStatus() && !Advertisement.isInitialized)
            {
                Advertisement.Initialize("YOUR_GAME_ID");
                return true;
            }
            else if (InternetStatus() && Advertisement.isInitialized)
            {
                return true;
            }
            else
                return false;
        }
    }
}
