/*
 * Drives the main menu. Start either shows the activation panel or restores the saved user folder,
 * user selection and language, and the button handlers load scenes, open settings or call the
 * licensing server. Activation state is kept in ES3 under device_id, access_token and
 * lastCheckedDate. Folder, user and language are kept in PlayerPrefs. Coroutines send GET requests
 * and treat any response body containing "success" as acceptance. After an activation or
 * deactivation succeeds, the Main scene is reloaded so that Start runs again against the new
 * stored state.
 */
using System.Collections;
using System.Linq;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.SimpleLocalization;
using XenStudio.UI;
using UnityEngine.Events;
using UnityEngine.Networking;

public class MainController : MonoBehaviour
{
    public GameObject SettingsPanel, ActivationPanel;
    public InputField ActivationCode;
    public Text ActivationMessage, VersionMessage, VersionNumber;
    public Text DevelopmentMesssage;
    public Text UserProfileDir;
    public Dropdown UsersDropdown, LanguageDropdown;
    /// <summary>
    /// Set by SettingsButtonClicked so that Update reacts to Escape only once the settings panel
    /// has been opened.
    /// </summary>
    bool _isSettings;
    /// <summary>
    /// _systemID is filled in Start from the device identifier. _selectedUser is a .res file name
    /// without its extension, or "" when no user is chosen.
    /// </summary>
    string _systemID, _selectedUser, _userProfileDir, _access_token;
    /// <summary>
    /// Full paths found by the last LoadUsers scan.
    /// </summary>
    string[] _users;
    AudioSource _audioSource;

    // Use this for initialization
    void Start ()
    {
        _isSettings = false;
        SettingsPanel.SetActive(false);
        ActivationPanel.SetActive(false);
        DevelopmentMesssage.gameObject.SetActive(false);
        ES3.Save("nouse", "");

        // The stored device_id equals this machine's identifier only after a successful
        // activation. A missing value (default "") or a different one shows the activation panel
        // and skips the user and language setup.
        var deviceID = ES3.Load("device_id", "");
        _systemID = SystemInfo.deviceUniqueIdentifier;
        if (deviceID != _systemID)
        {
            ActivationPanel.SetActive(true);
        }
        else
        {
            // Revalidates at most once per day while checks succeed, because lastCheckedDate is
            // written only on success. The coroutine runs alongside the rest of Start.
            if (ES3.Load("lastCheckedDate", "") != System.DateTime.Now.ToString("yyyy-MM-dd"))
            {
                StartCoroutine(ValidateWithServer());
            }
            _selectedUser = PlayerPrefs.GetString("selectedUser");
            _userProfileDir = PlayerPrefs.GetString("userProfileDir");
            UserProfileDir.text = _userProfileDir;
            LoadUsers();

            var language = PlayerPrefs.GetString("language");
            // PlayerPrefs.GetString returns "" for an unset key, so a first launch defaults to
            // English and stores it.
            if (language == "")
            {
                language = "English";
                PlayerPrefs.SetString("language", "English");
            }
            // Indices 0 to 2 must match SelectLanguageDropdownChanged. An unrecognised saved
            // string leaves the dropdown untouched but is still applied below.
            switch (language)
            {
                case "English":
                    LanguageDropdown.GetComponent<Dropdown>().value = 0;
                    LanguageDropdown.GetComponent<Dropdown>().captionText.text = "English";
                    break;

                case "Traditional Chinese":
                    LanguageDropdown.GetComponent<Dropdown>().value = 1;
                    LanguageDropdown.GetComponent<Dropdown>().captionText.text = "繁體";
                    break;

                case "Simplified Chinese":
                    LanguageDropdown.GetComponent<Dropdown>().value = 2;
                    LanguageDropdown.GetComponent<Dropdown>().captionText.text = "简体";
                    break;
            }

            LocalizationManager.Language = language;
        }
    }

    // Update is called once per frame
    void Update ()
    {
        // For PC, close adjust volume and settings window with ESC
        if (_isSettings && Input.GetKeyUp(KeyCode.Escape))
        {
            SettingsPanel.SetActive(false);
        }
    }

