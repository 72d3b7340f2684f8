/*
 * Holds golf course data loaded from Addressables and maps the 18 played holes onto course
 * numbers. GetCourseInfoListFromAddressable fills the course dictionary and the thumbnail atlas,
 * and it must finish before any lookup. InitGameCourse then picks two nine-hole blocks, and
 * HoleNum selects the current entry. The par and distance properties read the course chosen by
 * IVGameSettingManager.GM_Course, using the 1-based course number minus one as the index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.U2D;

public class IVGolfCourseManager : SingletonMonoBehaviour<IVGolfCourseManager>
{
    /// <summary>
    /// Golf Course Information Dictionary: Key, Value = ( CourseID(Addressable Key), CourseInfo )
    /// </summary>
    string key = "golf_course_info_datas";
    /// <summary>
    /// Keyed by each entry's id and filled only by GetCourseInfoListFromAddressable, where a
    /// repeated id makes Dictionary.Add throw.
    /// </summary>
    private Dictionary<int, GolfCourseInfo> _golfcourse_dic = new Dictionary<int, GolfCourseInfo>();

    /// <summary>
    /// Game HoleNum : 0 ~ 17
    /// </summary>
    public int HoleNum { get; set; }

    // Count of hole assets instantiated by IVAddressableManager.
    public int LoadedAssetSize { get; set; }

    /// <summary>
    /// GameCourse Num : 1 ~
    /// </summary>
    private int[] _courseNum = new int[CommonConstants.NUMBER_OF_HOLES_18];
    public int CourseNum => _courseNum[HoleNum];

    public int CurrentHolePar
    {
        get
        {
            // Course numbers start at 1 while parInfo is 0-based, hence the minus one; the same
            // holds for distanceInfo below.
            return SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.parInfo[CourseNum - 1]; // Par
        }
    }

    public float CurrentHoleDistance
    {
        get
        {
            return SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.distanceInfo[CourseNum - 1]; // Distance
        }
    }

    public SpriteAtlas Thumbnails { get; private set; }

    public GolfCourseInfo CurrentGCInfo => GetGCInfo(IVGameSettingManager.GM_Course);

    /// <summary> Golf Course 설정 </summary>
    public void InitGameCourse(int front9Hole, int back9Hole)
    {
        // Each block index selects a consecutive run of course numbers starting at block ×
        // NUMBER_OF_HOLES_9 + 1. For example, if NUMBER_OF_HOLES_9 is 9, front9Hole 0 and
        // back9Hole 2 give holes 0–8 the course numbers 1–9 and holes 9–17 the course numbers
        // 19–27.
        int front9CourseNum = front9Hole * CommonConstants.NUMBER_OF_HOLES_9 + 1;
        int back9CourseNum = back9Hole * CommonConstants.NUMBER_OF_HOLES_9 + 1;

        for (int i = 0; i < CommonConstants.NUMBER_OF_HOLES_18; i++)
        {
            if (i < CommonConstants.NUMBER_OF_HOLES_9)
            {
                _courseNum[i] = front9CourseNum + i;
            }
            else
            {
                _courseNum[i] = back9CourseNum + i - CommonConstants.NUMBER_OF_HOLES_9;
            }
        }

        // Marks that no hole has started yet; CourseNum and the par and distance properties need
        // HoleNum at 0 or above before they are read.
        HoleNum = -1;
    }

    /// <summary> Golf Course 정보 가져오기 </summary>
    public GolfCourseInfo GetGCInfo(int key)
    {
        if (_golfcourse_dic.TryGetValue(key, out var value))
        {
            return value;
        }
        else
        {
            // An unknown key falls back to the course with id 1 instead of returning null.
            return _golfcourse_dic[1];
        }
    }

    /// <summary> Golf Courses 개수 </summary>
    public int GCInfoDictionaryCount => _golfcourse_dic.Count;

    public string GetCourseNameFolder(int key)
    {
        if (_golfcourse_dic.TryGetValue(key, out var value))
        {
            return value.folder;
        }
        else
        {
            return string.Empty;
        }
    }

    public int[] GetParInfoArray()
    {
        int[] parArray = new int[CommonConstants.NUMBER_OF_HOLES_18];
        for (int h = 0; h < CommonConstants.NUMBER_OF_HOLES_18; h++)
        {
            // Maps each played hole to its par in the current course, so the result follows the
            // front and back selection made by InitGameCourse.
            parArray[h] = SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.parInfo[_courseNum[h] - 1];
        }

        return parArray;
    }

    public IEnumerator GetCourseInfoListFromAddressable(System.Action onFinishedCallback = null)
    {
        // Clearing first keeps a rerun from adding the same ids again.
        _golfcourse_dic.Clear();

        // A failure in either load hands control to this callback, which restarts the whole
        // coroutine.
        IVRetryCallback retryCallback = new IVRetryCallback(() => StartCoroutine(GetCourseInfoListFromAddressable()), IVRetryCallback.QuitType.Quit);      

        yield return SingletonMonoBehaviour<IVAddressableManager>.Instance.LoadAssetAsync<IVGolfCourseInfoSO>(key, 
            release: false,
            onFinishedCallback: (result) =>
                                    {
                                        foreach (var courseInfo in result.golfCourseInfoDatas)
                                        {
                                            int id = courseInfo.id;
                                            _golfcourse_dic.Add(id, courseInfo);
                                        }
                                    },
            onFailedCallback: retryCallback);

        yield return SingletonMonoBehaviour<IVAddressableManager>.Instance.LoadAssetAsync<SpriteAtlas>(IVConfig.IV_GOLF_COURSE_THUMBNAIL_ATLAS_NAME, 
            release: true,
            onFinishedCallback: (result) => Thumbnails = result,
            onFailedCallback: retryCallback);

        // wait for data here
        yield return new UnityEngine.WaitUntil(() => _golfcourse_dic.Count > 0 && Thumbnails != null);

        onFinishedCallback?.Invoke();
    }
}
