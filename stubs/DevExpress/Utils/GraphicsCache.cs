// Stand-in for the DevExpress library (namespace DevExpress.Utils.Drawing), written from the program's use of it.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.Utils.Drawing
{
	public enum ObjectState { Normal = 0, Hot = 1, Pressed = 2, Disabled = 4, Selected = 8 }

	/// <summary>A Graphics with brushes and pens kept for reuse during one paint.</summary>
	public class GraphicsCache : IDisposable
	{
		private readonly Graphics m_graphics;
		private readonly Dictionary<Color, SolidBrush> m_brushes = new Dictionary<Color, SolidBrush>();
		private readonly Dictionary<Color, Pen> m_pens = new Dictionary<Color, Pen>();

		public GraphicsCache(Graphics graphics)
		{
			m_graphics = graphics;
		}

		public Graphics Graphics
		{
			get { return m_graphics; }
		}

		public Brush GetSolidBrush(Color color)
		{
			SolidBrush brush;
			if (!m_brushes.TryGetValue(color, out brush))
				m_brushes[color] = brush = new SolidBrush(color);
			return brush;
		}

		public Pen GetPen(Color color)
		{
			Pen pen;
			if (!m_pens.TryGetValue(color, out pen))
				m_pens[color] = pen = new Pen(color);
			return pen;
		}

		public void Dispose()
		{
			foreach (SolidBrush b in m_brushes.Values) b.Dispose();
			foreach (Pen p in m_pens.Values) p.Dispose();
			m_brushes.Clear();
			m_pens.Clear();
		}
	}

	/// <summary>What a painter needs to draw one element.</summary>
	public class ObjectInfoArgs
	{
		public ObjectState State { get; set; }
		public Rectangle Bounds { get; set; }
		public GraphicsCache Cache { get; set; }
	}

	/// <summary>Draws one kind of element from its info.</summary>
	public abstract class ObjectPainter
	{
		public abstract void DrawObject(ObjectInfoArgs e);
	}
}
