using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBAnimatedModel8DirController : DatabaseEntry
{
	[XmlElement]
	public float Scale { get; private set; }
	
	[XmlElement]
	public string AnimationFilenamePrefix { get; private set; }

	[XmlElement]
	public string ModelS { get; private set; }
	[XmlElement]
	public string ModelSW { get; private set; }
	[XmlElement]
	public string ModelW { get; private set; }
	[XmlElement]
	public string ModelNW { get; private set; }
	[XmlElement]
	public string ModelN { get; private set; }
	[XmlElement]
	public string ModelNE { get; private set; }
	[XmlElement]
	public string ModelE { get; private set; }
	[XmlElement]
	public string ModelSE { get; private set; }
	[XmlElement]
	public string ModelLyingSW { get; private set; }
	[XmlElement]
	public string ModelLyingNW { get; private set; }
	[XmlElement]
	public string ModelLyingNE { get; private set; }
	[XmlElement]
	public string ModelLyingSE { get; private set; }

	[XmlElement]
	public bool MirrorS { get; private set; }
	[XmlElement]
	public bool MirrorSW { get; private set; }
	[XmlElement]
	public bool MirrorW { get; private set; }
	[XmlElement]
	public bool MirrorNW { get; private set; }
	[XmlElement]
	public bool MirrorN { get; private set; }
	[XmlElement]
	public bool MirrorNE { get; private set; }
	[XmlElement]
	public bool MirrorE { get; private set; }
	[XmlElement]
	public bool MirrorSE { get; private set; }
	[XmlElement]
	public bool MirrorLyingSW { get; private set; }
	[XmlElement]
	public bool MirrorLyingNW { get; private set; }
	[XmlElement]
	public bool MirrorLyingNE { get; private set; }
	[XmlElement]
	public bool MirrorLyingSE { get; private set; }

	[XmlArray("AnimationSets")]
	[XmlArrayItem("AnimationSet")]	
	public GameDBAnimationSet[] AnimationSets { get; private set; }

	/// <summary>
	/// Linear search by Name; returns null when nothing matches, and the first match wins on
	/// duplicate names.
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
	/// Every set is filled with this model's prefix after loading; a missing AnimationSets list
	/// throws here.
	/// </summary>
	protected override void OnPostLoad()
	{
		for (int index=0; index<AnimationSets.Length; index++)
		{
			// A null prefix leaves only the direction and name parts in the file name.
			AnimationSets[index].AutofillAnimationNames(AnimationFilenamePrefix);
		}
	}
}
