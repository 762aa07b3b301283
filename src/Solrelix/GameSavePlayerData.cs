/*
 * Player view settings held in a save: camera, current floor, game speed and wall visibility.
 */
using GLib;

namespace Solrelix
{
	public class GameSavePlayerData
	{
		public Vector2f m_cameraPosition;
		public float 	m_cameraZoom;
		public int 		m_currentFloorIndex;
		public int 		m_gameSpeed;
		public WallVisibility m_wallVisibility;

		public GameSavePlayerData()
		{

		}
	}
}
