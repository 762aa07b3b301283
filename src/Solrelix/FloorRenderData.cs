/*
 * Holds a floor index and its render mode, which defaults to NORMAL.
 */
namespace Solrelix
{
    public class FloorRenderData
    {
        public int m_floorIndex;
        public FloorRenderMode m_floorRenderMode = FloorRenderMode.NORMAL;

        public FloorRenderData()
        {
        }
    }
}
