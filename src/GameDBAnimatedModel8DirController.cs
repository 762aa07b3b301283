/*
 * Describes a character model read from XML. It names a model file and a mirror flag for each of
 * eight facing directions and four lying diagonals, and lists the animation sets the model can
 * play. After loading, OnPostLoad passes AnimationFilenamePrefix to every set so each builds its
 * own file paths. GetAnimationSet then finds a set by its name.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBAnimatedModel8DirController : DatabaseEntry
{
	[XmlElement]
	public float Scale { get; set; }
	
	[XmlElement]
	public string AnimationFilenamePrefix { get; set; }

	[XmlElement]
	public string ModelS { get; set; }
	[XmlElement]
	public string ModelSW { get; set; }
	[XmlElement]
	public string ModelW { get; set; }
	[XmlElement]
	public string ModelNW { get; set; }
	[XmlElement]
	public string ModelN { get; set; }
	[XmlElement]
	public string ModelNE { get; set; }
	[XmlElement]
	public string ModelE { get; set; }
	[XmlElement]
	public string ModelSE { get; set; }
	[XmlElement]
	public string ModelLyingSW { get; set; }
	[XmlElement]
	public string ModelLyingNW { get; set; }
	[XmlElement]
	public string ModelLyingNE { get; set; }
	[XmlElement]
	public string ModelLyingSE { get; set; }

	[XmlElement]
	public bool MirrorS { get; set; }
	[XmlElement]
	public bool MirrorSW { get; set; }
	[XmlElement]
	public bool MirrorW { get; set; }
	[XmlElement]
	public bool MirrorNW { get; set; }
	[XmlElement]
	public bool MirrorN { get; set; }
	[XmlElement]
	public bool MirrorNE { get; set; }
	[XmlElement]
	public bool MirrorE { get; set; }
	[XmlElement]
	public bool MirrorSE { get; set; }
	[XmlElement]
	public bool MirrorLyingSW { get; set; }
	[XmlElement]
	public bool MirrorLyingNW { get; set; }
	[XmlElement]
	public bool MirrorLyingNE { get; set; }
	[XmlElement]
	public bool MirrorLyingSE { get; set; }

	[XmlArray("AnimationSets")]
	[XmlArrayItem("AnimationSet")]	
	public GameDBAnimationSet[] AnimationSets { get; set; }

	/// <summary>
	/// Linear search on Name that returns the first match, so with duplicate names the earlier set
	/// wins; returns null when nothing matches, and throws if AnimationSets was never loaded.
	/// </summary>
	public GameDBAnimationSet GetAnimationSet(string ID)
	{
		for (int index=0; index<AnimationSets.Length; index++)
		{
			if (AnimationSets[index].Name == ID)
			{
				return AnimationSets[index];
			}
		}
		
		return null;
	}

	/// <summary>
	/// Each set fills its names only once, so running this again leaves sets that are already
	/// filled unchanged.
	/// </summary>
	protected override void OnPostLoad()
	{
		for (int index=0; index<AnimationSets.Length; index++)
		{
			AnimationSets[index].AutofillAnimationNames(AnimationFilenamePrefix);
		}
	}
}
