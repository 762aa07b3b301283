/*
 * Lists the treatments and hospitalization levels for a procedure's collapse case, read from XML
 * as a nested child.
 */
using Solrelix;
using System.Xml.Serialization;

[XmlRoot]
public class GameDBProcedureCollapseTreatment : DatabaseItem
{
	public GameDBProcedureCollapseTreatment()
	{
	}

	[XmlArray("Treatments")]
	[XmlArrayItem("TreatmentRef")]
	public DatabaseEntryRef<GameDBTreatment>[] Treatments { get; set; }

	[XmlArray("HospitalizationLevels")]
	[XmlArrayItem("HospitalizationLevel")]
	public HospitalizationLevel[] Hospitalizations { get; set; }
}
