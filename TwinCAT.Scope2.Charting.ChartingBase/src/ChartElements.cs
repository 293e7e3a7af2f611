using System;

using System.Drawing;


namespace TwinCAT.Scope2.Charting.ChartingBase
{
    #region event args
    /// <summary>
    /// Mouse Cancel EventArgs for Mouse Events
    /// </summary>
    public class MouseCancelEventArgs : EventArgs
    {
        /// <summary>
        /// internal data - cancel
        /// </summary>
        private bool cancel = false;
        /// <summary>
        /// internal data - start location
        /// </summary>
        private Point startLocation;

        /// <summary>
        /// Summary data - redraw
        /// </summary>
        private bool redraw = true;

        /// <summary>
        /// X of move
        /// </summary>
        private int moveX = 0;

        /// <summary>
        /// Y of move
        /// </summary>
        private int moveY = 0;

        /// <summary>
        /// end location
        /// </summary>
        private Point endLocation;

        /// <summary>
        /// basic rectangle of client area (left, top, right, bottom)
        /// </summary>
        private RectangleF clientRect;

        /// <summary>
        /// Constructor in case point doesn't matter
        /// </summary>
        /// <param name="cancel">cancel status</param>
        public MouseCancelEventArgs(bool cancel)
        {
            // Only the cancel flag is set. Both locations stay at (0,0) and the client rectangle
            // stays empty, so MoveX, MoveY and both relative moves read 0.
            this.cancel = cancel;
            this.redraw = true;
        }

        /// <summary>
        /// Constructor in case point is given on graph like click
        /// </summary>
        /// <param name="start">start location on graph in pixel</param>
        public MouseCancelEventArgs(Point start)
        {
            // A click carries no movement. EndLocation stays (0,0), MoveX and MoveY stay 0, and
            // Cancel starts false.
            this.startLocation = start;
            this.redraw = true;
        }

        /// <summary>
        /// Constructor in case point defined move on graph like move graph
        /// </summary>
        /// <param name="start">start location where mouse down was found in pixel</param>
        /// <param name="move">end location where mouse up was found in pixel</param>
        public MouseCancelEventArgs(Point start, Point move, RectangleF clientRect)
        {
            this.startLocation = start;
            this.endLocation = move;
            // The move is the signed pixel distance from start to end. For example, start (100,40)
            // and end (160,30) give MoveX 60 and MoveY -10. Setting MoveX or MoveY later does not
            // change EndLocation, and the reverse is also true.
            this.moveX = move.X - start.X;
            this.moveY = move.Y - start.Y;
            // The client rectangle is kept so the pixel move can be given as a fraction of the
            // client area size.
            this.clientRect = clientRect;
            this.redraw = true;
        }


        /// <summary>
        /// cancel data property
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        /// <summary>
        /// redraw data property
        /// </summary>
        public bool Redraw
        {
            get { return redraw; }
            set { redraw = value; }
        }

        /// <summary>
        /// Mouse start location property
        /// </summary>
        public Point StartLocation
        {
            get { return startLocation; }
            set { startLocation = value; }
        }

        /// <summary>
        /// Mouse move X in pixel property
        /// </summary>
        public int MoveX
        {
            get { return moveX; }
            set { moveX = value; }
        }

        /// <summary>
        /// Mouse move Y in pixel property
        /// </summary>
        public int MoveY
        {
            get { return moveY;}
            set { moveY = value; }
        }

        /// <summary>
        /// Mouse end location property
        /// </summary>
        public Point EndLocation
        {
            get { return endLocation; }
            set { endLocation = value; }
        }

        /// <summary>
        /// determines relative move of mouse in percent [0...1]
        /// </summary>
        public float RelativeMoveX
        {
            // The signed move is divided by the client width. MoveX 50 on a width of 200 gives
            // 0.25, and a move to the left gives a negative value. A zero or negative width
            // returns 0 instead of dividing.
            get { if (clientRect.Width <= 0) return 0; else return ((float)moveX / clientRect.Width); }
        }

        /// <summary>
        /// determines relative move of mouse in percent [0...1]
        /// </summary>
        public float RelativeMoveY
        {
            // The same rule applies to the height. MoveY -30 on a height of 120 gives -0.25, and a
            // zero or negative height returns 0.
            get { if (clientRect.Height <= 0) return 0; else return ((float)moveY / clientRect.Height); }
        }


        /// <summary>
        /// base rectangle of client of control
        /// </summary>
        public RectangleF BaseRectangle
        {
            get { return clientRect; }
        }
    }

    /// <summary>
    /// Mouse Transformation result
    /// each transform property can have a x and y value
    /// </summary>
    public class TransformMouseEventArgs : EventArgs
    {

        /// <summary>
        /// The chart
        /// </summary>
        public IGraph Graph;

        /// <summary>
        /// The start point of the mouse action
        /// </summary>
        public Point StartPoint;

        /// <summary>
        /// The move point of the mouse action
        /// </summary>
        public Point MovePoint;

