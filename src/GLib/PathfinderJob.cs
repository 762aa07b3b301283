/*
 * Runs one route search as a threaded job. The constructor only stores the search parameters in
 * public fields. ThreadFunction later passes them to Pathfinder.FindRoute and keeps what it
 * returns in m_result, so callers read the outcome there instead of catching anything themselves.
 */
using System;

namespace GLib
{
	public class PathfinderJob : ThreadedJob
	{
		public Vector2i m_start;
        public Vector2i m_end;
        public NavigationInfoProvider m_navigationInfoProvider;
        public int m_stepLimit;
        public PathfinderFlags m_flags;
        public int m_accessRightsLevel;
        public int m_preferredAccessRightsLevel;
        public int m_lookAheadDistance;

		/// <summary>
		/// Null until ThreadFunction has run; then it holds the search's result, or a NO_ROUTE
		/// result carrying the caught exception.
		/// </summary>
		public PathfinderResult m_result;

        public PathfinderJob(Vector2i start,
                             Vector2i end,
                             NavigationInfoProvider navigationInfoProvider,
                             int stepLimit,
                             PathfinderFlags flags,
                             int accessRightsLevel,
                             int preferredAccessRightsLevel,
                             int lookAheadDistance)

		{
			m_start = start;
            m_end = end;
            m_navigationInfoProvider = navigationInfoProvider;
            m_stepLimit = stepLimit;
            m_flags = flags;
            m_accessRightsLevel = accessRightsLevel;
            m_preferredAccessRightsLevel = preferredAccessRightsLevel;
            m_lookAheadDistance = lookAheadDistance;
        }

        protected override void ThreadFunction()
		{
            try {
                // m_end goes in as the first position and m_start as the second, the reverse of
                // the constructor's order.
                m_result = Pathfinder.FindRoute(m_end, m_start, m_navigationInfoProvider, m_stepLimit, m_accessRightsLevel, m_preferredAccessRightsLevel, m_lookAheadDistance, m_flags);
            }
            catch ( Exception e ) {
                m_result = new PathfinderResult() { m_state = PathfinderResult.PathfinderState.NO_ROUTE, m_exception = e };
            }
		}
	}
}
