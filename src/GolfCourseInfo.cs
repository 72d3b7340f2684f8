/*
 * Serializable record of one golf course: identity, layout, per-hole par and distance lists,
 * rating, lighting and game mode, with read-only string properties that format values for display.
 * The slash-separated courseList is split into hole options by the hole-option viewer in the
 * settings factory.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class GolfCourseInfo
{
    public enum GameMode { MODE_2D, MODE_3D, }

    public int id;
    public string country;
    public string golfCourse;
    public string GolfCourseName { get { return golfCourse.Replace("Golf Club", "GC"); } }
    public int holes;
    public float length;
    public string Length { get { return (length <= 0.0f) ? "-" : string.Format("{0}yd", length); } }  // 별도로 처리, 단위는 yd, 0 이하의 경우에는 "-" 출력
    public float courseLevel;
    public float greenLevel;
    public List<int> parInfo;
    public int totalPar;
    public List<float> distanceInfo;
    public string thumbnailPath;
    public bool isValid;
    public float rating;
    /// <summary>
    /// Only an exact 0 shows "-"; unlike Length, a negative rating is printed as a number.
    /// </summary>
    public string Rating { get { return rating == 0.0f ? "-" : rating.ToString(); } }
    public string key;
    public string folder;
    public Vector3 lightRotation;
    public string courseList;
    public GameMode gameMode;
}
