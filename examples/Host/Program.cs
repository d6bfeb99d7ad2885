// The start: does the engine's part (scene, frame loop, typed input, screen) and runs the game.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program {
	/// <summary>
	/// Lines typed on standard input are queued here by the reader thread and taken off by the
	/// frame loop; CompleteAdding marks the end of input.
	/// </summary>
	static readonly BlockingCollection<string> lines = new BlockingCollection<string>();

	public static void Main(string[] args) {
		// The invariant culture makes float.Parse of "1.5" and all printed numbers work the same
		// whatever the machine's locale.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		// The data directory is the first argument, or "data" under the starting directory; it is
		// created and made current before the scene is built.
		string data = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
		Directory.CreateDirectory(data);
		Directory.SetCurrentDirectory(data);
		Application.persistentDataPath = data;
		Scene.Build();

		// Reading runs on its own background thread so a blocking ReadLine never holds up frames.
		new Thread(() => {
			string line;
			while ((line = Console.In.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		var clock = Stopwatch.StartNew();
		long steps = 0;
		int waitFrames = 0;
		while (true) {
			while (waitFrames == 0) {
				string line;
				// IsCompleted turns true only once input has ended and the queue is empty, so
				// every line runs before quitting.
				if (lines.IsCompleted) { Quit(); return; }
				// When no line is queued yet, the frame still advances, so the game keeps running
				// between typed commands.
				if (!lines.TryTake(out line)) break;
				if (Run(line.Trim(), ref waitFrames)) { Quit(); return; }
			}
			FrameLoop.Step();
			steps++;
			// "wait 3" sets waitFrames to 3, so three frames step with no command read.
			if (waitFrames > 0) waitFrames--;
			// Frames are paced at 20 ms each against the start time: after step 10 at 180 ms it
			// sleeps 20 ms; when it falls behind it does not sleep.
			long due = steps * 20 - clock.ElapsedMilliseconds;
			if (due > 0) Thread.Sleep((int)due);
		}
	}

	/// <summary>
	/// One more frame is stepped after FrameLoop.Quit, before disconnecting and flushing output.
	/// </summary>
	static void Quit() {
		FrameLoop.Quit();
		FrameLoop.Step();
		Network.Disconnect();
		Console.Out.Flush();
	}

	/// <summary>
	/// Returns true only for "quit". Blank lines and lines starting with "#" are skipped, and any
	/// exception, such as a missing word or a failed Find, is reported so the loop continues.
	/// </summary>
	static bool Run(string line, ref int waitFrames) {
		string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return false;
		try {
			switch (w[0]) {
			case "quit": return true;
			case "wait": waitFrames = int.Parse(w[1]); break;
			case "key": Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), w[2] == "down"); break;
			case "mouse": Input.mousePosition = new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0); break;
			// The world point on the y = 0 plane is turned into a screen position through the main
			// camera.
			case "aim": Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(float.Parse(w[1]), 0, float.Parse(w[2]))); break;
			case "axis": Input.SetAxis(w[1], float.Parse(w[2])); break;
			case "click":
				GameObject target = GameObject.Find(w[1]);
				if (w.Length > 3) target.SendMessage(w[2], w[3]); else target.SendMessage(w[2]);
				break;
			// The remaining words are joined again, so the value may contain spaces.
			case "set": Set(w[1], w[2], string.Join(" ", w, 3, w.Length - 3)); break;
			case "screen":
				Console.WriteLine("--- screen");
				foreach (string s in GUI.drawn) Console.WriteLine(s);
				Console.WriteLine("---");
				break;
			case "scene": Scene.Print(w.Length > 1 ? w[1] : ""); break;
			default: Console.WriteLine("unknown command: " + line); break;
			}
		} catch (Exception e) {
			Console.WriteLine("command failed: " + line + ": " + e.Message);
		}
		return false;
	}

	/// <summary>
	/// "WeaponController.ammo" splits into the component and field names; "WeaponController.arr[2]"
	/// also yields index 2. Non-public fields are found too, and enums are parsed by name.
	/// </summary>
	static void Set(string objectName, string componentField, string value) {
		string[] parts = componentField.Split('.', '[', ']');
		Component c = GameObject.Find(objectName).GetComponent(parts[0]);
		FieldInfo f = c.GetType().GetField(parts[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		Type type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
		object v = type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		if (f.FieldType.IsArray) ((Array)f.GetValue(c)).SetValue(v, int.Parse(parts[2]));
		else f.SetValue(c, v);
		Console.WriteLine(objectName + " " + componentField + " = " + v);
	}
}
