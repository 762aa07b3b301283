/*
 * Models one patient's illness as a set of symptoms that appear as the illness ages, plus the
 * diagnosis the hospital settles on and the hazard levels shown for them. CreateMedicalCondition
 * rolls symptoms from the database rules and runs Update ahead of time. It returns null when that
 * simulation reports death or collapse, when the symptoms do not fit the requested mobility, or
 * when nothing is complained about. During play Update is called repeatedly; each time ten
 * accumulated seconds pass, it ages the illness and lets UpdateSymptoms spawn due symptoms as
 * hidden and fire collapse timers. UpdatePossibleDiagnoses rebuilds m_possibleDiagnoses from the
 * visible symptoms, and Diagnose, ForceDiagnosis, IsClear and EliminateDiagnoses read that list as
 * it was last built.
 */
using System;
using System.Collections.Generic;
using GLib;
using UnityEngine;
using System.Xml.Serialization;

namespace Solrelix
{
	[XmlRoot]
    public class MedicalCondition
    {
        /// <summary>
        /// Real-time seconds that must accumulate in m_timeSinceUpdate before Update ages the
        /// illness and runs UpdateSymptoms. It is also the fixed amount added to a suppressed
        /// symptom's m_suppressedTime on each pass. Because m_timeSinceUpdate starts at 0, passing
        /// exactly this value to Update always forces one pass.
        /// </summary>
        public const float UPDATE_TIME = 10.0f;

    	/// <summary>
    	/// The condition the patient really has; every diagnosis is judged correct by comparing
    	/// against this.
    	/// </summary>
    	public GameDBPointer<GameDBMedicalCondition> m_gameDBMedicalCondition;

        /// <summary>
        /// Illness age in in-game days; a symptom becomes due once its m_spawnTimeDays is below
        /// this value.
        /// </summary>
        public float m_ageDays;
    	/// <summary>
    	/// Real seconds gathered since the last symptom pass; reset to 0 each time a pass runs.
    	/// </summary>
    	public float m_timeSinceUpdate;

    	/// <summary>
    	/// Every symptom rolled for this illness, including ones not yet spawned, plus
    	/// complications added later; their m_spawned, m_hidden and m_active flags decide where
    	/// each one counts.
    	/// </summary>
    	public readonly List<Symptom> m_symptoms;

    	/// <summary>
    	/// Null until a diagnosis is made, and set back to null by UpdateWrongDiagnosis; it may
    	/// differ from m_gameDBMedicalCondition.
    	/// </summary>
    	public GameDBPointer<GameDBMedicalCondition> m_diagnosedMedicalCondition;

        public bool m_correctlyDiagnosed;

        /// <summary>
        /// Set once in UpdatePossibleDiagnoses so the wrong-diagnosis notification, mood penalty
        /// and statistic are applied only the first time.
        /// </summary>
        public bool m_wrongDiagnosisDiscovered;

        public bool m_ambiguous;

    	/// <summary>
    	/// Highest BleedingLevel among active symptoms, recomputed from 0 on every symptom pass.
    	/// </summary>
    	public int m_bleedingLevel;
    	
    	/// <summary>
    	/// Not saved; rebuilt by UpdatePossibleDiagnoses and sorted by m_probability, highest
    	/// first.
    	/// </summary>
    	[XmlIgnore]
    	public List<PossibleDiagnosis> m_possibleDiagnoses;

    	/// <summary>
    	/// Created lazily by UpdateWrongDiagnosis; conditions listed here are skipped by
    	/// GetPossibleDiagnoses.
    	/// </summary>
    	public List<GameDBPointer<GameDBMedicalCondition>> m_wrongDiagnoses;
        /// <summary>
        /// Created lazily by EliminateDiagnoses; also skipped by GetPossibleDiagnoses.
        /// </summary>
        public List<GameDBPointer<GameDBMedicalCondition>> m_diagnosesEliminatedBySpecialExaminations;

    	/// <summary>
    	/// Parameterless so XmlSerializer can build instances; the two exclusion lists stay null
    	/// until first needed.
    	/// </summary>
    	public MedicalCondition()
    	{
    		m_symptoms = new List<Symptom>();            
    		m_possibleDiagnoses = new List<PossibleDiagnosis>();
    	}

		/// <summary>
		/// Array copies for inspection; changing them does not touch the live lists.
		/// </summary>
		[XmlIgnore]
    	public Symptom[] DEBUG_Symptoms
    	{
    		get
    		{ 
    			return m_symptoms.ToArray();
    		} 
    	}

		[XmlIgnore]
    	public PossibleDiagnosis[] DEBUG_PossibleDiagnoses
    	{ 
    		get
    		{ 
    			return m_possibleDiagnoses.ToArray();
    		} 
    	}

