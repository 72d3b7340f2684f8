/*
 * Tracks open popups on a stack. CreatePopup instantiates a prefab under a parent found in the
 * scene, pushes it right away and shows it one frame later. PopupCount prunes destroyed popups
 * from the top of the stack. Once the main scene is first reached, the manager listens for IR
 * remote input, and a Back press closes the topmost popup a frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IVPopupManager : SingletonMonoBehaviour<IVPopupManager>
{
    private Stack<IClose> _popupStack = new Stack<IClose>();

    private IVBasePopup<bool> _waitingPopup;

    /// <summary>
    /// 현재 열린 팝업 갯수를 반환
    /// </summary>
    public int PopupCount
    {
        // Unity's == reports a destroyed object as null, so destroyed popups are popped here.
        // Pruning stops at the first live entry or at any IClose that is not a Unity object, so
        // destroyed entries under a live one still count. Example: live A with destroyed B on top
        // gives B popped and a count of 1.
        get
        {
            while (_popupStack.Count > 0)
            {
                if (_popupStack.Peek() is UnityEngine.Object obj)
                {
                    if (obj == null)
                    {
                        _popupStack.Pop();
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            return _popupStack.Count;
        }
    }
	protected void Start()
	{
		// OnMainScene removes itself on the first MAIN_SCENE event, so the IR listener is added
		// only once.
		IVSceneController.AddListener(OnMainScene);
	}

	private void OnMainScene(IVSceneEnum scene)
	{
		if (scene == IVSceneEnum.MAIN_SCENE)
		{
			IVSceneController.RemoveListener(OnMainScene);

			IVIRInputManager.AddListener(OnIREvent);
		}
	}

	protected override void OnApplicationQuit()
	{
		IVIRInputManager.RemoveListener(OnIREvent);
	}

	public static GameObject CreatePopup<T>(GameObject popupPrefab, Action<T> callback = null, IVPopupType popupType = IVPopupType.Auto)
    {
        GameObject go = Instantiate(popupPrefab, Instance.FindParentObject(popupType));
        var popup = go?.GetComponent<IVBasePopup<T>>();

        // A prefab without an IVBasePopup<T> is still instantiated and returned, but it is never
        // shown or pushed.
        if (popup != null)
        {
            popup.SetCallback(callback);
            // Show runs a frame later while the push happens now, so PopupCount includes the popup
            // before it is visible.
            Instance.StartCoroutine(Instance.ShowCoroutine<T>(popup));
            Instance.PushPoup(popup);
        }

        return go;
    }

    public static GameObject CreatePopup<T>(string prefabPath, Action<T> callback = null, IVPopupType popupType = IVPopupType.Auto)
    {
        return CreatePopup(Resources.Load<GameObject>(prefabPath), callback, popupType);
    }

    public void PushPoup(IClose popup)
    {
        _popupStack.Push(popup);
    }

    public void PopPopup(IClose Popup)
    {
        // An entry is removed only when it is on top, so closing a popup that is lower in the
        // stack leaves the stack unchanged.
        if (_popupStack.Count > 0 && _popupStack.Peek() == Popup)
        {
            _popupStack.Pop();
        }
    }

    public void ShowWaitingPopup()
    {
        // Unity's null check is also true after the popup object is destroyed, so a new one is
        // created then.
        if (_waitingPopup == null)
        {
            GameObject go = CreatePopup<bool>("Popup/IVWaitingPopup");
            _waitingPopup = go.GetComponent<IVBasePopup<bool>>();
            _waitingPopup.gameObject.SetActive(true);
        }
    }

    public void CloseWaitingPopup()
    {
        if (_waitingPopup == null)
            return;
        
        _waitingPopup.Close();
    }

    private Transform FindParentObject(IVPopupType popupType)
    {
        // Auto prefers an active IVModalWindow, then an active IVMainCanvas, then inactive ones in
        // the same order. CameraPopup uses only the modal window, and every other type uses only
        // the main canvas. The result can be null.
        if (popupType == IVPopupType.Auto)
        {
            Transform parent = FindObjectOfType<IVModalWindow>()?.transform;

            if (parent == null)
            {
                parent = FindObjectOfType<IVMainCanvas>()?.transform;
            }

            if (parent == null)
            {
                parent = FindAnyObjectByType<IVModalWindow>(FindObjectsInactive.Include)?.transform;
            }
			if (parent == null)
			{
				parent = FindAnyObjectByType<IVMainCanvas>(FindObjectsInactive.Include)?.transform;
			}
			
			return parent;
        }
        else if (popupType == IVPopupType.CameraPopup)
        {
            Transform parent = FindObjectOfType<IVModalWindow>()?.transform;
			if (parent == null)
			{
				parent = FindAnyObjectByType<IVModalWindow>(FindObjectsInactive.Include)?.transform;
			}
			
			return parent;
        }
        else
        {
            Transform parent = FindObjectOfType<IVMainCanvas>()?.transform;
			if (parent == null)
			{
				parent = FindAnyObjectByType<IVMainCanvas>(FindObjectsInactive.Include)?.transform;
			}
			
			return parent;
        }
    }

    IEnumerator ShowCoroutine<T>(IVBasePopup<T> popup)
    {
        // Waits one frame after instantiation before calling Show.
        yield return null;
        popup.Show();
    }

    void OnIREvent(IVIRInputManager.IREvent irEvent,  IVIRInputManager.IRAction irAction)
    {
        if (irEvent == IVIRInputManager.IREvent.Back &&  irAction == IVIRInputManager.IRAction.Pressed)
        {
            if (_popupStack.Count > 0 && _popupStack.Peek() != _waitingPopup as ICloneable)
            {
                // Peek runs inside the delayed action, so it closes whatever is on top one frame
                // later.
                SingletonMonoBehaviour<IVHelper>.Instance.WaitFrameAct(1, () =>
                {
                    _popupStack.Peek().Close();
                });
            }
        }
    }
}
