/*
 * Builds a route by following Parent links from a given end node.
 */
using System.Collections.Generic;

namespace GLib
{
	public class PathfinderRoute
	{
        public PathfinderRoute(PathfinderNode endNode)
		{
			m_nodes = new List<PathfinderNode>();
			
			m_nodes.Add( endNode );
            // The list runs from endNode back to the first node whose Parent is null, e.g. root R,
            // child A, endNode B gives [B, A, R].
            for ( PathfinderNode node = endNode ; node.Parent != null ; node = node.Parent ) {
                m_nodes.Add( node.Parent );
			}
		}

		private List<PathfinderNode> m_nodes;

		public List<PathfinderNode> Nodes
		{
			get { return m_nodes; }
		}

        private float[,] m_debugProcessedNodes;
        public float[,] DebugProcessedNodes
        {
            get { return m_debugProcessedNodes; }
            set { m_debugProcessedNodes = value; }
        }
	}
}
