/*
 * Loads the club-info asset under a fixed Addressables key through IVAddressableManager and
 * exposes it as AllClubInfoSO. A null result leaves the previous value in place, and the callback
 * runs either way.
 */
using UnityEngine;

public class IVClubInfoManager : SingletonMonoBehaviour<IVClubInfoManager>
{
    #region fields
    private const string key = "AllClubInfos";
    #endregion

    #region properties
    public IVAllClubInfoSO AllClubInfoSO { get; private set; }
    #endregion

    #region method
    public void GetClubInfosFromAddressable(System.Action onFinishedCallback = null)
    {
        StartCoroutine(SingletonMonoBehaviour<IVAddressableManager>.Instance.LoadAssetAsync<IVAllClubInfoSO>(key, true,
            (IVAllClubInfoSO result) =>
            {
                if (result != null)
                {
                    AllClubInfoSO = result;
                }

                onFinishedCallback?.Invoke();
            }, null));
    }
    #endregion
}
