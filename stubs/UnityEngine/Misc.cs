// Stands in for UnityEngine.Random, LayerMask, the inspector attributes Range, Header and ExecuteInEditMode, and the
// enums TextureFormat and FilterMode.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(0); // fixed seed, so runs repeat exactly
        public static void InitState(int seed) { rng = new System.Random(seed); }
        public static float value { get { return (float)rng.NextDouble(); } }
        // [min, max) for ints (reversed when min > max), [min, max] for floats
        public static int Range(int min, int max) { return min < max ? rng.Next(min, max) : min > max ? max + 1 + rng.Next(min - max) : min; }
        public static float Range(float min, float max) { return min + (max - min) * value; }
    }

    public struct LayerMask
    {
        // Unity's built-in layers, then the project's own from 8 on
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Buffer", "TrainEngine", "TrainCarriage", "TrainLookahead", "Free Gift", "Station", "StationPassangers", "Map", "3D UI" };
        public static int NameToLayer(string name) { return name == "" ? -1 : Array.IndexOf(names, name); }
        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : ""; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    public enum TextureFormat { RGB24 = 3 }
    public enum FilterMode { Point, Bilinear, Trilinear }
}
