/*
 * Fills a course card with the thumbnail, name, total par and rating of the current golf course
 * when the object starts; UpdateThumbnail can be called again with another course to refill it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class IVCourseThumbnail : MonoBehaviour
{
    [SerializeField]
    private Image _thumbnail;

    [SerializeField]
    private TMP_Text _courseNameText;

    [SerializeField]
    private TMP_Text _parText;

    [SerializeField]
    private TMP_Text _ratingText;

    private void Start()
    {
        string assetName = IVGameSettingManager.GM_Course.ToString();
        GolfCourseInfo info = IVGolfCourseManager.Instance.CurrentGCInfo;
        // With no current course the card keeps its serialized contents.
        if (info != null)
        {
            UpdateThumbnail(info);
        }

    }

    public void UpdateThumbnail(GolfCourseInfo courseInfo)
    {
        _thumbnail.sprite = IVGolfCourseManager.Instance.Thumbnails.GetSprite(courseInfo.thumbnailPath);
        _courseNameText.text = courseInfo.golfCourse;
        _parText.text = courseInfo.totalPar.ToString();
        _ratingText.text = courseInfo.Rating;
    }
}
