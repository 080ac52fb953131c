/*
 * Runtime text display state. New instances draw white text on a clear background, with size and
 * field width left at 0 until set.
 */
using UnityEngine;

namespace PanoramaVideoDemo.Model
{
	/// <summary>
	/// 对Text的运行时状态管理的数据
	/// </summary>
	public class TextContentModel
	{
		public string text { get; set; }
		public Color textColor { get; set; }
		public int textSize { get; set; }
		public Color textBackgroundColor { get; set; }
		public int textFieldWidth { get; set; }


		// constructors
		public TextContentModel()
		{
			this.textColor = Color.white;
			this.textBackgroundColor = Color.clear;
		}
	}
}
