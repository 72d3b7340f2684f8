/*
 * Base for popups that return a value of type T. Show moves UI selection to the popup's first
 * control. Close removes the popup from the popup manager, restores the earlier selection, reports
 * _result to the callback and destroys the popup.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IClose
{
    void Close();
}

public abstract class IVBasePopup<T> : MonoBehaviour, IClose
{
    [SerializeField] protected GameObject _firstSelectedObject;

    protected System.Action<T> _onFinish;
    protected T _result;

    protected GameObject _lastSelectedObject;

    public virtual void Show()
    {
        _lastSelectedObject = EventSystem.current.currentSelectedGameObject;

        EventSystem.current.SetSelectedGameObject(_firstSelectedObject);
    }

    public virtual void Close()
    {
        SingletonMonoBehaviour<IVPopupManager>.Instance.PopPopup(this);
        
        EventSystem.current.SetSelectedGameObject(_lastSelectedObject);
        
        // If no result was set, the callback receives default(T).
        _onFinish?.Invoke(_result);
        
        Destroy(gameObject);
    }

    public virtual void SetCallback(System.Action<T> callback)
    {
        _onFinish = callback;
    }
}
