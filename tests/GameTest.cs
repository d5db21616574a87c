using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one world per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the host's own scene start, in a save folder of its own.</summary>
public abstract class GameTest : IDisposable
{
	protected readonly string saveDir = Path.Combine(Path.GetTempPath(), "traingame-test-" + Guid.NewGuid().ToString("N"));

	/// <summary>Start-up up to a usable start screen, as a player sees it.</summary>
	protected Game StartGame()
	{
		HostStart.StartGame(saveDir);
		HostStart.Wait(2f);
		HostStart.Call("CLsplashImages.OnAnimDone", null);
		HostStart.Call("GameUI_StartScreen.OnButtonsAppear", null);
		HostStart.Frames(10);
		return Game.GetInstance();
	}

	protected static CLsaveData Save { get { return CLsaveData.GetInstance(); } }

	/// <summary>A player who has played one game: the start screen shows its buttons, after the two
	/// button tips that the player dismisses.</summary>
	protected Game StartPlayedOnce(Action<CLsaveData> before = null)
	{
		StartGame();
		Save.RecordEndResult(0, 0, 0, 0);
		if (before != null) before(Save);
		Save.Save();
		Game game = StartGame();
		Call("CLdialog.OnButton1Pressed");
		HostStart.Frames(2);
		Call("CLdialog.OnButton1Pressed");
		HostStart.Frames(2);
		Assert.True(game.gameUI_startScreen.CanStartGame());
		return game;
	}

	/// <summary>From the start screen, a tap as a player gives it once the screen has settled.</summary>
	protected static void TapToStart()
	{
		HostStart.Frames(61);
		HostStart.Tap(540, 960);
	}

	/// <summary>The tutorial's trigger of a tip, once its ground tile is laid ahead.</summary>
	protected static TutorialTrigger Tip(TutorialTrigger.TutorialNum num)
	{
		TutorialTrigger tip = null;
		for (int i = 0; i < 60 && (tip = Array.Find(UnityEngine.Object.FindObjectsOfType<TutorialTrigger>(), t => t.tutorialNum == num)) == null; i++)
			HostStart.Wait(0.5f);
		return tip;
	}

	/// <summary>Waits for the open dialog to accept a press, then presses the back button (its first button).</summary>
	protected static void DismissDialog()
	{
		GameUI_DialogManager dialogs = Game.GetInstance().gameUI_dialogManager;
		for (int i = 0; i < 40 && dialogs.IsDialogVisible(); i++)
		{
			HostStart.Wait(0.5f);
			HostStart.Key("Escape");
		}
		Assert.False(dialogs.IsDialogVisible());
	}

	/// <summary>The first run: the tutorial, driven to its end trigger and its closing dialog,
	/// then the start screen's two button tips.</summary>
	protected Game PassTutorial()
	{
		Game game = StartGame();
		TapToStart();
		Trigger(Tip(TutorialTrigger.TutorialNum.End));
		HostStart.Wait(2f);
		DismissDialog();
		HostStart.Wait(3f);
		Assert.Equal(Game.e_gameState.StartScreen, game.gameState);
		Call("GameUI_StartScreen.OnButtonsAppear");
		DismissDialog();
		DismissDialog();
		return game;
	}

	protected static void Call(string typeAndMethod, string arg = null)
	{
		HostStart.Call(typeAndMethod, arg);
	}

	/// <summary>The engine's trigger message (OnTriggerEnter unless named) on a trigger, with the other
	/// collider: the train's unless given.</summary>
	protected static void Trigger(Component trigger, Component other = null, string message = "OnTriggerEnter")
	{
		if (other == null) other = Game.GetInstance().train.GetFirstCarriageTransform().GetComponent<Collider>();
		MethodInfo m = trigger.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		m.Invoke(trigger, m.GetParameters().Length == 0 ? new object[0] : new object[] { other });
	}

	protected static T Find<T>() where T : UnityEngine.Object
	{
		UnityEngine.Object[] all = UnityEngine.Object.FindObjectsOfType(typeof(T), true);
		return all.Length > 0 ? (T)all[0] : null;
	}

	public void Dispose()
	{
		EngineLoop.ResetWorld();
		if (Directory.Exists(saveDir)) Directory.Delete(saveDir, true);
	}
}
