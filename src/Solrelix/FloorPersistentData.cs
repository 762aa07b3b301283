/*
 * Groups a floor's map data and its entity list; both fields start null.
 */
namespace Solrelix
{
	public class FloorPersistentData
	{
		public MapPersistentData 	m_mapPersistentData;
		public EntityListSave		m_entityList;

		public FloorPersistentData()
		{

		}
	}
}
