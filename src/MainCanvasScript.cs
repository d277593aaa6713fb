/*
 * Turns left-button releases over the canvas into file browsing and machine actions by raycasting
 * the UI and acting on the name of each graphic hit. Directory navigation, running, free drawing
 * and clearing are handed to the RAWGRBL_Main component found in Start, which must run before the
 * first click. Choosing a file records it as myMain.currentFile. SVG, BMP, PNG and JPG files go
 * through a chain of external helper programs, each awaited by polling, that ends in a .nc file.
 * Each stage rewrites currentFile so the next stage's extension check picks up its output, and any
 * other file shows the run buttons directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

public class MainCanvasScript : MonoBehaviour
{
	public GameObject PanelBook;
	private EventSystem m_EventSystem;
	/// <summary>
	/// Created once and reused for every click; Update only overwrites its position before each
	/// raycast.
	/// </summary>
	private PointerEventData m_PointerEventData;
	private GraphicRaycaster m_Raycaster;
	private RAWGRBL_Main myMain;
	public Button button_simulate;
	public Button button_carve;
	public Button button_freedraw;
	public GameObject text_ready;
	public GameObject Inkscape;
	public GameObject PanelConvert;
	public GameObject PanelInkscape;
	public GameObject PanelWorking;

	// Use this for initialization
	void Start ()
	{
		// Needs a scene object named "Main" carrying RAWGRBL_Main, since every branch in Update
		// goes through myMain.
		myMain = GameObject.Find ("Main").GetComponent<RAWGRBL_Main> ();
		// The EventSystem and GraphicRaycaster are taken from this same GameObject, so both
		// components must sit on the canvas object for the raycast in Update to work.
		m_EventSystem = GetComponent<EventSystem>();
		m_PointerEventData = new PointerEventData(m_EventSystem);
		m_Raycaster = GetComponent<GraphicRaycaster>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Only a left-button release while the book panel is open is handled. Every graphic under
		// the cursor is visited, so overlapping hits each run their own branch.
		if (Input.GetKeyUp (KeyCode.Mouse0)) {
			if (!PanelBook.activeSelf) {
				return;
			}
			m_PointerEventData.position = Input.mousePosition;
			List<RaycastResult> results = new List<RaycastResult> ();
			m_Raycaster.Raycast (m_PointerEventData, results);
			foreach (RaycastResult result in results) {
				if (result.gameObject.name.Equals ("TextSketch")) {
					// The length test stops at a drive root: "C:\Work" (7 characters) moves up to
					// "C:\", while "C:\" itself (3) stays put.
					if (myMain.GetCurrentDirectory ().Length > 3) {
						myMain.ShowDirectoryContents (Directory.GetParent (myMain.GetCurrentDirectory ()).FullName);
					}
				} else if (result.gameObject.name.StartsWith ("dir_")) {
					// The entry's displayed text is the folder name, appended with a backslash.
					string dirname = myMain.GetCurrentDirectory () + "\\" + result.gameObject.GetComponent<Text> ().text;
					// When the current directory already ends in a backslash the join doubles it,
					// e.g. "C:\" gives "C:\\Art", which this collapses to "C:\Art".
					dirname = dirname.Replace ("\\\\", "\\");
					myMain.ShowDirectoryContents (dirname);
				} else if (result.gameObject.name.StartsWith ("file_")) {
					HandleFile (myMain.GetCurrentDirectory () + "\\" + result.gameObject.GetComponent<Text> ().text);

				} else if (result.gameObject.name == "Button_ExecuteSimulation") {
					// The run itself is a coroutine started on this component. The action buttons,
					// ready text and book panel are then hidden.
					StartCoroutine (myMain.ExecuteSimulation ());
					button_simulate.gameObject.SetActive (false);
					button_freedraw.gameObject.SetActive (false);
					button_carve.gameObject.SetActive (false);
					text_ready.gameObject.SetActive (false);
					PanelBook.SetActive (false);
				} else if (result.gameObject.name == "Button_ExecuteProgram") {
					StartCoroutine (myMain.ExecuteProgram ());
					button_simulate.gameObject.SetActive (false);
					button_freedraw.gameObject.SetActive (false);
					button_carve.gameObject.SetActive (false);
					text_ready.gameObject.SetActive (false);
					PanelBook.SetActive (false);
				} else if (result.gameObject.name == "Button_Freedraw") {
					// Free drawing is switched on before its drawing coroutine starts.
					myMain.StartFreedraw ();
					StartCoroutine (myMain.RapidDrawWithoutMoving ());
					button_simulate.gameObject.SetActive (false);
					button_freedraw.gameObject.SetActive (false);
					button_carve.gameObject.SetActive (false);
					text_ready.gameObject.SetActive (false);
					PanelBook.SetActive (false);
				} else if (result.gameObject.name == "Button_BookExit") {
					PanelBook.SetActive (false);
					button_simulate.gameObject.SetActive (false);
					button_freedraw.gameObject.SetActive (false);
					button_carve.gameObject.SetActive (false);
					text_ready.gameObject.SetActive (false);
					PanelBook.SetActive (false);
				} else
				if (result.gameObject.name == "Button_Clear") {
					button_simulate.gameObject.SetActive (false);
					button_freedraw.gameObject.SetActive (false);
					button_carve.gameObject.SetActive (false);
					text_ready.gameObject.SetActive (false);
					PanelBook.SetActive (false);
					myMain.ButtonClick_Clear ();
				} else
				if (result.gameObject.name == "Button_ClearDrawing") {
					button_simulate.gameObject.SetActive (false);
					button_freedraw.gameObject.SetActive (false);
					button_carve.gameObject.SetActive (false);
					text_ready.gameObject.SetActive (false);
					PanelBook.SetActive (false);
					myMain.ButtonClick_ClearDrawing ();
				} else if (result.gameObject.name == "Button_Inkscape") {
					// The link buttons open web pages in the default browser and leave every panel
					// as it is.
					Application.OpenURL ("https://inkscape.org/");
				} else if (result.gameObject.name == "Button_Autodesk") {
					Application.OpenURL ("https://www.autodesk.com/products/fusion-360");
				} else if (result.gameObject.name == "Button_PaintDotNet") {
					Application.OpenURL ("https://www.getpaint.net/download.html");
				} else if (result.gameObject.name == "Button_Instructable") {
					Application.OpenURL ("https://guide.example/cnc-getting-started-guide/");
				}
			}
		}
	}

	/// <summary>
	/// Extensions are compared in upper case, so ".svg" and ".SVG" both start a conversion. Any
	/// other file is treated as ready to run.
	/// </summary>
	public void HandleFile (string myFileName)
	{
		myMain.currentFile = myFileName;
		PanelInkscape.SetActive (false);
		if (myMain.currentFile.ToUpper ().EndsWith (".SVG") || myMain.currentFile.ToUpper ().EndsWith (".BMP") || myMain.currentFile.ToUpper ().EndsWith (".PNG") || myMain.currentFile.ToUpper ().EndsWith (".JPG")) {
			PanelConvert.SetActive (true);
			text_ready.gameObject.SetActive (false);
			button_simulate.gameObject.SetActive (false);
			button_freedraw.gameObject.SetActive (false);
			button_carve.gameObject.SetActive (false);
			StartCoroutine (ConvertFile ());

		} else {
			button_simulate.gameObject.SetActive (true);
			button_freedraw.gameObject.SetActive (true);
			text_ready.gameObject.SetActive (true);
			// The carve button appears only while myMain reports a connection. Its label depends
			// on whether the laser model object is active.
			if (myMain.connected) {
				button_carve.gameObject.SetActive (true);
				if (myMain.LaserModel.activeSelf) {
					button_carve.gameObject.GetComponentInChildren<Text> ().text = "LASER ETCH";
				} else {
					button_carve.gameObject.GetComponentInChildren<Text> ().text = "CARVE";
				}
			}
		}
	}

	IEnumerator ConvertFile ()
	{
		PanelWorking.SetActive (true);
		// Yielding one frame lets the working panel draw before the helpers start.
		yield return null;  //let the panel show and paint.

		// Raster files first go through a converter that writes a PNG into the Temp folder, named
		// after the base name plus a suffix.
		if (myMain.currentFile.ToUpper ().EndsWith (".JPG") || myMain.currentFile.ToUpper ().EndsWith (".PNG")) {
			string myPathToExecutable = Directory.GetParent (Application.dataPath).FullName + @"/Helpers/jpg2png.exe";
			Process process = new Process ();
			process.EnableRaisingEvents = true;
			process.StartInfo.FileName = myPathToExecutable;
			process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			string myFile = Path.GetFileName (myMain.currentFile);
			// Cutting four characters removes a dot and a three-letter extension, e.g. "logo.jpg"
			// becomes "logo".
			myFile = myFile.Substring (0, myFile.Length - 4);
			process.StartInfo.Arguments = "\"" + myMain.currentFile + "\" \"" + RAWGRBL_Main.GetUserDocumentsPath () + "\\CalriZoCarver\\BluePrints\\Temp\\" + myFile + "zxcv.png\"";
			process.Start ();
			yield return null;
			// Polling once a second with yields keeps frames running while the helper works.
			while (process.HasExited == false) {
				yield return new WaitForSeconds (1);
			}
			process.Dispose ();
			// If no PNG was written, the working panel closes and the conversion stops.
			if (File.Exists (RAWGRBL_Main.GetUserDocumentsPath () + "\\CalriZoCarver\\BluePrints\\Temp\\" + myFile + "zxcv.png") == false) {
				myMain.currentFile = RAWGRBL_Main.GetUserDocumentsPath () + "\\CalriZoCarver\\BluePrints\\Temp\\" + myFile;
				PanelWorking.SetActive (false);
				yield break;
			} else {
				myMain.currentFile = RAWGRBL_Main.GetUserDocumentsPath () + "\\CalriZoCarver\\BluePrints\\Temp\\" + myFile + "zxcv.png";
			}

		}



		// BMP files and the PNG from the previous stage are traced into an SVG in Temp. Removing
		// the suffix turns "logozxcv.png" back into "logo.svg".
		if (myMain.currentFile.ToUpper ().EndsWith (".BMP") || myMain.currentFile.ToUpper ().EndsWith (".PNG")) {

			string myPathToExecutable = Directory.GetParent (Application.dataPath).FullName + @"/Helpers/autotrace.exe";
			Process process = new Process ();
			process.EnableRaisingEvents = true;
			process.StartInfo.FileName = myPathToExecutable;
			process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			string myFile = Path.GetFileName (myMain.currentFile);
			myFile = myFile.Substring (0, myFile.Length - 4);
			process.StartInfo.Arguments = "-output-file=\"" + RAWGRBL_Main.GetUserDocumentsPath () + "\\CalriZoCarver\\BluePrints\\Temp\\" + myFile.Replace ("zxcv", "") + ".svg\" -output-format=svg -centerline -despeckle-level=2 \"" + myMain.currentFile + "\"";
			process.Start ();
			yield return null;
			while (process.HasExited == false) {
				yield return new WaitForSeconds (1);
			}
			process.Dispose ();
			myMain.currentFile = RAWGRBL_Main.GetUserDocumentsPath () + "\\CalriZoCarver\\BluePrints\\Temp\\" + myFile.Replace ("zxcv", "") + ".svg";
		}
		// Handles both an SVG chosen directly and one just traced, writing a .nc with the same
		// base name into the User folder.
		if (myMain.currentFile.ToUpper ().EndsWith (".SVG")) {
			string myPathToExecutable = Directory.GetParent (Application.dataPath).FullName + @"/Helpers/juicy-gcode.exe";
			Process process = new Process ();
			process.EnableRaisingEvents = true;
			process.StartInfo.FileName = myPathToExecutable;
			process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			string myFile = Path.GetFileName (myMain.currentFile);
			myFile = myFile.Substring (0, myFile.Length - 4);
			process.StartInfo.Arguments = "\"" + myMain.currentFile + "\" -o \"" + RAWGRBL_Main.GetUserDocumentsPath () + "\\CalriZoCarver\\BluePrints\\User\\" + myFile + ".nc\"";
			process.Start ();
			// This stage waits two seconds before its first check, then polls each second like the
			// others.
			yield return new WaitForSeconds (2);
			while (process.HasExited == false) {
				yield return new WaitForSeconds (1);
			}
			process.Dispose ();
			// A helper that wrote no .nc stops the conversion here, with the working panel closed.
			if (File.Exists (RAWGRBL_Main.GetUserDocumentsPath () + "\\CalriZoCarver\\BluePrints\\User\\" + myFile + ".nc") == false) {
				PanelWorking.SetActive (false);
				yield break;
			}
			// The listing switches to the User folder so the new .nc appears, and the run buttons
			// come back, with carve only when connected.
			myMain.ShowDirectoryContents (RAWGRBL_Main.GetUserDocumentsPath () + @"\CalriZoCarver\BluePrints\User\");
			PanelWorking.SetActive (false);
			text_ready.gameObject.SetActive (true);
			PanelConvert.SetActive (true);
			button_simulate.gameObject.SetActive (true);
			button_freedraw.gameObject.SetActive (true);
			if (myMain.connected) {
				button_carve.gameObject.SetActive (true);
			}
			// currentFile is pointed at the generated .nc last, so later simulate, free-draw or
			// carve actions use it.
			myMain.currentFile = RAWGRBL_Main.GetUserDocumentsPath () + "\\CalriZoCarver\\BluePrints\\User\\" + myFile + ".nc";
		}
	}

}
