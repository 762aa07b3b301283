/*
 * Holds a door type, an orientation and a position, with no behaviour of its own.
 */
using GLib;

namespace Solrelix
{
	public class DoorPreview
	{
		public GameDBDoor m_doorType;
		public Direction m_orientation;
		public Vector2i m_position;
	}
}
