/*
 * Handles the language choice and the narration files that go with it. setLanguage saves the
 * language under two keys and resets the progress bar. checkLanguage and checkLanguagesMap read
 * the language back, build url from baseURL, and, when the "Audio" preference is 1, check that
 * 1.ogg to 13.ogg exist under StreamingAssets/<lang>/. Each missing file is fetched by its own
 * DownloadAudio coroutine, which writes it to disk and advances the shared counterDownloads. When
 * the counter reaches the total, checkFiles runs again, and with every file present
 * WaitAndLoadNextScene shows the spinner and loads the intro hot spot or the menu.
 */
using Localization;
using SimpleJSON;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuLanguages : MonoBehaviour
{
    private bool clicked = false;
    public Texture Spinner;
    public  GameObject languageSelect,downloadingDialog,progressLabel,dialogError;
    public Text downloadText;
    public Button continueButton;
    public RectTransform rectComponent;

    private Image imageComp;

    public string baseURL = "https://audio-files.example/Kos/";
    private string url, lang;

    /// <summary>
    /// totalNumberDownloads fixes the expected files as 1.ogg through 13.ogg. counterDownloads is
    /// shared by checkFiles, downloadFromURL and every running DownloadAudio coroutine.
    /// </summary>
    private int totalNumberDownloads = 13, counterDownloads = 0;

    public bool Intro=false;
    public int  introHotSpot;

    private void Start()
    {
    }

    public void setLanguage(string lang)
    {
        // This stores only the language; url is built later by checkLanguage or checkLanguagesMap.
        this.lang = lang;
        this.downloadingDialog.transform.GetChild(0).GetChild(4).GetComponent<UILocalization>().Key="Loading";
        // The language is saved under "Language", which the hot-spot scene reads to find its audio
        // folder, and under "localization", which the check methods here read back.
        PlayerPrefs.SetString("Language", lang);
        PlayerPrefs.SetString("localization", lang);
		LocalizationService.Instance.Localization = lang;
        this.imageComp=rectComponent.GetComponent<Image>();
        imageComp.fillAmount = 0;
        progressLabel.GetComponent<Text>().text = "0%";
        this.continueButton.interactable= true;
    }

    public void checkLanguage()
    {
        this.downloadingDialog.transform.GetChild(0).GetChild(4).GetComponent<UILocalization>().Key="Loading";

        this.lang = PlayerPrefs.GetString("localization");
		LocalizationService.Instance.Localization = lang;

        this.imageComp=rectComponent.GetComponent<Image>();
        imageComp.fillAmount = 0;
        progressLabel.GetComponent<Text>().text = "0%";
        // For example, lang "en" gives baseURL + "en/", and DownloadAudio appends "<i>.ogg" to it.
        this.url = this.baseURL + this.lang + "/";

        if (PlayerPrefs.GetInt("Audio") == 1)
        {
            checkFiles();
        }else {
            StartCoroutine(WaitAndLoadNextScene());
        }
    }

    IEnumerator WaitAndLoadNextScene()
    {
        clicked = true;
        downloadingDialog.SetActive(false);
        yield return new WaitForSeconds(1);

        // The intro is used only when both isPurchase and Audio are nonzero; otherwise the menu
        // scene loads even if Intro was set.
        if (PlayerPrefs.GetInt("isPurchase") == 0 || PlayerPrefs.GetInt("Audio") == 0)
        {
            Intro = false;
        }

        if (Intro)
        {
            // The hot-spot scene reads "HotSpot" in its Start, so the value is saved before the
            // scene loads.
            PlayerPrefs.SetInt("HotSpot", introHotSpot);
            SceneManager.LoadScene("4_HotSpot");
        }else { 
            SceneManager.LoadScene("2_Menu");
        }
    }

    private void OnGUI()
    {
        GUI.backgroundColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        GUI.color = new Color32(217,196,150, 217);
        if (clicked)
        {
            // Render the spinner while clicked.

            GUI.Box(new Rect(0, 0, Screen.width, Screen.height), " ");
            var matrixBackup = GUI.matrix;
            float angle = Time.frameCount * 4;
            Rect r = new Rect(Screen.width / 2f - Spinner.width / 3f, Screen.height / 2f - Spinner.height / 3f, Spinner.width / 1.5f, Spinner.height / 1.5f);
            GUIUtility.RotateAroundPivot(angle, r.center);
            GUI.DrawTexture(r, Spinner);
            GUI.matrix = matrixBackup;
        }
    }

    /// <summary>
    /// Files already on disk only advance the counter, and each missing file starts its own
    /// coroutine, so downloads run concurrently. Both callers reset counterDownloads to 0 first, so
    /// the on-disk count and the completed downloads together reach 13.
    /// </summary>
    private void downloadFromURL()
    {
        downloadingDialog.SetActive(true);
        languageSelect.SetActive(false);
        for (int j = 1; j<= totalNumberDownloads; j++)
        {
            if (System.IO.File.Exists(Application.streamingAssetsPath + "/" + this.lang + "/" + j + ".ogg"))
            {
                counterDownloads++;
                if (counterDownloads == totalNumberDownloads)
                { 
                    counterDownloads = 0;
                    checkFiles();
                    return;
                }
            }
            else {
                StartCoroutine(DownloadAudio(j));
            }
        }
        
    }

    IEnumerator DownloadAudio(int i)
    {
        string link = this.url + i + ".ogg";
        UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(link, AudioType.OGGVORBIS);
        yield return www.SendWebRequest();
        // Network and HTTP errors both show the error dialog with the "ErrorNetwork" key and do
        // not advance the counter, so this file never triggers checkFiles again. The other
        // downloads keep running.
        if (www.isNetworkError)
        {
            Debug.Log(www.error);
            this.dialogError.transform.GetChild(0).GetChild(3).GetComponent<UILocalization>().Key="ErrorNetwork";
            lang = PlayerPrefs.GetString("localization");
            LocalizationService.Instance.Localization = lang;
            downloadingDialog.SetActive(false);
            dialogError.SetActive(true);
        }
        else if (www.isHttpError)
        {
            Debug.Log(www.error);
            this.dialogError.transform.GetChild(0).GetChild(3).GetComponent<UILocalization>().Key="ErrorNetwork";
            lang = PlayerPrefs.GetString("localization");
            LocalizationService.Instance.Localization = lang;
            downloadingDialog.SetActive(false);
            dialogError.SetActive(true);
        }
        else
        {
            string folderPath = Application.streamingAssetsPath + "/" + this.lang + "/";
            // CreateDirectory does nothing if the folder already exists, so every concurrent
            // download can call it.
            Directory.CreateDirectory(folderPath);

            File.WriteAllBytes(folderPath + i + ".ogg", www.downloadHandler.data);

            if (!www.isDone)
            {
                Debug.Log("Progress: " + www.downloadProgress.ToString());
                progressLabel.GetComponent<Text>().text = (www.downloadProgress * 100.0f).ToString() + "%";
                this.imageComp=rectComponent.GetComponent<Image>();
                imageComp.fillAmount = www.downloadProgress;

            }
            else
            {
                Debug.Log("Load from URL complete");
                // This branch counts the file as finished and updates the label and fill from the
                // overall count, not from this request's progress.
                this.counterDownloads++;

                // For example, 5 of 13 files done gives 38.46, which is shown as "38%" with a fill
                // of 0.3846.
                progressLabel.GetComponent<Text>().text = Mathf.RoundToInt((counterDownloads / (float)totalNumberDownloads) * 100) + "%";
                
                this.imageComp=rectComponent.GetComponent<Image>();
                imageComp.fillAmount = (counterDownloads / (float)totalNumberDownloads);

                UILocalization statusText = this.downloadingDialog.transform.GetChild(0).GetChild(4).GetComponent<UILocalization>();
                statusText.Key="Loading";

                // The cast truncates the percentage: 1 of 13 gives 7 and "Loading", 10 of 13 gives
                // 76 and "Downloading", and 11 of 13 gives 84 and "Wait".
                int percent = (int)(this.imageComp.fillAmount * 100);

                if (percent > 0 && percent <= 12) {
                    statusText.Key="Loading";
                    string lang = PlayerPrefs.GetString("localization");
                    LocalizationService.Instance.Localization = lang;
                } else if(percent > 12 && percent <= 82)
                {
                    statusText.Key="Downloading";
                    string lang = PlayerPrefs.GetString("localization");
                    LocalizationService.Instance.Localization = lang;
                }else if (percent > 82 && percent <= 100)
                {
                    statusText.Key="Wait";
                    string lang = PlayerPrefs.GetString("localization");
                    LocalizationService.Instance.Localization = lang;
                }

                // The coroutine waits one frame before checking whether this was the last file.
                yield return null;

                // Only the coroutine that brings the count to the total re-runs checkFiles, which
                // checks every file on disk again and loads the next scene once all of them are
                // present.
                if (counterDownloads == totalNumberDownloads)
                {
                    counterDownloads = 0;
                    checkFiles();
                }
            }
        }
        www.Dispose();
    }
    
    /// <summary>
    /// Leaves for the next scene directly, without checking any audio files.
    /// </summary>
    public void continueLimited()
    {
        
        StartCoroutine(WaitAndLoadNextScene());
    }

    private void checkFiles()
    {
        // The count starts from 0; the first missing file resets it and hands over to
        // downloadFromURL, which fetches every missing file.
        counterDownloads = 0;
        for (int j = 1; j<= totalNumberDownloads; j++)
        {
            if (System.IO.File.Exists(Application.streamingAssetsPath + "/" + this.lang + "/" + j + ".ogg"))
            {
                Debug.Log("File exists");
                counterDownloads++;
                if (counterDownloads == totalNumberDownloads)
                { 
                    // The scene load starts only when all 13 files are found in a single pass.
                    StartCoroutine(WaitAndLoadNextScene());
                }
            }
            else {
                counterDownloads = 0;

                downloadFromURL();
                
                break;
            }
        }
        
    }

    /// <summary>
    /// Unlike checkLanguage, this does nothing when audio is off and never loads a scene itself; it
    /// only starts downloads for missing files.
    /// </summary>
    public void checkLanguagesMap()
    {
        this.lang = PlayerPrefs.GetString("localization");
		LocalizationService.Instance.Localization = lang;
        this.url = this.baseURL + this.lang + "/";
        if (PlayerPrefs.GetInt("Audio") == 1)
        {
            checkFilesMap();
        }
    }

    private void checkFilesMap()
    {
        for (int j = 1; j<= totalNumberDownloads; j++)
        {
            if (System.IO.File.Exists(Application.streamingAssetsPath + "/" + this.lang + "/" + j + ".ogg"))
            {
                Debug.Log("File exists");
                // The count continues from the field's current value, because this loop resets it
                // only when it finds a missing file.
                counterDownloads++;
                if (counterDownloads == totalNumberDownloads)
                { 
                }
            }
            else {
               counterDownloads = 0;
               downloadFromURL();
               break;
            }
        }
        
    }
    
    public void ExitApp()
    {
        // Application.Quit has no effect inside the editor.
        UnityEngine.Application.Quit();
    }
}
