using UnityEngine;

/// <summary>
/// Fades the camera in: a full-screen texture drawn from opaque to clear over fadeTime seconds,
/// on start and again on each RedoFade.
/// </summary>
public class FadeCamera : MonoBehaviour
{
    public Texture fadeTexture;
    public float fadeTime = 1f;

    private float fadeStart;

    void Start()
    {
        RedoFade();
    }

    public void RedoFade()
    {
        fadeStart = Time.time;
    }

    void OnGUI()
    {
        float alpha = 1f - (Time.time - fadeStart) / fadeTime;
        if (alpha > 0)
        {
            GUI.color = new Color(0, 0, 0, alpha);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeTexture);
        }
    }
}
