using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Priority_Queue;

namespace GLib
{
    /// <summary>
    /// Pathfinder.
    /// </summary>
    public class Pathfinder
    {
        private const float DIAGONAL_COST = 2.0f;
        //costs
        //add a small penalty for extra turning
        private const float turningCostPenalty = 0.1f;

        public Pathfinder()
        {
        }

        public static bool IsDiagonal(Direction direction)
        {
            return true;
        }

        /// <summary>
        /// Find the route between given start, end and navigation setup.
        /// </summary>
        /// <returns>The route.</returns>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        /// <param name="navigationInfoProvider">Navigation info provider.</param>
        /// <param name="flags">Flags.</param>
        public static PathfinderResult FindRoute(Vector2i start, Vector2i end, NavigationInfoProvider navigationInfoProvider, int stepLimit, int accessRightsLevel, int preferredAccessRightsLevel, int lookAheadDistance, PathfinderFlags flags)
        {
            //here we'll store our to-be-processed nodes
            FastPriorityQueue<PathfinderNode> queueNodes = new FastPriorityQueue<PathfinderNode>(stepLimit * 4 + 1);

            //store our found min costs to position+state node here
            float[,] minCosts = new float[navigationInfoProvider.GetSize().m_x, navigationInfoProvider.GetSize().m_y];
            // Every cell starts at float.MaxValue, which marks it as never reached. Expand queues
            // a cell only while its entry still holds that value, so the first path to reach a
            // cell is the only one kept.
            for (int i = 0; i < minCosts.GetLength(0); i++)
            {
                for (int j = 0; j < minCosts.GetLength(1); j++)
                {
                    minCosts[i, j] = float.MaxValue;
                }
            }

            //setup starting node
            PathfinderNode nodeStart = new PathfinderNode(start, null, Direction.None);

            //result object
            PathfinderResult pathResult = new PathfinderResult();

            //check trivial case: 
            //is our end equal to the start?
            if (start == end)
            {
                // When start equals end, the route is the start node alone. No step of the budget
                // is spent and the queue is never used.
                pathResult.m_route = new PathfinderRoute(nodeStart);
                pathResult.m_state = PathfinderResult.PathfinderState.FOUND_ROUTE;
                return pathResult;
            }

            //don't forget the first costs!
            queueNodes.Enqueue(nodeStart, getEuclideanDistanceCost(start, end));
            // One step is counted for each node taken from the queue, including the node that
            // turns out to be the target.
            int stepsProcessed = 0;
            //gogogo!
            for (; queueNodes.Count > 0 && stepsProcessed < stepLimit; ++stepsProcessed)
            {
                //pop first node
                PathfinderNode queueNode = queueNodes.Dequeue();

                //check if this node is the target
                if (queueNode.Position == end)
                {
                    pathResult.m_route = new PathfinderRoute(queueNode);
                    // Cells that were never reached still hold float.MaxValue in this grid.
                    pathResult.m_route.DebugProcessedNodes = minCosts;
                    pathResult.m_state = PathfinderResult.PathfinderState.FOUND_ROUTE;
                    return pathResult;
                }

                //otherwise proceed with expanding node
                try
                {
                    Expand(queueNode, queueNodes, navigationInfoProvider, start, end, minCosts, lookAheadDistance, flags, accessRightsLevel, preferredAccessRightsLevel);
                }
                catch
                {
                    Debug.LogError("Pathfinder main A* loop error!");
                    pathResult.m_state = PathfinderResult.PathfinderState.ERROR;
                    return pathResult;
                }
            }

            // The loop stops either when the queue runs empty, giving NO_ROUTE, or when the step
            // count reaches the limit, giving OUT_OF_BUDGET. With a stepLimit of 0 the loop never
            // runs, so the result is OUT_OF_BUDGET.
            if (stepsProcessed < stepLimit)
            {
                pathResult.m_state = PathfinderResult.PathfinderState.NO_ROUTE;
            }
            else
            {
                pathResult.m_state = PathfinderResult.PathfinderState.OUT_OF_BUDGET;
            }

            return pathResult;
        }