        /// <summary>
        /// A non-negative randomSeed reseeds Unity's shared Random state, so the whole roll is
        /// repeatable but every later caller of UnityEngine.Random is affected too. The result may
        /// be null, meaning the rolled case was discarded.
        /// </summary>
        public static MedicalCondition CreateMedicalCondition(GameDBMedicalCondition gameDBMedicalCondition, BehaviorPatient patient, PatientMobility allowedMobility, bool DEBUG_forceSymptomsDayZero = false, int randomSeed = -1)
        {
            if (randomSeed >= 0)
            {
                UnityEngine.Random.InitState(randomSeed);
            }
            // Starting age is drawn between 1 and Duration/2 days; for example, Duration 10 gives
            // an age between 1 and 5.
            MedicalCondition medicalCondition = new MedicalCondition
            {
                m_gameDBMedicalCondition = gameDBMedicalCondition,                
                m_ageDays = UnityEngine.Random.Range(1.0f, gameDBMedicalCondition.Duration / 2.0f) // start with a minimum of 1 day
                
            };

            // Becomes true only when some symptom is complained about and is already due at the
            // starting age.
            bool anySymptomHasSpawnedYet = false;
            // Add some symptoms that the player sees from the beginning
            foreach (GameDBSymptomRules symptomRule in gameDBMedicalCondition.Symptoms)
            {
                // Main symptoms are always kept. Other rules are kept when ProbabilityPercent
                // beats an integer roll from 0 to 99; for example, 30 passes on rolls 0 to 29,
                // which is 30 chances in 100.
                if (symptomRule.ProbabilityPercent > UnityEngine.Random.Range(0, 100) || symptomRule.GameDBSymptomRef.Entry.IsMainSymptom) // roll dice because probability defined via symptom rule can be lower than 100%
                {
                	// Default spawn is one in-game hour before the current age, so the symptom is
                	// already due.
                	float spawnTimeDays = medicalCondition.m_ageDays - 1.0f / 24.0f;                 

                    if (symptomRule.GameDBSymptomRef.Entry.IsMainSymptom == false && symptomRule.DayOfFirstOccurence != 0)
                    {
                    	// A non-main rule with a first-occurrence day spawns at a random day
                    	// between that day and Duration/2. This can fall after the current age, in
                    	// which case UpdateSymptoms spawns it later.
                    	spawnTimeDays = UnityEngine.Random.Range((float)symptomRule.DayOfFirstOccurence, gameDBMedicalCondition.Duration / 2.0f);
                    }

                    if (DEBUG_forceSymptomsDayZero == true)
                    {
                        spawnTimeDays = 0;
                    }

                    // Shame scales with the patient; for example, ShameLevel 40 with multiplier
                    // 1.5 gives 60, so a 0 to 100 roll clears it about 40% of the time.
                    float shame = symptomRule.GameDBSymptomRef.Entry.ShameLevel * patient.GetShameLevelMultiplier();
                    bool isAtLeastOneSymptomOfMedicalConditionSpawned = symptomRule.GameDBSymptomRef.Entry.PatientComplains && UnityEngine.Random.Range(0.0f, 100.0f) > shame && spawnTimeDays < medicalCondition.m_ageDays;
					                    
                    medicalCondition.m_symptoms.Add(new Symptom(symptomRule.GameDBSymptomRef.Entry, isAtLeastOneSymptomOfMedicalConditionSpawned, spawnTimeDays));
                                        
                    if (isAtLeastOneSymptomOfMedicalConditionSpawned)
                    {
                        anySymptomHasSpawnedYet = true;
                    }
                }
            }

            // One UPDATE_TIME step makes Update run exactly one symptom pass. That pass marks
            // every due symptom spawned and hidden. The entity is null, so no patient-side effects
            // or collapse handling run.
            MedicalConditionChange change = medicalCondition.Update(UPDATE_TIME, null);
            if (change == MedicalConditionChange.DeathTriggered || change == MedicalConditionChange.Collapse) 
            {
                return null; // this patient shouldn't exist: remove him
            }

            // patient cannot be mobile if he has a symptom that dictates immobile state
            if (medicalCondition.HasImmobileSymptom() && allowedMobility == PatientMobility.MOBILE)
            {
            	return null;
            }
            if (medicalCondition.HasImmobileSymptom() == false && allowedMobility == PatientMobility.IMOBILE)
            {
            	return null;
            }

			// this should rarely or even never happen -- just in case
			if (medicalCondition.GetSpawnedSymptomCount() == 0 || anySymptomHasSpawnedYet == false)
			{
				List<GameDBSymptomRules> symptomsPatientComplainsAbout = new List<GameDBSymptomRules>();
				foreach (GameDBSymptomRules symptomRule in gameDBMedicalCondition.Symptoms)
				{                            
				    float shame = symptomRule.GameDBSymptomRef.Entry.ShameLevel * patient.GetShameLevelMultiplier(); 
				    bool isSymptomComplainedAbout = symptomRule.GameDBSymptomRef.Entry.PatientComplains && UnityEngine.Random.Range(0.0f, 100.0f) > shame;
				    if (isSymptomComplainedAbout)
				    {
				    	symptomsPatientComplainsAbout.Add(symptomRule);
				    }
				}

				if (symptomsPatientComplainsAbout.Count == 0)
				{
					Debug.LogWarning("GameDBMedicalCondition with no 'complained about' symptoms: " + gameDBMedicalCondition.DatabaseID);
					return null;
				}

				// The integer Range excludes its upper bound, so the index runs from 0 to Count-1.
				GameDBSymptomRules symptom = symptomsPatientComplainsAbout[UnityEngine.Random.Range(0, symptomsPatientComplainsAbout.Count)];

				// A rule skipped by the first probability roll has no Symptom yet, so one is added
				// with spawn day 0. An existing one is instead moved to one hour before the
				// current age.
				Symptom s = medicalCondition.GetSymptom(symptom.GameDBSymptomRef.Entry);
				if (s == null)
				{
					medicalCondition.m_symptoms.Add(new Symptom(symptom.GameDBSymptomRef.Entry, true, 0));
				}
				else
				{
					s.m_spawnTimeDays = medicalCondition.m_ageDays - 1.0f / 24.0f; 
					s.m_patientKnowsAndComplains = true;
				}

				// Age is raised to at least the chosen rule's first-occurrence day but capped one
				// hour before the earliest death-risk start. For example, age 2, first occurrence
				// 4 and risk start 3.5 give min(3.458, 4) = 3.458.
				medicalCondition.m_ageDays = Math.Min(medicalCondition.GetDeathRiskStart() - 1.0f / 24.0f, Math.Max(medicalCondition.m_ageDays, symptom.DayOfFirstOccurence));
			}
			// The cap applies in every case; with no death-risk symptom GetDeathRiskStart returns
			// float.MaxValue and the age is kept.
			medicalCondition.m_ageDays = Math.Min(medicalCondition.GetDeathRiskStart() - 1.0f / 24.0f, medicalCondition.m_ageDays);


			// Main symptoms are made active, spawned and due one hour before the final age; their
			// hidden flag is left as it was.
			foreach (Symptom symptom in medicalCondition.m_symptoms)
			{
				if (symptom.m_symptom.Entry.IsMainSymptom == true) // unmask guaranteed main symptom
				{
					symptom.m_spawnTimeDays = medicalCondition.m_ageDays - 1.0f / 24.0f; 
					symptom.m_active = true;
					symptom.m_spawned = true;
				}
			}

			// fake some time and see if the patient will die
			if (medicalCondition.Update(30.0f, null) == MedicalConditionChange.DeathTriggered)
			{
				return null; // this patient shouldn't exist: remove him
			}

            return medicalCondition;
		}

