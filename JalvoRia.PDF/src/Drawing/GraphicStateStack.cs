/*
 * Keeps drawing states on a last-in, first-out stack: colors, line width, dash settings, miter
 * limit and a text render mode. The stack is an ArrayList whose size is mirrored in _count. Push
 * appends, Pop removes the last entry, and TopElement reads it. TopElement pushes a default state
 * when the stack is empty, so it always returns a state.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace JalvoRia.PDF.Drawing{
	class GraphicStateStack{
		private ArrayList _listState;
		private int _count;
		public GraphicStateStack()
		{
			_listState = new ArrayList();
		}

		public void Push(GraphicState state)
		{
			_listState.Add(state);
			_count++;
		}

		/// <summary>
		/// Returns null instead of throwing when nothing has been pushed.
		/// </summary>
		public GraphicState Pop()
		{
			if (_listState.Count == 0)
			{
				return null;
			}
			GraphicState state = (GraphicState)(_listState[_count-1]);
			_listState.RemoveAt(--_count);
			return state;
		}
		public GraphicState TopElement
		{
			get
			{
				if (_count == 0)
				{
					// Reading the top of an empty stack changes Count from 0 to 1 as a side
					// effect.
					this.Push(new GraphicState());
				}
				return (GraphicState)_listState[_count-1];
			}
		}
		public int Count
		{
			get
			{
				return _count;
			}
		}
	}
	class GraphicState : ICloneable{

		public Color StrokeColor = Color.Black;
		public Color PaintColor = Color.White;
		public float LineWidth = 1f;
		public float DashOffset;
		public float[] DashArray;
		public DashStyle DashStyle;
		public float[] DashPattern;

		public float MiterLimit = 10f;
		public TextState TState = new TextState();

		public GraphicState(){
		}

		//-----------------------------------------------------------------------------------------
		// 
		// Summary: 
		//     Creates a new object that is a copy of the current instance.
		//
		//-----------------------------------------------------------------------------------------

		public object Clone()
		{
			// This is a shallow copy. The clone shares DashArray, DashPattern and the TState
			// object with the original, while value fields such as the colors and widths are
			// copied.
			return this.MemberwiseClone();
		}

	}

	class TextState{
		#region # TextRenderMode

		public int TextRenderMode = 0; 
		#endregion

	}

}
