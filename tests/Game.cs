using System;
using System.Collections.Generic;
using System.IO;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine for each test: no objects, no saved nurture effect, a new data folder, exceptions thrown, output kept.</summary>
public abstract class Game : IDisposable
{
    protected readonly List<string> Lines = new List<string>();
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "plants-tests-" + Guid.NewGuid().ToString("N"));

    protected Game()
    {
        Environment.SetEnvironmentVariable(Application.DataPathVariable, DataPath);
        Engine.Reset();
        // The saved nurture effect is the game's own static state, which the engine's reset does not reach.
        NurtureEffects.Reset();
        Engine.ThrowExceptions = true;
        Output.Sink = Lines.Add;
        Scenes.Resources();
    }

    protected bool Printed(string text)
    {
        return Lines.Exists(line => line.Contains(text));
    }

    public void Dispose()
    {
        Output.Sink = Console.WriteLine;
        if (Directory.Exists(DataPath))
        {
            Directory.Delete(DataPath, true);
        }
    }
}
