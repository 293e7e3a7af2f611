namespace TwinCAT.Scope2.Charting.ChartingBase
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// A chart element that draws a single text.
	/// </summary>
	public class TextLabel : ChartElement
	{

		/// <summary>
		/// The brush is always rebuilt from this colour, so Brush and Color stay in step.
		/// </summary>
		private Color color;
		private Brush brush;

		StringFormat drawStringFormat;
		String text;
		Font font;

		/// <summary>
		/// Creates a <see cref="TextLabel"/> object with default values.
		/// </summary>
		public TextLabel()
		{
			// elementNumber comes from the base class and gives each label a distinct default
			// name.
			Name = string.Format("TextLabel(id:{0})", elementNumber);

			InitLocals();
		}

		/// <summary>
		/// Creates a <see cref="TextLabel"/> object with a given parent element.
		/// </summary>
		public TextLabel(ChartElement parentElement):base(parentElement)
		{
			Name = string.Format("TextLabel(id:{0})", elementNumber);
			InitLocals();
		}

		/// <summary>
		/// Creates a <see cref="TextLabel"/> object with a given parent control.
		/// </summary>
		public TextLabel(ChartControl parentControl):base(parentControl)
		{
			Name = string.Format("TextLabel(id:{0})", elementNumber);
			InitLocals();
		}

		/// <summary>
		/// Assigns fields directly, so no change event fires and no refresh happens during
		/// construction.
		/// </summary>
		private void InitLocals()
		{
			color = Color.Black;
			// Built from the initial colour so that Brush already matches Color before any setter
			// runs.
			brush = new SolidBrush(color);

			font = new Font("Verdana", 10);
			text = "";
			drawStringFormat = new StringFormat();

			Margin = new Padding(1);
		}

		#region Color

		/// <summary>
		/// Gets or sets the color of the text.
		/// </summary>
		public Color Color
		{
			get { return color; }
			set
			{
				// Only a real change replaces the brush and raises ColorChanged; assigning the
				// same colour does nothing.
				if (color != value)
				{
					color = value;
					OnColorChanged();
				}
			}
		}

		/// <summary>
		/// Raised when the Color is changed.
		/// </summary>

		public event System.EventHandler ColorChanged;		
		/// <summary>
		/// Occurs when ColorChanged is raised.
		/// Do not raise ColorChanged directly,
		/// or call OnColorChanged to simulate the event.
		/// Instead, call <see cref="TextLabel.Color"/> to do both.
		/// </summary>
		///<seealso cref="TextLabel.Color"/>
		protected internal virtual void OnColorChanged()
		{
			// Goes through the Brush setter. A new SolidBrush is always a different reference, so
			// BrushChanged fires on every colour change, before ColorChanged.
			Brush = new SolidBrush(color);
			ColorChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Brush

		/// <summary>
		/// Gets the brush.
		/// </summary>
		public System.Drawing.Brush Brush
		{
			get { return brush; }
			private set
			{
				// This is a reference comparison; only assigning a different Brush object raises
				// the event.
				if(brush!=value)
				{
					brush = value;
					OnBrushChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when BrushChanged is raised.
		/// </summary>
		public event System.EventHandler BrushChanged;

		/// <summary>
		/// Occurs when BrushChanged is raised.
		/// Do not raise BrushChanged directly,
		/// or call OnBrushChanged to simulate the event.
		/// Instead, call <see cref="TextLabel.Brush"/> to do both.
		/// </summary>
		///<seealso cref="TextLabel.Brush"/>
		///<seealso cref="TextLabel.BrushChanged"/>
		protected virtual void OnBrushChanged()
		{
			BrushChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region DrawStringFormat

		/// <summary>
		/// Gets or sets the draw string format.
		/// </summary>
		public System.Drawing.StringFormat DrawStringFormat
		{
			get { return drawStringFormat; }
			set
			{
				// This is a reference comparison, so editing the flags of the current instance
				// raises no event.
				if(drawStringFormat!=value)
				{
					drawStringFormat = value;
					OnDrawStringFormatChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when DrawStringFormat Changed is raised.
		/// </summary>
		public event System.EventHandler DrawStringFormatChanged;

		/// <summary>
		/// Occurs when DrawStringFormat Changed is raised.
		/// Do not raise DrawStringFormat Changed directly,
		/// or call OnDrawStringFormatChanged to simulate the event.
		/// Instead, call <see cref="TextLabel.DrawStringFormat"/> to do both.
		/// </summary>
		///<seealso cref="TextLabel.DrawStringFormat"/>
		protected virtual void OnDrawStringFormatChanged()
		{
			DrawStringFormatChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Text

		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		public string Text
		{
			get { return text; }
			set
			{
				// String comparison is by value, so assigning equal text neither raises
				// TextChanged nor repaints.
				if(text!=value)
				{
					text = value;
					OnTextChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when Text Changed is raised.
		/// </summary>
		public event System.EventHandler TextChanged;

		/// <summary>
		/// Occurs when Text Changed is raised.
		/// Do not raise Text Changed directly,
		/// or call OnTextChanged to simulate the event.
		/// Instead, call <see cref="TextLabel.Text"/> to do both.
		/// </summary>
		///<seealso cref="TextLabel.Text"/>
		///<seealso cref="TextLabel.TextChanged"/>
		protected virtual void OnTextChanged()
		{
			TextChanged?.Invoke(this, EventArgs.Empty);
			// Runs after the handlers, so they see the new text before the repaint of the client
			// area.
			Refresh(ClientRectangle);
		}

		#endregion

		#region Font

		/// <summary>
		/// Gets or sets the font.
		/// </summary>
		public Font Font
		{
			get { return font; }
			set
			{
				if(font!=value)
				{
					// Stores a copy, so the caller may dispose its own Font afterwards. A null
					// value throws here.
					font = new Font(value, value.Style);
					OnFontChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when Font Changed is raised.
		/// </summary>
		public event System.EventHandler FontChanged;

		/// <summary>
		/// Occurs when Font Changed is raised.
		/// Do not raise Font Changed directly,
		/// or call OnFontChanged to simulate the event.
		/// Instead, call <see cref="TextLabel.Font"/> to do both.
		/// </summary>
		///<seealso cref="TextLabel.Font"/>
		///<seealso cref="TextLabel.FontChanged"/>
		protected virtual void OnFontChanged()
		{
			FontChanged?.Invoke(this, EventArgs.Empty);
			// Width 0 lets the label shrink sideways, but its height cannot drop below one line of
			// this font.
			MinSize = new Size(0, font.Height);
		}

		#endregion

		/// <summary>
		/// Raises the <see cref="ChartElement.Paint"/> event.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			// For vertical text the client rectangle is turned 180 degrees about its centre so
			// that it maps onto itself. With Left=10, Top=20, Right=110, Bottom=60, the point
			// (10,20) lands on (110,60).
			if ((drawStringFormat.FormatFlags & StringFormatFlags.DirectionVertical) == StringFormatFlags.DirectionVertical)
			{
				e.Graphics.TranslateTransform(ClientRectangle.Left, ClientRectangle.Top);
				e.Graphics.RotateTransform(180);
				e.Graphics.TranslateTransform(-ClientRectangle.Right, -ClientRectangle.Bottom);
			}

			e.Graphics.DrawString(text, font, brush, ClientRectangle, drawStringFormat);

			// Sets the identity transform rather than restoring the previous one, so later drawing
			// on this Graphics is not rotated.
			e.Graphics.ResetTransform();
		}

		/// <summary>
		/// Sets the preferred size.
		/// </summary>
		protected override void SetPreferredSize()
		{
			// The preferred size is the current size and does not depend on the text or font.
			PreferredSize = Size;
		}

		/// <summary>
		/// Raises the <see cref="ChartElement.Resize"/> event.
		/// </summary>
		protected override void OnResize()
		{
			base.OnResize();
		}

		/// <summary>
		/// Raises the <see cref="ChartElement.EnabledChanged"/> event.
		/// </summary>
		protected override void OnEnabledChanged ()
		{
			base.OnEnabledChanged();
			// A label that becomes enabled or disabled can change the parent's layout, so the
			// parent is resized too.
			if (Parent != null)
				Parent.Resize();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="TextLabel"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// Repeated calls return here and dispose nothing twice.
			if (disposed)
				return;

			if (disposing)
			{
				if (drawStringFormat != null)
					drawStringFormat.Dispose();

				if (brush != null)
				{
					brush.Dispose();
					brush = null;
				}

				if (font != null)
				{
					font.Dispose();
					font = null;
				}
			}

			// Called last and only on the first call.
			base.Dispose(disposing);
		}
	}
}
