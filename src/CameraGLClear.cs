/*
 * Clears depth and colour to black just before each camera culls.
 */
using UnityEngine;

public class CameraGLClear : MonoBehaviour 
{
	void OnPreCull() 
	{
		GL.Clear(true, true, Color.black);
	}
}
