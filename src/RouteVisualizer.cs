/*
 * Debug overlay that shows a pathfinding result as sprites. InitInstance creates the single
 * instance and its parent object, and GetInstance returns null until then. Each VisualizeRoute
 * call destroys the previous sprites. It then places one sprite per route node, one for the
 * destination, and a smaller one for every grid cell the pathfinder processed, all under the same
 * parent.
 */
using System.Collections.Generic;
using UnityEngine;

public class RouteVisualizer
{
    private GLib.PathfinderRoute m_route;
    /// <summary>
    /// Holds every sprite object spawned by the last VisualizeRoute call. All of them are destroyed
    /// at the start of the next call.
    /// </summary>
    private List<GameObject> m_points;

    private readonly GameObject m_hierarchyParent;
    private readonly Sprite m_spriteNode;
    private readonly Sprite m_spriteVisitedPoint;

    /// <summary>
    /// Null until InitInstance is called. A later InitInstance call replaces it with a new instance
    /// and a new parent object.
    /// </summary>
    private static RouteVisualizer sm_instance;

    private const float NODE_SCALE_ROUTE = 0.25f;
    private const float NODE_SCALE_VISITED = 0.125f;

    private RouteVisualizer(Sprite spriteNode, Sprite spriteVisitedPoint)
    {
        this.m_spriteNode = spriteNode;
        this.m_spriteVisitedPoint = spriteVisitedPoint;

        this.m_points = new List<GameObject>();

        this.m_hierarchyParent = new GameObject("RouteVisualizer");
    }

    public static void InitInstance(Sprite spriteNode, Sprite spriteVisitedPoint)
    {
        sm_instance = new RouteVisualizer(spriteNode, spriteVisitedPoint);
    }

    public static RouteVisualizer GetInstance()
    {
        return sm_instance;
    }

    public void VisualizeRoute(GLib.PathfinderRoute route, GLib.Vector2f destination)
    {
        foreach (var point in m_points)
        {
            GameObjectManager.DestroyGameObject(point);
        }
        m_points.Clear();

        // A null route only clears the sprites, and m_route keeps the previous route.
        if (route == null)
            return;
        
        m_points = new List<GameObject>();
        m_route = route;

        foreach (var node in route.Nodes)
        {
            var routePoint = new GameObject();
            routePoint.transform.SetParent(m_hierarchyParent.transform);
            routePoint.name = "Point_" + node.Position.m_x + ", " + node.Position.m_y;
            var spriteRenderer = routePoint.AddComponent<SpriteRenderer>();
            // Every point is converted at z -1 before the isometric transform.
            routePoint.transform.position = GLib.IsometricUtils.WorldToIsometric(new Vector3(node.Position.m_x, node.Position.m_y, -1));
            routePoint.transform.localScale = new Vector3(NODE_SCALE_ROUTE, NODE_SCALE_ROUTE, 1);
            spriteRenderer.sprite = m_spriteNode;

            m_points.Add(routePoint);
        }

        var destinationRoutePoint = new GameObject();
        destinationRoutePoint.transform.SetParent(m_hierarchyParent.transform);
        destinationRoutePoint.name = "Point_Destination";
        var destinationSpriteRenderer = destinationRoutePoint.AddComponent<SpriteRenderer>();
        destinationRoutePoint.transform.position = GLib.IsometricUtils.WorldToIsometric(new Vector3(destination.m_x, destination.m_y, -1));
        destinationRoutePoint.transform.localScale = new Vector3(NODE_SCALE_ROUTE, NODE_SCALE_ROUTE, 1);
        // The destination reuses the processed-cell sprite but at route scale, so it is drawn
        // twice the size of a processed cell.
        destinationSpriteRenderer.sprite = m_spriteVisitedPoint;

        m_points.Add(destinationRoutePoint);

        // DebugProcessedNodes is indexed as [x, y]. Cells still at float.MaxValue count as never
        // reached, and every other cell gets its own GameObject.
        for (int i = 0; i < m_route.DebugProcessedNodes.GetLength(0); i++)
        {
            for (int j = 0; j < m_route.DebugProcessedNodes.GetLength(1); j++)
            {
                if (m_route.DebugProcessedNodes[i, j] < float.MaxValue)
                {
                    var routePoint = new GameObject();
                    routePoint.name = "Point_" + i + ", " + j;
                    routePoint.transform.SetParent(m_hierarchyParent.transform);
                    var spriteRenderer = routePoint.AddComponent<SpriteRenderer>();
                    routePoint.transform.position = GLib.IsometricUtils.WorldToIsometric(new Vector3(i, j, -1));
                    routePoint.transform.localScale = new Vector3(NODE_SCALE_VISITED, NODE_SCALE_VISITED, 1);
                    spriteRenderer.sprite = m_spriteVisitedPoint;

                    m_points.Add(routePoint);
                }
            }
        }
    }

}
