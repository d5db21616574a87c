// The game's start outside the engine: loads the scene as Unity would, runs frames, and reads the
// commands of README.md from standard input (one a line).
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class HostStart
{
	/// <summary>Starts the game as the engine does: a fresh world, the save folder, scene 0.</summary>
	public static void StartGame(string saveDir)
	{
		EngineLoop.ResetWorld();
		lastState = null;
		if (saveDir != null) Application.SetPersistentDataPath(saveDir);
		SceneManager.LoadScene(0);
	}

	private static string lastState;

	/// <summary>Runs n frames, and logs each change of the game's state.</summary>
	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			EngineLoop.RunFrame();
			string state = Game.GetInstance().gameState.ToString();
			if (state != lastState) Console.WriteLine("state changed to " + state);
			lastState = state;
		}
	}

	public static void Wait(float seconds)
	{
		Frames((int)Math.Round(seconds * 60f));
	}

	/// <summary>A finger down for one frame and up the next, at screen pixels (x, y).</summary>
	public static void Tap(float x, float y)
	{
		Finger(TouchPhase.Began, new Vector2(x, y), Vector2.zero);
		Finger(TouchPhase.Ended, new Vector2(x, y), Vector2.zero);
	}

	/// <summary>A finger from the middle of the screen, moving so many inches (one unless given) evenly over so many
	/// seconds (three frames unless given), then lifted.</summary>
	public static void Swipe(string dir, float inches = 1f, float seconds = 0.05f)
	{
		Vector2 d;
		switch (dir)
		{
			case "left": d = new Vector2(-1, 0); break;
			case "right": d = new Vector2(1, 0); break;
			case "up": d = new Vector2(0, 1); break;
			case "down": d = new Vector2(0, -1); break;
			default: throw new ArgumentException("swipe left|right|up|down");
		}
		float inch = Screen.dpi > 0 ? Screen.dpi : 160f;
		int frames = Math.Max(1, (int)Math.Round(seconds * 60f));
		Vector2 pos = new Vector2(Screen.width / 2f, Screen.height / 2f);
		Vector2 step = d * (inch * inches / frames);
		Finger(TouchPhase.Began, pos, Vector2.zero);
		for (int i = 0; i < frames; i++)
		{
			pos += step;
			Finger(TouchPhase.Moved, pos, step);
		}
		Finger(TouchPhase.Ended, pos, Vector2.zero);
	}

	private static void Finger(TouchPhase phase, Vector2 pos, Vector2 delta)
	{
		Touch t = new Touch();
		t.fingerId = 0;
		t.position = pos;
		t.deltaPosition = delta;
		t.phase = phase;
		Input.SetFrame(new Touch[] { t }, new KeyCode[0]);
		Frames(1);
	}

	/// <summary>A key held for one frame (Escape is the Android back button).</summary>
	public static void Key(string name)
	{
		KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
		Input.SetFrame(new Touch[0], new KeyCode[] { key });
		Frames(1);
	}

	/// <summary>Payment answers: only the billing services give them (the stand-ins answer unpaid).</summary>
	private static readonly string[] PaymentAnswers = { "TalkwebSdkCtrl.payCb", "CLpurchaseManager.ProcessPurchase_Unity", "CLpurchaseManager.OnPurchaseFailed_Unity" };

	/// <summary>Every component of a type in the scene, active or not, in scene order: `list Type` shows them, Type#N names one.</summary>
	public static Component[] ComponentsOf(string typeName)
	{
		Type type = typeof(Game).Assembly.GetType(typeName);
		if (type == null || !typeof(Component).IsAssignableFrom(type)) throw new ArgumentException("unknown type " + typeName);
		return Array.ConvertAll(UnityEngine.Object.FindObjectsOfType(type, true), o => (Component)o);
	}

	/// <summary>Type#N: the Nth of ComponentsOf(Type); Type: the first active one (as an event or a click would reach), else the first.</summary>
	private static Component Resolve(string name)
	{
		int hash = name.IndexOf('#');
		Component[] all = ComponentsOf(hash < 0 ? name : name.Substring(0, hash));
		if (hash < 0 && Array.Exists(all, c => c.gameObject.activeInHierarchy)) all = Array.FindAll(all, c => c.gameObject.activeInHierarchy);
		int n = hash < 0 ? 0 : int.Parse(name.Substring(hash + 1), CultureInfo.InvariantCulture);
		if (n < 0 || n >= all.Length) throw new ArgumentException("no " + name + " in the scene");
		return all[n];
	}

	/// <summary>The lines of `list Type`: Type#N, the object's path, its layer, whether it is inactive or disabled, where it
	/// stands along the track (z) when it is not UI, and the texts it shows.</summary>
	public static string ListText(string typeName)
	{
		StringBuilder sb = new StringBuilder();
		Component[] all = ComponentsOf(typeName);
		for (int i = 0; i < all.Length; i++)
		{
			GameObject g = all[i].gameObject;
			Text[] texts = Array.FindAll(g.GetComponentsInChildren<Text>(), t => t.enabled && t.text != "");
			sb.Append(typeName).Append('#').Append(i).Append(' ').Append(PathOf(g.transform))
				.Append(g.layer == 0 ? "" : " layer " + LayerMask.LayerToName(g.layer)).Append(g.activeInHierarchy ? "" : " (inactive)")
				.Append(all[i] is Behaviour && !((Behaviour)all[i]).enabled ? " (disabled)" : "")
				.Append(g.GetComponent<RectTransform>() == null ? " at z " + g.transform.position.z.ToString("0.#", CultureInfo.InvariantCulture) : "")
				.Append(texts.Length == 0 ? "" : ": " + string.Join(" | ", Array.ConvertAll(texts, t => t.text.Replace("\n", " | "))))
				.Append('\n');
		}
		return sb.ToString();
	}

	/// <summary>What a button's On Click or an animation event does: Type.Method on the scene's
	/// component of that type (Type#N: the Nth, as `list` shows), with an optional int, float, bool or
	/// string argument, or the other object of a trigger message (its name, /path, Type or Type#N);
	/// Type.buttonField, the On Click of a button that the code wires itself; Type.toggleField, a tap on it.</summary>
	public static object Call(string typeAndMethod, string arg)
	{
		int dot = typeAndMethod.LastIndexOf('.');
		if (dot <= 0) throw new ArgumentException("call Type.Method [arg]");
		string typeName = typeAndMethod.Substring(0, dot), methodName = typeAndMethod.Substring(dot + 1);
		if (Array.IndexOf(PaymentAnswers, typeName.Split('#')[0] + "." + methodName) >= 0)
			throw new InvalidOperationException("refused: " + typeAndMethod + " is a payment answer, which only the billing service gives");
		Component target = Resolve(typeName);
		Type type = target.GetType();
		foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			ParameterInfo[] ps = m.GetParameters();
			int given = arg == null || (ps.Length == 0 && m.Name.StartsWith("OnTrigger")) ? 0 : 1; // a trigger message may take no collider
			if (m.Name != methodName || ps.Length < given || (ps.Length > given && !ps[given].IsOptional)) continue;
			object[] args = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
				args[i] = i >= given ? ps[i].DefaultValue : typeof(Component).IsAssignableFrom(ps[i].ParameterType) ? Other(arg, ps[i].ParameterType)
					: Convert.ChangeType(arg, ps[i].ParameterType, CultureInfo.InvariantCulture);
			return m.Invoke(target, args);
		}
		// a button that the code wires itself: its On Click; a toggle: a tap switches it
		FieldInfo f = type.GetField(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		object field = f == null ? null : f.GetValue(target);
		if (arg == null && field is Button)
		{
			((Button)field).onClick.Invoke();
			return null;
		}
		if (arg == null && field is Toggle)
		{
			((Toggle)field).isOn = !((Toggle)field).isOn;
			return null;
		}
		throw new ArgumentException("no method " + methodName + (arg == null ? "()" : "(arg)") + " on " + type.Name);
	}

	/// <summary>The other object's component that the physics hands a trigger message (its Collider, Collider2D).</summary>
	private static Component Other(string name, Type wanted)
	{
		Type type = typeof(Game).Assembly.GetType(name.Split('#')[0]);
		GameObject other = type != null ? Resolve(name).gameObject : GameObject.Find(name);
		if (other == null) throw new ArgumentException("no object " + name + " in the scene");
		Component c = other.GetComponent(wanted);
		if (c == null) throw new ArgumentException(name + " has no " + wanted.Name);
		return c;
	}

	/// <summary>The game state and the text of every active Text, with its object's path.</summary>
	public static string ScreenText()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("state: ").Append(Game.GetInstance().gameState).Append('\n');
		foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
			if (text.enabled && !string.IsNullOrEmpty(text.text))
				sb.Append(PathOf(text.transform)).Append(": ").Append(text.text.Replace("\n", " | ")).Append('\n');
		return sb.ToString();
	}

	private static string PathOf(Transform t)
	{
		return t.parent == null ? "/" + t.name : PathOf(t.parent) + "/" + t.name;
	}

	/// <summary>Runs one command line; false on quit.</summary>
	public static bool Command(string line)
	{
		string[] w = line.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return true;
		switch (w[0] + "/" + w.Length)
		{
			case "frames/2": Frames(int.Parse(w[1], CultureInfo.InvariantCulture)); break;
			case "wait/2": Wait(float.Parse(w[1], CultureInfo.InvariantCulture)); break;
			case "tap/3": Tap(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture)); break;
			case "swipe/2": Swipe(w[1]); break;
			case "swipe/4": Swipe(w[1], float.Parse(w[2], CultureInfo.InvariantCulture), float.Parse(w[3], CultureInfo.InvariantCulture)); break;
			case "key/2": Key(w[1]); break;
			case "call/2": Call(w[1], null); break;
			case "call/3": Call(w[1], w[2]); break;
			case "list/2": Console.Write(ListText(w[1])); break;
			case "focus/2": EngineLoop.SendToAll("OnApplicationFocus", bool.Parse(w[1])); break;
			case "pause/2": EngineLoop.SendToAll("OnApplicationPause", bool.Parse(w[1])); break;
			case "screen/1": Console.Write(ScreenText()); break;
			case "quit/1": return false;
			default: throw new ArgumentException("unknown command: " + line.Trim());
		}
		return true;
	}
}

public static class Program
{
	public static void Main(string[] args)
	{
		string saveDir = null;
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--save") saveDir = args[i + 1];
		HostStart.StartGame(saveDir);
		HostStart.Wait(2f);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			try
			{
				if (!HostStart.Command(line)) break;
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				Console.WriteLine("error: " + e.Message);
			}
		}
	}
}
