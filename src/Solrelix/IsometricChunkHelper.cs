/*
 * Gives per-row counts for an isometric floor: geometry counts grow as row+1 until row reaches the
 * floor width x, then shrink as 2x−row.
 */
namespace Solrelix
{
    public class IsometricChunkHelper
    {
        public static int GetChunkCount(int row, Floor floor)
        {
            return row + 1;
        }

        public static int GetChunkGeometryCount(int row, Floor floor)
        {
            if (row < floor.m_size.m_x)
            {
                return row + 1;
            }
            return floor.Size.m_x*2 - row;
        }
    }
}
