/*
 * Waits TimeToWait seconds, then loads MainScene asynchronously if the saved GDPR preference
 * equals 1, and otherwise loads the scene named GDPR.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public partial class MidevanSpalshSceneLoader : MonoBehaviour
{
    public float TimeToWait;
    public string MainScene;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(TimeToWait);

        if (PlayerPrefs.GetInt("GDPR", 0) == 1)
            SceneManager.LoadSceneAsync(MainScene);
        else
            SceneManager.LoadSceneAsync("GDPR");
    }
}
