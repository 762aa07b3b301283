/*
 * Holds a nurse behavior's state as public fields, which XmlSerializer reads and writes with this
 * class as the XML root.
 */
using System.Xml.Serialization;
using UnityEngine;
using GLib;

namespace Solrelix
{
	[XmlRoot]
	public class BehaviorNursePrototypeData
	{
		public NurseState m_nurseState;
		/// <summary>
		/// Initializers set these defaults, which remain when the XML lacks the matching element.
		/// </summary>
		public float m_timeInState = 0.0f;
		public GLib.EntityIDPointer<GLib.Entity> m_currentPatient;
		public GLib.EntityIDPointer<TileObject> m_stretcherPatientSide;
		public GLib.EntityIDPointer<TileObject> m_stretcherNurseSide;
		public GLib.Direction m_stretcherOrientation;
		public bool m_bookmarked = false;
		public bool m_isBrowsing = false;
		public bool m_hadLunch = false;
	}
}
