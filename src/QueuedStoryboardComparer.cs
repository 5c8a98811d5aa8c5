/*
 * Treats two queued storyboards as equal when their SbType values are equal.
 */
using System;
using System.Collections.Generic;
using TitlePluginsInterfaces.Helpers;

namespace ZenmeTec
{
	public class QueuedStoryboardComparer<T> : IEqualityComparer<QueuedStoryboard<T>> where T : struct
	{
		#region IEqualityComparer<QueuedStoryboard<T>> Members

		/// <summary>
		/// All other fields are ignored, so hash-based collections keep one entry per type.
		/// </summary>
		public bool Equals(QueuedStoryboard<T> x, QueuedStoryboard<T> y)
		{
			return x.SbType.Equals(y.SbType);
		}

		public int GetHashCode(QueuedStoryboard<T> obj)
		{
			return obj.SbType.GetHashCode();
		}

		#endregion
	}
}
