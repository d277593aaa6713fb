// The start: does the Unity player's part. Builds in code the scene that the missing Unity scene would
// hold, then reads commands: click NAME, key NAME (a KeyCode), book (opens the book), quit.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Player {
	public static RAWGRBL_Main main;
	public static MainCanvasScript canvas;

	static void Main() {
		Build();
		Console.WriteLine(Show());
		// Unlike the Unity player, which runs frames continuously on its own, frames here run only
		// inside Run after a command is read. Nothing advances while the console waits for input.
		for (string command; (command = Console.ReadLine()) != null && command != "quit";) {
			Run(command);
			Console.WriteLine(Show());
		}
	}

	public static void Build() {
		Engine.Reset();
		Application.dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Player_Data");
		GameObject mainObject = new GameObject("Main");
		main = mainObject.AddComponent<RAWGRBL_Main>();
		mainObject.AddComponent<LineRenderer>();
		main.LaserModel = new GameObject("LaserModel");
		main.LaserModel.SetActive(false);
		GameObject canvasObject = new GameObject("Canvas");
		canvas = canvasObject.AddComponent<MainCanvasScript>();
		canvasObject.AddComponent<EventSystem>();
		canvasObject.AddComponent<GraphicRaycaster>();
		GameObject book = canvas.PanelBook = Child(canvasObject, "PanelBook");
		main.BookEntries = Child(book, "BookEntries");
		Child(book, "TextSketch");
		canvas.button_simulate = Child(book, "Button_ExecuteSimulation", false).AddComponent<Button>();
		canvas.button_freedraw = Child(book, "Button_Freedraw", false).AddComponent<Button>();
		canvas.button_carve = Child(book, "Button_ExecuteProgram", false).AddComponent<Button>();
		Child(canvas.button_carve.gameObject, "TextCarve").AddComponent<Text>().text = "CARVE";
		canvas.text_ready = Child(book, "TextReady", false);
		foreach (string button in new[] { "Button_BookExit", "Button_Clear", "Button_ClearDrawing" }) Child(book, button);
		canvas.Inkscape = Child(book, "Inkscape");
		canvas.PanelInkscape = Child(book, "PanelInkscape");
		foreach (string button in new[] { "Button_Inkscape", "Button_Autodesk", "Button_PaintDotNet", "Button_Instructable" }) {
			Child(canvas.PanelInkscape, button);
		}
		canvas.PanelConvert = Child(book, "PanelConvert", false);
		canvas.PanelWorking = Child(canvasObject, "PanelWorking", false);
		Button ok = Child(canvasObject, "Button_OK").AddComponent<Button>();
		GameObject first = Child(canvasObject, "InputField1"), last = Child(canvasObject, "InputField2");
		first.AddComponent<InputField>();
		first.AddComponent<Tabify>().nextField = last.AddComponent<InputField>();
		last.AddComponent<TableToGo>().okButton = ok;
		Engine.Frame();
	}

	static GameObject Child(GameObject parent, string name, bool active = true) {
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform);
		child.SetActive(active);
		return child;
	}

	/// <summary>Does what the command says, then runs frames until the coroutines that it started are done.</summary>
	public static void Run(string command) {
		string[] words = command.Split(new[] { ' ' }, 2);
		if (words[0] == "click") Input.Click(GameObject.Find(words[1]));
		if (words[0] == "key") Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
		if (words[0] == "book") canvas.PanelBook.SetActive(true);
		do Engine.Frame(); while (Engine.Busy);
	}

	public static string Show() {
		LineRenderer drawing = main.GetComponent<LineRenderer>();
		string shown = string.Join(" ", Engine.Active.Select(o => o.GetComponent<Text>() == null ? o.name : o.name + "=\"" + o.GetComponent<Text>().text + "\""));
		string selected = EventSystem.current.currentSelectedGameObject?.name;
		return "shows: " + shown + "\nselected: " + selected + "\nconnected: " + main.connected + "\ntool: " + new Vector3(RAWGRBL_Main.simulatedCNCX, RAWGRBL_Main.simulatedCNCY, RAWGRBL_Main.simulatedCNCZ) +
			"\ndrawing: " + drawing.positionCount + " points" + (drawing.positionCount > 0 ? ", last " + drawing.GetPosition(drawing.positionCount - 1) : "");
	}
}
