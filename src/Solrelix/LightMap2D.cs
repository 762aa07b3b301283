/*
 * Builds a per-cell, three-channel light level grid from registered rooms and point lights. Lights
 * and rooms are added under m_lock. UpdateLightsThreaded snapshots them under the lock,
 * accumulates into m_lightLevelsThreaded without holding it, then copies the result into
 * m_lightLevels under the lock again. Each channel of a cell ends at the maximum of all
 * contributions, so overlapping sources do not add up.
 */
using System;
using System.Collections.Generic;
using GLib;

namespace Solrelix
{
    public class LightMap2D
    {
        /// <summary>
        /// Guards the registered lights and rooms and the published m_lightLevels, so registration
        /// can't interleave with the snapshot and publish steps.
        /// </summary>
        readonly object m_lock = new object();
        protected Vector2i m_size;
        private readonly List<Light2D> m_lights;
        private readonly List<Solrelix.Room> m_rooms;

        /// <summary>
        /// Indexed [x, y, channel] with channels 0 to 2, and holds the last finished result.
        /// </summary>
        protected int[,,] m_lightLevels;
        /// <summary>
        /// Scratch grid that is filled without the lock, so m_lightLevels is only rewritten in one
        /// locked copy step.
        /// </summary>
        protected int[,,] m_lightLevelsThreaded;
        private readonly List<Light2D> m_lightsThreadProcess;
        private readonly List<LightArea> m_lightAreasThreadProcess;
        /// <summary>
        /// Caps room light levels only; point lights are clamped to 255 instead.
        /// </summary>
        private int m_maxObjectRoomLightLevel;

        public LightMap2D(Vector2i size, int maxObjectRoomLightLevel)
        {
            m_size = size;
            m_maxObjectRoomLightLevel = maxObjectRoomLightLevel;
            m_lightLevels = new int[m_size.m_x, m_size.m_y, 3];
            m_lightLevelsThreaded = new int[m_size.m_x, m_size.m_y, 3];
            m_lights = new List<Light2D>();
            m_lightsThreadProcess = new List<Light2D>();
            m_rooms = new List<Solrelix.Room>();
            m_lightAreasThreadProcess = new List<LightArea>();
        }

        /// <summary>
        /// The grid keeps its last values until the next update runs.
        /// </summary>
        public void ClearGameData()
        {
            lock (m_lock)
            {
                m_lights.Clear();
                m_rooms.Clear();
            }
        }

        public void AddLight(Light2D light)
        {
            lock (m_lock)
            {
                m_lights.Add(light);
            }
        }

        public void AddRoom(Room room)
        {
            lock (m_lock)
            {
                m_rooms.Add(room);
            }
        }

        /// <summary>
        /// Rooms are expanded into one single-cell LightArea per cell inside the room's bottom/top
        /// bounds that IsPositionInRoom accepts, so rooms need not fill their bounding box. Lights
        /// become circles with linear falloff.
        /// </summary>
        public virtual void UpdateLightsThreaded()
        {
            lock (m_lock)
            {
                //Clear old values
                m_lightsThreadProcess.Clear();
                // Working on copies lets AddLight, AddRoom and ClearGameData run while the passes
                // below iterate.
                m_lightsThreadProcess.AddRange(m_lights);
                m_lightAreasThreadProcess.Clear();

                foreach (Room room in m_rooms)
                {
                    for (int x = room.m_roomPersistentData.m_positionBottom.m_x;
                         x <= room.m_roomPersistentData.m_positionTop.m_x;
                         x++)
                    {
                        for (int y = room.m_roomPersistentData.m_positionBottom.m_y;
                             y <= room.m_roomPersistentData.m_positionTop.m_y;
                             y++)
                        {
                            if (room.IsPositionInRoom(new Vector2i(x, y)))
                            {
                                // Each area copies the room's three levels, so later room changes
                                // don't alter this pass.
                                m_lightAreasThreadProcess.Add(new LightArea(new Vector2i(x, y), new Vector2i(x, y),
                                    new int[]
                                    {
                                        room.m_roomPersistentData.m_lightLevel[0],
                                        room.m_roomPersistentData.m_lightLevel[1],
                                        room.m_roomPersistentData.m_lightLevel[2]
                                    }));
                            }
                        }
                    }
                }
            }

            // Resetting the scratch grid keeps lights removed since the last update from leaving
            // values behind.
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    m_lightLevelsThreaded[x, y, 0] = 0;
                    m_lightLevelsThreaded[x, y, 1] = 0;
                    m_lightLevelsThreaded[x, y, 2] = 0;
                }
            }

