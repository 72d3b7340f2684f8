/*
 * Pairs a retry action with a quit action chosen by QuitType: Quit closes the application, and
 * GoToMain switches to the main scene.
 */
using System;

public class IVRetryCallback
{
	public enum QuitType
	{
		Quit,
		GoToMain
	}

	public Action onRetry;

	public Action onQuit;

	public QuitType quitType;

	public IVRetryCallback(Action onRetry, QuitType quitType)
	{
		this.onRetry = onRetry;
		this.quitType = quitType;
		switch (quitType)
		{
		case QuitType.Quit:
			onQuit = UnityEngine.Application.Quit;
			break;
		case QuitType.GoToMain:
			onQuit = delegate
			{
				IVSceneController.ChangeSceneTo(IVSceneEnum.MAIN_SCENE);
			};
			break;
		}
	}
}
