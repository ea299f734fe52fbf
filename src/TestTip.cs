/*
 * Debug overlay that measures frames per second over roughly one-second windows and draws it in
 * the top-left of the screen, along with a fixed label string and the current server address.
 */
using UnityEngine;
using System.Collections;

public class TestTip : MonoBehaviour {

    private float fps = 0.0f;
	void Start () {
        StartCoroutine(RunCalculateFPS());
	}

    private IEnumerator RunCalculateFPS()
    {
        while(true)
        {
            int frameCount = 0;
            float accumTime = 0.0f;
            // Counts frames until at least one second of deltaTime has built up; for example, 61
            // frames over 1.01 s gives about 60.4.
            while(accumTime<1.0f)
            {
                yield return new WaitForEndOfFrame();
                accumTime+=Time.deltaTime;
                ++frameCount;
            }
            fps = frameCount/accumTime;
        }
    }
    
    private string svnVersion = "Svn : 433";
    void OnGUI()
    {
        float width = 400;
        float height = 40;
        float startX = 50;
        float startY = 60;

        string[] texts = new string[]
        {
            string.Format("FPS: {0}", fps),
            svnVersion,
            string.Format("Server url: {0}",SimpleWebManager.SERVER_DEFAULT)
        };

        for(int i =0;i<texts.Length;++i)
        {
            GUI.Label(new Rect(startX, startY + (height) * i, width, height), texts[i]);
        }
    }
}
