/*
 * Map selection entry holding a title label and a Button; Start replaces the Button with the one
 * on this object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class IVMapSelectItem : MonoBehaviour
{
    public TMP_Text _title;
    public Button _button;

    private void Start()
    {
        _button = gameObject.GetComponent<Button>();
    }
}
