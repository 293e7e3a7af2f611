// Stand-in for the Managed Direct3D device of a renderer that draws nothing; it keeps the states it is given.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public class Device : IDisposable
    {
        private readonly Control renderWindow;

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags,
            params PresentParameters[] presentationParameters)
        {
            this.renderWindow = renderWindow;
            PresentationParameters = presentationParameters[0];
            Viewport = new Viewport { Width = renderWindow.ClientSize.Width, Height = renderWindow.ClientSize.Height };
            renderWindow.Resize += RenderWindow_Resize;
        }

        public event EventHandler DeviceLost;
        public event EventHandler DeviceReset;
        public event CancelEventHandler DeviceResizing;

        public bool Disposed { get; private set; }
        public PresentParameters PresentationParameters { get; private set; }
        public Viewport Viewport { get; private set; }
        public Transforms Transform { get; } = new Transforms();
        public RenderStates RenderState { get; } = new RenderStates();
        public Material Material { get; set; }
        public VertexFormats VertexFormat { get; set; }

        /// <summary>
        /// Rebuilds the back buffer at the window's client size: DeviceLost, then DeviceReset.
        /// </summary>
        public void Reset(params PresentParameters[] presentationParameters)
        {
            DeviceLost?.Invoke(this, EventArgs.Empty);
            PresentationParameters = presentationParameters[0];
            Viewport = new Viewport { Width = renderWindow.ClientSize.Width, Height = renderWindow.ClientSize.Height };
            DeviceReset?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The stand-in is never lost: the result is always success (0).
        /// </summary>
        public bool CheckCooperativeLevel(out int result)
        {
            result = (int)ResultCode.Success;
            return true;
        }

        /// <summary>
        /// Clear, BeginScene, EndScene, Present and the drawing calls below have empty bodies here,
        /// so nothing reaches the window, unlike Direct3D, where they clear, draw into and show the
        /// back buffer.
        /// </summary>
        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) { }

        public void BeginScene() { }

        public void EndScene() { }

        public void Present() { }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) { }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }

        /// <summary>
        /// Dispose only unhooks the resize handler and sets the flag; the Direct3D device also
        /// releases its resources here.
        /// </summary>
        public void Dispose()
        {
            renderWindow.Resize -= RenderWindow_Resize;
            Disposed = true;
        }

        private void RenderWindow_Resize(object sender, EventArgs e)
        {
            CancelEventArgs args = new CancelEventArgs();
            DeviceResizing?.Invoke(this, args);
            if (!args.Cancel)
                Reset(PresentationParameters);
        }
    }

    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public SwapEffect SwapEffect { get; set; }
    }

    public struct Viewport
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class Transforms
    {
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
    }

    public struct Material
    {
        public Color Ambient { get; set; }
    }

    public class RenderStates
    {
        public Cull CullMode { get; set; }
        public ShadeMode ShadeMode { get; set; }
        public bool ZBufferEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool DitherEnable { get; set; }
        public bool PointSpriteEnable { get; set; }
        public bool PointScaleEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public ColorSource AmbientMaterialSource { get; set; }
        public bool Lighting { get; set; }
        public Color Ambient { get; set; }
        public float PointSize { get; set; }
    }

    public enum DeviceType { Hardware }

    [Flags]
    public enum CreateFlags { FpuPreserve = 1, MultiThreaded = 2, SoftwareVertexProcessing = 4 }

    public enum SwapEffect { Copy }

    public enum ClearFlags { Target }

    public enum ResultCode { Success = 0, DeviceNotReset = unchecked((int)0x88760869) }

    public enum Cull { None }

    public enum ShadeMode { Gouraud }

    public enum Blend { SourceAlpha, InvSourceAlpha }

    public enum ColorSource { Material }

    public enum PrimitiveType { PointList, TriangleStrip }
}
