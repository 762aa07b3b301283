/*
 * Keeps the procedure plan as lists of database pointers and entity references: planned, active
 * and finished examinations; lab procedures; and planned, active and finished treatments. The Add
 * methods append an item only when the list's Contains does not already find it. The Has methods
 * scan one list and compare each state's Entry with == against the given record. The two lab
 * lookups resolve each entity pointer and return the first procedure in a given state. Clear
 * resets every list and drops the active examination.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Solrelix
{
/// <summary>
/// Pairs a treatment record with a duration in hours.
/// </summary>
public class TreatmentState
{
	public GameDBPointer<GameDBTreatment> m_treatment;
	public float m_durationHours;
}

/// <summary>
/// Pairs a finished examination record with a count of discovered symptoms.
/// </summary>
public class ExaminationState
{
    public GameDBPointer<GameDBExamination> m_examination;
    public int m_discoveredSymptoms;
}

public class ProcedureQueue
{
	/*
		Lab subsystem:
	*/
	public List<GameDBPointer<GameDBExamination>>	m_plannedExaminations = new List<GameDBPointer<GameDBExamination>>();
    /// <summary>
    /// Null while no examination is under way.
    /// </summary>
    public GameDBPointer<GameDBExamination>			 	m_activeExamination = null;
    public List<ExaminationState> m_finishedExaminations = new List<ExaminationState>();
	
	/// <summary>
	/// Lab procedures are held by entity ID, so an entry can outlive its entity, and the lookups
	/// below must check for null.
	/// </summary>
	public List<GLib.EntityIDPointer<LabProcedure>> m_labProcedures = new List<GLib.EntityIDPointer<LabProcedure>>();
	
	public List<GameDBPointer<GameDBTreatment>> m_plannedTreatments = new List<GameDBPointer<GameDBTreatment>>();

	public List<TreatmentState> m_activeTreatmentStates = new List<TreatmentState>();
	public List<TreatmentState> m_finishedTreatmentStates = new List<TreatmentState>();

	/// <summary>
	/// Linear scan in list order that stops at the first match; an empty list gives false.
	/// </summary>
	public bool HasActiveTreatment(GameDBTreatment treatment)
	{
		foreach(TreatmentState ts in m_activeTreatmentStates)
		{
			if(ts.m_treatment.Entry == treatment)
				return true;
		}
		return false;
	}
		
	/// <summary>
	/// Checks finished states only, so a treatment that is still in m_activeTreatmentStates gives
	/// false here.
	/// </summary>
	public bool HasFinishedTreatment(GameDBTreatment treatment)
	{
		foreach(TreatmentState ts in m_finishedTreatmentStates)
		{
			if(ts.m_treatment.Entry == treatment)
				return true;
		}
		return false;
	}
		
	public void Clear()
	{
		m_plannedExaminations.Clear();
        m_activeExamination = null;
        m_finishedExaminations.Clear();

		m_labProcedures.Clear();

		m_plannedTreatments.Clear();
		
		m_activeTreatmentStates.Clear();
		m_finishedTreatmentStates.Clear();
	}
	
	/// <summary>
	/// The Contains check keeps the plan free of repeats, so a second request for the same
	/// examination leaves the list unchanged.
	/// </summary>
	public void AddPlannedExamination(GameDBExamination examination)
	{
		if(!m_plannedExaminations.Contains(examination))
			m_plannedExaminations.Add(examination);
	}
		
	public bool HasFinishedExamination(GameDBExamination examination)
	{
        foreach (ExaminationState es in m_finishedExaminations)
         {
             if (es.m_examination.Entry == examination)
                return true;
    }       
        return false;
    }
	
	/// <summary>
	/// Same rule as for examinations: a treatment is never planned twice.
	/// </summary>
	public void AddPlannedTreatment(GameDBTreatment treatment)
	{
		if(!m_plannedTreatments.Contains(treatment))
			m_plannedTreatments.Add(treatment);
	}
	
	public LabProcedure GetFirstLabSampleToDeliver()
	{
		// The index only advances when nothing is removed, so an entry whose entity no longer
		// resolves is dropped and the next one, now at the same index, is checked. The first
		// SamplingFinished procedure in list order wins; null when none is waiting.
		for(int i=0; i<m_labProcedures.Count; )
        {
            GLib.EntityIDPointer<LabProcedure> lpp = m_labProcedures[i];
            LabProcedure lp = lpp.GetEntity();
			if(lp == null) // Safeguard for legacy bug
			{
				Debug.LogWarning("Removed a deleted lab procedure from procedure queue");
				m_labProcedures.RemoveAt(i);
			}
			else if(lp.m_state.m_labProcedureState == LabProcedureState.SamplingFinished)
				return lp;				
			else
			   i++;
		}
		return null;
	}
	
	/// <summary>
	/// Unlike the sample lookup, unresolved entries are skipped but left in the list, so this
	/// method never changes m_labProcedures.
	/// </summary>
	public LabProcedure GetFirstLabProcedureWithResultReady()
	{
		foreach(GLib.EntityIDPointer<LabProcedure> lp in m_labProcedures)
		{
             LabProcedure lpp = lp.GetEntity();
             if (lpp != null && lpp.m_state.m_labProcedureState == LabProcedureState.ResultsReady)
                return lpp;
        }   
        return null;     
    }   
}
}
