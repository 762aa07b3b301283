/*
 * Holds the values a janitor behavior keeps between frames: its state and time in that state, the
 * room, object and tile it is working on, and the cart with the position it returns to.
 */
namespace Solrelix
{
  public class BehaviorJanitorStateData
  {
    public BehaviorJanitorState m_janitorState;
    public float m_timeInState;
    public GLib.EntityIDPointer<Room> m_room;
    public GLib.EntityIDPointer<TileObject> m_object;
    public GLib.Vector2i m_reservedTile;
    public float m_cleaningTime;
    public GLib.EntityIDPointer<TileObject> m_cart;
    public GLib.Vector2i m_cartHomeTile;
    public int m_cartHomeFloorIndex;
    public GLib.Direction m_cartHomeOrientation;
    public bool m_cartAvailable;
    public bool m_bookmarked;
    public bool m_finished;
  }
}
