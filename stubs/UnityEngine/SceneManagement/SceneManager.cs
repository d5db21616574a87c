// Stands in for UnityEngine.SceneManagement (Scene, SceneManager): the one scene of the build is
// Scenes/Main.json in the output folder, built by SceneLoader.
using System;
using System.IO;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		private static Scene active;

		public static int sceneCountInBuildSettings { get { return 1; } }

		public static Scene GetActiveScene()
		{
			return active;
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			if (sceneBuildIndex != 0) throw new ArgumentException("no scene " + sceneBuildIndex + " in the build");
			SceneLoader.Load(Path.Combine(AppContext.BaseDirectory, "Scenes", "Main.json"));
			active = new Scene { buildIndex = 0 };
		}

		public static void LoadScene(string sceneName)
		{
			if (sceneName != "Main") throw new ArgumentException("no scene " + sceneName + " in the build");
			LoadScene(0);
		}
	}
}
