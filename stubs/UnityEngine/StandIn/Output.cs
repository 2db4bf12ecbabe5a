// Engine stand-in: where the player's lines go, each stamped with the game time.
using System;
using System.Globalization;
using UnityEngine;

namespace StandIn
{
    public static class Output
    {
        /// <summary>Receives each line; standard output unless a test points it elsewhere.</summary>
        public static Action<string> Sink = Console.WriteLine;

        public static void Line(string text)
        {
            Sink("[" + Time.time.ToString("0.00", CultureInfo.InvariantCulture).PadLeft(7) + "] " + text);
        }
    }
}