        /// <summary>
        /// Expands node
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="queueNodes">Queue nodes.</param>
        /// <param name="navigationInfoProvider">Navigation info provider.</param>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        /// <param name="minCosts">Min costs.</param>
        /// <param name="flags">Flags.</param>
        private static void Expand(PathfinderNode node, FastPriorityQueue<PathfinderNode> queueNodes, NavigationInfoProvider navigationInfoProvider, Vector2i start, Vector2i end, float[,] minCosts, int lookAheadDistance, PathfinderFlags flags, int accessRightsLevel, int preferredAccessRightsLevel)
        {
            // The exception is caught by the loop in FindRoute.
            if (minCosts == null)
            {
                Debug.LogError("Pathfinder error - no min costs!");
                Exception exception = new Exception("Pathfinder error - no min costs!");
                throw exception;
            }

            //get adjacent positions
            Vector2i pW = node.Position + new Vector2i(-1, 0); //W
            Vector2i pE = node.Position + new Vector2i(+1, 0); //E
            Vector2i pN = node.Position + new Vector2i(0, +1); //N
            Vector2i pS = node.Position + new Vector2i(0, -1); //S

            //should we check for ground accessibility only?
            bool checkGroundAccessibilityOnly = (((int)flags & (int)PathfinderFlags.IGNORE_OBJECTS) > 0);

            //SW?
            if (navigationInfoProvider.IsAccessible(node.Position, pW, start, end, accessRightsLevel, checkGroundAccessibilityOnly))
            {
                // Carrying on in the same facing adds nothing, while any change of facing,
                // including the first step from Direction.None, adds 0.1. Three straight W steps
                // cost only their movement costs, and one turn on the way adds 0.1.
                float turnPenalty = node.Direction == Direction.SE ? 0.0f : turningCostPenalty;

                //what will be movement cost, if we are NOT in look ahead state
                float moveCost = (lookAheadDistance > 1 ? navigationInfoProvider.GetMovementCost(pW, Direction.SE) : navigationInfoProvider.GetMovementCost(pW, preferredAccessRightsLevel)) + turnPenalty;

                //check if we reached the shortest route already, continue only in that case
                if (minCosts[pW.m_x, pW.m_y] >= float.MaxValue)
                {
                    PathfinderNode nodeW = new PathfinderNode(pW, node, Direction.SE);
                    nodeW.PathCost = node.PathCost + moveCost;

                    //0.99: HEURISTICS (TAXI DISTANCE VS DIAGONAL DISTANCE)
                    float estimate = nodeW.PathCost + getTaxiDistanceCost(pW, end);

                    queueNodes.Enqueue(nodeW, estimate);
                    // The cost is recorded straight away, so later expansions skip this cell and
                    // do not queue it a second time.
                    minCosts[pW.m_x, pW.m_y] = nodeW.PathCost;
                }
            }

            //NE?
            if (navigationInfoProvider.IsAccessible(node.Position, pE, start, end, accessRightsLevel, checkGroundAccessibilityOnly))
            {
                float turnPenalty = node.Direction == Direction.NW ? 0.0f : turningCostPenalty;

                //what will be movement cost, if we are NOT in look ahead state
                float moveCost = (lookAheadDistance > 1 ? navigationInfoProvider.GetMovementCost(pE, Direction.NW) : navigationInfoProvider.GetMovementCost(pE, preferredAccessRightsLevel)) + turnPenalty;

                //check if we reached the shortest route already, continue only in that case
                if (minCosts[pE.m_x, pE.m_y] >= float.MaxValue)
                {
                    PathfinderNode nodeE = new PathfinderNode(pE, node, Direction.NW);
                    nodeE.PathCost = node.PathCost + moveCost;

                    //0.99: HEURISTICS (TAXI DISTANCE VS DIAGONAL DISTANCE)
                    float estimate = nodeE.PathCost + getTaxiDistanceCost(pE, end);

                    queueNodes.Enqueue(nodeE, estimate);
                    minCosts[pE.m_x, pE.m_y] = nodeE.PathCost;
                }
            }

            //NW?
            if (navigationInfoProvider.IsAccessible(node.Position, pN, start, end, accessRightsLevel, checkGroundAccessibilityOnly))
            {
                float turnPenalty = node.Direction == Direction.NE ? 0.0f : turningCostPenalty;

                //what will be movement cost, if we are NOT in look ahead state
                float moveCost = (lookAheadDistance > 1 ? navigationInfoProvider.GetMovementCost(pN, Direction.NE) : navigationInfoProvider.GetMovementCost(pN, preferredAccessRightsLevel)) + turnPenalty;

                //check if we reached the shortest route already, continue only in that case
                if (minCosts[pN.m_x, pN.m_y] >= float.MaxValue)
                {
                    PathfinderNode nodeN = new PathfinderNode(pN, node, Direction.NE);
                    nodeN.PathCost = node.PathCost + moveCost;

                    //0.99: HEURISTICS (TAXI DISTANCE VS DIAGONAL DISTANCE)
                    float estimate = nodeN.PathCost + getTaxiDistanceCost(pN, end);

                    queueNodes.Enqueue(nodeN, estimate);
                    minCosts[pN.m_x, pN.m_y] = nodeN.PathCost;
                }
            }

            //SE?
            if (navigationInfoProvider.IsAccessible(node.Position, pS, start, end, accessRightsLevel, checkGroundAccessibilityOnly))
            {
                float turnPenalty = node.Direction == Direction.SW ? 0.0f : turningCostPenalty;

                //what will be movement cost, if we are NOT in look ahead state
                float moveCost = (lookAheadDistance > 1 ? navigationInfoProvider.GetMovementCost(pS, Direction.SW) : navigationInfoProvider.GetMovementCost(pS, preferredAccessRightsLevel)) + turnPenalty;

                //check if we reached the shortest route already, continue only in that case
                if (minCosts[pS.m_x, pS.m_y] >= float.MaxValue)
                {
                    PathfinderNode nodeS = new PathfinderNode(pS, node, Direction.SW);
                    nodeS.PathCost = node.PathCost + moveCost;

                    //0.99: HEURISTICS (TAXI DISTANCE VS DIAGONAL DISTANCE)
                    float estimate = nodeS.PathCost + getTaxiDistanceCost(pS, end);

                    queueNodes.Enqueue(nodeS, estimate);
                    minCosts[pS.m_x, pS.m_y] = nodeS.PathCost;
                }
            }
        }

