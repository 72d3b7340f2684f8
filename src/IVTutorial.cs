/*
 * Tutorial popup with a home page and three sections, each made up of pages. Each Open method
 * hides the home page, shows one section, leaves only its first page active, and stores the page
 * array and a key prefix so NextPage and PreviousPage can build titles from prefix, 'Title' and a
 * page number. Moving past the last page returns to the home page. ToggleExitGroup flips the exit
 * label and the prev/next buttons whenever a section opens or closes, so opens and closes must
 * alternate.
 */
using SimpleSQL;
using TMPro;
using UnityEngine;

public class IVTutorial : IVBasePopup<bool>
{
    [SerializeField] private IVLocalizedText _title;
    [SerializeField] private IVLocalizedText _exit;

    [Space]
    [SerializeField] private GameObject _homePage;
    [SerializeField] private GameObject _connectingDeviceGO;
    [SerializeField] private GameObject _usingLaunchMonitorGO;
    [SerializeField] private GameObject _usingSwingStickGO;
    [Space]
    [SerializeField] private GameObject[] _connectingDevicePages;
    [SerializeField] private GameObject[] _usingLaunchMonitorPages;
    [SerializeField] private GameObject[] _usingSwingStckPages;

    [Space]
    [SerializeField] private UnityEngine.UI.Button _prevButton;
    [SerializeField] private UnityEngine.UI.Button _nextButton;
    
    /// <summary>
    /// This stays null until a section opens; NextPage and PreviousPage do nothing while it is
    /// null.
    /// </summary>
    private GameObject[] _currentPages;
    private int _index;
    private string _currentLocalizationKeyPrefix;

    public void OpenConnectingDevicePage()
    {
        _homePage.SetActive(false);
        _connectingDeviceGO.SetActive(true);

        _index = 0;
        _currentPages = _connectingDevicePages;
        _currentLocalizationKeyPrefix = "Tutorial.ConnectingDevice.";
        
        // Only page 0 stays active, so a page left showing from an earlier visit is hidden.
        for(int i = 0; i < _currentPages.Length; ++i)
        {
            _currentPages[i].SetActive(i == _index);
        }

        _title.UpdateLocalizeKey("Tutorial.ConnectingDevice.Title1");
        ToggleExitGroup();
    }

    public void OpenUsingLaunchMonitorPage()
    {
        _homePage.SetActive(false);
        _usingLaunchMonitorGO.SetActive(true);

        _index = 0;
        _currentPages = _usingLaunchMonitorPages;
        _currentLocalizationKeyPrefix = "Tutorial.UsingLaunchMonitor.";
        
        for(int i = 0; i < _currentPages.Length; ++i)
        {
            _currentPages[i].SetActive(i == _index);
        }

        _title.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Tutorial.UsingLaunchMonitor.Title1");
        ToggleExitGroup();
    }

    public void OpenUsingSwingStickage()
    {
        _homePage.SetActive(false);
        _usingSwingStickGO.SetActive(true);

        _index = 0;
        _currentPages = _usingSwingStckPages;
        _currentLocalizationKeyPrefix = "Tutorial.UsingSwingStick.";
        
        for(int i = 0; i < _currentPages.Length; ++i)
        {
            _currentPages[i].SetActive(i == _index);
        }

        _title.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Tutorial.UsingSwingStick.Title1");
        ToggleExitGroup();
    }

    public void NextPage()
    {
        if( _currentPages == null)
        {
            return;
        }

        // On the last page, Next closes the section instead of advancing; for example, with 3
        // pages, _index 2 returns to the home page.
        if(_index >= _currentPages.Length - 1)
        {
            ClosePage();
            return;
        }

        _currentPages[_index].SetActive(false);
        _currentPages[++_index].SetActive(true);
        // Titles are numbered from 1: moving to _index 1 in the connecting-device section loads
        // 'Tutorial.ConnectingDevice.Title2'.
        _title.UpdateLocalizeKey(string.Concat(_currentLocalizationKeyPrefix ,"Title", (_index + 1).ToString()));
        // Reaching the last page relabels the next button to OK; PreviousPage and ClosePage set it
        // back to Next.
        if(_index == _currentPages.Length - 1)
        {
            _nextButton.GetComponentInChildren<IVLocalizedText>().UpdateLocalizeKey("Common.OK");
        }
    }

    public void PreviousPage()
    {
        if( _currentPages == null)
        {
            return;
        }

        if(_index <= 0)
        {
            return;
        }

        _currentPages[_index].SetActive(false);
        _currentPages[--_index].SetActive(true);
        _title.UpdateLocalizeKey(string.Concat(_currentLocalizationKeyPrefix ,"Title", (_index + 1).ToString()));
        _nextButton.GetComponentInChildren<IVLocalizedText>().UpdateLocalizeKey("Tutorial.Next");
    }

    /// <summary>
    /// Each call inverts the current activeInHierarchy state of the exit label and both buttons,
    /// then focuses the exit label if it is visible and the next button otherwise.
    /// </summary>
    private void ToggleExitGroup()
    {
        _exit.gameObject.SetActive(!_exit.gameObject.activeInHierarchy);
        _prevButton.gameObject.SetActive(!_prevButton.gameObject.activeInHierarchy);
        _nextButton.gameObject.SetActive(!_nextButton.gameObject.activeInHierarchy);

        IVUtil.SetSelectedGameObject(_exit.gameObject.activeInHierarchy ? _exit.gameObject : _nextButton.gameObject);
    }
    
    private void ClosePage()
    {
        _connectingDeviceGO.SetActive(false);
        _usingLaunchMonitorGO.SetActive(false);
        _usingSwingStickGO.SetActive(false);

        _homePage.SetActive(true);
        ToggleExitGroup();

        // The lookup includes inactive objects, so it finds the label even though ToggleExitGroup
        // has just hidden the next button.
        _nextButton.GetComponentInChildren<IVLocalizedText>(true).UpdateLocalizeKey("Tutorial.Next");
        _title.UpdateLocalizeKey("Tutorial.Title");
    }
}