		/// <summary>
		/// Earliest in-game day at which any symptom's death-risk window opens, whether or not it
		/// has spawned. It is computed as spawn day plus start hours / 24; for example, spawn day 2
		/// with 12 start hours gives 2.5. Returns float.MaxValue when no symptom has a window
		/// (RiskOfDeathEndHours &gt; 0).
		/// </summary>
		public float GetDeathRiskStart()
		{
			float riskStart = float.MaxValue;
			foreach (Symptom symptom in m_symptoms)
			{
				if (symptom.m_symptom.Entry.RiskOfDeathEndHours > 0.0f)
				{
					float s = symptom.m_spawnTimeDays + symptom.m_symptom.Entry.RiskOfDeathStartHours / 24.0f;
					if (s < riskStart)
					{
						riskStart = s;
					}
				}
			}
			return riskStart;
		}

        /// <summary>
        /// deltaTime is in real seconds. Between passes this returns None; when a pass runs, the
        /// result of UpdateSymptoms is returned.
        /// </summary>
        public MedicalConditionChange Update(float deltaTime, Entity entity)
        {
            m_timeSinceUpdate += deltaTime;

            if (m_timeSinceUpdate >= UPDATE_TIME)
            {
            	// The whole accumulation is converted at once, so a large deltaTime ages the
            	// illness in one step rather than several passes.
            	m_ageDays += DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_timeSinceUpdate) / 24.0f;
            	m_timeSinceUpdate = 0;
            	return UpdateSymptoms(entity);
            }
            else
            {
            	if (m_diagnosedMedicalCondition != null)
            	{
            		m_ambiguous = false; // clears up problem with incorrectly restored game data at level changes
            	}
            	return MedicalConditionChange.None;
            }
        }

        /// <summary>
        /// Runs one symptom pass. Entity may be null, which skips logging, collapse state and
        /// monitoring. The returned value is whichever change was assigned last in list order, so a
        /// later spawn can overwrite an earlier Collapse.
        /// </summary>
        MedicalConditionChange UpdateSymptoms(Entity entity)
        {
            m_bleedingLevel = 0;

            MedicalConditionChange result = MedicalConditionChange.None;
            // Monitoring needs a HospitalizationComponent on the entity that reports IsMonitored.
            bool isPatientMonitored = entity != null && entity.GetComponent<HospitalizationComponent>() != null && entity.GetComponent<HospitalizationComponent>().IsMonitored();

        	for (int i = 0; i < m_symptoms.Count; ++i)
        	{
        		Symptom symptom = m_symptoms[i];
                // A due, unspawned symptom spawns hidden, unless HasBeenCorrectlyTreated is true,
                // in which case no further symptoms appear.
                if (symptom.m_spawnTimeDays < m_ageDays && symptom.m_spawned == false && HasBeenCorrectlyTreated() == false) // patient is not yet cured - spawn the symptom as hidden
                {
                    symptom.m_spawned = true;
                    symptom.m_hidden = true;
                    result = MedicalConditionChange.SymptomActivated;
                    if (entity != null && entity.GetComponent<BehaviorPatient>() != null)
                    {
                    	entity.Log("Activated symptom " + symptom.m_symptom.Entry.DatabaseID);
                        // Storing a collapse procedure on the patient also blocks the
                        // collapse-timer branch below while it is set, because that branch
                        // requires m_collapseProcedure to be null.
                        if(symptom.m_symptom.Entry.CollapseProcedureRef != null)
                        {
                            entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure = symptom.m_symptom.Entry.CollapseProcedureRef.Entry;
                        }
                    }

                    // Monitored patients see monitoring-detectable symptoms at once instead of
                    // through an examination.
                    if (isPatientMonitored && symptom.m_symptom.Entry.DiscoveredByMonitoring)
                    {
                        symptom.m_hidden = false;
                    }
                }

                // m_collapseTriggerTimeHours is measured in hours of symptom age; a value of 0 or
                // less means no timer.
                if (symptom.m_collapseTriggerTimeHours > 0.0f && symptom.m_active == true && symptom.m_spawned == true)
        		{
        			// For example, illness age 3.5 days and spawn day 3.0 give 12 symptom hours.
        			float symptomAgeHours = (m_ageDays - symptom.m_spawnTimeDays) * 24.0f;
        			if (entity != null && entity.GetComponent<BehaviorPatient>() != null && symptomAgeHours > symptom.m_collapseTriggerTimeHours 
						&& entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure == null)
        			{        				
                        result = MedicalConditionChange.Collapse;
                        entity.Log("Collapse by " + symptom.m_symptom.Entry.DatabaseID);

                        if (symptom.m_symptom.Entry.CollapseSymptomRef == null)
                        {
							entity.LogWarning("Symptom with collapse timer is missing collapse symptom! " + symptom.m_symptom.Entry.DatabaseID);
        				}
        				else
        				{
        				    // Get top collapse symptom of a collapse symptom if any (intracranial hypertension -> raised intracranial pressure)
                            GameDBSymptom machineShownSymptom = GetTopCollapseSymptom(symptom.m_symptom.Entry);
                            // The patient collapses showing the top of the collapse chain rather
                            // than the timed symptom itself.
                            entity.GetComponent<BehaviorPatient>().SetCollapseOnSymptom(machineShownSymptom);

        					// Re-arms the timer relative to the current symptom age; for example,
        					// age 12 hours plus a roll of 6 fires again after 18 hours.
        					float nextCollapseTime = UnityEngine.Random.Range(Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_COLLAPSE_REPEAT_MIN_HOURS").Value, Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_COLLAPSE_REPEAT_MAX_HOURS").Value);
        					symptom.m_collapseTriggerTimeHours = symptomAgeHours + nextCollapseTime;

        					entity.Log("Next collapse in " + nextCollapseTime);
        				}
        			}
        		} 

                if (symptom.m_active == true)
        		{
        			m_bleedingLevel = Math.Max(m_bleedingLevel, symptom.m_symptom.Entry.BleedingLevel);
        		}  

        		if (symptom.m_active == false && symptom.m_spawned == true)
        		{
        			// Grows by the fixed UPDATE_TIME per pass, not by the real time that passed.
        			symptom.m_suppressedTime += UPDATE_TIME;
        		}
        	}

