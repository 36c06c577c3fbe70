/*
 * Loads country labels and border meshes from two child objects and fades them in and out over a
 * globe in response to balloon ride events. Start finds the "Meshes" and "Labels" roots, registers
 * each label as a Country, projects its mesh vertices onto a sphere of globeRadius and caches the
 * shared materials of the first label and the first border mesh. The event handlers set the show
 * flags and schedule a fade window. Update then does two jobs each frame: it hides countries on
 * the far side of the globe from the camera, and it eases the alpha of both shared materials
 * between the window's start and end times.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BordersController : MonoBehaviour 
{
	/// <summary>
	/// Taken from the first country label in Start; because it is the shared material, each alpha
	/// write reaches every renderer that uses this material asset.
	/// </summary>
	private Material labelMaterial;
	private Material meshesMaterial;
	/// <summary>
	/// Cached copy of the material colour; only its alpha is changed, and since Color is a struct
	/// it must be assigned back to the material to take effect.
	/// </summary>
	private Color labelColor;
	private Color meshesColor;
	/// <summary>
	/// Seconds between a hide event and the start of the fade-out; it has no initializer, so it is
	/// 0 unless set in the inspector.
	/// </summary>
	public float fadeOutDelay;
	public EasingType fadeEasingType;
	/// <summary>
	/// True from a fade being scheduled until Update reaches fadeEndTime.
	/// </summary>
	private bool isFading;
	/// <summary>
	/// Start and end of the fade window, as absolute Time.time values.
	/// </summary>
	private float fadeStartTime;
	private float fadeEndTime;
	
	/// <summary>
	/// Keyed by the label GameObject's name; SortedList keeps keys ordered, so Values[0] is the
	/// alphabetically first label, and Add throws if two label children share a name.
	/// </summary>
	private SortedList<string, Country> countries = new SortedList<string, Country>();
	private List<GameObject> borderMeshes = new List<GameObject>();
	public GameObject meshesRoot;
	public GameObject labelsRoot;
	
	public float fadeInDelay = 1.0f;
	public float fadeInDuration = 2.0f;
	public float fadeOutDuration = 0.5f;
	/// <summary>
	/// Distance from the world origin to which label vertices are pushed; Update's culling also
	/// measures directions from the world origin.
	/// </summary>
	public float globeRadius = 10005;
	private bool showMeshes;
	private bool showLabels;
	/// <summary>
	/// When false, the back-facing test in Update is ignored and every country follows the show
	/// flags alone.
	/// </summary>
	public bool cullBackCountries = true;
     
	/// <summary>
	/// Maps mesh object names to flag names; flagNameToMeshName is its exact reverse, built at the
	/// end of CreateDictionaries.
	/// </summary>
	private Dictionary<string, string> meshNameToFlagName = new Dictionary<string, string>();
	private Dictionary<string, string> flagNameToMeshName = new Dictionary<string, string>();


	/// <summary>
	/// The order matters: both roots must be resolved before their children are walked, and the
	/// label and mesh lists must be filled before the materials are read from their first entries.
	/// At least one label child and one mesh child are required, or the indexing of Values[0] and
	/// borderMeshes[0] throws.
	/// </summary>
	private void Start() 
	{
		// Fallback when no root is assigned in the inspector: only direct children are searched,
		// by exact name, and the first match wins; if none matches, the root stays null and the
		// loops below throw.
		if (meshesRoot == null) {
			foreach (Transform child in this.transform) {
				if (child.gameObject.name.Equals("Meshes")) {
					meshesRoot = child.gameObject;
					break;
				}
			}
		}
		
		if (labelsRoot == null) {
			foreach(Transform child in this.transform) {
				if (child.gameObject.name.Equals("Labels")) {
					labelsRoot = child.gameObject;
					break;
				}
			}
		}
		
		CreateDictionaries();
		
		// Each label child becomes a Country before its mesh is checked, so a label without a mesh
		// is still registered and still culled in Update.
		foreach(Transform child in labelsRoot.transform) {
			Country country = new Country();
			country.name = child.gameObject.name;
			country.label = child.gameObject;
			countries.Add(country.name, country);
			GameObject go = child.gameObject;
			MeshFilter meshFilter = go.GetComponent<MeshFilter>();
			// A label with no mesh is skipped for projection only; the log appears in debug builds
			// alone.
			if (meshFilter.sharedMesh == null) {
				if (Debug.isDebugBuild) {
					Debug.Log("Could not find mesh for: " + country.name);
				}
				continue;
			}
			
			// Push the label vertices out onto the globe surface
			Vector3[] meshVertices = meshFilter.sharedMesh.vertices;
			// Each vertex goes to world space, is rescaled along its direction from the origin to
			// globeRadius, and is brought back with the inverse matrix so it can be stored in
			// local space again; for example, with a radius of 10, a world vertex at (3, 4, 0)
			// becomes (6, 8, 0).
			Matrix4x4 localToWorldMatrix = go.transform.localToWorldMatrix;
			Matrix4x4 worldToLocalMatrix = localToWorldMatrix.inverse;
			for (int i = 0; i < meshVertices.Length; i++) {
				Vector3 worldVertex = localToWorldMatrix.MultiplyPoint(meshVertices[i]);
				worldVertex = worldVertex.normalized * globeRadius;
				meshVertices[i] = worldToLocalMatrix.MultiplyPoint(worldVertex);
			}
			
			// Mesh.vertices returns a copy, so the edited array has to be assigned back. Because
			// this is the sharedMesh, the change reaches every object that uses this mesh.
			meshFilter.sharedMesh.vertices = meshVertices;
		}
		
		foreach(Transform child in meshesRoot.transform) {
			borderMeshes.Add(child.gameObject);
		}
		
		// Uses the first label's shared material and colour for every label fade; the border
		// meshes below do the same with the first mesh child.
		this.labelMaterial = countries.Values[0].label.GetComponent<MeshRenderer>().sharedMaterial;
		this.labelColor = labelMaterial.color;
		
		this.meshesMaterial = this.borderMeshes[0].GetComponent<MeshRenderer>().sharedMaterial;
		this.meshesColor = this.meshesMaterial.color;
		
		// Everything starts hidden, and UpdateVisibility applies alpha 0 at once, without a fade.
		this.showLabels = this.showMeshes = false;
		
		this.UpdateVisibility();
	}
	
	
	/// <summary>
	/// Fills the name-to-flag map and then builds its reverse by swapping each pair. Dictionary.Add
	/// throws on a duplicate key, so mesh names must be unique, and so must flag names, because the
	/// reverse map keys on them.
	/// </summary>
	private void CreateDictionaries ()
	{
		// Clearing first lets the method run again without duplicate-key exceptions.
		meshNameToFlagName.Clear();
		flagNameToMeshName.Clear();
		
		meshNameToFlagName.Add("Andorra", "Andorra");
		meshNameToFlagName.Add("Antigua and Barbuda", "Antigua and Barbuda");
		meshNameToFlagName.Add("Argentine Republic", "Argentina");
		meshNameToFlagName.Add("Australia", "Australia");
		meshNameToFlagName.Add("Austria", "Austria");
		meshNameToFlagName.Add("Barbados", "Barbados");
		meshNameToFlagName.Add("Belgium", "Belgium");
		meshNameToFlagName.Add("Belize", "Belize");
		meshNameToFlagName.Add("Bolivarian Republic of Venezuela", "Venezuela");
		meshNameToFlagName.Add("Bosnia and Herzegovina", "Bosnia and Herzegovina");
		meshNameToFlagName.Add("Brazil", "Brazil");
		meshNameToFlagName.Add("Bulgaria", "Bulgaria");
		meshNameToFlagName.Add("Burkina Faso", "Burkina Faso");
		meshNameToFlagName.Add("Canada", "Canada");
		meshNameToFlagName.Add("Central African Republic", "Central African Republic");
		meshNameToFlagName.Add("China", "China");
		meshNameToFlagName.Add("Commonwealth of Dominica", "Dominica");
		meshNameToFlagName.Add("Commonwealth of The Bahamas", "Bahamas");
		meshNameToFlagName.Add("Co-operative Republic of Guyana", "Guyana");
		meshNameToFlagName.Add("Croatia", "Croatia");
		meshNameToFlagName.Add("Cuba", "Cuba");
		meshNameToFlagName.Add("Czech Republic", "Czech Republic");
		meshNameToFlagName.Add("Democratic Republic of the Congo", "Congo [DRC]");
		meshNameToFlagName.Add("Democratic Socialist Republic of Sri Lanka", "Sri Lanka");
		meshNameToFlagName.Add("Denmark", "Denmark");
		meshNameToFlagName.Add("DR", "Dominican Republic");
		meshNameToFlagName.Add("East Timor", "Timor-Leste");
		meshNameToFlagName.Add("Egypt", "Egypt");
		meshNameToFlagName.Add("Estonia", "Estonia");
		meshNameToFlagName.Add("Federal Democratic Republic of Ethiopia", "Ethiopia");
		meshNameToFlagName.Add("Federal Democratic Republic of Nepal", "Nepal");
		meshNameToFlagName.Add("Federal Republic of Nigeria", "Nigeria");
		meshNameToFlagName.Add("Federated States of Micronesia", "Micronesia");
		meshNameToFlagName.Add("Federation of Saint Kitts and Nevis", "Saint Kitts and Nevis");
		meshNameToFlagName.Add("Fiji", "Fiji");
		meshNameToFlagName.Add("Finland", "Finland");
		meshNameToFlagName.Add("France", "France");
		meshNameToFlagName.Add("Gabonese Republic", "Gabon");
		meshNameToFlagName.Add("Georgia", "Georgia");
		meshNameToFlagName.Add("Germany", "Germany");
		meshNameToFlagName.Add("Greece", "Greece");
		meshNameToFlagName.Add("Grenada", "Grenada");
		meshNameToFlagName.Add("Hashemite Kingdom of Jordan", "Jordan");
		meshNameToFlagName.Add("Hungary", "Hungary");
		meshNameToFlagName.Add("Independent State of Papua New Guinea", "Papua New Guinea");
		meshNameToFlagName.Add("Iraq", "Iraq");
		meshNameToFlagName.Add("Ireland", "Ireland");
		meshNameToFlagName.Add("Islamic Republic of Afghanistan", "Afghanistan");
		meshNameToFlagName.Add("Islamic Republic of Mauritania", "Mauritania");
		meshNameToFlagName.Add("Islamic Republic of Pakistan", "Pakistan");
		meshNameToFlagName.Add("Israel", "Israel");
		meshNameToFlagName.Add("Italy", "Italy");
		meshNameToFlagName.Add("Jamaica", "Jamaica");
		meshNameToFlagName.Add("Japan", "Japan");
		meshNameToFlagName.Add("Kingdom of Bahrain", "Bahrain");
		meshNameToFlagName.Add("Kingdom of Bhutan", "Bhutan");
		meshNameToFlagName.Add("Kingdom of Cambodia", "Cambodia");
		meshNameToFlagName.Add("Kingdom of Morocco", "Morocco");
		meshNameToFlagName.Add("Kingdom of Saudi Arabia", "Saudi Arabia");
		meshNameToFlagName.Add("Kingdom of Swaziland", "Swaziland");
		meshNameToFlagName.Add("Kingdom of Tonga", "Tonga");
		meshNameToFlagName.Add("Kosovo", "Kosovo");
		meshNameToFlagName.Add("Kyrgyz Republic", "Kyrgyzstan");
		meshNameToFlagName.Add("Lao People's Democratic Republic", "Laos");
		meshNameToFlagName.Add("Latvia", "Latvia");
		meshNameToFlagName.Add("Lebanese Republic", "Lebanon");
		meshNameToFlagName.Add("Lesotho", "Lesotho");
		meshNameToFlagName.Add("Libyan Arab Jamahiriya", "Libya");
		meshNameToFlagName.Add("Liechtenstein", "Liechtenstein");
		meshNameToFlagName.Add("Lithuania", "Lithuania");
		meshNameToFlagName.Add("Luxembourg", "Luxembourg");
		meshNameToFlagName.Add("Macedonia (FYROM)", "Macedonia [FYROM]");
		meshNameToFlagName.Add("Malaysia", "Malaysia");
		meshNameToFlagName.Add("Malo Sa'oloto Tuto'atasi o Samoa", "Samoa");
		meshNameToFlagName.Add("Monaco", "Monaco");
		meshNameToFlagName.Add("Mongolia", "Mongolia");
		meshNameToFlagName.Add("Montenegro", "Montenegro");
		meshNameToFlagName.Add("Netherlands", "Netherlands");
		meshNameToFlagName.Add("Nederlands Guyana", "Suriname");
		meshNameToFlagName.Add("New Zealand", "New Zealand");
		meshNameToFlagName.Add("North Korea", "North Korea");
		meshNameToFlagName.Add("Norway", "Norway");
		meshNameToFlagName.Add("Oriental Republic of Uruguay", "Uruguay");
		meshNameToFlagName.Add("Panama", "Panama");
		meshNameToFlagName.Add("People's Democratic Republic of Algeria", "Algeria");
		meshNameToFlagName.Add("People's Republic of Bangladesh", "Bangladesh");
		meshNameToFlagName.Add("Persia", "Iran");
		meshNameToFlagName.Add("Plurinational State of Bolivia", "Bolivia");
		meshNameToFlagName.Add("Poland", "Poland");
		meshNameToFlagName.Add("Portugal", "Portugal");
		meshNameToFlagName.Add("Republic of Albania", "Albania");
		meshNameToFlagName.Add("Republic of Angola", "Angola");
		meshNameToFlagName.Add("Republic of Armenia", "Armenia");
		meshNameToFlagName.Add("Republic of Azerbaijan", "Azerbaijan");
		meshNameToFlagName.Add("Republic of Belarus", "Belarus");
		meshNameToFlagName.Add("Republic of Benin", "Benin");
		meshNameToFlagName.Add("Republic of Botswana", "Botswana");
		meshNameToFlagName.Add("Republic of Burundi", "Burundi");
		meshNameToFlagName.Add("Republic of Cameroon", "Cameroon");
		meshNameToFlagName.Add("Republic of Chad", "Chad");
		meshNameToFlagName.Add("Republic of Chile", "Chile");
		meshNameToFlagName.Add("Republic of Colombia", "Colombia");
		meshNameToFlagName.Add("Republic of Costa Rica", "Costa Rica");
		meshNameToFlagName.Add("Republic of Cyprus", "Cyprus");
		meshNameToFlagName.Add("Republic of CÙte d'Ivoire", "Côte d'Ivoire");
		meshNameToFlagName.Add("Republic of Djibouti", "Djibouti");
		meshNameToFlagName.Add("Republic of Ecuador", "Ecuador");
		meshNameToFlagName.Add("Republic of El Salvador", "El Salvador");
		meshNameToFlagName.Add("Republic of Equatorial Guinea", "Equatorial Guinea");
		meshNameToFlagName.Add("Republic of Ghana", "Ghana");
		meshNameToFlagName.Add("Republic of Guatemala", "Guatemala");
		meshNameToFlagName.Add("Republic of Guinea", "Guinea");
		meshNameToFlagName.Add("Republic of Guinea-Bissau", "Guinea-Bissau");
		meshNameToFlagName.Add("Republic of Haiti", "Haiti");
		meshNameToFlagName.Add("Republic of Honduras", "Honduras");
		meshNameToFlagName.Add("Republic of Iceland", "Iceland");
		meshNameToFlagName.Add("Republic of India", "India");
		meshNameToFlagName.Add("Republic of Indonesia", "Indonesia");
		meshNameToFlagName.Add("Republic of Kazakhstan", "Kazakhstan");
		meshNameToFlagName.Add("Republic of Kenya", "Kenya");
		meshNameToFlagName.Add("Republic of Kiribati", "Kiribati");
		meshNameToFlagName.Add("Republic of Liberia", "Liberia");
		meshNameToFlagName.Add("Republic of Madagascar", "Madagascar");
		meshNameToFlagName.Add("Republic of Malawi", "Malawi");
		meshNameToFlagName.Add("Republic of Maldives", "Maldives");
		meshNameToFlagName.Add("Republic of Mali", "Mali");
		meshNameToFlagName.Add("Republic of Malta", "Malta");
		meshNameToFlagName.Add("Republic of Mauritius", "Mauritius");
		meshNameToFlagName.Add("Republic of Moldova", "Moldova");
		meshNameToFlagName.Add("Republic of Mozambique", "Mozambique");
		meshNameToFlagName.Add("Republic of Namibia", "Namibia");
		meshNameToFlagName.Add("Republic of Nauru", "Nauru");
		meshNameToFlagName.Add("Republic of Nicaragua", "Nicaragua");
		meshNameToFlagName.Add("Republic of Niger", "Niger");
		meshNameToFlagName.Add("Republic of Palau", "Palau");
		meshNameToFlagName.Add("Republic of Paraguay", "Paraguay");
		meshNameToFlagName.Add("Republic of Peru", "Peru");
		meshNameToFlagName.Add("Republic of Rwanda", "Rwanda");
		meshNameToFlagName.Add("Republic of Senegal", "Senegal");
		meshNameToFlagName.Add("Republic of Serbia", "Serbia");
		meshNameToFlagName.Add("Republic of Seychelles", "Seychelles");
		meshNameToFlagName.Add("Republic of Sierra Leone", "Sierra Leone");
		meshNameToFlagName.Add("Republic of Singapore", "Singapore");
		meshNameToFlagName.Add("Republic of Somalia", "Somalia");
		meshNameToFlagName.Add("Republic of South Africa", "South Africa");
		meshNameToFlagName.Add("Republic of Tajikistan", "Tajikistan");
		meshNameToFlagName.Add("Republic of the Congo", "Congo Republic");
		meshNameToFlagName.Add("Republic of The Gambia", "Gambia");
		meshNameToFlagName.Add("Republic of the Marshall Islands", "Marshall Islands");
		meshNameToFlagName.Add("Republic of the Philippines", "Philippines");
		meshNameToFlagName.Add("Republic of the Sudan", "Sudan");
		meshNameToFlagName.Add("Republic of Trinidad and Tobago", "Trinidad and Tobago");
		meshNameToFlagName.Add("Republic of Uganda", "Uganda");
		meshNameToFlagName.Add("Republic of Uzbekistan", "Uzbekistan");
		meshNameToFlagName.Add("Republic of Vanuatu", "Vanuatu");
		meshNameToFlagName.Add("Republic of Yemen", "Yemen");
		meshNameToFlagName.Add("Republic of Zambia", "Zambia");
		meshNameToFlagName.Add("Rhodesia", "Zimbabwe");
		meshNameToFlagName.Add("Romania", "Romania");
		meshNameToFlagName.Add("Russia", "Russia");
		meshNameToFlagName.Add("Saint Lucia", "Saint Lucia");
		meshNameToFlagName.Add("Saint Vincent and the Grenadines", "Saint Vincent and the Grenadines");
		meshNameToFlagName.Add("San Marino", "San Marino");
		meshNameToFlagName.Add("Sao Tome and Principe", "São Tomé and Príncipe");
		meshNameToFlagName.Add("Slovakia", "Slovakia");
		meshNameToFlagName.Add("Slovenia", "Slovenia");
		meshNameToFlagName.Add("Solomon Islands", "Solomon Islands");
		meshNameToFlagName.Add("South Korea", "South Korea");
		meshNameToFlagName.Add("South Sudan", "South Sudan");
		meshNameToFlagName.Add("Spain", "Spain");
		meshNameToFlagName.Add("State of Brunei Darussalam", "Brunei");
		meshNameToFlagName.Add("State of Eritrea", "Eritrea");
		meshNameToFlagName.Add("State of Kuwait", "Kuwait");
		meshNameToFlagName.Add("State of Qatar", "Qatar");
		meshNameToFlagName.Add("Sultanate of Oman", "Oman");
		meshNameToFlagName.Add("Sweden", "Sweden");
		meshNameToFlagName.Add("Switzerland", "Switzerland");
		meshNameToFlagName.Add("Syrian Arab Republic", "Syria");
		meshNameToFlagName.Add("Thailand", "Thailand");
		meshNameToFlagName.Add("Togolese Republic", "Togo");
		meshNameToFlagName.Add("Tunisian Republic", "Tunisia");
		meshNameToFlagName.Add("Turkey", "Turkey");
		meshNameToFlagName.Add("Turkmenistan", "Turkmenistan");
		meshNameToFlagName.Add("Tuvalu", "Tuvalu");
		meshNameToFlagName.Add("UAE", "United Arab Emirates");
		meshNameToFlagName.Add("Ukraine", "Ukraine");
		meshNameToFlagName.Add("Union of the Comoros", "Comoros");
		meshNameToFlagName.Add("United Kingdom", "United Kingdom");
		meshNameToFlagName.Add("United Mexican States", "Mexico");
		meshNameToFlagName.Add("United Republic of Tanzania", "Tanzania");
		meshNameToFlagName.Add("United States", "United States");
		meshNameToFlagName.Add("Vatican City", "Vatican City");
		meshNameToFlagName.Add("Viet Nam", "Vietnam");
		
		// Reverse map: flag name to mesh name, one entry per forward pair.
		foreach (KeyValuePair<string, string> kvp in meshNameToFlagName)
		{
			flagNameToMeshName.Add(kvp.Value, kvp.Key);
		}
	}
	
	
	
	/// <summary>
	/// Subscribes to static events; OnDisable removes the same handlers, so enable and disable
	/// cycles do not pile up duplicate subscriptions.
	/// </summary>
	private void OnEnable()
	{	
		// The controller only listens for balloon events.  It orchestrates showing and hiding the borders and labels. 
		CustomEvents.BalloonRideGrabComplete += BalloonRideGrabComplete;
		CustomEvents.BalloonRidePop += BalloonRidePop;
		CustomEvents.BalloonRideTriggerLandAnimation += BalloonRideTriggerLandAnimation;
	}

	private void OnDisable()
	{
		CustomEvents.BalloonRideGrabComplete -= BalloonRideGrabComplete;
		CustomEvents.BalloonRidePop -= BalloonRidePop;
		CustomEvents.BalloonRideTriggerLandAnimation -= BalloonRideTriggerLandAnimation;
	}
	
	/// <summary>
	/// On the landing animation, both labels and meshes are hidden with a fade-out.
	/// </summary>
	private void BalloonRideTriggerLandAnimation(IBalloonRideContext details)
	{
		this.showLabels = this.showMeshes = false;
        this.UpdateVisibilityFading();
	}
	
	/// <summary>
	/// Once the balloon grab completes, both labels and meshes are shown with a fade-in.
	/// </summary>
	private void BalloonRideGrabComplete(IBalloonRideContext details)
	{
		this.showLabels = this.showMeshes = true;
        this.UpdateVisibilityFading();
	}
	
	private void BalloonRidePop(IBalloonRideContext details)
	{
		
	}
	
	/// <summary>
	/// Sets alpha straight to 1 or 0 from the show flags, with no fade, and writes the colours back
	/// to both shared materials.
	/// </summary>
	private void UpdateVisibility()
	{
		if (this.showLabels) {
			this.labelColor.a = 1.0f;
		} else {
			this.labelColor.a = 0;
		}
		
		if (this.showMeshes) {
			this.meshesColor.a = 1.0f;
		} else {
			this.meshesColor.a = 0;
		}
		
		this.labelMaterial.color = this.labelColor;
		this.meshesMaterial.color = this.meshesColor;
	}
	
	/// <summary>
	/// Schedules a fade starting from now. The delay and duration are chosen by showLabels alone,
	/// and the meshes use the same window. For example, at Time.time 10 with fadeInDelay 1 and
	/// fadeInDuration 2, the window runs from 11 to 13. A call made during a running fade replaces
	/// the window, and the ease curve begins again from its start value.
	/// </summary>
	private void UpdateVisibilityFading()
	{
		this.isFading = true;
		if (this.showLabels) {
			fadeStartTime = Time.time + fadeInDelay;
			fadeEndTime = fadeStartTime + fadeInDuration;
		} else {
			fadeStartTime = Time.time + fadeOutDelay;
			fadeEndTime = fadeStartTime + fadeOutDuration;
		}
	}


	/// <summary>
	/// Each frame it first applies back-face culling while anything is shown, then advances any
	/// scheduled fade.
	/// </summary>
	private void Update() 
	{
		// Camera.main needs a camera tagged MainCamera in the scene.
		Vector3 camDir = Camera.main.transform.forward;

		// While both flags are false the loop is skipped, so objects keep their last active state;
		// this is what lets a fade-out stay visible while its alpha drops.
		if (showLabels || showMeshes) {
			for (int i = 0; i < countries.Values.Count; i++) {
				Country country = countries.Values[i];
				// A country counts as visible when its direction from the origin points against
				// the camera's forward vector. For example, with the camera looking along +z, a
				// label at (0, 0, -10005) gives a dot product of -1 and is shown, while one at (0,
				// 0, 10005) gives +1 and is culled.
				bool visible = Vector3.Dot(camDir, country.label.transform.position.normalized) <= 0.0f;
				visible = visible || cullBackCountries == false;
				
				if (country.label != null) {
					// The object is active only when it is front-facing (or culling is off) and
					// its kind is currently shown.
					country.label.gameObject.SetActive(visible && showLabels);
				}
				if (country.mesh != null) {
					country.mesh.gameObject.SetActive(visible && showMeshes);
				}
			}
		}
		
		if (this.isFading == true) {
			// Before fadeStartTime nothing is written, so the alpha holds its previous value
			// through the delay.
			if (Time.time >= this.fadeStartTime) {
				// Once the window has passed, alpha snaps to exactly 1 or 0, so the easing's final
				// value does not need to land precisely, and fading stops.
				if (Time.time >= this.fadeEndTime) {
					if (this.showLabels) {
						this.labelColor.a = 1.0f;
					} else {
						this.labelColor.a = 0;
					}
					
					if (this.showMeshes) {
						this.meshesColor.a = 1.0f;
					} else {
						this.meshesColor.a = 0;
					}
					
					isFading = false;
				} else {
					// Normalized progress through the window; with a window from 11 to 13,
					// Time.time 12 gives 0.5. Fading in uses EaseIn(t), and fading out uses 1
					// minus EaseOut(t).
					float time = (Time.time - fadeStartTime) / (fadeEndTime - fadeStartTime);
					if (showLabels) {
						this.labelColor.a = Easing.EaseIn(time, fadeEasingType);
					} else {
						this.labelColor.a = 1.0f - Easing.EaseOut(time, fadeEasingType);
					}
					
					if (showMeshes) {
						this.meshesColor.a = Easing.EaseIn(time, fadeEasingType);
					} else {
						this.meshesColor.a = 1.0f - Easing.EaseOut(time, fadeEasingType);
					}
				}
				
				// The colours are written back every frame once the window has started, because
				// the materials hold their own copies.
				this.labelMaterial.color = this.labelColor;
				this.meshesMaterial.color = this.meshesColor;
			}
		}
    }
	
	/// <summary>
	/// Per-country record built in Start; label holds the label GameObject, and name matches its
	/// key in countries.
	/// </summary>
	public class Country
	{
		public string name;
		public GameObject mesh;
		public GameObject label;
	}
}
