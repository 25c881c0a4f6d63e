using UnityEngine;
using System.Collections;

public partial class LevelLoader : MonoBehaviour {
	public GameObject LoadingScreen;
	public bool LoadDone;

	void Update()
	{
		if (LoadDone)
			Destroy (gameObject);
	}

	bool startedLoad;

	void Start()
	{
		startedLoad = false;
		DontDestroyOnLoad (gameObject);
	}
	

	public void LoadMyLevel( string levelname)
	{
		if (startedLoad == false)
		{

			StartCoroutine (LevelCoroutine (levelname));
		}
	}
	
	// The coroutine runs alongside Update() and takes the name of the level to load.
	
	IEnumerator LevelCoroutine( string loadthislevel ) 
	{
		startedLoad = true;
		Time.timeScale = 1;

		ShowLoadingScreen();

		// Start an asynchronous operation to load the level
		
		AsyncOperation async = Application.LoadLevelAsync (loadthislevel);
		
		// While the asynchronous operation to load the new level is not finished, yield for the next frame:
		
		while (!async.isDone) 
		{
			yield return null;
		}
		
		if (async.isDone) 
		{

			LoadDone = true;


		}
	}

	public void ShowLoadingScreen ()
	{
		LoadingScreen.SetActive (true);
	}


}
