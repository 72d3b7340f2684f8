/*
 * Wraps a C# Action as a proxy for a Java interface, so a Java-side OnClicked call runs the stored
 * Action.
 */
using System;
using UnityEngine;

public class AndroidButtonCallback : AndroidJavaProxy
{
    public Action delegateClicked = null;
    
    public AndroidButtonCallback(Action delegateClicked) : base("com.cyvelia.unityplugin.ButtonCallback")
    {
        this.delegateClicked = delegateClicked;
    }
    
    public void OnClicked()
    {
        this.delegateClicked();
    }
}
