/*
 * Measures named phases with Unity's realtime clock: Start records when a phase begins, End stores
 * the seconds elapsed since then, and ToString reports every phase. Starting a phase that already
 * exists restarts it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenrivia.SmartDownloader.Constant
{
	/**
	 *
	 * There are multiple sections on downloading process.
	 * PartialElapsedTime is for collects time about prepare, download, verify.
	 * Each sections have start, end time.
	 *
	 */
	internal class PartialElapsedTime
	{

		private Dictionary<string, TimeInfo> timeInfos = new Dictionary<string, TimeInfo>();

		public void Start(PartialElapsedTimeType type)
		{
			var key = type.ToString();
			if (timeInfos.TryGetValue(type.ToString(), out TimeInfo timeInfo))
			{
				timeInfo.Reset();
			}
			else
			{
				timeInfos.Add(key, new TimeInfo());
			}
		}

		public void End(PartialElapsedTimeType type)
		{
			if (timeInfos.TryGetValue(type.ToString(), out TimeInfo timeInfo))
			{
				timeInfo.End();
			}
			else
			{
				SmartDlLogger.Warn($"The elapsed time of {type} has not been started.");
			}
		}

		public void Clear()
		{
			timeInfos.Clear();
		}

		public override string ToString()
		{
			// A phase that was started but not yet ended shows 0, and a phase that took 1.5
			// seconds reads as key:1.5000.
			return string.Join(",", timeInfos.Select(m => m.Key + ":" + m.Value.Result.ToString("f4")).ToArray());
		}

		private class TimeInfo
		{
			private float start;
			public float Result { get; private set; }

			public TimeInfo()
			{
				Reset();
			}

			public void End()
			{
				// Calling End again without a new Start measures again from the same start time.
				Result = Time.realtimeSinceStartup - start;
			}

			public void Reset()
			{
				start = Time.realtimeSinceStartup;
				Result = 0;
			}
		}
	}
}
