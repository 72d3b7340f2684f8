/*
 * Saves session text to a file and loads a session back from a chosen file. On iOS and Android a
 * save writes to the temporary cache and hands the file to the native export picker. On Windows a
 * save panel picks the path, starting in a folder under Downloads. A load opens a file panel,
 * checks the header line against the current scene, reads a practice ID from it and queries the
 * matching IVShotLog rows. Every outcome except a skipped save is reported as localized text
 * through the callback, and a failed load returns null.
 */
using SFB;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class IVShotLogSaver
{
    /// <summary>
    /// On Windows this starts as the export folder. After a save it holds the path the panel
    /// returned, which becomes the next panel's starting point.
    /// </summary>
    private string _filePath;

    /// <summary>
    /// FileValidation reads this, so it must be set before validation runs.
    /// </summary>
    private string _loadedData = string.Empty;

    public IVShotLogSaver()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            _filePath = GetWindowDirectory();
        }
    }

    public void SaveSesion(string fileName, string context, Action<string> callback)
    {
        // On any platform other than these and Windows, _filePath stays null, so the method
        // returns without writing or calling back.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            _filePath = Path.Combine(Application.temporaryCachePath, fileName);
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            // Drops the last four characters, e.g. "session.csv" becomes "session", and the panel
            // adds the csv extension. fileName needs at least four characters, or Substring
            // throws.
            fileName = fileName.Substring(0, fileName.Length - 4);
            _filePath = StandaloneFileBrowser.SaveFilePanel("Save File", _filePath, fileName, "csv");
        }

        // An empty path, such as one returned after the panel is dismissed, ends the save with no
        // callback.
        if (string.IsNullOrEmpty(_filePath))
        {
            return;
        }

        try
        {
            File.WriteAllText(_filePath, context);

            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                NativeFilePicker.ExportFile(_filePath, (success) =>
                {
                    if (success)
                    {
                        callback(IVLocalizationManager.Localize("Session.Save.Success") + "\n\n" + _filePath);
                    }
                    else
                    {
                        callback(IVLocalizationManager.Localize("Session.Save.Fail") ?? "");
                    }
                });
            }
            else
            {
                callback(IVLocalizationManager.Localize("Session.Save.Success") + "\n\n" + _filePath);
            }
        }
        catch
        {
            // A write or export exception reports the fail message; ?? turns a null localization
            // into an empty string.
            callback(IVLocalizationManager.Localize("Session.Save.Fail") ?? "");
        }

    }

    public List<IVShotLog> LoadSession(Action<string> callback)
    {
        string initialDirectory = GetWindowDirectory();

        // This local array hides the _filePath field. Multiselect is off, so only the first entry
        // is used.
        string[] _filePath = StandaloneFileBrowser.OpenFilePanel("Open File", initialDirectory, "csv", false);

        if (_filePath.Length == 0 || File.Exists(_filePath[0]) == false)
        {
            callback(IVLocalizationManager.Localize("Session.Load.Fail") + "\n" + IVLocalizationManager.Localize("Session.Load.Fail.Unknown") + "\n");
            return null;
        }

        try
        {
            _loadedData = System.IO.File.ReadAllText(_filePath[0]);
        }
        catch (Exception e)
        {
            // Chooses the sharing message when the exception text contains "Sharing", otherwise
            // the unknown-error message.
            if (e.Message.Contains("Sharing"))
            {
                callback(IVLocalizationManager.Localize("Session.Load.Fail") + "\n" + IVLocalizationManager.Localize("Session.Load.Fail.Sharing") + "\n" + _filePath[0]);
            }
            else
            {
                callback(IVLocalizationManager.Localize("Session.Load.Fail") + "\n" + IVLocalizationManager.Localize("Session.Load.Fail.Unknown") + "\n" + _filePath[0]);
            }
            
            return null;
        }
        
        if(FileValidation() == false || _loadedData.Length == 0)
        {
            callback(IVLocalizationManager.Localize("Session.Load.Fail") + "\n" + IVLocalizationManager.Localize("Session.Load.Fail.Invalid") + "\n" + _filePath[0]);
            return null;
        }

        List<IVShotLog> list = null;

        try
        {
            // The key is the second comma-separated field of the header. A header without a comma
            // throws, and the catch below reports an invalid format.
            string key = _loadedData.Split("\n")[0].Split(',')[1];

            // key 형식 체크
            if (key.Length != 13 || key.Contains("\"") || key.Contains("'"))
            {
                throw new Exception("Invalid Key");
            }

            string query = "SELECT * FROM IVShotLog Log WHERE Log.PracticeID == \"" + key + "\"";
            list = IVDatabaseManager.Instance.Query<IVShotLog>(query);
            // 해당하는 연습 항목이 없을 때
            if (list == null || list.Count == 0)
            {
                callback(IVLocalizationManager.Localize("Session.Load.Fail") + "\n" + IVLocalizationManager.Localize("Session.Load.Fail.NotExist"));
                return null;
            }
        }
        // 형식이 맞지 않을 때
        catch
        {
            callback(IVLocalizationManager.Localize("Session.Load.Fail") + "\n" + IVLocalizationManager.Localize("Session.Load.Fail.Invalid"));
            return null;
        }

        callback(IVLocalizationManager.Localize("Session.Load.Success") + "\n\n" + _filePath[0]);
        return list;
    }


    /* 유틸 */
    private string GetWindowDirectory()
    {
        // dataPath must be at least four directories deep, or Parent becomes null inside the loop.
        DirectoryInfo pc = new DirectoryInfo(IVGlobalConstants.dataPath);

        // Goes four levels up from the data path and uses the Downloads\DorvoRix folder there,
        // creating it if needed.
        for (int i = 0; i < 4; i++)
        {
            pc = pc.Parent;
        }

        string path = Path.Combine(pc.FullName, "Downloads\\DorvoRix");

        DirectoryInfo exportDirectory = new DirectoryInfo(path);

        if (!exportDirectory.Exists)
        {
            exportDirectory.Create();
        }

        return path;
    }

    /// <summary>
    /// Checks only the header line, which must be non-empty and contain "Driving" for either
    /// driving-range scene, "Pin" for the 3D near-pin scene, and "Putt" for any other scene.
    /// </summary>
    private bool FileValidation()
    {
        string head = _loadedData.Split('\n')[0];

        if(head == string.Empty)
        {
            return false;
        }

        if(IVSceneController.CurrentScene == IVSceneEnum.DRIVINGRANGES_SCENE
            || IVSceneController.CurrentScene == IVSceneEnum.DRIVINGRANGES3D_SCENE)
        {
            return head.Contains("Driving");
        }
        else if(IVSceneController.CurrentScene == IVSceneEnum.NEARPIN3D_SCENE)
        {
            return head.Contains("Pin");
        }
        else
        {
            return head.Contains("Putt");
        }
    }
}
