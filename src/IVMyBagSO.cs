/*
 * Holds a player's golf bag as a list of club-info copies and picks clubs from it. Init fills the
 * list with fresh instances of every club from the full club set, so edits never touch the source
 * assets. GetClubByDistance sorts by distance to search, then sorts back by type, and GetClubUp
 * and GetClubDown step through that type order. The list order is shared state that these methods
 * depend on. ToJson saves the bag, and FromJson writes saved distances, swing-stick flags and
 * inclusion flags onto the existing clubs, which it matches by type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;


[CreateAssetMenu(fileName = "MyBag", menuName = "ScriptableObject/MyBag")]
public class IVMyBagSO : ScriptableObject
{
    public string myBagName = "";
    public List<IVClubInfoSO> clubs = new();

    public void Init(IVAllClubInfoSO allClubInfo)
    {
        // Clearing first means repeated calls leave exactly one copy of each club, not duplicates.
        clubs.Clear();
        for (int i = 0; i < allClubInfo.clubInfos.Length; i++)
        {
            IVClubInfoSO temp = Instantiate(allClubInfo.clubInfos[i]);
            clubs.Add(temp);
        }
    }
    public void OnEnable()
    {
        // DontSave keeps this runtime object from being written into scenes or assets.
        hideFlags = HideFlags.DontSave;
    }

    public void SortingByType()
    {
        clubs.Sort((a, b) => a.CompareByType(b));
    }

    public void SortingByDistance()
    {
        clubs.Sort((a, b) => a.CompareByDistance(b));
    }

    /// <summary>
    /// 남아있는 거리에 따른 적합한 클럽을 반환
    /// </summary>
    public IVClubInfoSO GetClubByDistance(float targetDistance, bool isTeeShot, bool isPutt)
    {
        // Sorting by distance fixes the scan order: minClub becomes the first eligible club in
        // that order.
        SortingByDistance();

        IVClubInfoSO driver = null;
        IVClubInfoSO minClub = null;
        IVClubInfoSO maxClub = null;
        IVClubInfoSO putter = null;

        // max, min, driver, putter 찾기
        for (int i = 0; i < clubs.Count; i++)
        {
            // Clubs left out of the bag are never candidates, not even as driver or putter.
            if (clubs[i].isIncludedInBag != true)
                continue;

            if (clubs[i].type == IVClubTypeEnum.Driver)
            {
                driver = clubs[i];
            }
            else if (clubs[i].type == IVClubTypeEnum.Putter)
            {
                putter = clubs[i];
            }

            // Driver and putter are recorded before this check, so a non-tee shot still knows the
            // driver for the fallback below, but the driver never becomes minClub or maxClub.
            if (clubs[i].type == IVClubTypeEnum.Driver && !isTeeShot)
                continue;

            if (minClub == null)
            {
                // 최소 클럽 큰 타수도 없으면 최솟값(첫번째 클럽)
                minClub = clubs[i];
            }

            // Flooring makes a remaining distance of 152.7 compare as 152.
            int targetDist = Mathf.FloorToInt(targetDistance);

            // 적절한 클럽을 탐색.
            if (clubs[i].targetDistance >= targetDist)
            {
                // Only clubs at or beyond the target are kept, and the nearest one wins. For
                // target 152 with 150, 160 and 170, the 150 is skipped, 160 is kept, and 170 loses
                // because 18 is not less than 8. On a tie, the earlier club stays.
                if (maxClub != null)
                {
                    float maxDist = maxClub.targetDistance - targetDist;
                    if (Mathf.Abs(clubs[i].targetDistance - targetDist) < Mathf.Abs(maxDist))
                    {
                        // 더 가까운거리의 클럽을 찾음
                        maxClub = clubs[i];
                    }
                }
                else
                {
                    maxClub = clubs[i];
                }
            }
        }

        // type 기준 오름차순으로 정렬
        SortingByType();

        // Return order: the putter when putting, then the nearest club that reaches, then the
        // driver on a tee shot, then the shortest eligible club.
        if (isPutt)
        {
            if (putter != null)
                return putter;
        }
        if (maxClub != null)
            return maxClub;

        if (isTeeShot && driver != null)
            return driver;

        // When nothing reaches and the first eligible club is the putter on a full shot, the
        // driver is returned instead. That can be null if no driver is in the bag.
        if (!isPutt && minClub.type == IVClubTypeEnum.Putter) // 퍼팅아닐때 putter가 minClub이면 driver 반환
            return driver;

        // return minClub & 찾지 못하면 최대값(첫번째 클럽)
        return minClub;
    }

    public IVClubInfoSO GetClubUp(IVClubInfoSO current)
    {
        int iter = 0;
        // If current is not found, iter ends at clubs.Count and the backward walk starts from the
        // last club.
        for (; iter < clubs.Count; iter++)
        {
            if (current == clubs[iter]) break;
        }

        while (--iter >= 0)
        {
            if (clubs[iter].isIncludedInBag) break;
        }

        // When no included club lies before current, current is returned unchanged.
        if (iter < 0)
            return current;

        return clubs[iter];
    }

    public IVClubInfoSO GetClubDown(IVClubInfoSO current, bool canPutter)
    {
        int iter = 0;
        for (; iter < clubs.Count; iter++)
        {
            if (current == clubs[iter]) break;
        }

        // Without canPutter, the last list entry is excluded from the downward search.
        int end = canPutter ? clubs.Count - 1 : clubs.Count - 2;

        while (++iter <= end)
        {
            if (clubs[iter].isIncludedInBag) break;
        }

        // Running past end, including when current was not found, returns current unchanged.
        if (iter > end)
            return current;

        return clubs[iter];
    }

    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// Only clubs present in the JSON are updated. The other clubs and the list order keep their
    /// current state.
    /// </summary>
    public void FromJson(string json)
    {
        IVMyBagSO jsonData = JsonConvert.DeserializeObject<IVMyBagSO>(json, new NestedSOCreationConverter<IVMyBagSO>());

        myBagName = jsonData.myBagName;

        for (int i = 0; i < jsonData.clubs.Count; i++)
        {
            IVClubInfoSO jsonClub = jsonData.clubs[i];
            IVClubInfoSO club = clubs.Find(club => club.type == jsonClub.type);
            club.targetDistance = jsonClub.targetDistance;
            club.isSwingStick = jsonClub.isSwingStick;
            club.isIncludedInBag = jsonClub.isIncludedInBag;
        }
    }
}
