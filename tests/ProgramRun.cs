using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using WindowsNative;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the program as its start does (boot scene first) and steps the player loop on the
    /// test's thread; Dispose quits it and clears the engine.
    /// </summary>
    public sealed class ProgramRun : IDisposable
    {
        public static readonly string SettingsDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvelin SimSports", "RaceHub", "Settings");

        public static readonly string SettingsFile = Path.Combine(SettingsDirectory, "RaceHub Settings.json");

        public ProgramRun(bool waitForMainScene = true)
        {
            Engine.Reset();
            User32.Window.Minimized = false;
            Start.Program.RegisterScenes();
            SceneManager.LoadScene(Start.Program.BootSceneName);
            if (waitForMainScene)
            {
                Assert.True(Engine.StepUntil(() => SceneManager.GetActiveScene().name == Start.Program.MainSceneName, 30), "the main scene did not load");
                Engine.Step(5);
            }
        }

        public void Dispose()
        {
            Application.Quit();
            Engine.Reset();
        }
    }
}
