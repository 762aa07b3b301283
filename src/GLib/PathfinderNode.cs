/*
 * A search node that can be held in a FastPriorityQueue: it keeps a grid position, the path cost
 * so far, the direction it was reached by, and its parent node.
 */
using Priority_Queue;

namespace GLib
{
	public class PathfinderNode : FastPriorityQueueNode
	{
        public PathfinderNode(Vector2i position, PathfinderNode parent, Direction direction)
		{
            m_position = position;
            m_parent = parent;
            m_direction = direction;
		}

        private Vector2i      m_position;
        /// <summary>
        /// Null for a node with no predecessor; PathfinderRoute stops walking at such a node.
        /// </summary>
        private PathfinderNode m_parent;

        private float m_currentPathCost;
        private Direction m_direction;

        public Vector2i Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public float PathCost
        {
            get { return m_currentPathCost; }
            set { m_currentPathCost = value; }
        }

        public Direction Direction {
            get { return m_direction; }
        }

        public PathfinderNode Parent {
            get { return m_parent; }
        }
	}
}