        /// <summary>
        /// The selected chart index
        /// </summary>
        public int SelectedIdx;

        /// <summary>
        /// The x value of the transform before the keypresses occurred
        /// </summary>
        public double StartX;

        /// <summary>
        /// The y value of the transform before the keypresses occurred
        /// </summary>
        public double StartY;

        /// <summary>
        /// The x value of the move on transformed x dimension
        /// </summary>
        public double MoveX;

        /// <summary>
        /// The y value of the move on transformed y dimension
        /// </summary>
        public double MoveY;
        
        /// <summary>
        /// Determines wether to cancel the action (if supported by an object.
        /// </summary>
        public bool Cancel;

        /// <summary>
        /// internal use constructor
        /// </summary>
        /// <param name="graph">the graph the event occurs on</param>
        /// <param name="selectedIdx">selected chat index</param>
        /// <param name="startX">start transform x value</param>
        /// <param name="starty">start transform y value</param>
        public TransformMouseEventArgs( IGraph graph, int selectedIdx, Point startPoint, double startX, double starty)
        {
            this.Graph = graph;
            this.SelectedIdx = selectedIdx;
            this.StartPoint = startPoint;
            this.StartX = startX;
            this.StartY = starty;
            // MovePoint, MoveX and MoveY keep their defaults here, so this constructor describes
            // an action without movement. Cancel starts false and must be set to stop the action.
            this.Cancel = false;
        }

        /// <summary>
        /// internal use constructor
        /// </summary>
        /// <param name="graph">the graph the event occurs on</param>
        /// <param name="selectedIdx">selected chat index</param>
        /// <param name="startX">start transform x value</param>
        /// <param name="starty">start transform y value</param>
        /// <param name="moveX">move transform x value</param>
        /// <param name="moveY">move transform y value</param>
        public TransformMouseEventArgs(IGraph graph, int selectedIdx, Point startPoint, double startX, double starty, Point movePoint, double moveX, double moveY )
            : this( graph, selectedIdx, startPoint, startX, starty)
        {
            // The chained constructor has already set the graph, index and start values and
            // cleared Cancel before the move values are stored.
            this.MovePoint = movePoint;
            this.MoveX = moveX;
            this.MoveY = moveY;
        }
    } // class TransformMouseEventArgs

    /// <summary>
    /// This class contains detailed information about the scaling event.
    /// On input it contains the relative scale position and the steps to zoom in.
    /// From the ScaleEventHandler you can adapt these values to correct the event.
    /// </summary>
    public class ScaleEventArgs : EventArgs
    {
        /// <summary>
        /// cancel event
        /// </summary>
        private bool cancel;

        /// <summary>
        /// scale stesp (if 0 inbound)
        /// </summary>
        private int scaleSteps;

        /// <summary>
        /// scale position X (where is the cursor arrow while zooming in)
        /// </summary>
        private double scalePosition_X;

        /// <summary>
        /// scale position Y (where is the cursor arrow while zooming in)
        /// </summary>
        private double scalePosition_Y;


        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="scalePosition_X">scale position X (where is the cursor arrow while zooming in)</param>
        /// <param name="scalePosition_Y">scale position Y (where is the cursor arrow while zooming in)</param>
        /// <param name="scaleSteps">scale steps</param>
        public ScaleEventArgs( double scalePosition_X, double scalePosition_Y, int scaleSteps)
        {
            this.scalePosition_X = scalePosition_X;
            this.scalePosition_Y = scalePosition_Y;
            this.scaleSteps = scaleSteps;

            // Cancel starts false, so a handler must set it to stop the zoom.
            this.cancel = false;

        }

        /// <summary>
        /// Constructor 
        /// </summary>
        public ScaleEventArgs(bool cancel)
        {
            // Positions and steps are all zero, so this instance carries only the cancel decision.
            this.cancel = cancel;
            this.scalePosition_X = 0;
            this.scalePosition_Y = 0;
            this.scaleSteps = 0;
        }


        /// <summary>
        /// cancel event property
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        /// <summary>
        /// scale steps property
        /// </summary>
        public int ScaleSteps
        {
            get { return scaleSteps; }
            set { scaleSteps = value; }
        }

        /// <summary>
        /// scalePosition X property
        /// </summary>
        public double ScalePosition_X
        {
            get { return scalePosition_X; }
            set { scalePosition_X = value; }
        }

        /// <summary>
        /// scalePosition Y property
        /// </summary>
        public double ScalePosition_Y
        {
            get { return scalePosition_Y; }
            set { scalePosition_Y = value; }
        }

        /// <summary>
        /// empty scaleEventArgs for special purpose
        /// </summary>
        public static ScaleEventArgs Empty
        {
            // A new instance is built on every read, so a handler that changes it never alters the
            // value another caller gets.
            get { return new ScaleEventArgs(0, 0, 0); }
        }

    } // class ScaleEventArgs

    #endregion
}