        private static float getEuclideanDistanceCost(Vector2i start, Vector2i end)
        {
            return Mathf.Sqrt((start.m_x - end.m_x) * (start.m_x - end.m_x) + (start.m_y - end.m_y) * (start.m_y - end.m_y));
        }

        public static float getTaxiDistanceCost(Vector2i start, Vector2i end)
        {
            return Mathf.Abs(start.m_x - end.m_x) + Mathf.Abs(start.m_y - end.m_y);
        }

        /// <summary>
        /// A lying facing gives the opposite standing facing, e.g. LyingSW gives NE. None and any
        /// value not listed give None.
        /// </summary>
        public static Direction GetOppositeDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.SW:
                case Direction.LyingSW:
                    return Direction.NE;
                case Direction.NW:
                case Direction.LyingNW:
                    return Direction.SE;
                case Direction.NE:
                case Direction.LyingNE:
                    return Direction.SW;
                case Direction.SE:
                case Direction.LyingSE:
                    return Direction.NW;
                default:
                    return Direction.None;
            }
        }

        /// <summary>
        /// Standing and lying facings both map to the lying form, so applying this twice gives the
        /// same result. None and any value not listed give None.
        /// </summary>
        public static Direction GetLyingDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.SW:
                case Direction.LyingSW:
                    return Direction.LyingSW;
                case Direction.NW:
                case Direction.LyingNW:
                    return Direction.LyingNW;
                case Direction.NE:
                case Direction.LyingNE:
                    return Direction.LyingNE;
                case Direction.SE:
                case Direction.LyingSE:
                    return Direction.LyingSE;
                default:
                    return Direction.None;
            }
        }
    }
}
