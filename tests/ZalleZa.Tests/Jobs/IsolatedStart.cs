using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using HarmonyLib;

namespace ZalleZa.Tests.Jobs;

/// A start of its own: runs a static method of this test assembly in a new load context holding fresh copies
/// of the plug-in, the stand-ins and these tests, so its loader, game and plug-in statics and its Harmony
/// patches stay apart from the fixture's start. Harmony itself is shared (a second copy fails in its IL
/// generator); it finds patch methods by module id, so each copy gets a module id of its own.
public sealed class IsolatedStart : AssemblyLoadContext
{
    private static readonly string Folder = Path.GetDirectoryName(typeof(IsolatedStart).Assembly.Location)!;

    private IsolatedStart() : base("isolated start") { }

    protected override Assembly? Load(AssemblyName name)
    {
        Type? known = name.Name == "ZalleZa" ? typeof(Plugin) : name.Name == "Stubs" ? typeof(StartOfRound) : null;
        if (known == null) return name.Name == typeof(IsolatedStart).Assembly.GetName().Name ? LoadFromAssemblyPath(Path.Combine(Folder, name.Name + ".dll")) : null;
        byte[] bytes = File.ReadAllBytes(Path.Combine(Folder, name.Name + ".dll")), old = known.Assembly.ManifestModule.ModuleVersionId.ToByteArray();
        for (int at; (at = bytes.AsSpan().IndexOf(old)) >= 0;) Guid.NewGuid().ToByteArray().CopyTo(bytes, at);
        return LoadFromStream(new MemoryStream(bytes));
    }

    /// The method's failed asserts fail the calling test; the thread's cultures are put back afterwards.
    public static void Run(Type type, string method, params object[] args)
    {
        // The fixture's start has to come first: when a copy's start patches the game before it, the
        // fixture's patched game methods end up bound to that copy's stand-in types and later tests
        // fail with EntryPointNotFoundException.
        TestGame.StartPlugin();
        var cultures = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
        try
        {
            Assembly tests = new IsolatedStart().LoadFromAssemblyName(typeof(IsolatedStart).Assembly.GetName());
            tests.GetType(type.FullName!)!.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!
                .Invoke(null, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
        finally { (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = cultures; }
    }

    /// The classes whose patch methods this plug-in's Harmony applied to the game of the calling context.
    public static HashSet<Type> PatchedClasses() => Harmony.GetAllPatchedMethods()
        .Where(m => m.DeclaringType?.Assembly == typeof(StartOfRound).Assembly).Select(Harmony.GetPatchInfo)
        .SelectMany(p => p.Prefixes.Concat(p.Postfixes).Concat(p.Transpilers).Concat(p.Finalizers))
        .Where(p => p.owner == Plugin.PluginGuid).Select(p => p.PatchMethod.DeclaringType!).ToHashSet();
}
