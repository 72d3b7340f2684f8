/*
 * Same camera letterboxing as its base class, but it uses the menu variant of the utility.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class IVLetterBoxMenu : IVLetterBox
{
    public override void SetLetterBox()
    {
        IVUtil.SetCameraLetterBoxMenu(_cam, IVGameSettingManager.AspectRatio, 0, 0);
    }
}
