/*
 * Shows "Hello, " followed by the user's nickname and rebuilds the layout, so the rect resizes to
 * fit the new text. It refreshes on each user-manager notification and on each enable while logged
 * in, and unregisters on destroy.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class IVHelloUserUI : MonoBehaviour{
    #region Field
    private readonly string _hello = "Hello, ";
    #endregion

    #region SerializeField
    [SerializeField] private RectTransform _rt;
    [SerializeField] private TMP_Text _text;

    #endregion

    #region Unity Event
    private void Awake(){
        // RectTransform 연결
        if (!_rt){
            _rt = GetComponent<RectTransform>();
        }
            
        // Text 연결
        if (!_text){
            _text = GetComponentInChildren<TMP_Text>();
        }
           
        IVUserManager.AddListener(OnUserUpdated);
    }

    #endregion

    #region Custom Method
    private void OnUserUpdated(){
        _text.text = _hello + IVUserManager.Instance.Nickname;
        // Forces the layout pass now, so the rect has the new size this frame instead of after the
        // next layout update.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_rt);
    }

    private void OnEnable(){
        if (IVUserManager.Instance.IsLogin){
            OnUserUpdated();
        }
    }

    private void OnDestroy(){
        IVUserManager.RemoveListener(OnUserUpdated);
    }

    #endregion
}