    IEnumerator ValidateWithServer()
    {
        // Reads the stored token, not the field, because this runs from Start before any
        // activation in the session.
        _access_token = ES3.Load("access_token", "");
        UnityWebRequest webRequest = UnityWebRequest.Get("http://apps.licensing.example/validate.php?app_id=eyecue&access_token=" + _access_token + "&device_id=" + _systemID + "&version=1.1");
        yield return webRequest.SendWebRequest();
        // Network or HTTP failures change nothing, so the check repeats on the next Start.
        if (!webRequest.isNetworkError && !webRequest.isHttpError)
        {
            if (webRequest.downloadHandler.text.Contains("success"))
            {
                ES3.Save("lastCheckedDate", System.DateTime.Now.ToString("yyyy-MM-dd"));
            }
            else
            {
                // Clearing device_id makes the next Start show the activation panel. The current
                // session carries on.
                ES3.Save("device_id", "");
                ES3.Save("access_token", "");
                ES3.Save("lastCheckedDate", "");
            }
        }
    }

    IEnumerator CheckLatestVersion()
    {
        UnityWebRequest webRequest = UnityWebRequest.Get("http://apps.licensing.example/version.php?app_id=eyecue");
        yield return webRequest.SendWebRequest();
        if (!webRequest.isNetworkError && !webRequest.isHttpError)
        {
            // The response body is shown as-is after the localized label.
            VersionMessage.text = LocalizationManager.Localize("Setting.LatestVersion") + " " + webRequest.downloadHandler.text;
        }
    }

    public void ReadButtonClicked()
    {
        SceneManager.LoadScene("Read");
    }

    public void FindButtonClicked()
    {
        SceneManager.LoadScene("Find");
    }

    public void ColorButtonClicked ()
    {
        SceneManager.LoadScene("Color");
    }

    public void ResultsButtonClicked ()
    {
        // When no folder has been chosen, the value is "", so the Results scene is blocked and a
        // message box is shown instead.
        if (_userProfileDir != "")
        {
            SceneManager.LoadScene("Results");
        }
        else
        {
            EasyMessageBox.Show
            (
                //Message Input
                contentMessage: LocalizationManager.Localize("Setting.SelectFolder"),

                //Content Input
                buttonText: LocalizationManager.Localize("Button.Ok"),
                buttonCallback: null,

                //Slot Parameters
                buttonLayout: MessageLayout.Horizontal,
                buttonType: Buttons.Button1,
                multipleCalls: MultipleCallBehaviours.ShowNewInstance,

                //Animation Parameters
                OpenAnimationType: InAnimationTypes.Popup,
                messageBoxDrag: DragTypes.TitleOnly
            );
        }
    }

    public void ExitButtonClicked ()
    {
        Application.Quit();
    }

    public void SettingsButtonClicked()
    {
        SettingsPanel.SetActive(true);
        // The latest version is fetched again each time settings opens.
        StartCoroutine(CheckLatestVersion());
        _isSettings = true;
    }

    public void ActivateButtonClicked()
    {
        StartCoroutine(StartSubmitCode());
    }

