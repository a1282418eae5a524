using System;
using System.IO;
using BepInEx.Bootstrap;
using UnityEngine;

namespace ZalleZa.Tests;

/// The fixture: starts the plug-in once per test run through the stand-in loader, as BepInEx does
/// (its Harmony patches last for the process), then lays out a new game for each test. Tests run
/// one at a time: the game's singletons and the plug-in's statics are process-wide.
public static class TestGame
{
    public static string ConfigFolder { get; } = Path.Combine(Path.GetTempPath(), "zalleza-tests-" + Guid.NewGuid().ToString("N"));

    private static readonly Lazy<bool> Started = new(() =>
    {
        Directory.CreateDirectory(ConfigFolder);
        Chainloader.Start(ConfigFolder, typeof(Plugin));
        return true;
    });

    public static void StartPlugin() => _ = Started.Value;

    /// A fresh game: the plug-in started, every object of the last test gone, the game's scenes
    /// laid out as host or client, and one frame run so the objects' Start has run.
    public static void New(bool asHost = true)
    {
        StartPlugin();
        EngineLoop.Reset();
        GameScene.Load(asHost);
        EngineLoop.Frame();
    }
}
