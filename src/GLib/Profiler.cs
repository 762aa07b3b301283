namespace GLib
{
	/// <summary>
	/// Profiler.
	/// </summary>

	public class Profiler
	{
		/// <summary>
		/// Begin the specified label.
		/// </summary>
		public static void Begin (string label) {}

		/// <summary>
		/// Ends the section started by Begin; the empty body does nothing.
		/// </summary>
		public static void End () {}
	}
	
}
