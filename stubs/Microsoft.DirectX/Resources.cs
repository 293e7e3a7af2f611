// Stand-in for the Managed Direct3D lines and vertex buffers of a renderer that draws nothing; a buffer keeps its vertices.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
    public class Line : IDisposable
    {
        public Line(Device device) { }

        public float Width { get; set; }
        public bool Antialias { get; set; }
        public bool GlLines { get; set; }
        public int Pattern { get; set; }
        public float PatternScale { get; set; }
        public bool Disposed { get; private set; }

        public void DrawTransform(Vector3[] vertexList, Matrix transform, Color color) { }

        public void Dispose() => Disposed = true;
    }

    /// <summary>
    /// Holds numVerts vertices of the given type. Lock hands out the stored array itself, so what
    /// the caller writes into it stays in the buffer.
    /// </summary>
    public class VertexBuffer : IDisposable
    {
        private readonly Array vertices;

        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            vertices = Array.CreateInstance(typeVertexType, numVerts);
            SizeInBytes = numVerts * Marshal.SizeOf(typeVertexType);
        }

        public int SizeInBytes { get; }

        public Array Lock(int offsetToLock, LockFlags flags) => vertices;

        public void Unlock() { }

        /// <summary>
        /// Copies the vertices of data into the buffer, the first at vertex index lockAtOffset.
        /// </summary>
        public void SetData(object data, int lockAtOffset, LockFlags flags)
        {
            Array source = (Array)data;
            Array.Copy(source, 0, vertices, lockAtOffset, source.Length);
        }

        public void Dispose() { }
    }

    public static class CustomVertex
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct PositionOnly
        {
            public const int StrideSize = 12;
            public float X, Y, Z;

            public PositionOnly(float xvalue, float yvalue, float zvalue) { X = xvalue; Y = yvalue; Z = zvalue; }

            public PositionOnly(Vector3 value) : this(value.X, value.Y, value.Z) { }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PositionColored
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
            public float X, Y, Z;
            public int Color;

            public PositionColored(float xvalue, float yvalue, float zvalue, int c) { X = xvalue; Y = yvalue; Z = zvalue; Color = c; }
        }
    }

    [Flags]
    public enum VertexFormats { Position = 1, Diffuse = 2 }

    public enum Usage { None, WriteOnly }

    public enum Pool { Managed }

    public enum LockFlags { None }
}