            // Area bounds are inclusive and not clamped, so room cells must lie inside m_size.
            foreach (LightArea lightArea in m_lightAreasThreadProcess)
            {
                int minX = lightArea.m_positionStart.m_x;
                int minY = lightArea.m_positionStart.m_y;
                int maxX = lightArea.m_positionEnd.m_x;
                int maxY = lightArea.m_positionEnd.m_y;

                for (int x = minX; x <= maxX; x++)
                {
                    for (int y = minY; y <= maxY; y++)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            // Example: with a cap of 100 and a room level of 180, the candidate is
                            // 100; a cell already at 120 keeps 120.
                            m_lightLevelsThreaded[x, y, i] = Math.Max(m_lightLevelsThreaded[x, y, i],
                                Math.Min(m_maxObjectRoomLightLevel, lightArea.m_color[i])); // level

                            if (m_lightLevelsThreaded[x, y, 0] > 255)
                                m_lightLevelsThreaded[x, y, 0] = 0;
                        }
                    }
                }
            }

            foreach (Light2D light in m_lightsThreadProcess)
            {
                // For a light at x=2 with range 5, minX −3 clamps to 0 and maxX 7 stays 7. The
                // loop's upper bounds are exclusive, so clamping to m_size keeps indices at most
                // size−1.
                int minX = light.m_position.m_x - light.m_range;
                int minY = light.m_position.m_y - light.m_range;
                int maxX = light.m_position.m_x + light.m_range;
                int maxY = light.m_position.m_y + light.m_range;

                minX = Clamp(minX, 0, m_size.m_x);
                minY = Clamp(minY, 0, m_size.m_y);
                maxX = Clamp(maxX, 0, m_size.m_x);
                maxY = Clamp(maxY, 0, m_size.m_y);

                // A directional light keeps half its square. NW and NE end x or y at the light's
                // own cell (inclusive), SE and SW start there, and None keeps the whole square.
                if (light.m_directional)
                {
                    switch (light.m_orientation)
                    {
                        case Direction.None:
                            break;
                        case Direction.NW:
                            maxX = light.m_position.m_x + 1;
                            break;
                        case Direction.SE:
                            minX = light.m_position.m_x;
                            break;
                        case Direction.NE:
                            maxY = light.m_position.m_y + 1;
                            break;
                        case Direction.SW:
                            minY = light.m_position.m_y;
                            break;
                    }
                }

                for (int x = minX; x < maxX; x++)
                {
                    for (int y = minY; y < maxY; y++)
                    {
                        // Corners of the square lie beyond the range and fail the distance check
                        // below, so the lit area is a circle.
                        float distance =
                            (float)
                                Math.Sqrt((light.m_position.m_x - x)*(light.m_position.m_x - x) +
                                          (light.m_position.m_y - y)*(light.m_position.m_y - y));

                        for (int i = 0; i < 3; i++)
                        {
                            if (distance < light.m_range)
                            {
                                // Linear falloff: color 200, range 4 and distance 1 give 200*3/4 =
                                // 150. The cast truncates, and the result is clamped to 255.
                                m_lightLevelsThreaded[x, y, i] = Math.Max(m_lightLevelsThreaded[x, y, i],
                                    (int) (light.m_color[i]*(light.m_range - distance)/light.m_range));

                                if (m_lightLevelsThreaded[x, y, i] > 255)
                                    m_lightLevelsThreaded[x, y, i] = 255;
                            }
                        }
                    }
                }
            }
            // Publishing under the lock makes m_lightLevels change only as one complete pass.
            lock (m_lock)
            {
                for (int x = 0; x < m_size.m_x; x++)
                {
                    for (int y = 0; y < m_size.m_y; y++)
                    {
                        m_lightLevels[x, y, 0] = m_lightLevelsThreaded[x, y, 0];
                        m_lightLevels[x, y, 1] = m_lightLevelsThreaded[x, y, 1];
                        m_lightLevels[x, y, 2] = m_lightLevelsThreaded[x, y, 2];
                    }
                }
            }
        }

        /// <summary>
        /// Used with exclusive upper bounds, so max is the grid size itself.
        /// </summary>
        private static int Clamp(int value, int min, int max)
        {
            return Math.Min(max, Math.Max(value, min));
        }
    }
}
