// Stand-in for the Communications library's view types: product levels, tool and time strip flags, target process orders.
using System;
using System.IO;
using System.Text;
using TwinCAT.Ads;

namespace TwinCAT.Scope2.Communications
{
    /// <summary>The licence levels that the view control's features name.</summary>
    public enum Scope2ProductLevel
    {
        DEMO,
        FULL,
        VIEW,
        WRITER,
        LTD,
        Standard,
        Pro,
        Communication,
        ProProfiler,
        PCP,
        Scope2_Base,
        Scope2_Standard,
        Scope2_Pro,
        Scope2_Server,
        Scope2_Developer
    }

    /// <summary>The button groups of a chart's tool strip.</summary>
    [Flags]
    public enum ButtonsEnabled
    {
        None = 0,
        StartStop = 1,
        Scroll = 2,
        UndoRedo = 4,
        MouseModes = 8,
        ZoomOut = 16,
        All = StartStop | Scroll | UndoRedo | MouseModes | ZoomOut
    }

    /// <summary>The labels of a chart's time strip.</summary>
    [Flags]
    public enum TimesEnabled
    {
        None = 0,
        StartTime = 1,
        EndTime = 2,
        Position = 4,
        DisplayWidth = 8,
        All = StartTime | EndTime | Position | DisplayWidth
    }

    /// <summary>An order to a target's system service to start a process.</summary>
    public class ExecuteTargetProcessOrder
    {
        private readonly string path;
        private readonly string directory;
        private readonly string arguments;

        public ExecuteTargetProcessOrder(string path, string directory, string arguments)
        {
            this.path = path;
            this.directory = directory;
            this.arguments = arguments;
        }

        /// <summary>The order as written to the service: three lengths, then the three zero-terminated strings.</summary>
        public AdsStream ToStream()
        {
            MemoryStream buffer = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffer);
            string[] parts = { path, directory, arguments };
            foreach (string part in parts)
                writer.Write(part.Length + 1);
            foreach (string part in parts)
            {
                writer.Write(Encoding.Default.GetBytes(part));
                writer.Write((byte)0);
            }
            writer.Flush();
            AdsStream stream = new AdsStream(buffer.ToArray());
            return stream;
        }
    }
}
