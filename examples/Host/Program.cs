// The start: the host's part and no more. It sets a config folder, starts the plug-in through the
// stand-in BepInEx loader (as BepInEx starts it), lays out the game's objects the way loading the
// game's scenes would and runs some frames; the stand-in logger prints the log as it goes, as
// BepInEx's console does.
using System;
using System.IO;
using BepInEx.Bootstrap;
using UnityEngine;

string configFolder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
Directory.CreateDirectory(configFolder);

Chainloader.Start(configFolder, typeof(ZalleZa.Plugin));
GameScene.Load(asHost: true);
EngineLoop.Run(120);

Console.WriteLine($"Config: {Path.Combine(configFolder, ZalleZa.Plugin.PluginGuid + ".cfg")}");
