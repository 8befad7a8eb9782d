/*
 * Caches VectorStack values by the tick count of a DateTime. Missing or mismatched entries are
 * built through a factory supplied by the caller. The whole cache is dropped whenever ForTimeSpan
 * changes, so entries built under an earlier span are not reused.
 */
using System;
using System.Collections.Generic;

namespace CoreLib
{
	public class FunctionSettings
	{
		private TimeSpan forTimeSpan = TimeSpan.Zero;
		private Dictionary<long, VectorStack> cache;

		public FunctionSettings()
		{
			this.cache = new Dictionary<long, VectorStack>(100);
		}

		public TimeSpan ForTimeSpan
		{

			set
			{
				if (forTimeSpan != value)
				{
					var lockTarget = this.cache;
					lock (lockTarget)
					{
						forTimeSpan = value;
						this.cache.Clear();
					}
				}
			}
		}

		public VectorStack QuoteDirectory(DateTime currentFilter, bool logMap, Func<VectorStack> idToken)
		{
			VectorStack result;
			lock (this.cache)
			{
				VectorStack item;
				if (this.cache.TryGetValue(currentFilter.Ticks, out item))
				{
					// An entry is reused only when its HasDate equals logMap; otherwise the
					// factory result replaces it. The factory runs while the lock is held.
					if (item.HasDate == logMap)
					{
						result = item;
					}
					else
					{
						VectorStack rdr = idToken();
						this.cache[currentFilter.Ticks] = rdr;
						result = rdr;
					}
				}
				else
				{
					VectorStack rdr = idToken();
					this.cache.Add(currentFilter.Ticks, rdr);
					result = rdr;
				}
			}
			return result;
		}

	}
}