            return result;
        }

        // Get top collapse symptom of a collapse symptom if any (intracranial hypertension -> raised intracranial pressure)
        // because the collapse symptom (ICH) can be hidden while its top symptom (RICP) can be displayed
        public GameDBSymptom GetTopCollapseSymptom(GameDBSymptom symptom)
        {
            if (symptom.CollapseSymptomRef == null) // no symptom that would lead to another symptom
            {
                return symptom;
            }
            if (GetSymptom(symptom) == null) // a copy of a symptom - eg severe bradycardia -> ritt is a copy
            {
                return symptom;
            }
            // Walks the chain while each symptom is tracked. For example, with A→B→C and only A
            // and B tracked, the walk goes A to B to C and returns C.
            return GetTopCollapseSymptom(symptom.CollapseSymptomRef.Entry);
        }

        /// <summary>
        /// True once any diagnosis is set and no main symptom is active; which condition was
        /// diagnosed is not compared.
        /// </summary>
        public bool HasBeenCorrectlyTreated()
		{
            if (m_diagnosedMedicalCondition == null)
            {
            	return false;
            }

            if (IsMainSymptomActive() == false)
            {
            	return true; // remaining symptoms (if any)
            }

			return false;
		}

		/// <summary>
		/// True when any active or finished treatment in the queue matches any treatment listed for
		/// the diagnosed condition's main symptom. It is false when nothing is diagnosed.
		/// </summary>
		public bool HasBeenTreated(ProcedureQueue procedureQueue)
		{
            if (m_diagnosedMedicalCondition == null)
            {
            	return false;
            }
            GameDBSymptom mainSymptom = m_diagnosedMedicalCondition.Entry.GetMainSymptom();

			foreach (TreatmentState s in procedureQueue.m_activeTreatmentStates)
			{
		        foreach (DatabaseEntryRef<GameDBTreatment> procedure in mainSymptom.Treatments)
		        {
		        	if (procedure.Entry == s.m_treatment.Entry)
		        	{
		        		return true;
		        	}
		        }
			}

			foreach (TreatmentState s in procedureQueue.m_finishedTreatmentStates)
			{
		        foreach (DatabaseEntryRef<GameDBTreatment> procedure in mainSymptom.Treatments)
		        {
		        	if (procedure.Entry == s.m_treatment.Entry)
		        	{
		        		return true;
		        	}
		        }
			}

			return false;
		}

        // This gets hazard of uncovered active symptoms and of the diagnosed condition while untreated - used for HUD display
		public SymptomHazard GetWorstKnownHazard(ProcedureQueue procedureQueue)
		{
			SymptomHazard hazard = SymptomHazard.Unknown;
			foreach (Symptom symptom in m_symptoms)
			{
				if (symptom.m_hidden == false && symptom.m_active == true && symptom.m_spawned == true)
				{
                	hazard = (SymptomHazard)Math.Max((int)symptom.m_symptom.Entry.Hazard, (int)hazard);
                }
			}
			
			// While a diagnosed condition is untreated, its main symptom's hazard counts even if
			// that symptom is still hidden or the diagnosis is wrong.
			if (HasBeenTreated(procedureQueue) == false && m_diagnosedMedicalCondition != null)
			{
				hazard = (SymptomHazard)Math.Max((int)m_diagnosedMedicalCondition.Entry.GetMainSymptom().Hazard, (int)hazard);
			}

			return hazard;
		}

		/// <summary>
		/// Takes the worst hazard over every symptom rule of every candidate in the last-built
		/// list, whatever was rolled. An empty list gives Unknown.
		/// </summary>
		public SymptomHazard GetWorstPossibleHazard()
		{
            SymptomHazard hazard = SymptomHazard.Unknown;
			foreach (PossibleDiagnosis diagnosis in m_possibleDiagnoses)
			{
				foreach (GameDBSymptomRules symptomRules in diagnosis.m_diagnosis.Entry.Symptoms)
				{
                	hazard = (SymptomHazard) Math.Max((int)symptomRules.GameDBSymptomRef.Entry.Hazard, (int)hazard);
				}
			}

			return hazard;
		}

		/// <summary>
		/// Counts complained-about symptoms regardless of their spawned or hidden state.
		/// </summary>
		public SymptomHazard GetWorstKnownComplainedAboutHazard()
		{
			SymptomHazard hazard = SymptomHazard.Unknown;
			foreach (Symptom symptom in m_symptoms)
			{
				if (symptom.m_patientKnowsAndComplains == true)
				{					
                	hazard = (SymptomHazard) Math.Max((int)symptom.m_symptom.Entry.Hazard, (int)hazard);
				}
			}

			return hazard;
		}

        // This gets hazard of all symptoms even HIDDEN - used for choosing proper bubble after Check-up
        public SymptomHazard GetWorstHazard()
        {
            SymptomHazard hazard = SymptomHazard.Unknown;
            foreach (Symptom symptom in m_symptoms)
            {
                // Symptoms whose database entry is null are logged and left out of the result.
                if (symptom.m_symptom.Entry != null)
                {
                    hazard = (SymptomHazard) Math.Max((int)symptom.m_symptom.Entry.Hazard, (int)hazard);
                }
                else
                {
                    Debug.LogWarning("Somebody has a deleted symptom " + symptom.m_symptom);
                }
            }

            return hazard;
        }

        /// <summary>
        /// Only spawned, active symptoms contribute; every other symptom writes a warning to the
        /// log.
        /// </summary>
        public SymptomHazard GetWorstCurrentHazard()
        {
            SymptomHazard hazard = SymptomHazard.Unknown;
            foreach (Symptom symptom in m_symptoms)
            {
                if (symptom.m_spawned == true && symptom.m_active == true)
                {
                    hazard = (SymptomHazard) Math.Max((int)symptom.m_symptom.Entry.Hazard, (int)hazard);
                }
                else
                {
                    Debug.LogWarning("Somebody has a deleted symptom " + symptom.m_symptom);
                }
            }

            return hazard;
        }

		/// <summary>
		/// Rebuilds the candidate list and, when a diagnosis exists that is not among the
		/// candidates, applies the wrong-diagnosis consequences once.
		/// </summary>
		public void UpdatePossibleDiagnoses(Entity patient)
		{
			m_possibleDiagnoses.Clear();
			bool isConditionCorrect = false;

			// The hidden count only covers spawned symptoms, so the two counts differ exactly when
			// at least one spawned symptom is visible. For example, 3 spawned and 3 hidden leave
			// the list empty.
			if (GetNumberOfHiddenSymptoms() != GetSpawnedSymptomCount())
			{
				var possibleDiagnoses = GetPossibleDiagnoses();

				foreach (PossibleDiagnosis possibleDiagnosis in possibleDiagnoses)
				{
					m_possibleDiagnoses.Add(possibleDiagnosis);
                    if (m_diagnosedMedicalCondition != null && m_diagnosedMedicalCondition.Entry == possibleDiagnosis.m_diagnosis.Entry)
                    {
                        isConditionCorrect = true;
                    }
                }
			}

            // Raised on every call that leaves exactly one candidate, not just the first.
            if (m_possibleDiagnoses.Count == 1) // only one diagnosis shown to the player means that the checkup task was completed perfectly 
            {
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent {
                    m_eventType = GlobalEventType.PATIENT_DIAGNOSES_DISCOVERED
                });
            }
            // An empty candidate list also counts as a mismatch here. The penalty additionally
            // requires a BehaviorPatient, and it reads MoodComponent and the department from that
            // patient.
            if (m_diagnosedMedicalCondition != null && isConditionCorrect == false && m_wrongDiagnosisDiscovered == false && patient.GetComponent<BehaviorPatient>() != null) 
            {
                m_wrongDiagnosisDiscovered = true;
                NotificationManager.GetInstance().AddMessage(patient, "NOTIF_WRONG_DIAGNOSIS");
                patient.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_WRONG_DIAG_LAST_TIME");
                UpdateDiagnosesModifiers(patient, false);
                patient.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_todaysStatistics.m_incorrectlyDiagnosedPatients++;
            }
		}

        /// <param name="forceCorrect">Use to force correct diagnosis for special patients eg merged ones after clearing</param>
		public DiagnosisResult Diagnose(DiagnosticApproach diagnosticApproach, float thresholdOfCertainty, Entity patient, bool forceCorrect = false)
		{
			UpdatePossibleDiagnoses(patient);
            if (forceCorrect == true)
            {
            	// Sets the true condition without updating m_correctlyDiagnosed or the doctor
            	// modifier.
            	m_diagnosedMedicalCondition = m_gameDBMedicalCondition;
            	return DiagnosisResult.DIAGNOSED;
            }

			if (IsClear() == true)
            {
            	// Whenever IsClear holds, the true condition is assigned, not the list's top
            	// entry.
            	m_diagnosedMedicalCondition = m_gameDBMedicalCondition.Entry;
                m_correctlyDiagnosed = true;
                UpdateDiagnosesModifiers(patient, true);
            	return DiagnosisResult.DIAGNOSED;
			}

            // FIRST picks the top candidate when the threshold is below 66.7 and the top score is
            // over 1.5 times the second. For example, 90 against 50 gives 1.8 and is accepted,
            // while 60 against 50 gives 1.2 and is not.
            if (diagnosticApproach == DiagnosticApproach.FIRST && thresholdOfCertainty < 66.7f && m_possibleDiagnoses.Count > 1 && m_possibleDiagnoses[0].m_probability / m_possibleDiagnoses[1].m_probability > 1.5f)
			{
            	m_diagnosedMedicalCondition = m_possibleDiagnoses[0].m_diagnosis.Entry;
                m_correctlyDiagnosed = m_gameDBMedicalCondition == m_diagnosedMedicalCondition;
                UpdateDiagnosesModifiers(patient, m_correctlyDiagnosed);
            	patient.LogWarning("First diagnosis selected! Correct? " + m_correctlyDiagnosed);
            	return DiagnosisResult.DIAGNOSED;
			}   		

			// RANDOM picks uniformly among two to six candidates, so with 4 candidates, 1 of which
			// is correct, the chance of a correct diagnosis is 25%.
			if (diagnosticApproach == DiagnosticApproach.RANDOM && m_possibleDiagnoses.Count > 1 && m_possibleDiagnoses.Count <= 6)
			{
            	m_diagnosedMedicalCondition = m_possibleDiagnoses[UnityEngine.Random.Range(0, m_possibleDiagnoses.Count)].m_diagnosis.Entry;
                m_correctlyDiagnosed = m_gameDBMedicalCondition == m_diagnosedMedicalCondition;
                UpdateDiagnosesModifiers(patient, m_correctlyDiagnosed);
            	if (m_correctlyDiagnosed == false)
            	{
            		patient.LogWarning ("WRONG DIAG!");
            	}
				return DiagnosisResult.DIAGNOSED;
			}

			return DiagnosisResult.NONE;
		}

		/// <summary>
		/// Uses the list as last built without refreshing it, and skips the doctor modifier. An
		/// index at or past Count falls back to Diagnose with WAIT_TO_BE_CERTAIN.
		/// </summary>
		public void ForceDiagnosis(int index, Entity patient)
		{
			if (index < m_possibleDiagnoses.Count)
			{
            	m_diagnosedMedicalCondition = m_possibleDiagnoses[index].m_diagnosis.Entry;
                m_correctlyDiagnosed = m_gameDBMedicalCondition == m_diagnosedMedicalCondition;
			}
			else
			{
				Diagnose(DiagnosticApproach.WAIT_TO_BE_CERTAIN, 100.0f, patient);
			}
		}

        /// <summary>
        /// Only applies when the patient has a BehaviorPatient whose assigned doctor resolves to an
        /// entity.
        /// </summary>
        public void UpdateDiagnosesModifiers(Entity patient, bool correctDiagnose)
        {
            // doctor-specific modifier
            if (patient.GetComponent<BehaviorPatient>() != null && patient.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null)
            {
                patient.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().UpdatePatientsDoctorModifier(correctDiagnose);
            }            
        }

		/// <summary>
		/// Clear means exactly one candidate, or a visible main symptom; an empty list is never
		/// clear.
		/// </summary>
		public bool IsClear()
		{
			if (m_possibleDiagnoses.Count == 0)
			{
				return false;
			}

			if (m_possibleDiagnoses.Count == 1)
			{
				return true;
			}

			if (IsMainSymptomUncovered() == true)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Adds a certainty test on the raw top score; for example, threshold 80 with a top
		/// m_probability of 85 is clear.
		/// </summary>
		public bool IsClear(float diagnosisSkillLevel, int thresholdOfCertainty)
		{
			if (m_possibleDiagnoses.Count == 0)
			{
				return false;
			}

			if (IsMainSymptomUncovered() == true)
			{
				return true;
			}

			if (m_possibleDiagnoses.Count == 1 || m_possibleDiagnoses[0].m_probability > thresholdOfCertainty)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns a list of possible diagnoses sorted in descending order by probability.
		/// </summary>
		/// <returns>The possible diagnoses.</returns>
		public List<PossibleDiagnosis> GetPossibleDiagnoses()
		{
			List<PossibleDiagnosis> diagnoses = new List<PossibleDiagnosis>();
			float totalWeights = 0.0f;

			foreach (GameDBMedicalCondition diagnosis in Database.Instance.GetEntries<GameDBMedicalCondition>())
			{
                if (m_wrongDiagnoses != null && m_wrongDiagnoses.Contains(diagnosis))
                {
                    continue; // skip this diagnosis
                }

                if (m_diagnosesEliminatedBySpecialExaminations != null && m_diagnosesEliminatedBySpecialExaminations.Contains(diagnosis))
                {
                    continue; // skip this diagnosis as it was already eliminated
                }

				bool doesMatchSymptoms = true;
                bool hasMainSymptom = false;

				foreach (Symptom symptom in m_symptoms)
				{
                    if (symptom.m_fromCollapse || symptom.m_fromSurgery)
                    {
                        continue; // we skip these artificial/atypical symptoms 
                    }

					// Hidden or unspawned symptoms never rule a condition out.
					if (symptom.m_hidden == false && symptom.m_spawned == true && diagnosis.HasSymptom(symptom.m_symptom.Entry) == false)
					{
						doesMatchSymptoms = false;
						break;
					}
				}
				
				if (doesMatchSymptoms == true)
				{
                    float total = 0.0f;
                    int numberOfSymptoms = 0;
					foreach (GameDBSymptomRules symptomRules in diagnosis.Symptoms)
					{
                        // HasVisibleSymptom searches all symptoms, so collapse and surgery
                        // symptoms do count toward the score.
                        if (HasVisibleSymptom(symptomRules.GameDBSymptomRef.Entry) == true)
						{
                            // A visible main symptom stops scoring and the condition is given a
                            // flat 100.
                            if (symptomRules.GameDBSymptomRef.Entry.IsMainSymptom)
                            {
                                hasMainSymptom = true;
                                break;
                            }
                            total += symptomRules.ProbabilityPercent;
                        }
                        else
                        {
                            total += 100 - symptomRules.ProbabilityPercent;
                        }

                        numberOfSymptoms++;
					}

                    if (hasMainSymptom == true)
                    {
                        diagnoses.Add(new PossibleDiagnosis(diagnosis, 100.0f));
                        totalWeights += 100.0f;
                    }
                    else
                    {
                        diagnoses.Add(new PossibleDiagnosis(diagnosis, total / numberOfSymptoms));
                        totalWeights += total / numberOfSymptoms;
                    }

				}					
			}

            // normalize weights so that they sum up to 100.0f - sort of softmax {0..1}
            foreach (PossibleDiagnosis diagnosis in diagnoses)
            {
                // Each weighted value is its share of the summed scores; for example, scores 75
                // and 25 give 75 and 25, and two scores of 60 give 50 each.
                diagnosis.m_probabilityWeighted = 100f * diagnosis.m_probability / totalWeights;
            }		

			// Sorting uses the raw m_probability, highest first; List.Sort is unstable, so tied
			// candidates may come out in any order.
			diagnoses.Sort((PossibleDiagnosis diagnosis1, PossibleDiagnosis diagnosis2) => { return diagnosis1.m_probability > diagnosis2.m_probability ? -1 : (diagnosis1.m_probability < diagnosis2.m_probability ? 1 : 0); });
			return diagnoses;
		}

		/// <summary>
		/// Matches only spawned, hidden copies of the given symptom.
		/// </summary>
		public bool HasHiddenSymptom(GameDBSymptom symptom)
		{
			foreach (Symptom s in m_symptoms)
			{
				if (s.m_hidden == true && s.m_spawned == true && s.m_symptom.Entry == symptom)
				{
					return true;
				}
			}

			return false;
		}

		public bool HasAnyHiddenSymptom()
		{
			foreach (Symptom s in m_symptoms)
			{
				if (s.m_hidden == true && s.m_spawned == true)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Includes symptoms that have not spawned yet.
		/// </summary>
		public bool HasImmobileSymptom()
		{
			foreach (Symptom s in m_symptoms)
			{
				if (s.m_symptom.Entry.PatientMobility == PatientMobility.IMOBILE || s.m_symptom.Entry.PatientMobility == PatientMobility.INTUBATED)
				{
					return true;
				}
			}

			return false;
		}

        public bool HasCanNotTalkSymptom()
        {
            foreach (Symptom s in m_symptoms)
            {
                if (s.m_symptom.Entry.CanNotTalk == true)
                {
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Returns the first match in list order, or null; the symptom's state is not checked.
		/// </summary>
		public Symptom GetSymptom(GameDBSymptom symptom)
		{
			foreach (Symptom s in m_symptoms)
			{
				if (s.m_symptom.Entry == symptom)
				{
					return s;
				}
			}

			return null;
		}

		/// <summary>
		/// Ignores the spawned flag, so an unspawned symptom can be returned.
		/// </summary>
		public Symptom GetHiddenSymptom(GameDBSymptom symptom)
		{
			foreach (Symptom s in m_symptoms)
			{
				if (s.m_symptom.Entry == symptom && s.m_hidden == true)
				{
					return s;
				}
			}

			return null;
		}

		public bool HasVisibleSymptom(GameDBSymptom symptom)
		{
			foreach (Symptom s in m_symptoms)
			{
				if (s.m_hidden == false && s.m_spawned == true && s.m_symptom.Entry == symptom)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Unhides every copy, spawned or not; UpdateSymptoms sets m_hidden again when an unspawned
		/// copy spawns later.
		/// </summary>
		public void UncoverHiddenSymptom(GameDBSymptom symptom)
		{
			foreach (Symptom s in m_symptoms)
			{
				if (s.m_symptom.Entry == symptom)
				{
					s.m_hidden = false;
				}
			}
		}

		/// <summary>
		/// Only spawned symptoms count.
		/// </summary>
		public int GetNumberOfHiddenSymptoms()
		{
			int numberOfHiddenSymptoms = 0;			
			foreach (Symptom symptom in m_symptoms)
			{
				if (symptom.m_hidden == true && symptom.m_spawned == true)
				{
					++numberOfHiddenSymptoms;
				}
			}
			return numberOfHiddenSymptoms;
		}

		/// <summary>
		/// Critical means hidden, spawned, active and with a collapse timer armed.
		/// </summary>
		public bool HasCriticalHiddenSymptom()
		{
			foreach (Symptom symptom in m_symptoms)
			{
				if (symptom.m_hidden == true && symptom.m_spawned == true && symptom.m_active == true && symptom.m_collapseTriggerTimeHours > 0)
				{
					return true;
				}
			}

			return false;
		}

		public int GetNumberOfUncoveredSymptoms()
		{
			int numberOfUncoveredSymptoms = 0;			
			foreach (Symptom symptom in m_symptoms)
			{
				if (symptom.m_hidden == false && symptom.m_spawned == true)
				{
					++numberOfUncoveredSymptoms;
				}
			}
			return numberOfUncoveredSymptoms;
		}

		/// <summary>
		/// Indexes only visible spawned symptoms in list order; returns null when the index is
		/// beyond them.
		/// </summary>
		public Symptom GetNonHiddenSymptom(int index)
		{
			int idx = 0;
			foreach (Symptom symptom in m_symptoms)
			{
				if (symptom.m_hidden == false && symptom.m_spawned == true)
				{
					if (idx == index)
					{
						return symptom;
					}
					++idx;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the last symptom in list order that came from a collapse or has a death trigger
		/// time, or null.
		/// </summary>
		public Symptom GetLastCollapseSymptom()
		{
			// It is guaranteed (for now) that last symptom with death trigger time is the one that
			// leads to collapse
			Symptom lastCollapseSymptom = null;
			foreach (Symptom symptom in m_symptoms)
			{
				if (symptom.m_fromCollapse == true)
				{
					lastCollapseSymptom = symptom;
				}
				else if (symptom.m_deathTriggerTimeHours > 0)
				{
					lastCollapseSymptom = symptom;
				}
			}
			return lastCollapseSymptom;
		}

        /// <summary>
        /// Counts spawned symptoms that the patient complains about but that are still hidden.
        /// </summary>
        public int GetNumberOfUnknownComplainedAboutSymptoms()
        {
            int count = 0;
            foreach (Symptom symptom in m_symptoms)
            {
                if (symptom.m_hidden == true && symptom.m_spawned == true && symptom.m_patientKnowsAndComplains == true)
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// True when a main symptom is spawned and visible; IsClear treats this as conclusive.
        /// </summary>
        public bool IsMainSymptomUncovered()
        {
            foreach (Symptom symptom in m_symptoms)
            {
                if (symptom.m_hidden == false && symptom.m_spawned == true && symptom.m_symptom.Entry.IsMainSymptom == true)
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Moves the current diagnosis into the exclusion list and clears it, so the next
		/// GetPossibleDiagnoses leaves it out. A null diagnosis is stored as a null entry.
		/// </summary>
		public void UpdateWrongDiagnosis()
		{
			if (m_wrongDiagnoses == null)
			{
				m_wrongDiagnoses = new List<GameDBPointer<GameDBMedicalCondition>>();
			}
			m_wrongDiagnoses.Add(m_diagnosedMedicalCondition);
            m_diagnosedMedicalCondition = null;
		}

		/// <summary>
		/// Ignores the spawned flag, so a main symptom that is active but not yet spawned still
		/// counts.
		/// </summary>
		public bool IsMainSymptomActive()
		{
			foreach (Symptom symptom in m_symptoms)
			{
				if (symptom.m_active && symptom.m_symptom.Entry.IsMainSymptom)
				{
					return true;
				}
			}
			return false;
		}

		public int GetSpawnedSymptomCount()
		{
			int count = 0;
			foreach (Symptom symptom in m_symptoms)
			{
				if (symptom.m_spawned)
				{
					++count;
				}
			}
			return count;
		}

		public int GetSymptomCount()
		{
			return m_symptoms.Count;
		}

		/// <summary>
		/// Checks every symptom, hidden or not yet spawned included, for the examination in its
		/// list.
		/// </summary>
		public bool HasAnySymptomUncoveredBy(GameDBExamination examination)
		{
			foreach (Symptom symptom in m_symptoms)
			{
                DatabaseEntryRef<GameDBExamination>[] arr = symptom.m_symptom.Entry.Examinations;
                for (var i = 0; i < arr.Length; ++i)
                {
                    GameDBExamination e = (GameDBExamination) arr[i];
                    if (e == examination)
                    {
						return true;
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Counts hidden symptoms not marked for checkup; after ResetCheckupOnSymptoms this is 0
		/// until symptoms without the mark are added.
		/// </summary>
		public int GetCheckupSymptomCount()
		{
			int count = 0;
			foreach (Symptom symptom in m_symptoms)
			{
				if (symptom.m_checkup == false && symptom.m_hidden == true) // hidden means not updated yet
				{
					++count;
				}
			}
			return count;
		}

		public void ResetCheckupOnSymptoms()
		{
			foreach (Symptom symptom in m_symptoms)
			{
				symptom.m_checkup = true;
			}
		}

        /// <summary>
        /// Each complication rolls on its own, so several can apply at once. A ProbabilityPercent
        /// of 25 succeeds on rolls 0 to 24.
        /// </summary>
        public void AddSurgeryComplications(GameDBTreatment surgery)
        {
            if (surgery.Procedure.Complications != null)
            {
                foreach (GameDBProcedureComplication complication in surgery.Procedure.Complications)
                {
                    if (UnityEngine.Random.Range(0, 100) < complication.ProbabilityPercent)
                    { // Not perfected, for example IAIS always causes bleeding. Not taken into account because bleeding won't cause death before IAHS
                        Symptom s = new Symptom(complication.SymptomRef.Entry, true, 0); // complications are immediate
                        // 1/480 of a day is 3 in-game minutes, so the complication is already due
                        // but hidden.
                        s.m_spawnTimeDays = m_ageDays - 1.0f / 480.0f; 
                        s.m_hidden = true;
                        s.m_spawned = true;
                        // This flag makes GetPossibleDiagnoses ignore the symptom when filtering
                        // candidates.
                        s.m_fromSurgery = true;
                        m_symptoms.Add(s);
                    }
                }
            }
        }

		/// <summary>
		/// Returns the first treatment listed for the diagnosed condition's main symptom, or null
		/// when nothing is diagnosed.
		/// </summary>
		public GameDBTreatment GetTreatment()
		{
			if (m_diagnosedMedicalCondition == null)
			{
				return null;
			}
			return (GameDBTreatment) m_diagnosedMedicalCondition.Entry.GetMainSymptom().Treatments[0];
		}

        /// <summary>
        /// Re-arms each timed symptom at a random point inside its collapse window, measured from
        /// its current age. For example, an age of 5 hours with a window of 2 to 6 hours gives 7 to
        /// 11. Every symptom with a collapse procedure overwrites the patient's collapse state, so
        /// the last one in the list wins.
        /// </summary>
        public void ResetCollapseTimes(BehaviorPatient behaviorPatient)
        {
            foreach (Symptom symptom in m_symptoms)
            {
                // We recreate m_collapseTriggerHours because we load it from XML
                float symptomAgeHours = (m_ageDays - symptom.m_spawnTimeDays) * 24.0f;
                if (symptom.m_symptom.Entry.RiskOfCollapseEndHours > 0.0f)
                {
                    symptom.m_collapseTriggerTimeHours = UnityEngine.Random.Range(symptomAgeHours + symptom.m_symptom.Entry.RiskOfCollapseStartHours, symptomAgeHours + symptom.m_symptom.Entry.RiskOfCollapseEndHours);
                }
                if (symptom.m_symptom.Entry.CollapseProcedureRef != null)
                {
                    behaviorPatient.m_state.m_collapseSymptom = symptom.m_symptom.Entry;
                    behaviorPatient.m_state.m_collapseProcedure = symptom.m_symptom.Entry.CollapseProcedureRef.Entry;
                }
            }
        }

        /// <summary>
        /// -1 fails every "greater than 0" timer test, so timed symptoms stop collapsing until
        /// ResetCollapseTimes re-arms them.
        /// </summary>
        public void DisableCollapseTimers()
        {
            foreach (Symptom symptom in m_symptoms)
            {
                if (symptom.m_symptom.Entry.RiskOfCollapseEndHours > 0.0f)
                {
                    symptom.m_collapseTriggerTimeHours = -1;
                }
            }
        }

        // a.k.a Process of Elimination
        public void EliminateDiagnoses()
        {
            if (m_diagnosesEliminatedBySpecialExaminations == null)
            {
                m_diagnosesEliminatedBySpecialExaminations = new List<GameDBPointer<GameDBMedicalCondition>>();
            }

            // With two candidates, the one that is not the true condition is removed; if neither
            // is the true condition, the first is removed.
            if (m_possibleDiagnoses.Count == 2) // No need for randomness if there are only two possibilities being left
            {
                if (m_possibleDiagnoses[0].m_diagnosis.Entry == m_gameDBMedicalCondition.Entry)
                {
                    m_diagnosesEliminatedBySpecialExaminations.Add(m_possibleDiagnoses[1].m_diagnosis.Entry);
                }
                else
                {
                    m_diagnosesEliminatedBySpecialExaminations.Add(m_possibleDiagnoses[0].m_diagnosis.Entry);
                }
            }
            else
            {
                int eliminatedDiagnoses = 0;
                foreach (PossibleDiagnosis diagnosis in m_possibleDiagnoses)
                {
                    // Check if it is not correct diagnosis - then maybe eliminate
                    if (diagnosis.m_diagnosis.Entry != m_gameDBMedicalCondition.Entry && UnityEngine.Random.Range(0, 100) > 50)
                    {
                        m_diagnosesEliminatedBySpecialExaminations.Add(diagnosis.m_diagnosis);
                        ++eliminatedDiagnoses;
                    }
                }
            }
        }
    }
}
