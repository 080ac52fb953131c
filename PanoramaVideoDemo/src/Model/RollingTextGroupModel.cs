/*
 * Immutable description of one rolling text entry: its id, its text, how many milliseconds it
 * stays, and a nextId link. Stay time defaults to 5000 ms and nextId to 0, and the private setters
 * leave the constructor as the only place values are set.
 */
using UnityEngine;

namespace PanoramaVideoDemo.Model
{
	/// <summary>
	/// 对RollingText的运行时状态管理的数据
	/// ---NOTE: 由于规格简单，暂时无需管理状态
	/// </summary>
	public class RollingTextGroupModel
	{
		public const int TIME_DEFAULT_TEXT_STAY = 5000;

		public int id { get; private set; }
		public string textContent { get; private set; }
		public int milliSeconds { get; private set; }
		public int nextId { get; private set; }

		public RollingTextGroupModel( int _id, string content, int timeMS = TIME_DEFAULT_TEXT_STAY, int _nextId = 0 )
		{
			this.id = _id;
			this.textContent = content;
			this.milliSeconds = timeMS;
			this.nextId = _nextId;
		}
	}
}
