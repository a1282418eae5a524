using System;
using System.IO;
using BepInEx.Bootstrap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalleZa.Tests;

/// Starts the plug-in once per test run through the stand-in loader, as BepInEx does: the game's
/// singletons and the plug-in's statics are process-wide, so every test shares this start.
public sealed class PluginFixture
{
    public static string ConfigFolder { get; } = Path.Combine(Path.GetTempPath(), "zalleza-tests-" + Guid.NewGuid().ToString("N"));

    private static readonly Lazy<bool> Started = new(() =>
    {
        Directory.CreateDirectory(ConfigFolder);
        Chainloader.Start(ConfigFolder, typeof(Plugin));
        return true;
    });

    public PluginFixture() => _ = Started.Value;
}

[CollectionDefinition("Plugin")]
public sealed class PluginCollection : ICollectionFixture<PluginFixture> { }
