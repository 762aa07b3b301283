/*
 * Bundles the data for one placed-object candidate into a single public-field record: an object
 * reference, tile position, orientation, vertical and parent offsets, a placement validation
 * result, two source flags and a material color. The constructor copies each argument into its
 * matching field and runs no checks.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class TileObjectPreview
	{
		public GameDBPointer<GameDBObject> m_object;

		public Vector2i m_position;

		public Direction m_orientation;

		public float m_offsetY;

		public Vector2f m_parentOffset;

		public PlacementValidationResult m_valid;

		public bool m_fromPrefab;

		public bool m_fromCompositeObject;

		public Color m_materialColor;

		public TileObjectPreview(GameDBPointer<GameDBObject> objectRef, Vector2i position, Direction orientation, float offsetY, Vector2f parentOffset, PlacementValidationResult valid, bool fromPrefab, bool fromCompositeObject, Color materialColor)
		{
			this.m_position = position;
			this.m_orientation = orientation;
			this.m_object = objectRef;
			this.m_offsetY = offsetY;
			this.m_parentOffset = parentOffset;
			this.m_valid = valid;
			this.m_fromPrefab = fromPrefab;
			this.m_fromCompositeObject = fromCompositeObject;
			this.m_materialColor = materialColor;
		}
	}
}
