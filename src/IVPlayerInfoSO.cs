/*
 * Holds one player's profile, bag, current club and per-hole and total play state as a
 * ScriptableObject. Awake and OnDestroy both call Reset. Init then spawns and sets up the player's
 * ball, after which BallFieldInfo can be read. Guest, FromJson and FromUserProfile fill the
 * profile from PlayerPrefs JSON or a server profile, and ToJson and ToUserProfile write it back
 * out. The club setters choose a club through myBag and raise the ClubChanged game event, so
 * anything listening learns of the change.
 */
using Newtonsoft.Json;
using UnityEngine;


[CreateAssetMenu(fileName = "Player", menuName = "ScriptableObject/PlayerInfo", order = 1)]
public class IVPlayerInfoSO : ScriptableObject
{
    [JsonIgnore]
    private IVBallController _ballController;

    #region Public Fields
    [JsonIgnore]
    public IVBallFieldInfo BallFieldInfo
    {
        // Reads through the controller that only Init assigns, and Reset clears it again, so this
        // works only between Init and the next Reset.
        get
        {
            return _ballController.FieldInfo;
        }
    }
    #endregion

    #region Serialized Fields
    [SerializeField]
    [JsonIgnore]
    private GameObject _ballPrefab;
    #endregion

    #region Inspector Fileds
    [Space]
    // PlayerInfo
    public int ID;
    public string nickname;
    public Color32 color;
    public string profile;
    public LevelOption level;
    public TeeOption tee;
    public HandedOption handed;
    [JsonIgnore]
    public IVMyBagSO myBag;
    public bool isPlaying;

    [Space]
    // ShotData
    [JsonIgnore]
    public IVClubInfoSO currentClub;

    [Header("Game Play Data"), Space]
    public int shotCount;
    public int score;
    public int totalShotCount;
    public int totalScore;
    public int subTotal9;
    public int subTotal18;
    public int earnPoints;
    public int[] scoreArray;

    /// <summary>
    /// JsonIgnore here applies only to ball. The position fields after it are written to JSON.
    /// </summary>
    [Space, JsonIgnore]
    public GameObject ball;
    public float remainDistance;
    public Vector3 prevBallPos;
    public Vector3 targetPos;
    public Vector3 stopBallPos;
    public Vector3 prevTargetPos;
    public Vector3 newHolePos;
    public Vector3 nextImageCenterPos;

    [Space]
    // DB에 직접 저장되지 않는 값.
    public bool isTeeShot;
    public bool holeEnd;
    public bool isPutt;
    public bool nextShotUseCubemap;
    public string nextShotURL;
    public bool useMulligan;
    public int mulligan;
    public int puttHint;

    [HideInInspector, JsonIgnore]
    public IVShot ivShot;
    #endregion

    public void Awake()
    {
        // [Unity_Note]: SO는 에디터에서 Playmode를 중지해도 값이 초기화되지 않는다.
        //               Reset()으로 명시적으로 초기화
        Reset();
    }

    private void OnDestroy()
    {
        Reset();
    }

    /// <summary>
    /// UI Toolkit에서 UIDocument의 uxml 에셋을 프로젝트 창에서 선택할 때 DontSave를 하지 않으면 LeakCheck에 의해 게임이 static으로 넘어간다.
    /// </summary>
    private void OnEnable()
    {
        hideFlags = HideFlags.DontSave;
    }

    /// <summary>
    /// id로 본인인지 검사하는 메소드.
    /// </summary>
    public bool Equals(int netID)
    {
        return ID == netID;
    }

    public void Init(Camera shotCam)
    {
        // Each call makes a new ball from the prefab and tints its material with the player's
        // color. The ball is named from the nickname and gets the "Ball" tag and layer.
        ball = Instantiate(_ballPrefab);
        ball.GetComponent<MeshRenderer>().material.color = color; // 플레이어 공 색
        ball.name = "Ball_" + nickname;
        ball.tag = "Ball";
        ball.layer = IVUtil.FindLayerIndex("Ball");
        ivShot = ball.GetComponent<IVShot>();
        _ballController = ball.GetComponent<IVBallController>();
        _ballController.SetCamera(shotCam);
        _ballController.SetTrailRendererColor((color));

        if (IVSceneController.Is3DScene)
        {
            ball.AddComponent<IVBall3DTrailController>();
        }

        // After Init no club is selected, so SetClub or SetClubAuto must run before a shot uses
        // currentClub.
        currentClub = null;
    }

    /// <summary>
    /// 게임 진행에 필요한 값들을 초기화 하는 함수
    /// </summary>
    public void Reset()
    {
        shotCount = 0;
        score = 0;
        totalScore = 0;
        totalShotCount = 0;
        subTotal9 = 0;
        subTotal18 = 0;
        earnPoints = 0;
        remainDistance = 0f;
        scoreArray = null;

        ball = null;
        targetPos = Vector3.zero;
        nextImageCenterPos = Vector3.zero;
        newHolePos = Vector3.zero;
        prevBallPos = Vector3.zero;
        prevTargetPos = Vector3.zero;
        stopBallPos = Vector3.zero;

        isTeeShot = true;
        holeEnd = false;
        isPutt = false;
        useMulligan = false;
        nextShotUseCubemap = true;
        nextShotURL = string.Empty;
        mulligan = 3;
        puttHint = 3;

        currentClub = null;
        ball = null;
        ivShot = null;
        _ballController = null;
    }

