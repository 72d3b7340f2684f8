/*
 * Shows one error popup for an IVException and passes the player's choice to the callback's retry
 * or quit action; errors raised while that popup object still exists are ignored.
 */
using UnityEngine;

public class IVErrorManager : SingletonMonoBehaviour<IVErrorManager>
{
	private GameObject _popupGO;

	public void RaiseError(IVException e, IVRetryCallback callback)
	{
		if (_popupGO == null)
		{
			_popupGO = IVPopupManager.CreatePopup("Popup/IVErrorPopup", delegate(bool isRetry)
			{
				if (isRetry)
				{
					callback.onRetry?.Invoke();
				}
				else
				{
					callback.onQuit?.Invoke();
				}
			}, IVPopupType.Auto);
			_popupGO.GetComponent<IVErrorPopup>().Set(e);
		}
	}
}
