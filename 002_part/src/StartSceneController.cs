/*
 * Drives the startup loading screen and then loads GameState.EverestLevel asynchronously, showing
 * percent progress. OnGUI runs on every GUI event. When off Android, on Windows, or when the
 * isBinarySplit resource does not report a split build, it starts loading directly. Otherwise it
 * finds the expansion paths. If the main OBB is missing, it requests it and polls through
 * LoadLevel until it appears. Flags make each coroutine start once despite repeated OnGUI calls.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StartSceneController : MonoBehaviour
{
	private bool applicationLoadingStarted = false;
	private AsyncOperation asyncLoadOp;

	public Text progressText;
	public Material progressImage;

	public bool isMaxTimeOnProgressStepEnabled;
	public float maxTimeOnProgressStep;
	private float lastTimeProgressWasUpdated;

	private float currentProgress;
	private int currentImageIndex;

	private string expPath;

	private string nextScene = "SceneMenu";

	private string logtxt = "";
	private bool alreadyLogged = false;

	private bool fetchingStarted = false;

	public Object isBinarySplitJsonFile;

	// Use this for initialization
	void Start () 
	{
	
	}

	void Log(string t)
	{
		if (!Debug.isDebugBuild) 
		{
			return;
		}
		logtxt += (t + "\n");
		print("MYLOG " + t);
	}

	/// <summary>
	/// Returns true only when the resource's "is-binary-split" value parses as integer 1; a missing
	/// resource yields false.
	/// </summary>
	public static bool ReadIsBinarySplitFromJson()
	{
		string fileName = "isBinarySplit";
		TextAsset jsonFile = Resources.Load(fileName) as TextAsset;
		if (jsonFile == null)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("Unable to resolve to read isBinarySplit JSON file.");
			}
			return false;
		}
		var JSON = SimpleJSON.JSON.Parse(jsonFile.text);
		if (Debug.isDebugBuild)
		{
			Debug.Log("isBinarySplit JSON file = " + (JSON["is-binary-split"].AsInt == 1).ToString());
		}
		return (JSON["is-binary-split"].AsInt == 1);
	}
	
	void OnGUI() 
	{
		// Any one of these conditions skips the expansion-file checks entirely.
		if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer ||
			!GooglePlayDownloader.RunningOnAndroid() || !ReadIsBinarySplitFromJson())
		{
			GUI.Label(new Rect(10, 10, Screen.width-10, 20), "Use GooglePlayDownloader only on Android device!");
			// OnGUI can fire several times per frame, so this flag limits loading to one
			// coroutine.
			if(!applicationLoadingStarted)
			{
				applicationLoadingStarted = true;
				
				StartCoroutine(LoadProgressCoroutine());
			}
			return;
		}

		expPath = GooglePlayDownloader.GetExpansionFilePath();

		if (expPath == null) 
		{
			GUI.Label(new Rect(10, 10, Screen.width-10, 20), "External storage is not available!");
		} 
		else 
		{
			string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			GooglePlayDownloader.GetPatchOBBPath(expPath);
			
			// Besides logging once, this flag makes LoadLevel start only once when the main OBB
			// already exists.
			if(!alreadyLogged)
			{
				alreadyLogged = true;
				
				Log("expPath = " + expPath);
				Log("Main = " + mainPath);
				if(mainPath!=null)
					Log("Main = " + mainPath.Substring(expPath.Length));
				if(mainPath!=null)
					StartCoroutine(LoadLevel());
			}
			
			// Reached only when the main OBB is absent; fetchingStarted makes the fetch and its
			// poll happen once.
			if(mainPath == null && !fetchingStarted)
			{
				fetchingStarted = true;
				
				GooglePlayDownloader.FetchOBB();
				
				StartCoroutine(LoadLevel());
			}
		}
		
		
	}

	protected IEnumerator LoadLevel()
	{
		string mainPath;
		do
		{
			// Polls every half second until GetMainOBBPath returns a non-null path.
			yield return new WaitForSeconds(0.5f);
			mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			Log("waiting mainPath " + mainPath);
		} while(mainPath == null);
		
		Log("Starting APP!");
		StartCoroutine(LoadProgressCoroutine());
	}

	private IEnumerator LoadProgressCoroutine()
	{
		yield return new WaitForSeconds(0.5f);

		asyncLoadOp = SceneManager.LoadSceneAsync(GameState.EverestLevel);
		this.currentImageIndex = 0;
		this.currentProgress = 0f;
		this.lastTimeProgressWasUpdated = Time.time;
		
		while(!this.asyncLoadOp.isDone)
		{
			if(this.progressText != null)
			{
				// With the n2 format, a progress of 0.456 shows as "45.60%".
				this.progressText.text = string.Format("{0:n2}%", this.asyncLoadOp.progress*100f);
			}
			
			yield return null;
		}
		// The loop exits as soon as loading is done, so the final value is written here.
		if(this.progressText != null)
			this.progressText.text = "100.00%";
	}
}
