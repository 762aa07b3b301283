/*
 * Keeps one list of ambulances, both the hospital's own and external ones, and coordinates them.
 * Map markers set the shared parking and road coordinates. Update drives each ambulance every
 * tick, and OnDayStart resets daily call counts and charges upkeep. The lookup methods hand out a
 * free ambulance for a call. Reset replaces the list and Load rebuilds it from a save made by
 * CreateEntityListSave, so saved ambulances exist only after Load runs.
 */
using System;
using System.Collections.Generic;
using GLib;
using UnityEngine;
using Solrelix;

namespace Solrelix
{
	public class AmbulanceManager : Entity
	{
		private AmbulanceManager()
		{
			Reset();
		}

		public static AmbulanceManager Instance
		{
			get
			{
				return sm_instance;
			}
		}

		public override object GetPersistentData()
		{
			return null;
		}

		public void Reset()
		{
			m_ambulances = new List<Ambulance>();
		}

		/// <summary>
		/// Searches from the origin on floor 0 with staff access, and each value is overwritten
		/// only when its marker is found. Example: a parking marker at (12,21) sets the road X to
		/// 12 and the parking lot Y to 21.
		/// </summary>
		public void UpdateFromMap()
		{
			TileObject closest = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(Vector2i.ZERO_VECTOR, 0, "marker_ambulance_parking", AccessRights.STAFF, null, false, true);
			if (closest != null)
			{
				m_currentRoadX = closest.m_state.m_position.m_x;
				m_currentParkingLotY = closest.m_state.m_position.m_y;
			}

			closest = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(Vector2i.ZERO_VECTOR, 0, "marker_ambulance_unloading", AccessRights.STAFF, null, false, true);
			if (closest != null)
			{
				m_currentUnloadingY = closest.m_state.m_position.m_y;
			}

			TileObject closest1 = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(Vector2i.ZERO_VECTOR, 0, "marker_ambulance_parking_bottom", AccessRights.STAFF, null, false, true);
			if (closest1 != null)
			{
				Debug.LogWarning("marker_ambulance_parking_bottom at " + closest1.m_state.m_position);
			}
			else
			{
				Debug.LogWarning("NO marker_ambulance_parking_bottom! ");
			}

			TileObject closest2 = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(Vector2i.ZERO_VECTOR, 0, "marker_ambulance_parking_top", AccessRights.STAFF, null, false, true);
			if (closest2 != null)
			{
				Debug.LogWarning("marker_ambulance_parking_top at " + closest2.m_state.m_position);
			}
			else
			{
				Debug.LogWarning("NO marker_ambulance_parking_top! ");
			}

			// The bottom and top parking corners are only taken as a pair; if either marker is
			// missing, both keep their earlier values, which start as (10,10) and (30,30).
			if (closest1 != null && closest2 != null)
			{
				m_parkingBottom = closest1.m_state.m_position;
				m_parkingTop = closest2.m_state.m_position;
			}

			foreach (Ambulance ambulance in m_ambulances)
			{
				ambulance.MakeCompatibleee();
			}
		}

		/// <summary>
		/// An exception from one ambulance is logged and reported, and the loop goes on, so the
		/// other ambulances still update.
		/// </summary>
		public override void Update(int updateCount, float deltaTime)
		{
			foreach (Ambulance medicalCenterAmbulance in m_ambulances)
			{
				try
				{
					medicalCenterAmbulance.Update(updateCount, deltaTime);
				}
				catch(Exception e)
				{
					Debug.LogError(e.GetType() + e.StackTrace);
					AnalyticsManager.Instance.ReportException(e);
				}
			}
		}


