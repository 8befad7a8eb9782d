/*
 * Holds one hop distance and one latency value, and compares two such pairs for sameness, treating
 * two nulls as equal and one null as different.
 */
namespace CoreLib {
	public class DriveInvoker {
		private int _distance;
		private float _latency;

		public DriveInvoker(int distance, float latency) {
			Distance = distance;
			Latency = latency;
		}

		public int Distance {
			get {
				return _distance;
			}

			set {
				_distance = value;
			}
		}

		public float Latency {
			get {
				return _latency;
			}

			set {
				_latency = value;
			}
		}

		/// <summary>
		/// A matching distance is required first; only then are the latencies compared, with the
		/// given tolerance passed to PackageInvoker.QuoteDirectory.
		/// </summary>
		public static bool QuoteDirectory(DriveInvoker first, DriveInvoker second, float tolerance) {
			if(first == null && second == null)
				return true;
			if(first == null || second == null)
				return false;

			if(first.Distance == second.Distance) {
				return PackageInvoker.QuoteDirectory(first.Latency, second.Latency, tolerance);
			}
			return false;
		}
	}
}
