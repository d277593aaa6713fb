/*
 * Simulates G-code files from the user's Documents and, when a GRBL machine answers on a serial
 * port, also sends the files to it. Start creates the blueprint folders, lists them under
 * BookEntries and keeps the first port that greets with "Grbl". Every run resets scaler and hands
 * each line of currentFile to RunLine. RunLine parses the line as a GCodeLine, moves the static
 * tool position and appends each point to the LineRenderer. RapidDrawWithoutMoving puts the tool
 * back at the point StartFreedraw saved, so StartFreedraw must be called first.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.IO;
using System.IO.Ports;

public class RAWGRBL_Main : MonoBehaviour
{
	public static float simulatedCNCX;
	public static float simulatedCNCY;
	public static float simulatedCNCZ;
	/// <summary>
	/// Reset to 1 before every run, so a G20 in an earlier file does not scale the next one.
	/// </summary>
	public static float scaler = 1f;
	public string currentFile;
	public bool connected;
	public GameObject LaserModel;
	public GameObject BookEntries;
	private LineRenderer drawing;
	private SerialPort port;
	private string currentDirectory;
	private Vector3 freedrawStart;

	public static string GetUserDocumentsPath ()
	{
		return Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments);
	}

	// Use this for initialization
	void Start ()
	{
		drawing = GetComponent<LineRenderer> ();
		Directory.CreateDirectory (GetUserDocumentsPath () + "\\CalriZoCarver\\BluePrints\\Temp");
		Directory.CreateDirectory (GetUserDocumentsPath () + "\\CalriZoCarver\\BluePrints\\User");
		ShowDirectoryContents (GetUserDocumentsPath () + "\\CalriZoCarver\\BluePrints");
		// The first port that greets like GRBL after its reset is the machine.
		foreach (string portName in SerialPort.GetPortNames ()) {
			SerialPort myPort = new SerialPort (portName, 115200);
			// A silent port throws a timeout after 3 s, which the catch turns into closing that
			// port and trying the next one.
			myPort.ReadTimeout = 3000;
			try {
				myPort.Open ();
				while (!myPort.ReadLine ().StartsWith ("Grbl")) {
				}
				port = myPort;
				connected = true;
				return;
			} catch (Exception) {
				myPort.Close ();
			}
		}
	}

	public string GetCurrentDirectory ()
	{
		return currentDirectory;
	}

	public void ShowDirectoryContents (string myDirectory)
	{
		currentDirectory = myDirectory;
		foreach (Transform child in BookEntries.transform) {
			Destroy (child.gameObject);
		}
		// Folders come before files, and the dir_/file_ prefix keeps a folder and a file of the
		// same name apart, e.g. dir_User and file_shape.nc.
		foreach (string myDir in Directory.GetDirectories (myDirectory)) {
			AddBookEntry ("dir_", Path.GetFileName (myDir));
		}
		foreach (string myFile in Directory.GetFiles (myDirectory)) {
			AddBookEntry ("file_", Path.GetFileName (myFile));
		}
	}

	void AddBookEntry (string prefix, string entryName)
	{
		GameObject entry = new GameObject (prefix + entryName);
		entry.transform.SetParent (BookEntries.transform);
		entry.AddComponent<Text> ().text = entryName;
	}

	public IEnumerator ExecuteSimulation ()
	{
		scaler = 1f;
		foreach (string myLine in File.ReadAllLines (currentFile)) {
			RunLine (myLine);
			// Only one line is run per frame, so the drawing grows while the program runs.
			yield return null;
		}
	}

	public void StartFreedraw ()
	{
		ButtonClick_ClearDrawing ();
		freedrawStart = new Vector3 (simulatedCNCX, simulatedCNCY, simulatedCNCZ);
	}

	public IEnumerator RapidDrawWithoutMoving ()
	{
		scaler = 1f;
		foreach (string myLine in File.ReadAllLines (currentFile)) {
			RunLine (myLine);
		}
		// The whole file is drawn in one frame and the tool is then put back. From (3, 4, 0), the
		// lines G1 X10 Y10 and G1 X20 leave the points (3, 4, 0), (10, 10, 0) and (20, 10, 0),
		// with the tool at (3, 4, 0).
		simulatedCNCX = freedrawStart.x;
		simulatedCNCY = freedrawStart.y;
		simulatedCNCZ = freedrawStart.z;
		yield break;
	}

	/// <summary>
	/// Sends the file line by line; the next line goes only after the machine has answered ok or
	/// error:N.
	/// </summary>
	public IEnumerator ExecuteProgram ()
	{
		scaler = 1f;
		foreach (string myLine in File.ReadAllLines (currentFile)) {
			port.WriteLine (myLine);
			RunLine (myLine);
			string reply = "";
			// Other replies are read and dropped. Reading only when bytes are waiting keeps
			// ReadLine from blocking the frame, and the loop keeps yielding until a reply starting
			// with ok or error arrives.
			while (!reply.StartsWith ("ok") && !reply.StartsWith ("error")) {
				yield return null;
				if (port.BytesToRead > 0) {
					reply = port.ReadLine ().Trim ();
				}
			}
		}
	}

	public void ButtonClick_Clear ()
	{
		ButtonClick_ClearDrawing ();
		simulatedCNCX = 0;
		simulatedCNCY = 0;
		simulatedCNCZ = 0;
	}

	public void ButtonClick_ClearDrawing ()
	{
		drawing.positionCount = 0;
	}

	void RunLine (string myLine)
	{
		GCodeLine myGCodeLine = new GCodeLine (myLine);
		if (myGCodeLine.type == "Line") {
			MoveTo (myGCodeLine.x, myGCodeLine.y, myGCodeLine.z);
		} else if (myGCodeLine.type == "Jog") {
			// A jog is relative: $J=G91 X5 Y-5 from (10, 0, 0) ends at (15, -5, 0).
			MoveTo (simulatedCNCX + myGCodeLine.x, simulatedCNCY + myGCodeLine.y, simulatedCNCZ + myGCodeLine.z);
		} else if (myGCodeLine.type == "Arc") {
			MoveAlongArc (myGCodeLine);
		}
	}

	/// <summary>
	/// Goes around the centre given by I/J, or else by R (negative for more than half a circle), in
	/// pieces of about a millimetre.
	/// </summary>
	void MoveAlongArc (GCodeLine myArc)
	{
		float startX = simulatedCNCX;
		float startY = simulatedCNCY;
		float startZ = simulatedCNCZ;
		double centerX = startX + myArc.I;
		double centerY = startY + myArc.J;
		if (myArc.I == 0 && myArc.J == 0) {
			double dx = myArc.x - startX;
			double dy = myArc.y - startY;
			// For chord d, h = sqrt(4R² − d²) / d, so (−dy·h, dx·h)/2 is the perpendicular offset
			// from the chord's midpoint, with the side set by direction and R's sign. For G2 X5 Y5
			// R5 from the origin, d² = 50 and h = −1, giving centre (5, 0). A chord longer than 2R
			// gives h = 0, which puts the centre at the midpoint.
			double h = Math.Sqrt (Math.Max (0, 4 * myArc.R * myArc.R - dx * dx - dy * dy)) / Math.Sqrt (dx * dx + dy * dy) * myArc.direction * Math.Sign (myArc.R);
			centerX = startX + (dx - dy * h) / 2;
			centerY = startY + (dy + dx * h) / 2;
		}
		double radius = Math.Sqrt ((startX - centerX) * (startX - centerX) + (startY - centerY) * (startY - centerY));
		double startAngle = Math.Atan2 (startY - centerY, startX - centerX);
		double sweep = Math.Atan2 (myArc.y - centerY, myArc.x - centerX) - startAngle;
		if (sweep * myArc.direction <= 0) {
			// Makes the sign of sweep match direction. G3 from (5, 5) about (5, 0) to (10, 0)
			// first gives −π/2, which becomes 3π/2; equal start and end angles give a full turn.
			sweep += myArc.direction * 2 * Math.PI;
		}
		// Roughly one piece per unit of arc length: π/2 × 5 = 7.85 gives 8 pieces.
		int pieces = Math.Max (1, (int)Math.Ceiling (Math.Abs (sweep) * radius));
		// The final point is set exactly below, and Z changes linearly along the arc.
		for (int i = 1; i < pieces; i++) {
			double angle = startAngle + sweep * i / pieces;
			MoveTo ((float)(centerX + radius * Math.Cos (angle)), (float)(centerY + radius * Math.Sin (angle)), startZ + (myArc.z - startZ) * i / pieces);
		}
		MoveTo (myArc.x, myArc.y, myArc.z);
	}

	/// <summary>
	/// Moves the simulated tool and draws its path; a new drawing begins where the tool stands.
	/// </summary>
	void MoveTo (float x, float y, float z)
	{
		if (drawing.positionCount == 0) {
			AddToDrawing ();
		}
		simulatedCNCX = x;
		simulatedCNCY = y;
		simulatedCNCZ = z;
		AddToDrawing ();
	}

	void AddToDrawing ()
	{
		drawing.positionCount++;
		drawing.SetPosition (drawing.positionCount - 1, new Vector3 (simulatedCNCX, simulatedCNCY, simulatedCNCZ));
	}
}