		/// <summary>
		/// Call counts reset for every ambulance, external ones included, but upkeep is charged
		/// once per own ambulance; with three own ambulances the tweakable cost is spent three
		/// times.
		/// </summary>
		public void OnDayStart()
		{
			foreach (Ambulance medicalCenterAmbulance in m_ambulances)
			{
				medicalCenterAmbulance.m_state.m_callCount = 0;
				if(!medicalCenterAmbulance.m_state.m_external)
				{
					Hospital.Instance.Spend(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_AMBULANCE_MAINENANCE_COST").Value, ExpenseCategory.AMBULANCES);
				}
			}
		}

		public int GetAmbulanceCount()
		{
			int ambulanceCount = 0;

			foreach (Ambulance medicalCenterAmbulance in m_ambulances)
			{
				if(!medicalCenterAmbulance.m_state.m_external)
				{
					ambulanceCount++;
				}
			}

			return ambulanceCount;
		}

		public void AddAmbulance(CompositeObject ambulanceObject)
		{
			m_ambulances.Add(new Ambulance(ambulanceObject, false));

			// Note: These need to be called after the ambulance is added so that things canBeBoughtAt are updated
			InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
		}

		/// <summary>
		/// Matches by object reference; if several entries hold the object, the last one in the
		/// list is removed. An object not in the list changes nothing.
		/// </summary>
		public void RemoveAmbulance(CompositeObject ambulanceObject)
		{
			Ambulance removeAmbulance = null;
			foreach(Ambulance ambulance in m_ambulances)
			{
				if(ambulance.m_state.m_ambulanceObject == ambulanceObject)
				{
					removeAmbulance = ambulance;
				}
			}
			
			if(removeAmbulance != null)
			{
				// When the recorded parking spot has X above zero, the 3x3 tiles around it on
				// floor 0 are freed; parking at (12,21) frees x 11 to 13 and y 20 to 22.
				if(removeAmbulance.m_state.m_parkingPosition.m_x > 0)
				{
					for(int x = removeAmbulance.m_state.m_parkingPosition.m_x - 1; x <= removeAmbulance.m_state.m_parkingPosition.m_x + 1; x++)
					{
						for(int y = removeAmbulance.m_state.m_parkingPosition.m_y - 1; y <= removeAmbulance.m_state.m_parkingPosition.m_y + 1; y++)
						{
							MapScriptInterface.Instance.FreeTile(new Vector2i(x, y), 0);
						}
					}
				}
				
				m_ambulances.Remove(removeAmbulance);
			}
		}

		/// <summary>
		/// Returns the first own ambulance that is parked, has no patient and is not stopped. The
		/// daily call cap is ignored when forEvent is true, and null means none fits.
		/// </summary>
		public Ambulance GetFreeAmbulance(bool forEvent)
		{
			foreach (Ambulance medicalCenterAmbulance in m_ambulances)
			{
				if (medicalCenterAmbulance.m_state.m_patient == null &&
					medicalCenterAmbulance.m_state.m_state == AmbulanceState.PARKED &&
					!medicalCenterAmbulance.m_state.m_external)
				{
					if (medicalCenterAmbulance.m_state.m_callCount < Database.Instance.GetEntry<GameDBTweakableInt>("AMBULANCE_MAX_CALLS_PER_DAY").Value ||
					    forEvent)
					{
						if (!medicalCenterAmbulance.m_state.m_stopped)
						{
							return medicalCenterAmbulance;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Only the first external ambulance in the list is looked at; if it is busy, the result is
		/// null and no new one is made.
		/// </summary>
		public Ambulance GetFreeExternalAmbulance()
		{
			foreach (Ambulance medicalCenterAmbulance in m_ambulances)
			{
				if(medicalCenterAmbulance.m_state.m_external)
				{
					if(medicalCenterAmbulance.m_state.m_patient == null &&
					   medicalCenterAmbulance.m_state.m_state == AmbulanceState.PARKED)
					{
						return medicalCenterAmbulance;
					}
					else
					{
						return null;
					}
				}
			}

			// With no external ambulance in the list, one is spawned on the ground floor at the
			// road X, with Y equal to the floor height minus 10, facing NE. It is kept so later
			// calls reuse it.
			CompositeObject ambulance = Hospital.Instance.GetGroundFloor().AddCompositeObject(
				Database.Instance.GetEntry<GameDBCompositeObject>("COMPOSITE_OBJECT_AMBULANCE_01"),
				new Vector2i(m_currentRoadX, Hospital.Instance.GetGroundFloor().Size.m_y - 10),
				Direction.NE,
				Color.black,
				null,
				true);

			m_ambulances.Add(new Ambulance(ambulance, true));

			return m_ambulances[m_ambulances.Count - 1];
		}

		public Ambulance IsAnyAmbulanceUnloading()
		{
			foreach(Ambulance ambulance in m_ambulances)
			{
				// Any state other than PARKED or OUT_ON_A_MISSION counts as unloading; the first
				// such ambulance is returned.
				if(ambulance.m_state.m_state != AmbulanceState.PARKED &&
				   ambulance.m_state.m_state != AmbulanceState.OUT_ON_A_MISSION)
				{
					return ambulance;
				}
			}

			return null;
		}

		public EntityListSave CreateEntityListSave()
		{
			EntityListSave entityListSave = new EntityListSave();

			foreach(Ambulance ambulance in m_ambulances)
			{
				entityListSave.m_entities.Add(new EntitySave(ambulance));
			}

			return entityListSave;
		}

		/// <summary>
		/// Reset drops every current ambulance first, and a null save or entity list leaves the
		/// manager empty. Each loaded entity is cast to Ambulance, so any other type throws.
		/// </summary>
		public void Load(EntityListSave entityListSave, Floor floor)
		{
			Reset();
			
			if(entityListSave != null && entityListSave.m_entities != null)
			{
				foreach(EntitySave entitySave in entityListSave.m_entities)
				{
					Ambulance ambulance = (Ambulance)LopitalEntityFactory.LoadEntity(entitySave, floor);
					m_ambulances.Add(ambulance);
				}
			}
		}

		private static readonly AmbulanceManager sm_instance = new AmbulanceManager();

		/// <summary>
		/// Defaults used until UpdateFromMap finds the matching markers; the road X also places a
		/// spawned external ambulance.
		/// </summary>
		public int m_currentParkingLotY = 21;
		public int m_currentRoadX = 10;
		public int m_currentUnloadingY = 40;

		public Vector2i m_parkingBottom = new Vector2i(10, 10);
		public Vector2i m_parkingTop = new Vector2i(30, 30);

		public List<Ambulance> m_ambulances;
	}
}
