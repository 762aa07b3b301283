using System;
using System.Collections.Generic;

namespace GLib
{
  /// <summary>
  /// Each entry stores a running total of weights. A value is picked by drawing in [0, total) and
  /// taking the first entry whose total exceeds the draw.
  /// </summary>
  public class WeightedRandomizer<T>
  {
    private class DataPair
    {
        public T m_data;
        public int m_probabilityThreshold;
    }
    private readonly List< DataPair > m_values;
    private int m_range;

    public WeightedRandomizer()
    {
        m_values = new List< DataPair >();
    }

    public void AddObject(T data, int value)
    {
        // add new element - it has the sum of values of all elements in the list
        // this means that probability threshold can only be up to the sum of all values in the list
        if (m_values.Count == 0) {
	        m_values.Add(new DataPair(){m_data = data, m_probabilityThreshold = value});
	        m_range = value;
        } else {
            DataPair dp = m_values[m_values.Count - 1];
            // For example, weights 2, 3 and 5 give thresholds 2, 5 and 10. Draws 0 to 1 pick the
            // first, 2 to 4 the second, and 5 to 9 the third.
            m_values.Add(new DataPair(){m_data = data, m_probabilityThreshold = dp.m_probabilityThreshold + value});
	        m_range += value;
        }
    }

    public T GetRandomValue()
    {
        // With an int max, Range excludes m_range. When the list is empty m_range is 0, so the
        // draw is 0 and no entry matches.
        int targetPos = UnityEngine.Random.Range(0, m_range);

        foreach (DataPair dp in m_values) {
            if (targetPos < dp.m_probabilityThreshold) {
                return dp.m_data;
            }
        }
        // This is reached when the list is empty. It is also reached when weights of zero or below
        // keep the draw from falling under any threshold.
        return default(T);
    }

    public int Count {get{return m_values.Count;}}

  }
}