    public void Copy(IVPlayerInfoSO other)
    {
        ID = other.ID;
        nickname = other.nickname;
        color = other.color;
        profile = other.profile;
        level = other.level;
        tee = other.tee;
        handed = other.handed;
        score = other.score;
        totalScore = other.totalScore;
        totalShotCount = other.totalShotCount;
        subTotal9 = other.subTotal9;
        subTotal18 = other.subTotal18;
        earnPoints = other.earnPoints;

        // A new array is built so the two players never share one. If other has no array, this
        // player's existing array is kept.
        if (other.scoreArray != null)
        {
            scoreArray = new int[other.scoreArray.Length];
            for (int i = 0; i < other.scoreArray.Length; i++)
                scoreArray[i] = other.scoreArray[i];
        }

        shotCount = other.shotCount;
        prevBallPos = other.prevBallPos;
        prevTargetPos = other.prevTargetPos;
        stopBallPos = other.stopBallPos;
        nextImageCenterPos = other.nextImageCenterPos;
        newHolePos = other.newHolePos;
        targetPos = other.targetPos;
        isTeeShot = other.isTeeShot;
        holeEnd = other.holeEnd;
        isPutt = other.isPutt;
        useMulligan = other.useMulligan;
        nextShotUseCubemap = other.nextShotUseCubemap;
        nextShotURL = other.nextShotURL;
        isPlaying = other.isPlaying;
        mulligan = other.mulligan;
        puttHint = other.puttHint;
        remainDistance = other.remainDistance;
    }

    /// <summary>
    /// Resets play state, then loads the guest profile and bag from PlayerPrefs, or uses defaults
    /// when none are saved. myBag must already be assigned.
    /// </summary>
    public void Guest()
    {
        Reset();

        string json = PlayerPrefs.GetString("Player_Guest", string.Empty);
        if (string.IsNullOrEmpty(json))
        {
            nickname = "Guest";
            profile = "Guest";
            handed = HandedOption.Right;
            level = LevelOption.Amature;
            tee = TeeOption.Front;
        }
        else
        {
            // FromJson goes through Copy, so saved score and shot fields are restored along with
            // the profile.
            FromJson(json);
        }

        string myBagJson = PlayerPrefs.GetString("MyBag_Guest", string.Empty);
        if (string.IsNullOrEmpty(myBagJson))
        {
            myBag.Init(IVClubInfoManager.Instance.AllClubInfoSO);
        }
        else
        {
            myBag.FromJson(myBagJson);
        }
    }

    /// <summary>
    /// Response UserProfile로 데이터를 변경.
    /// </summary>
    public void FromUserProfile(VELSALIO.Model.UserProfile userProfile)
    {
        nickname = userProfile.nickname;
        profile = userProfile.emoji;
        // The server stores these as strings. The profile's helpers turn them into ints, which are
        // then cast to the local enums, and ToUserProfile reverses this.
        level = (LevelOption)userProfile.LevelToInt(userProfile.difficulty);
        tee = (TeeOption)userProfile.TeeToInt(userProfile.teePosition);
        handed = (HandedOption)userProfile.HandedToInt(userProfile.handed);

        // A null distance keeps the current bag. Otherwise the bag JSON made by ToUserProfile is
        // applied.
        if(userProfile.distance != null)
            myBag.FromJson(userProfile.distance);
    }

    /// <summary>
    /// UserProfile에 데이터를 저장.
    /// </summary>
    public void ToUserProfile(ref VELSALIO.Model.UserProfile userProfile)
    {
        userProfile.nickname = nickname;
        userProfile.emoji = profile;
        userProfile.difficulty = userProfile.LevelToString((int)level);
        userProfile.teePosition = userProfile.TeeToString((int)tee);
        userProfile.handed = userProfile.HandedToString((int)handed);
        userProfile.distance = myBag.ToJson();
    }

    public void SetClubAuto(float remainDistance)
    {
        // The choice depends on the current isTeeShot and isPutt flags, so set them before calling
        // this.
        currentClub = myBag.GetClubByDistance(remainDistance, isTeeShot, isPutt);
        IVGameEvent.RaiseEvent(IVGameEventEnum.ClubChanged);
    }

    public void SetClub(IVClubInfoSO club)
    {
        currentClub = club;
        IVGameEvent.RaiseEvent(IVGameEventEnum.ClubChanged);
    }

    public void SetClubUp()
    {
        // The step follows the bag's current list order, which is the type order after
        // GetClubByDistance has run. The event is raised only when the club actually changes.
        IVClubInfoSO club = myBag.GetClubUp(currentClub);
        if (club != currentClub)
        {
            SetClub(club);
        }
    }

    public void SetClubDown(bool canPutter)
    {
        IVClubInfoSO club = myBag.GetClubDown(currentClub, canPutter);
        if (club != currentClub)
        {
            SetClub(club);
        }
    }

    public string ToJson()
    {
        // Ignoring reference loops lets serialization skip self-referencing objects instead of
        // throwing.
        JsonSerializerSettings settings = new()
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,

            //Reference로인해 오류가 발생하는 필드의 경우 JsonIgnore 어트리뷰트를 사용
        };
        return JsonConvert.SerializeObject(this, settings);
    }

    public void FromJson(string json)
    {
        // The converter creates the ScriptableObject that the JSON is read into, and Copy then
        // moves its values onto this instance.
        IVPlayerInfoSO jsonData = JsonConvert.DeserializeObject<IVPlayerInfoSO>(json, new SOCreationConverter<IVPlayerInfoSO>());
        Copy(jsonData);
    }
}
