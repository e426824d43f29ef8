using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Shows the license's logo on this object's Image. The URL is read from the "Logo" key at once,
/// since MenuLogin may delete that key right after the call.
/// </summary>
public class CustomLogo : MonoBehaviour
{
    public void DownloadLogo()
    {
        string url = PlayerPrefs.GetString("Logo");
        if (url != "")
        {
            StartCoroutine(LoadLogo(url));
        }
    }

    IEnumerator LoadLogo(string url)
    {
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(www.downloadHandler.data);
            GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
