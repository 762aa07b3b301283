/*
 * Describes one named animation for a model and turns that name into per-direction animation file
 * paths. The constructor defaults Configuration to FOUR_DIR_MIRRORED, and XML can override it.
 * AutofillAnimationNames, called by the owning controller after load, picks a direction pattern
 * from Configuration and writes folder, prefix, direction code and Name into the matching Anim
 * fields. m_namesFilled makes this a one-time step.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBAnimationSet : DatabaseItem
{
	[XmlElement]
	public string Name { get; set; }

	[XmlElement]
	public AnimationSetConfiguration Configuration { get; set; }

	[XmlElement]
	public string Folder { get; set; }
	
	[XmlElement]
	public string AnimS { get; set; }
	
	[XmlElement]
	public string AnimSW { get; set; }
	
	[XmlElement]
	public string AnimW { get; set; }

	[XmlElement]
	public string AnimNW { get; set; }
	
	[XmlElement]
	public string AnimN { get; set; }

	[XmlElement]
	public string AnimNE { get; set; }
	
	[XmlElement]
	public string AnimE { get; set; }
	
	[XmlElement]
	public string AnimSE { get; set; }
	
	[XmlElement]
	public string AnimLyingSW { get; set; }
	
	[XmlElement]
	public string AnimLyingNW { get; set; }

	[XmlElement]
	public string AnimLyingNE { get; set; }
	
	[XmlElement]
	public string AnimLyingSE { get; set; }

	/// <summary>
	/// Keeps a second call from adding the folder again to names that are already built; XmlIgnore
	/// keeps the flag out of the XML.
	/// </summary>
	[XmlIgnoreAttribute]
	private bool m_namesFilled = false;

	public GameDBAnimationSet()
	{
		Configuration = AnimationSetConfiguration.FOUR_DIR_MIRRORED;
	}

	public void AutofillAnimationNames(string animationFilenamePrefix)
	{
		if (!m_namesFilled)
		{
			// A null Folder adds nothing, and any other value gets a slash. With Folder "walk",
			// prefix "nurse_" and Name "idle", AnimSW becomes "walk/nurse_sw_idle.xml".
			string folder = Folder == null ? string.Empty : Folder + "/";
		
		
			// Four distinct diagonal files; AnimN, AnimE, AnimS and AnimW keep whatever the XML
			// gave them.
			if (Configuration == AnimationSetConfiguration.FOUR_DIR)
			{
				AnimSW = folder + animationFilenamePrefix + "sw_" + Name + ".xml";
				AnimSE = folder + animationFilenamePrefix + "se_" + Name + ".xml";
				AnimNW = folder + animationFilenamePrefix + "nw_" + Name + ".xml";
				AnimNE = folder + animationFilenamePrefix + "ne_" + Name + ".xml";
				
			}	
			else if (Configuration == AnimationSetConfiguration.FOUR_DIR_MIRRORED)
			{
				AnimSW = folder + animationFilenamePrefix + "sw_" + Name + ".xml";
				AnimSE = folder + animationFilenamePrefix + "sw_" + Name + ".xml";
				AnimNW = folder + animationFilenamePrefix + "ne_" + Name + ".xml";
				AnimNE = folder + animationFilenamePrefix + "ne_" + Name + ".xml";
				
			}
			else if (Configuration == AnimationSetConfiguration.FOUR_DIR_LYING)
			{
				AnimLyingSW = folder + animationFilenamePrefix + "sw_" + Name + ".xml";
				AnimLyingSE = folder + animationFilenamePrefix + "sw_" + Name + ".xml";
				AnimLyingNW = folder + animationFilenamePrefix + "ne_" + Name + ".xml";
				AnimLyingNE = folder + animationFilenamePrefix + "ne_" + Name + ".xml";
			}
			else if (Configuration == AnimationSetConfiguration.EIGHT_DIR_MIRRORED)
			{
				AnimSW = folder + animationFilenamePrefix + "sw_" + Name + ".xml";
				AnimSE = folder + animationFilenamePrefix + "sw_" + Name + ".xml";
				AnimNW = folder + animationFilenamePrefix + "ne_" + Name + ".xml";
				AnimNE = folder + animationFilenamePrefix + "ne_" + Name + ".xml";
				AnimN = folder + animationFilenamePrefix + "n_" + Name + ".xml";
				AnimE = folder + animationFilenamePrefix + "e_" + Name + ".xml";
				AnimS = folder + animationFilenamePrefix + "s_" + Name + ".xml";
				AnimW = folder + animationFilenamePrefix + "e_" + Name + ".xml";
			}
			else
			{
				if (AnimSW != null) AnimSW = folder + AnimSW;
				if (AnimSE != null) AnimSE = folder + AnimSE;
				if (AnimNW != null) AnimNW = folder + AnimNW;
				if (AnimNE != null) AnimNE = folder + AnimNE;
				if (AnimLyingSW != null) AnimLyingSW = folder + AnimLyingSW;
				if (AnimLyingSE != null) AnimLyingSE = folder + AnimLyingSE;
				if (AnimLyingNW != null) AnimLyingNW = folder + AnimLyingNW;
				if (AnimLyingNE != null) AnimLyingNE = folder + AnimLyingNE;
				if (AnimN != null) AnimN = folder + AnimN;
				if (AnimE != null) AnimE = folder + AnimE;
				if (AnimS != null) AnimS = folder + AnimS;
				if (AnimW != null) AnimW = folder + AnimW;
			}
		}
		
		// Set even when nothing was filled, so every later call does nothing.
		m_namesFilled = true;
	}
}
