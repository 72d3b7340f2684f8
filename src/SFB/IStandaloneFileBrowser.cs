/*
 * Contract for open-file, open-folder and save-file dialogs, each with a blocking form that
 * returns the chosen paths and an asynchronous form that passes them to a callback.
 */
using System;
using Ookii.Dialogs;
using VFB = Ookii.Dialogs.VistaFileDialog;

namespace SFB
{
    public interface IStandaloneFileBrowser
    {
        string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect);
        string[] OpenFolderPanel(string title, string directory, bool multiselect);
        /// <summary>
        /// Returns one path, while the open methods return arrays to allow multiselect.
        /// </summary>
        string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions);
        void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb);
        void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb);
        void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb);
    }
}
