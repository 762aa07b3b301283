/*
 * Projects 2D tile coordinates onto isometric screen space and maps screen points back to tiles.
 * The projection uses the sine and cosine of a fixed view angle, which are computed once when the
 * type initialises. Floors are handled by shifting screen y by FLOOR_HEIGHT per floor.
 * IsometricToWorld undoes the x/y part of WorldToIsometric for a given floor.
 */
using UnityEngine;

namespace GLib
{
	public class IsometricUtils
	{
	    private static readonly float VIEW_ANGLE_DEGREES = 26.565052f;
        private static readonly float VIEW_ANGLE_RADIANS = VIEW_ANGLE_DEGREES * 3.1415925f / 180.0f;
		private static readonly float SIN_VIEW_ANGLE = (float)System.Math.Sin(VIEW_ANGLE_RADIANS);
		private static readonly float COS_VIEW_ANGLE = (float)System.Math.Cos(VIEW_ANGLE_RADIANS);
		/// <summary>
		/// Screen-space y added for each floor. IsometricToWorld subtracts it and the floor offset
		/// methods add it.
		/// </summary>
		public static readonly float FLOOR_HEIGHT = 3.2f;

		// COORDINATES TO ISOMETRIC
		public static Vector3 WorldToIsometric(Vector3 worldCoords)
		{
            // Screen x is cos·(y−x) and screen y is sin·(x+y), so world (1,0,0) maps to (−cos,
            // sin, 0.5) and (1,1,0) maps to (0, 2·sin, 1). The depth z grows with x+y, plus the
            // input z.
            return new Vector3(
                -worldCoords.x * COS_VIEW_ANGLE + worldCoords.y * COS_VIEW_ANGLE,
                worldCoords.x * SIN_VIEW_ANGLE + worldCoords.y * SIN_VIEW_ANGLE,
                worldCoords.x * 0.5f + worldCoords.y * 0.5f + GetZOffset(worldCoords.z)
                );
        }

        // COORDINATES TO ISOMETRIC IGNORING Z
        public static Vector3 WorldToIsometric(Vector2f worldCoords)
	    {
	        // Same x/y projection as the Vector3 overload, with depth taken only from (x+y)/2.
	        return new Vector3(
	            -worldCoords.m_x*COS_VIEW_ANGLE + worldCoords.m_y*COS_VIEW_ANGLE,
	            worldCoords.m_x*SIN_VIEW_ANGLE + worldCoords.m_y*SIN_VIEW_ANGLE,
	            worldCoords.m_x*0.5f + worldCoords.m_y*0.5f
	            );
	    }

		// COORDINATES TO ISOMETRIC
		public static Vector3 WorldToIsometricFixedZ(Vector3 worldCoords)
		{
            return new Vector3(
                -worldCoords.x * COS_VIEW_ANGLE + worldCoords.y * COS_VIEW_ANGLE,
                worldCoords.x * SIN_VIEW_ANGLE + worldCoords.y * SIN_VIEW_ANGLE,
                0
                );
		}

		// COORDINATES TO SCREEN WITH 45 DEGREES ROTATION
		// INDEXES FROM TOP IN 3D TO FLOOR OFFSET POSITION 
		public static Vector2 IsometricToWorld(Vector2 isometricCoords, int floor = 0)
		{
			// After removing floor·FLOOR_HEIGHT from y, the forward projection gives y−x = X/cos
			// and x+y = Y'/sin, so this solves for world y. For example, iso (0, 2·sin) on floor 0
			// gives (0 + (cos/sin)·2·sin)/(2·cos) = 1.
			float xIsoRelativeToZero = (isometricCoords.x + ((COS_VIEW_ANGLE / SIN_VIEW_ANGLE) * (isometricCoords.y - (floor * FLOOR_HEIGHT)))) / (2 * COS_VIEW_ANGLE);
			// World x is (x+y) minus the world y found above, which gives 1 in the same example.
			float yIsoRelativeToZero = -xIsoRelativeToZero + (isometricCoords.y - (floor * FLOOR_HEIGHT)) / SIN_VIEW_ANGLE;
			// The first component holds world x and the second holds world y, in the same order
			// that WorldToIsometric takes them.
			return new Vector2(yIsoRelativeToZero, xIsoRelativeToZero);
		}

		// CALCULATE OFFSET
		public static float GetZOffset(float distanceDiagonalTiles)
		{
			return distanceDiagonalTiles;
		}

		// CALCULATE OFFSET
		public static Vector3 GetFloorOffset(int floor)
		{
	        // Lifts y by floor·3.2 and lowers z by 220 per floor, so floor 0 gives z 880 and floor
	        // 2 gives z 440.
	        return new Vector3(0, floor*FLOOR_HEIGHT, (4 - floor) * 220);
		}

		// CALCULATE OFFSET ONLY THROUGH Y
		public static Vector3 GetFloorOffsetFixedZ(int floor)
		{
			return new Vector3(0, floor * FLOOR_HEIGHT, 0);
		}
	}
}
