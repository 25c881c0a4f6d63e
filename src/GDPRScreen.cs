/*
 * The consent screen: Accept saves the GDPR preference that the splash loader reads and goes on
 * to the InitScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GDPRScreen : MonoBehaviour
{
    public void Accept()
    {
        PlayerPrefs.SetInt("GDPR", 1);
        PlayerPrefs.Save();
        SceneManager.LoadScene("InitScene");
    }
}
