/*
 * Waits frame by frame until club info is available, then prepares every player asset. For each
 * player it runs the asset's setup, fills its bag from all clubs, applies saved player and bag
 * data from PlayerPrefs when present, and finally resets it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IVPlayerSOInitializer : MonoBehaviour
{
    [SerializeField]
    private List<IVPlayerInfoSO> _playerList;

    private void Awake()
    {
        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        while (SingletonMonoBehaviour<IVClubInfoManager>.Instance.AllClubInfoSO == null)
        {
            yield return null;
        }

        for (int i = 0; i < _playerList.Count; i++)
        {
            _playerList[i].Awake();
            _playerList[i].myBag.Init(SingletonMonoBehaviour<IVClubInfoManager>.Instance.AllClubInfoSO);

            string playerJson = PlayerPrefs.GetString(string.Format("Player{0}", _playerList[i].ID), string.Empty);
            if (playerJson != string.Empty)
            {
                _playerList[i].FromJson(playerJson);
            }

            // Bag data is keyed by list position plus one, while player data is keyed by the
            // player's ID.
            string bagJson = PlayerPrefs.GetString(string.Format("MyBag{0}", i + 1), string.Empty);
            if (bagJson != string.Empty)
            {
                _playerList[i].myBag.FromJson(bagJson);
            }

            _playerList[i].Reset();
        }
    }
}
