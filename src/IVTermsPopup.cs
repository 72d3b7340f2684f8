/*
 * Shows either the privacy policy or the terms of use, as chosen in Set, then sizes the visible
 * content's parent to the content's height. Set activates one block, selects its content object
 * and retitles the popup, then starts a coroutine that waits for the end of the frame before
 * copying the height. The back button closes the popup with true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using TMPro;
using LightBuzz.Jpeg;

public class IVTermsPopup : IVBasePopup<bool>
{
   public Button _backButton;
   public TMP_Text _title;

    public GameObject _privacy;
    public GameObject _privacys_contents;
    
    public GameObject _terms;
    public GameObject _terms_contents;

    public void Set(bool Privacy)
    {
        if(Privacy){
        _privacy.SetActive(true);
        _terms.SetActive(false);
        IVUtil.SetSelectedGameObject(_privacys_contents);
        _title.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Account.Privacy.Policy");
        }
        else
        {
        _terms.SetActive(true);
        _privacy.SetActive(false);
        IVUtil.SetSelectedGameObject(_terms_contents);
        _title.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Account.TermsOfUse");
        }
        StartCoroutine(InvokeUIset((Privacy)));
    }
    private void Start()
    {
        _backButton.onClick.AddListener(()=>{Close(true);});
    }

    IEnumerator InvokeUIset(bool Privacy)
    {
        // Waiting until the end of the frame lets the newly activated content's size update before
        // it is read.
        yield return new WaitForEndOfFrame();
        float RectY;
        if(Privacy){
        RectY = _privacys_contents.GetComponent<RectTransform>().sizeDelta.y;
        // Only the parent's height changes and its width is kept; for example, content 1800 units
        // tall makes the parent 1800 tall at its existing width.
        _privacys_contents.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(_privacys_contents.transform.parent.GetComponent<RectTransform>().sizeDelta.x, RectY);
        }
        else
        {
        RectY = _terms_contents.GetComponent<RectTransform>().sizeDelta.y;
        _terms_contents.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(_terms_contents.transform.parent.GetComponent<RectTransform>().sizeDelta.x, RectY);
        }
    }
      public void Close(bool result)
    {
        _result = result;
        Close();
    }
}
