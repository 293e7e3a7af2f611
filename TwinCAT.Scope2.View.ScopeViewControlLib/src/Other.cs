using System;
using System.Windows.Forms;
using System.Drawing;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
	#region IScopeStyled & ILayoutEvents
	/// <summary>
	/// The Layout settings are used to reflect the visibility of single elements of the chart as well as their colors.
	/// </summary>
	public interface ILayoutEvents
	{
		/// <summary>
		/// Gets the parent IScopeStyled.
		/// </summary>
		IScopeStyled ParentScopeStyled { get; }
		/// <summary>
		/// Gets or sets the color.
		/// </summary>
		Color Color{get;set;}
		/// <summary>
		/// Raised whenever the Color property has changed.
		/// </summary>
		event EventHandler ColorChanged;
	}
	
	/// <summary>
	/// The common base for styled objects.
	/// </summary>
	public interface IScopeStyled
	{
		/// <summary>
		/// Gets the layout settings of the element.
		/// </summary>
		ILayoutEvents Settings { get; }
		/// <summary>
		/// Gets or sets the title of the element.
		/// </summary>
		String Title { get; set; }
		/// <summary>
		/// Raised whenever the Title property has changed.
		/// </summary>
		event EventHandler TitleChanged;
		/// <summary>
		/// Gets or sets the 'additional' data contained in the object.
		/// </summary>
		object Tag { get; set; }
		/// <summary>
		/// Gets the level of the element; this is the number of recursions to the parent element.
		/// </summary>
		Int32 Level { get; }
		/// <summary>
		/// Gets or sets the priority of an element when sorted.
		/// </summary>
		Int32 SortPriority { get; set; }
	}
	#endregion

	#region Enums

	/// <summary>
	/// Control Flags for displaying
	/// </summary>
	public enum ScopeViewControlStates : int
	{
		/// <summary>
		/// Control is in an invalid state
		/// </summary>
		INVALID = 0,
		/// <summary>
		/// configuring ads adapter
		/// </summary>
		CONFIG,
		/// <summary>
		/// scope is connected
		/// </summary>
		CONNECTED,
		/// <summary>
		/// RunStop button starts
		/// </summary>
		RUNNING,
		/// <summary>
		/// Recording is enabled
		/// </summary>
		RECORD,
		/// <summary>
		/// Operating mode is REPLY
		/// </summary>
		REPLY,
		/// <summary>
		/// Auto triggered stop
		/// </summary>
		AUTOSTOP,
		/// <summary>
		/// TC router trigger stop
		/// </summary>
		ROUTERSTOP,
		/// <summary>
		/// Server trigger stop
		/// </summary>
		SERVERROUTERSTOP,
		/// <summary>
		/// Server has been reset
		/// </summary>
		SERVERRESET,
		/// <summary>
		/// Server triggered stop
		/// </summary>
		SERVERTRIGGERSTOP,
		/// <summary>
		/// Overload triggered stop
		/// </summary>
		OVERLOADSTOP,
		/// <summary>
		/// Unexcepted Drop has stopped the chart
		/// </summary>
		UNEXPECTEDSTOP
	}

	/// <summary>
	/// The mouse mode indicates the current functionality when dragging the mouse.
	/// </summary>
	public enum MouseModes : int
	{
		/// <summary>
		///None
		/// </summary>
		NONE = 0	,
		/// <summary>
		///Cursor
		/// </summary>
		CURSOR		,
		/// <summary>
		///Zoom X
		/// </summary>
		ZOOM_X		,
		/// <summary>
		///Zoom XY
		/// </summary>
		ZOOM_XY		,
		/// <summary>
		///Panning X
		/// </summary>
		PANNING_X	,
		/// <summary>
		///Panning XY
		/// </summary>
		PANNING_XY
	}

	/// <summary>
	/// The Graphical library decides which method is used to represent the chart.
	/// </summary>
	public enum GraphicLibrary
	{
		/// <summary>
		/// The chart is drawn using GDI+.
		/// </summary>
		GDI_Plus,
		/// <summary>
		/// The chart uses hardware acceleration.
		/// </summary>
		DirectX
	}

	/// <summary>
	/// The direction of a movement.
	/// </summary>
	public enum Direction : int
	{
		/// <summary>
		/// Forward
		/// </summary>
		Forward = 0,
		/// <summary>
		/// Reverse
		/// </summary>
		Reverse = 1
	}

	/// <summary>
	/// The arrangement of the channels in an export.
	/// </summary>
	public enum ExportMode : int
	{
		/// <summary>
		/// Each channel is written in a row.
		/// </summary>
		Channels_in_Rows = 0,
		/// <summary>
		/// Each channel is written in a column.
		/// </summary>
		Channels_in_Columns = 1
	}
	#endregion
}
