/*
 * Outcome of a route search: its state, the route if any, and any caught exception.
 */
using System;

namespace GLib
{
	public class PathfinderResult
	{
		public enum PathfinderState
		{
			FOUND_ROUTE,
			NO_ROUTE,
			OUT_OF_BUDGET,
            ERROR
		}

		public PathfinderState m_state;
		public PathfinderRoute m_route;

        public Exception m_exception;
	}
}
