// A plain stand-in for Unity's engine API (namespace UnityEngine), so that the project's code can
// run here without Unity. It holds only the members the project calls; there is no GPU, keyboard
// or editor behind it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        LinuxPlayer
    }

    public static class Application
    {
        /// <summary> Always false: this runs as a player. </summary>
        public static bool isEditor => false;

        /// <summary> The player of the OS this really runs on. </summary>
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
    }

    public enum KeyCode
    {
        F1 = 282
    }

    public static class Input
    {
        /// <summary> There is no keyboard here: the host part fills the keys it holds down. </summary>
        public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return heldKeys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return heldKeys.Contains(key);
        }
    }

    public static class Time
    {
        /// <summary> Set by the host part each frame. </summary>
        public static float deltaTime { get; set; }
    }

    public static class Mathf
    {
        public static int Max(int a, int b)
        {
            return a > b ? a : b;
        }

        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
        }
    }

    public class Object
    {
        public string name { get; set; }
    }

    public class MonoBehaviour : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public class Material : Object
    {
        /// <summary> Does nothing: there is no GPU. </summary>
        public void SetConstantBuffer(int nameID, ComputeBuffer value, int offset, int size)
        {
        }
    }

    public class ComputeShader : Object
    {
        /// <summary> Does nothing: there is no GPU. </summary>
        public void SetConstantBuffer(int nameID, ComputeBuffer buffer, int offset, int size)
        {
        }
    }

    public sealed class MaterialPropertyBlock
    {
        /// <summary> Does nothing: there is no GPU. </summary>
        public void SetConstantBuffer(int nameID, ComputeBuffer value, int offset, int size)
        {
        }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        /// <summary> The same name always gives the same id. </summary>
        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out int id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds[name] = id;
                }
                return id;
            }
        }
    }

    public enum ComputeBufferType
    {
        Constant
    }

    public enum ComputeBufferMode
    {
        Immutable
    }

    /// <summary> A buffer of count elements of stride bytes; there is no GPU to upload to. </summary>
    public sealed class ComputeBuffer
    {
        public ComputeBuffer(int count, int stride, ComputeBufferType type, ComputeBufferMode usage)
        {
            this.stride = stride;
        }

        public string name { get; set; }
        public int stride { get; }

        public void SetData(Array data)
        {
        }

        public void Release()
        {
        }
    }

    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;
    }

    public struct Vector3
    {
    }

    public struct Color
    {
    }
}
