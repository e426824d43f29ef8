/*
 * Runs the voucher login. login checks the code field and the terms toggle, then starts loginPOST
 * together with loginRetry. loginPOST sends the voucher, device id and locale as a form, and on
 * success stores the purchase flag, token, end date, audio flag and logo in PlayerPrefs before
 * showing the full or limited success dialog. Every outcome of the request stops the pending
 * retry. Start pre-fills the input fields from the saved "Code" and "Username" values.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System.Xml.Serialization;

public class MenuLogin : MonoBehaviour
{
    public string loginURL = "https://licensing.example/api/licenses/voucher";
    public InputField mailInput,
                        passwordInput,userInput;
    public GameObject dialogLogin,
                        dialogOK, dialogOkLimited, dialogError,paswordError;

    public CustomLogo CustomLogo;

    string email, voucher, lang, locale;
    public Toggle termsAndConditions;

    private Coroutine retryRoutine;

    void Start()
    {
        lang = PlayerPrefs.GetString("localization");
        locale = lang.ToLower();

		Debug.Log("Locale : " + locale);

        if(PlayerPrefs.HasKey("Code")){
            passwordInput.text = PlayerPrefs.GetString("Code");
        
        }

        if(PlayerPrefs.HasKey("Username")){
            userInput.text = PlayerPrefs.GetString("Username");
        }
	}

    
    void Update()
    {

    }

    /// <summary>
    /// Saves the username field exactly as typed, with no checks.
    /// </summary>
    public void username(){
        string user = userInput.text;
        PlayerPrefs.SetString("Username", user);
    }
    
    public void openTermsAndConditions(){
        Application.OpenURL("http://vendor.example/tos/tos.htm");
    }
    
	public void login()
    {
		// An empty code shows paswordError and sends nothing.
		if (passwordInput.text != "") { 
			voucher = passwordInput.text;
		} else {
			
            paswordError.SetActive(true);
            return;
		}
        
        if(termsAndConditions.isOn){
            StartCoroutine(loginPOST());
            // loginRetry calls login again after 0.75 s unless loginPOST stops it first. Each call
            // overwrites retryRoutine, so only the newest retry can be stopped.
            retryRoutine = StartCoroutine(loginRetry());    
        }else {
            // In the error dialog, child 3 carries the localized message and child 4 a plain Text
            // for server messages. The two are toggled so that only one shows at a time.
            dialogError.transform.GetChild(0).GetChild(4).gameObject.active = false;
            dialogError.transform.GetChild(0).GetChild(3).gameObject.active = true;
            dialogError.transform.GetChild(0).GetChild(3).GetComponent<Localization.UILocalization>().Key="ErrorTerms";
            lang = PlayerPrefs.GetString("localization");
            Localization.LocalizationService.Instance.Localization = lang;
            
            dialogError.SetActive(true);
            dialogLogin.SetActive(false);
        }
	}

    IEnumerator loginPOST()
	{
		WWWForm form = new WWWForm();
		form.AddField("voucher", voucher);
		form.AddField("product_id", "asclepieion_of_Kos_3D");
		form.AddField("device_id", SystemInfo.deviceUniqueIdentifier);
		form.AddField("locale", locale);
        
        UnityWebRequest www = UnityWebRequest.Post(loginURL, form);
        www.SetRequestHeader("Authorization","Bearer YOUR_API_TOKEN");
		yield return www.SendWebRequest();
		if (www.isNetworkError)
		{
            if (retryRoutine != null) StopCoroutine(retryRoutine);
            
            dialogError.transform.GetChild(0).GetChild(4).gameObject.active = false;
            dialogError.transform.GetChild(0).GetChild(3).gameObject.active = true;
            dialogError.transform.GetChild(0).GetChild(3).GetComponent<Localization.UILocalization>().Key="ErrorNetwork";
            lang = PlayerPrefs.GetString("localization");
            Localization.LocalizationService.Instance.Localization = lang;
            
            dialogError.SetActive(true);
            dialogLogin.SetActive(false);
		}
		else if (www.isHttpError)
		{
            if (retryRoutine != null) StopCoroutine(retryRoutine);
            // The "error" field of the JSON body is shown as-is in child 4 of the error dialog.
            var errorRes = JSON.Parse(www.downloadHandler.text)["error"].Value;
            Debug.Log(errorRes);
            
            dialogError.SetActive(true);
            dialogLogin.SetActive(false);
            
            dialogError.transform.GetChild(0).GetChild(3).gameObject.active = false;
            dialogError.transform.GetChild(0).GetChild(4).gameObject.active = true;
            dialogError.transform.GetChild(0).GetChild(4).GetComponent<Text>().text= errorRes;
		}
		else
		{
            if (retryRoutine != null) StopCoroutine(retryRoutine);
            var N = JSON.Parse(www.downloadHandler.text);

            int purchase = N["data"]["purchase"].AsInt;
            string token = N["data"]["token"].Value;
            string date = N["data"]["end_date"].Value;
            int audio_only =  N["data"]["license"]["audio_only"].AsInt;
            string logo =N["data"]["license"]["logo"].Value;

            PlayerPrefs.SetInt("isPurchase", purchase);
			PlayerPrefs.SetString("voucher", voucher);
            PlayerPrefs.SetInt("Terms", 1);
            PlayerPrefs.SetString("Token", token);
            PlayerPrefs.SetString("end_date", date);
            PlayerPrefs.SetInt("Audio", audio_only);
            PlayerPrefs.SetString("Logo", logo);
            
            dialogLogin.SetActive(false);
            paswordError.SetActive(false);
            
            // The logo download starts on every success, before the purchase check.
            CustomLogo.DownloadLogo();
            
			if (purchase == 1)
			{
				dialogOK.SetActive(true);
                PlayerPrefs.SetString("Code", voucher);
            }
			else
			{
				// A voucher without a purchase forces audio off and removes the logo that was just
				// saved. The voucher is also stored as both the code and the username.
				PlayerPrefs.SetInt("Audio", 0);
                
                PlayerPrefs.DeleteKey("Logo");
                

                PlayerPrefs.SetString("Code", voucher);
                PlayerPrefs.SetString("Username", voucher);
                dialogOkLimited.SetActive(true);
			}
		}
    }
    
    IEnumerator loginRetry(){
        yield return new WaitForSeconds(0.75f);
        // Re-enters login, which reads the field and the toggle again and starts a fresh request
        // and a fresh retry.
        login();
    }

    public void gotoMenu()
    {
        SceneManager.LoadScene("2_Menu");
    }
}
