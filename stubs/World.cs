/*
 * Stands in for the game: its clock, letters and messages (printed and kept), log, seedable
 * random numbers, and the startup attribute.
 */
using System;
using System.Collections.Generic;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }

    public static class Find
    {
        public static readonly LetterStack LetterStack = new LetterStack();
        public static readonly TickManager TickManager = new TickManager();
    }

    public class TickManager
    {
        /// <summary>
        /// TicksGame is a writable field here, while in the game it can only be read and advances
        /// as the game ticks.
        /// </summary>
        public int TicksGame;
    }

    public class LetterStack
    {
        // Each letter as "label: text".
        public readonly List<string> letters = new List<string>();

        public void ReceiveLetter(string label, string text, LetterDef def, Thing lookTargets)
        {
            letters.Add(label + ": " + text);
            Console.WriteLine("[Letter] " + letters[letters.Count - 1]);
        }
    }

    public static class Messages
    {
        // Each message as "message type: text".
        public static readonly List<string> log = new List<string>();

        public static void Message(string text, Thing lookTargets, MessageTypeDef def, bool historical)
        {
            log.Add(def.defName + ": " + text);
            Console.WriteLine("[Message] " + log[log.Count - 1]);
        }
    }

    public static class Log
    {
        /// <summary>
        /// This prints to the console, unlike the game, which writes to its own log.
        /// </summary>
        public static void Message(string text) => Console.WriteLine(text);
    }

    public static class Rand
    {
        private static Random random = new Random(0);

        public static int Seed
        {
            set => random = new Random(value);
        }

        public static bool Bool => random.Next(2) == 0;

        public static int RangeInclusive(int min, int max) => random.Next(min, max + 1);
    }

    public static class GenCollection
    {
        public static T RandomElement<T>(this IList<T> list) => list[Rand.RangeInclusive(0, list.Count - 1)];
    }
}
