/*
 * Keeps one shared lookup from Unity game objects to their entities, along with static helpers
 * that create parented game objects and tear them down. Registration and lookup go through
 * Instance. The create and destroy helpers are static: they only change the debug counters and
 * never touch the lookup.
 */
using UnityEngine;
using System.Collections.Generic;
using GLib;
using Solrelix;

public class GameObjectManager
{
    public Dictionary<GameObject, Entity> m_entities;

    private static readonly GameObjectManager sm_instance = new GameObjectManager();
    public static int debugCreatedObjectCount = 0;
    public static int debugDestroyedObjectCount = 0;

    // Singleton access
    public static GameObjectManager Instance
    {
        get
        {
            return sm_instance;
        }
    }

    private GameObjectManager()
    {
         m_entities = new Dictionary<GameObject, Entity>();
    }

    public void RegisterObject(GameObject gameObject, Entity entity)
    {
        // Registering the same game object again replaces its earlier entity.
        m_entities[gameObject] = entity;
    }

    public Entity GetEntity(GameObject gameObject)
    {
        // The dictionary indexer throws KeyNotFoundException for an object that was never
        // registered.
        return m_entities[gameObject];
    }


    public static GameObject CreateGameObject(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        debugCreatedObjectCount++;
        return go;
    }

    public static void DestroyGameObject(GameObject gameObject)
    {
        if (gameObject.GetComponent<MeshFilter>() != null)
        {
            // The mesh and material are destroyed first, while they can still be reached through
            // the object's components.
            Object.DestroyImmediate(gameObject.GetComponent<MeshFilter>().sharedMesh);
        }
        if (gameObject.GetComponent<Renderer>() != null)
        {
            Object.DestroyImmediate(gameObject.GetComponent<Renderer>().material);
        }
        Object.DestroyImmediate(gameObject);
        debugDestroyedObjectCount++;
    }
}
