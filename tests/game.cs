using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the engine stand-in's frame loop for the tests, with fixed steps.
public static class game
{
    public static void fresh()
    {
        Engine.reset();
        Engine.prefs_file = Path.GetTempFileName();
    }

    public static void run(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f)
        {
            Engine.step(0.02f);
        }
    }

    public static bool run_until(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f)
        {
            Engine.step(0.02f);
            if (done())
            {
                return true;
            }
        }
        return false;
    }
}