    IEnumerator StartSubmitCode()
    {
        // Check if network is available
        UnityWebRequest webRequest = UnityWebRequest.Get("http://apps.licensing.example");
        // Requests the server root as a reachability probe before checking the input. Any failure
        // shows the NeedInternet message.
        yield return webRequest.SendWebRequest();
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            ActivationMessage.text = LocalizationManager.Localize("Activation.NeedInternet");
        }
        else
        {
            if (ActivationCode.text.Trim() == "")
            {
                ActivationMessage.text = LocalizationManager.Localize("Activation.FillCode");
            }
            else
            {
                // The trimmed code is stored in _access_token, which CheckActivationCode reads
                // when building its request.
                _access_token = ActivationCode.text.Trim();
                StartCoroutine(CheckActivationCode());
            }
        }
    }

    IEnumerator CheckActivationCode()
    {
        UnityWebRequest webRequest = UnityWebRequest.Get("http://apps.licensing.example/activation.php?app_id=eyecue&access_token=" + _access_token + "&device_id=" + _systemID + "&version=1.1");
        yield return webRequest.SendWebRequest();
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            ActivationMessage.text = LocalizationManager.Localize("Activation.NeedInternet");
        }
        else
        {
            // Success ties the stored device_id to this machine and reloads Main. lastCheckedDate
            // is not written here, so the reloaded Start also validates unless a check already
            // succeeded today.
            if (webRequest.downloadHandler.text.Contains("success"))
            {
                ES3.Save("device_id", _systemID);
                ES3.Save("access_token", _access_token);
                SceneManager.LoadScene("Main");
            }
            else
            {
                ActivationMessage.text = LocalizationManager.Localize("Activation.Failed");
            }
        }
    }


    public void DeactivateButtonClicked()
    {
        StartCoroutine(DeactivateApp());
    }

    IEnumerator DeactivateApp()
    {
        // Uses the stored values, not the fields, to send the same pair that was saved at
        // activation.
        var access_token = ES3.Load("access_token", "");
        var systemID = ES3.Load("device_id", "");

        UnityWebRequest webRequest = UnityWebRequest.Get("http://apps.licensing.example/deactivation.php?app_id=eyecue&access_token=" + access_token + "&device_id=" + systemID);
        yield return webRequest.SendWebRequest();
        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            // Failures are only logged. No message is shown on screen.
            Debug.Log("Network error");
        }
        else
        {
            if (webRequest.downloadHandler.text.Contains("success"))
            {
                ES3.Save("access_token", "");
                ES3.Save("device_id", "");
                ES3.Save("lastCheckedDate", "");
                SceneManager.LoadScene("Main");
            }
            else
            {
                Debug.Log("Deactivation failed");
            }
        }
    }

    public void SelectUserProfileDirButtonClicked()
    {
        // An empty path is treated as no selection and changes nothing.
        string strPath = Crosstales.FB.FileBrowser.OpenSingleFolder("Select folder", "");
        if (strPath != "")
        {
            // Creates the users subfolder if it is absent, so that LoadUsers can list it. The
            // saved user is cleared in PlayerPrefs before the dropdown is rebuilt for the new
            // folder.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(strPath, "Eye Cue Users"));
            UserProfileDir.text = strPath;
            _userProfileDir = strPath;
            PlayerPrefs.SetString("userProfileDir", strPath);
            PlayerPrefs.SetString("selectedUser", "");
            LoadUsers();
        }
    }

    public void SelectUserDropdownChanged(int index)
    {
        // Returns early when the choice is unchanged, for example index 0 while no user is
        // selected, or a user index whose caption already equals _selectedUser.
        if (index == 0 && _selectedUser == "" || index > 0 && _selectedUser == UsersDropdown.captionText.text)
        {
            return;
        }

        if (index == 0)
        {
            _selectedUser = "";
        }
        else
        {
            // Takes the name from the caption text rather than from the options list.
            _selectedUser = UsersDropdown.captionText.text;
        }

        PlayerPrefs.SetString("selectedUser", _selectedUser);
    }

    void LoadUsers()
    {
        bool isFound = false;
        // If _userProfileDir is "", Path.Combine yields the relative path "Eye Cue Users".
        var userProfileDir = System.IO.Path.Combine(_userProfileDir, "Eye Cue Users");
        UsersDropdown.ClearOptions();
        // Index 0 is the no-user placeholder, so file i sits at dropdown index i+1. For example,
        // files Amy.res and Ben.res give options [----------, Amy, Ben], and a saved user Ben
        // selects value 2.
        UsersDropdown.options.Add(new Dropdown.OptionData() { text = "----------" });
        if (System.IO.Directory.Exists(userProfileDir))
        {
            _users = System.IO.Directory.GetFiles(userProfileDir, "*.res");
            if (_users.Length > 0)
            {
                for (int i = 0; i < _users.Length; i++)
                {
                    var userName = Path.GetFileNameWithoutExtension(_users[i]);
                    UsersDropdown.options.Add(new Dropdown.OptionData() { text = userName });
                    if (userName == _selectedUser)
                    {
                        UsersDropdown.value = i + 1;
                        UsersDropdown.captionText.text = userName;
                        isFound = true;
                    }
                }
            }
        }

        // A missing folder, no .res files, or a saved name that is no longer present all fall back
        // to the placeholder. This clears _selectedUser in memory but not in PlayerPrefs.
        if (!isFound)
        {
            _selectedUser = "";
            UsersDropdown.value = 0;
            UsersDropdown.captionText.text = "----------";
        }

        // Redraws the caption from the current value after the options list was edited directly.
        UsersDropdown.RefreshShownValue();
    }

    public void SelectLanguageDropdownChanged(int lang)
    {
        // An index outside 0 to 2 keeps the current language, which is then saved again unchanged.
        switch (lang)
        {
            case 0:
                LocalizationManager.Language = "English";
                break;

            case 1:
                LocalizationManager.Language = "Traditional Chinese";
                break;

            case 2:
                LocalizationManager.Language = "Simplified Chinese";
                break;
        }

        PlayerPrefs.SetString("language", LocalizationManager.Language);
    }
}
