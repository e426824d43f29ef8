/*
 * Drives a hot-spot viewing scene. On start it reads the saved hot spot and audio setting from
 * PlayerPrefs, swaps the sphere material and the active environment object, and, when audio is
 * enabled, streams the matching narration file from StreamingAssets into the shared AudioSource.
 * clickSphere and closeUpPC move to another hot spot within the scene. backToMap and Home set the
 * clicked flag so that OnGUI draws a spinner, then load "2_Menu" after half a second. audioButton
 * and mediaButton are shown, enabled or covered by their child 2 according to the "Audio"
 * preference.
 */
using Localization;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuHotSpot : MonoBehaviour
{
    public GameObject skybox;
    public GameObject mainCamera;
    public GameObject sphereRender;

    public Material skyboxMaterial;

    public int hotSpot;

    public GameObject audioObj;
    public GameObject audioButton, mediaButton;

    /// <summary>
    /// Assigned only in Start and then shared by the loading coroutine and the pause and stop
    /// handlers, so the public handlers depend on Start having run.
    /// </summary>
    AudioSource audio;

    public Sprite MediaPause, MediaPlay;


    public GameObject[] environments;

    /// <summary>
    /// Set by backToMap and Home; once it is true, OnGUI draws the full-screen spinner on every GUI
    /// pass.
    /// </summary>
    private bool clicked = false;

    public Texture Spinner;

    public string language;
    
    // Use this for initialization
    void Start()
    {
        (mainCamera.GetComponent("GyroscopicTouchCamera") as MonoBehaviour).enabled = false;
        (mainCamera.GetComponent("insides") as MonoBehaviour).enabled = false;
        audio = audioObj.GetComponent<AudioSource>();
        // With no saved key this is 0, and changeTexture would then index environments[-1], so
        // this needs a saved value from 1 to environments.Length.
        hotSpot = PlayerPrefs.GetInt("HotSpot", 0);
        
        changeTexture(hotSpot);

        // GetInt gives 0 when the key is missing, so HasKey is checked separately to tell a
        // never-set preference apart from one saved as 0.
        int audioActive = PlayerPrefs.GetInt("Audio");
        
        // With no Audio key, both buttons are hidden but left interactable, and no narration
        // plays.
        if (!PlayerPrefs.HasKey("Audio"))
        {
            audioButton.SetActive(false);
            mediaButton.SetActive(false);
            audioButton.transform.GetChild(2).gameObject.SetActive(false);
            mediaButton.transform.GetChild(2).gameObject.SetActive(false);
            audioButton.GetComponent<Button>().interactable = true;
            mediaButton.GetComponent<Button>().interactable = true;
            return;
        }

        if (audioActive == 1)
        {
            audioButton.SetActive(true);
            mediaButton.SetActive(true);
            audioButton.transform.GetChild(2).gameObject.SetActive(false);
            mediaButton.transform.GetChild(2).gameObject.SetActive(false);
            audioButton.GetComponent<Button>().interactable = true;
            mediaButton.GetComponent<Button>().interactable = true;

            // Narration for the saved hot spot starts only on this branch.
            playAudio(hotSpot);
        }

        else {
            // Any value other than 1 hides and disables both buttons and shows child 2 of each.
            audioButton.SetActive(false);
            mediaButton.SetActive(false);
            audioButton.transform.GetChild(2).gameObject.SetActive(true);
            mediaButton.transform.GetChild(2).gameObject.SetActive(true);
            audioButton.GetComponent<Button>().interactable = false;
            mediaButton.GetComponent<Button>().interactable = false;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// The material name comes from the hotSpot field, not from i, so callers assign hotSpot first;
    /// Start and clickSphere both do this. With isPurchase at 0 or unset, hotSpot 5 loads
    /// "new360/5_low", and otherwise it loads "new360/5".
    /// </summary>
    public void changeTexture(int i){
        if (PlayerPrefs.GetInt("isPurchase") == 0){
            string texture = "new360/"+ hotSpot+"_low";
            sphereRender.GetComponent<MeshRenderer>().material = Resources.Load<Material>(texture);
        } else {
            string texture = "new360/"+ hotSpot;
            sphereRender.GetComponent<MeshRenderer>().material = Resources.Load<Material>(texture);
        }

        // Every environment is deactivated first so that exactly one stays active. i is 1-based,
        // so i = 3 activates environments[2].
        for (int j = 0; j < environments.Length; j++)
        {
            environments[j].SetActive(false);
        }
        environments[i-1].SetActive(true);
    }

    public void playAudio(int i){
        // The language is re-read on every call, so the folder always follows the latest saved
        // setting.
        language = PlayerPrefs.GetString("Language");
        StartCoroutine(LoadAudioFromMemory(i));
    }
    
    IEnumerator LoadAudioFromMemory(int i)
    {
        Debug.Log("Trying to load");
        string path = Application.streamingAssetsPath + "/"+ language +"/"+i+".ogg";
        Debug.Log(path);
        // The request is created before the existence check, and it is disposed at the end whether
        // or not the file exists.
        WWW www = new WWW("file://" +path);
        if (System.IO.File.Exists(path))
        {
            // The coroutine polls every 0.1 seconds until progress reaches 1, logging each step.
            while (www.progress < 1) // file download is 100% completed when www.progress == 1
            {
                Debug.Log(www.progress);
                yield return new WaitForSeconds(0.1f);
            }
            Debug.Log("Loading: "+ www.progress);

            // This replaces any clip that clickSphere assigned from Resources, and only this clip
            // gets played.
            audio.clip = www.GetAudioClip();

            audio.Play();


            Debug.Log("Done loading");
        }
        else
        {
            Debug.Log("path null");
        }
        www.Dispose();

    }

    public void closeUpPC(int j)
    {
        clickSphere(j, true);
        
    }

    public void clickSphere(int hotspot, bool isPlayAudio)
    {
        hotSpot = hotspot;
        changeTexture(hotspot);
        mainCamera.GetComponent<FadeCamera>().RedoFade();
        // The clip named "Audios/<hotSpot>" is assigned first, and playAudio later replaces it
        // with the streamed file. If that file is missing, the Resources clip stays assigned but
        // is not played.
        string audioName = "Audios/" + hotSpot;
        if (isPlayAudio)
        {
            // As in Start, a missing key behaves like audio on here. Unlike Start, this method
            // leaves the buttons' active state unchanged.
            int audioActive = PlayerPrefs.GetInt("Audio");
        
            if (!PlayerPrefs.HasKey("Audio"))
            {
                audio.clip = Resources.Load<AudioClip>(audioName);
                audioButton.transform.GetChild(2).gameObject.SetActive(false);
                mediaButton.transform.GetChild(2).gameObject.SetActive(false);
                audioButton.GetComponent<Button>().interactable = true;
                mediaButton.GetComponent<Button>().interactable = true;
                playAudio(hotSpot);
                return;
            }

            if (audioActive == 1)
            {
                audio.clip = Resources.Load<AudioClip>(audioName);
                audioButton.transform.GetChild(2).gameObject.SetActive(false);
                mediaButton.transform.GetChild(2).gameObject.SetActive(false);
                audioButton.GetComponent<Button>().interactable = true;
                mediaButton.GetComponent<Button>().interactable = true;
                playAudio(hotSpot);
                return;
            }

            else {
                audioButton.transform.GetChild(2).gameObject.SetActive(true);
                mediaButton.transform.GetChild(2).gameObject.SetActive(true);
                audioButton.GetComponent<Button>().interactable = false;
                mediaButton.GetComponent<Button>().interactable = false;
                return;
            }
        }
    }

    public void backToMap()
    {
        // Hot spot 12 returns to hot spot 11 inside this scene instead of loading the menu. Audio
        // is stopped first, and clickSphere then starts hot spot 11's narration if audio is
        // enabled.
        if (hotSpot == 12)
        {
            stopAudio();
            clickSphere(11, true);
        }
        else {
            // This branch does not stop the audio before the scene load begins.
            clicked = true;
            StartCoroutine(WaitAndLoadScene());
        }
    }

    public void Home()
    {
        clicked = true;
        stopAudio();
        StartCoroutine(WaitAndLoadScene());
    }

    /// <summary>
    /// The toggle is based on AudioSource.isPlaying. Child 1 of mediaButton shows MediaPlay while
    /// paused and MediaPause while playing.
    /// </summary>
    public void pausePlayAudio()
    {
        if (audio.isPlaying)
        {
            audio.Pause();
            this.mediaButton.transform.GetChild(1).GetComponent<Image>().sprite = MediaPlay;
        }
        else
        {
            audio.Play();
            this.mediaButton.transform.GetChild(1).GetComponent<Image>().sprite = MediaPause;
        }
    }

    /// <summary>
    /// Stop rewinds the clip, so a later pausePlayAudio restarts it from the beginning.
    /// </summary>
    public void stopAudio(){
        audio.Stop();
        this.audioButton.transform.GetChild(2).gameObject.SetActive(true);

        this.mediaButton.transform.GetChild(2).gameObject.SetActive(true);
    }
    
    IEnumerator WaitAndLoadScene()
    {
        // During this half-second wait, OnGUI keeps drawing the spinner because clicked is already
        // true.
        yield return new WaitForSeconds(.5f);
        SceneManager.LoadScene("2_Menu");
    }

    void OnGUI()
    {
        GUI.backgroundColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        GUI.color = new Color32(217,196,150, 217);
        if (clicked)
        {
            // Render the spinner while clicked.

            GUI.Box(new Rect(0, 0, Screen.width, Screen.height), " ");
            var matrixBackup = GUI.matrix;
            // The spinner turns 4 degrees per frame, which is one full turn every 90 frames.
            float angle = Time.frameCount * 4;
            // The spinner is drawn centred at two-thirds of its texture size. For example, a 300
            // px texture becomes 200 px wide, with its left edge 100 px left of the screen centre.
            Rect r = new Rect(Screen.width / 2f - Spinner.width / 3f, Screen.height / 2f - Spinner.height / 3f, Spinner.width / 1.5f, Spinner.height / 1.5f);
            GUIUtility.RotateAroundPivot(angle, r.center);
            GUI.DrawTexture(r, Spinner);
            // Restoring the matrix keeps the rotation from affecting later GUI calls.
            GUI.matrix = matrixBackup;
        }
    }
}
