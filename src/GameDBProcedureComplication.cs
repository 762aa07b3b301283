/*
 * Links a symptom to a procedure, with a start time in hours and a percent chance, stored as
 * public fields.
 */
using System.Xml.Serialization;

[XmlRoot]
public class GameDBProcedureComplication : DatabaseItem
{
	[XmlElement]
	public DatabaseEntryRef<GameDBSymptom> SymptomRef;

	[XmlElement]
	public int StartTimeHours;

	[XmlElement]
	public int ProbabilityPercent;

	public GameDBProcedureComplication()
	{
	}
}
