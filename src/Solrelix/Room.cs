/*
 * Models one room on a hospital floor, whose real shape is a mask of covered tiles stored relative
 * to its bottom corner inside a bounding box. The two constructors build or load the persistent
 * data, then CacheData derives the tile count, the biggest rectangle, the center, the top and a
 * size-validity flag; AddRange and Crop edit the mask and re-run CacheData so those cached values
 * stay current. Update fades a temporary character light and samples room usage once per in-game
 * hour into rolling 12-slot day and night histories. Tile queries scan the bounding box and keep
 * only tiles that IsPositionInRoom accepts, while two priority-sorted patient queues decide whose
 * turn it is.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GLib;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Everything that is saved lives in m_roomPersistentData, which GetPersistentData hands out as
	/// is; the private fields are caches that only CacheData rebuilds.
	/// </summary>
	public class Room : Entity
	{
		public RoomPersistentData m_roomPersistentData;
		/// <summary>
		/// Nothing in this class assigns a non-null value here; while it is null, the queue-volume
		/// steps in EnqueueCharacter and DequeueCharacter are skipped.
		/// </summary>
		private SoundEvent m_soundEvent;
		private int m_tileCount;
		private Vector2f m_center;
		private Vector2f m_top;
		/// <summary>
		/// Largest rectangle of covered tiles in floor coordinates, i.e. the mask-relative result
		/// shifted by the bottom corner.
		/// </summary>
		private Range2i m_biggestArea;
		/// <summary>
		/// Set by CacheData when the biggest rectangle is too small for the room type's minimum
		/// size.
		/// </summary>
		public bool m_sizeInvalid;

		/// <summary>
		/// Used as a timer threshold: once the light timer drops below 1, UpdateLightFading
		/// recomputes the light every update, so the character light fades over the last unit of
		/// the timer.
		/// </summary>
		private const float CHARACTER_LIGHT_LEVEL = 1f;
		/// <summary>
		/// Starting value set by ActivateCharacterLight. With 2.5, the light stays at full strength
		/// for 1.5 units, because UpdateLightLevel caps the timer at 1, and then fades over the
		/// last unit.
		/// </summary>
		private const float CHARACTER_LIGHT_TIMER = 2.5f;

		/// <summary>
		/// Corners may come in either order: bottom takes the minima clamped to at least 0, and top
		/// takes the maxima clamped to the floor size minus one. For example, (5,9) and (2,3) on a
		/// 10x10 floor give bottom (2,3), top (5,9) and a 4x7 mask with every tile covered.
		/// </summary>
		public Room(GameDBRoomType roomType, Vector2i positionTop, Vector2i positionBotton, Floor floor) : base("Room", 65U)
		{
			// Both histories need exactly 12 slots, because AddUsageStatisticDay and
			// AddUsageStatisticNight index up to 11.
			m_roomPersistentData = new RoomPersistentData{
				m_usageStatisticsDay = new float[12],
				m_usageStatisticsNight = new float[12]};
			m_roomPersistentData.m_roomType = roomType;
			var bottom = new Vector2i(Math.Max(0, Math.Min(positionTop.m_x, positionBotton.m_x)), Math.Max(0, Math.Min(positionTop.m_y, positionBotton.m_y)));
			var top = new Vector2i(Math.Min(Math.Max(positionTop.m_x, positionBotton.m_x), floor.Size.m_x - 1), Math.Min(Math.Max(positionTop.m_y, positionBotton.m_y), floor.Size.m_y - 1));
			m_roomPersistentData.m_positionBottom = bottom;
			m_roomPersistentData.m_positionTop = top;
			m_roomPersistentData.m_coveredTiles = new BoolArraySerializable(top.m_x - bottom.m_x + 1, top.m_y - bottom.m_y + 1, true);
			m_roomPersistentData.m_characterQueue = new List<EntityIDPointer<Entity>>();
			m_roomPersistentData.m_characterQueueLab = new List<EntityIDPointer<Entity>>();
			m_roomPersistentData.m_nearbyRooms = new List<EntityIDPointer<Room>>();
			m_roomPersistentData.m_nearbyRoomTypeCount = new FakeMap<GameDBPointer<GameDBRoomType>, int>();
			m_roomPersistentData.m_floorIndex = floor.m_floorIndex;

			// Must run last, since it reads the mask, the bottom corner and the room type set
			// above.
			CacheData();
		}

		/// <summary>
		/// Loads saved data and fills in any collection that is missing, so the rest of the class
		/// can use them without null checks.
		/// </summary>
		public Room(RoomPersistentData roomPersistentData) : base("Room", 65U)
		{
			m_roomPersistentData = roomPersistentData;
			if (m_roomPersistentData.m_characterQueue == null)
			{
				m_roomPersistentData.m_characterQueue = new List<EntityIDPointer<Entity>>();
			}
			if (m_roomPersistentData.m_characterQueueLab == null)
			{
				m_roomPersistentData.m_characterQueueLab = new List<EntityIDPointer<Entity>>();
			}
			if (m_roomPersistentData.m_nearbyRooms == null)
			{
				m_roomPersistentData.m_nearbyRooms = new List<EntityIDPointer<Room>>();
			}
			if (m_roomPersistentData.m_nearbyRoomTypeCount == null)
			{
				m_roomPersistentData.m_nearbyRoomTypeCount = new FakeMap<GameDBPointer<GameDBRoomType>, int>();
			}

			//Convert old segments to positionTop and positionBottom
			if (m_roomPersistentData.m_segments != null && m_roomPersistentData.m_segments.Count > 0)
			{
				// Bounding box over all segments, e.g. segments (0,0)-(2,1) and (3,0)-(3,4) give
				// bottom (0,0), top (3,4) and a 4x5 mask.
				int minX = int.MaxValue, minY = int.MaxValue, maxX = 0, maxY = 0;
				foreach (RoomSegment roomSegment in m_roomPersistentData.m_segments)
				{
					minX = Math.Min(minX, roomSegment.m_positionBottom.m_x);
					minY = Math.Min(minY, roomSegment.m_positionBottom.m_y);
					maxX = Math.Max(maxX, roomSegment.m_positionTop.m_x);
					maxY = Math.Max(maxY, roomSegment.m_positionTop.m_y);
				}
				m_roomPersistentData.m_positionBottom = new Vector2i(minX, minY);
				m_roomPersistentData.m_positionTop = new Vector2i(maxX, maxY);
				// The mask starts all false, so tiles in the box that no segment touches stay
				// outside the room; in the example above 6 + 5 = 11 tiles are set.
				m_roomPersistentData.m_coveredTiles = new BoolArraySerializable(maxX - minX + 1, maxY - minY + 1, false);
				foreach (RoomSegment roomSegment in m_roomPersistentData.m_segments)
				{
					for (int x = roomSegment.m_positionBottom.m_x; x <= roomSegment.m_positionTop.m_x; x++)
					{
						for (int y = roomSegment.m_positionBottom.m_y; y <= roomSegment.m_positionTop.m_y; y++)
						{
							m_roomPersistentData.m_coveredTiles.m_data[x - m_roomPersistentData.m_positionBottom.m_x, y - m_roomPersistentData.m_positionBottom.m_y] = true;
						}
					}
				}
				// Emptying the list means this conversion is skipped on later loads, which then
				// use the stored mask.
				m_roomPersistentData.m_segments.Clear();
			}
			// UpdateLightLevel writes indices 0 to 2 as red, green and blue, so at least three
			// entries are required.
			if (m_roomPersistentData.m_lightLevel == null || m_roomPersistentData.m_lightLevel.Length < 3)
			{
				m_roomPersistentData.m_lightLevel = new int[] { 0, 0, 0 };
			}
			if (m_roomPersistentData.m_usageStatisticsDay == null)
			{
				m_roomPersistentData.m_usageStatisticsDay = new float[12];
			}
			if (m_roomPersistentData.m_usageStatisticsNight == null)
			{
				m_roomPersistentData.m_usageStatisticsNight = new float[12];
			}

			CacheData();
		}

		public override object GetPersistentData()
		{
			return m_roomPersistentData;
		}

		/// <summary>
		/// Elapsed time is updateCount times deltaTime, so a batch of updates counts as one step.
		/// </summary>
		public override void Update(int updateCount, float deltaTime)
		{
			UpdateLightFading(updateCount * deltaTime);
			UpdateProcedureStatistics(updateCount * deltaTime);

			// Cleared after the statistics have read it, so a lying patient counts toward usage
			// only for the update in which it was set.
			m_roomPersistentData.m_currentLyingPatient = null;
		}

		private void UpdateLightFading(float deltaTime)
		{
			// The timer keeps counting down even while the light is off, going negative until
			// ActivateCharacterLight resets it.
			m_roomPersistentData.m_characterLightTimer -= deltaTime;
			// Trace: after activation the timer is 2.5 and nothing is recomputed until it falls
			// below 1; at 0.4 the character part is (int)(255*0.4) = 102; on the first update with
			// a negative timer the recompute drops the character part and the light is switched
			// off.
			if (m_roomPersistentData.m_characterLightOn && m_roomPersistentData.m_characterLightTimer < CHARACTER_LIGHT_LEVEL)
			{
				UpdateLightLevel(Hospital.Instance.GetCurrentFloor());
				if (m_roomPersistentData.m_characterLightTimer < 0)
				{
					m_roomPersistentData.m_characterLightOn = false;
				}
			}
		}

		/// <summary>
		/// Adds the step to busy time when a procedure owner or a lying patient is set, and
		/// otherwise to free time. Once busy plus free exceeds one in-game hour, it records one
		/// percentage sample for the current shift. Example: busy 31 and free 90 against an hour of
		/// 120 gives 121 &gt; 120 and a sample of 100*31/121 ≈ 25.6.
		/// </summary>
		private void UpdateProcedureStatistics(float deltaTime)
		{
			if (m_roomPersistentData.m_currentProcedureOwner != null || m_roomPersistentData.m_currentLyingPatient != null)
			{
				m_roomPersistentData.m_timeUsedLastHour += deltaTime;
			}
			else
			{
				m_roomPersistentData.m_timeFreeLastHour += deltaTime;
			}

			var hourLength = DayTime.Instance.IngameTimeHoursToRealTimeSeconds(1f);
			if (m_roomPersistentData.m_timeFreeLastHour + m_roomPersistentData.m_timeUsedLastHour > hourLength)
			{
				float percent;
				// Hospitalization rooms record bed occupancy instead of the accumulated time
				// ratio; the accumulated times then only decide when a sample is taken.
				if (m_roomPersistentData.m_roomType.Entry.HasTag("hospitalization"))
				{
					percent = GetBedReservationPercent(Hospital.Instance.m_floors[GetFloorIndex()]);
				}
				else
				{
					percent = 100f * m_roomPersistentData.m_timeUsedLastHour / (m_roomPersistentData.m_timeFreeLastHour + m_roomPersistentData.m_timeUsedLastHour);
				}
				if (DayTime.Instance.GetShift() == Shift.DAY)
				{
					AddUsageStatisticDay(percent);
				}
				else
				{
					AddUsageStatisticNight(percent);
				}
				// Time beyond the hour boundary is dropped, not carried into the next hour.
				m_roomPersistentData.m_timeUsedLastHour = 0;
				m_roomPersistentData.m_timeFreeLastHour = 0;
			}
		}

		/// <summary>
		/// Shifts the history left, dropping slot 0 and putting the newest sample in slot 11, then
		/// recomputes the mean over all 12 slots. Empty slots count as 0, so a single sample of 60
		/// after a fresh start gives an average of 5.
		/// </summary>
		private void AddUsageStatisticDay(float percent)
		{
			for (int statisticsIndex = 1; statisticsIndex < 12; statisticsIndex++)
			{
				m_roomPersistentData.m_usageStatisticsDay[statisticsIndex - 1] = m_roomPersistentData.m_usageStatisticsDay[statisticsIndex];
			}
			m_roomPersistentData.m_usageStatisticsDay[11] = percent;

			m_roomPersistentData.m_usageStatisticsAverageDay = 0;
			for (int statisticsIndex = 0; statisticsIndex < 12; statisticsIndex++)
			{
				m_roomPersistentData.m_usageStatisticsAverageDay += m_roomPersistentData.m_usageStatisticsDay[statisticsIndex] / 12;
			}
		}

		/// <summary>
		/// Works like AddUsageStatisticDay on the separate night array and average.
		/// </summary>
		private void AddUsageStatisticNight(float percent)
		{
			for (int statisticsIndex = 1; statisticsIndex < 12; statisticsIndex++)
			{
				m_roomPersistentData.m_usageStatisticsNight[statisticsIndex - 1] = m_roomPersistentData.m_usageStatisticsNight[statisticsIndex];
			}
			m_roomPersistentData.m_usageStatisticsNight[11] = percent;

			m_roomPersistentData.m_usageStatisticsAverageNight = 0;
			for (int statisticsIndex = 0; statisticsIndex < 12; statisticsIndex++)
			{
				m_roomPersistentData.m_usageStatisticsAverageNight += m_roomPersistentData.m_usageStatisticsNight[statisticsIndex] / 12;
			}
		}

		/// <summary>
		/// Converts a floor position to mask coordinates. Positions outside the bounding box return
		/// false, and positions inside return the mask bit, so gaps and cropped tiles count as
		/// outside; every tile scan below relies on this filter.
		/// </summary>
		public bool IsPositionInRoom(Vector2i position)
		{
			var modelDataPosition = position - m_roomPersistentData.m_positionBottom;
			if (modelDataPosition.m_x < 0 || modelDataPosition.m_x >= m_roomPersistentData.m_coveredTiles.m_sizeX ||
				modelDataPosition.m_y < 0 || modelDataPosition.m_y >= m_roomPersistentData.m_coveredTiles.m_sizeY)
			{
				return false;
			}
			return m_roomPersistentData.m_coveredTiles.m_data[modelDataPosition.m_x, modelDataPosition.m_y];
		}

		/// <summary>
		/// Patients with a lab specialist go to the lab queue and all others to the main queue. A
		/// character already queued is not added twice, then deleted entries are purged and the
		/// queue is re-sorted by priority. The character must carry a BehaviorPatient, since its
		/// state is read without a check.
		/// </summary>
		public void EnqueueCharacter(Entity character)
		{
			if (character.GetComponent<BehaviorPatient>().m_state.m_labSpecialist != null)
			{
				if (!m_roomPersistentData.m_characterQueueLab.Contains(character))
					m_roomPersistentData.m_characterQueueLab.Add(character);

				CheckQueue(m_roomPersistentData.m_characterQueueLab);
				SortQueue(m_roomPersistentData.m_characterQueueLab);
			}
			else
			{
				if (!m_roomPersistentData.m_characterQueue.Contains(character))
					m_roomPersistentData.m_characterQueue.Add(character);

				CheckQueue(m_roomPersistentData.m_characterQueue);
				SortQueue(m_roomPersistentData.m_characterQueue);

				// With more than three waiting in the main queue, the volume is set to the event's
				// VolumeDB plus the queue length, e.g. -20 with 5 waiting becomes -15.
				if (m_roomPersistentData.m_characterQueue.Count > 3 && m_soundEvent != null)
				{
					m_soundEvent.SetVolume(m_soundEvent.m_soundEvent.VolumeDB + m_roomPersistentData.m_characterQueue.Count);
				}
			}
		}

		public void DequeueCharacter(Entity character)
		{
			// The queue length used here is measured before the character is removed, so the
			// fade-out triggers when exactly three were queued before this call.
			if (m_soundEvent != null)
			{
				m_soundEvent.SetVolume(m_soundEvent.m_soundEvent.VolumeDB + m_roomPersistentData.m_characterQueue.Count);
				if (m_roomPersistentData.m_characterQueue.Count == 3)
				{
					m_soundEvent.FadeOut(2f);
					m_soundEvent = null;
				}
			}
			if (m_roomPersistentData.m_characterQueueLab.Contains(character))
				m_roomPersistentData.m_characterQueueLab.Remove(character);
			if (m_roomPersistentData.m_characterQueue.Contains(character))
				m_roomPersistentData.m_characterQueue.Remove(character);

			// Removal keeps the remaining order, so only the purge is needed and no re-sort.
			CheckQueue(m_roomPersistentData.m_characterQueueLab);
			CheckQueue(m_roomPersistentData.m_characterQueue);
		}

		/// <summary>
		/// True when both queues are empty or the character is at the head of either queue.
		/// Otherwise each queue is walked from the front: entries that are not waiting (sitting or
		/// standing idle) are passed over, but the first waiting entry other than the character
		/// stops that queue. Example: [A walking, character] returns true, while [A sitting,
		/// character] does not in that queue.
		/// </summary>
		public bool IsCharactersTurn(Entity character)
		{
			if (m_roomPersistentData.m_characterQueue.Count == 0 && m_roomPersistentData.m_characterQueueLab.Count == 0)
			{
				return true;
			}
			if (m_roomPersistentData.m_characterQueue.Count > 0 && m_roomPersistentData.m_characterQueue[0] == character)
				return true;
			if (m_roomPersistentData.m_characterQueueLab.Count > 0 && m_roomPersistentData.m_characterQueueLab[0] == character)
				return true;
			foreach (EntityIDPointer<Entity> queuedChar in m_roomPersistentData.m_characterQueueLab)
			{
				var bPatient = queuedChar.GetEntity().GetComponent<BehaviorPatient>();

				if (bPatient.m_state.m_patientState == PatientState.WaitingSitting || bPatient.m_state.m_patientState == PatientState.WaitingStandingIdle)
				{
					if (queuedChar != character)
					{
						break;
					}
				}
				if (queuedChar == character)
					return true;
			}
			foreach (EntityIDPointer<Entity> queuedChar in m_roomPersistentData.m_characterQueue)
			{
				var bPatient = queuedChar.GetEntity().GetComponent<BehaviorPatient>();

				if (bPatient.m_state.m_patientState == PatientState.WaitingSitting || bPatient.m_state.m_patientState == PatientState.WaitingStandingIdle)
				{
					if (queuedChar != character)
					{
						break;
					}
				}
				if (queuedChar == character)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Removes entries whose entity no longer exists and keeps the order of the rest, e.g. [A,
		/// dead, dead, B] becomes [A, B] with two errors logged.
		/// </summary>
		public void CheckQueue(List<EntityIDPointer<Entity>> characterQueue)
		{
			for (int i = 0; i < characterQueue.Count; )
			{
				if (characterQueue[i].CheckEntity())
				{
					i++;
				}
				else
				{
					LogError("Room queue had a deleted character.");
					characterQueue.RemoveAt(i);
					//Does not increment the counter as the removal of the object has changed the index of the next one.
				}
			}
		}

		/// <summary>
		/// Higher priority values sort first (priority 3 before 1), and entities without a
		/// BehaviorPatient go to the end. List.Sort is not stable, so characters with equal
		/// priority may change their arrival order.
		/// </summary>
		private static int ComparePriorities(EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2)
		{
			var bPatient1 = character1.GetEntity().GetComponent<BehaviorPatient>();
			var bPatient2 = character2.GetEntity().GetComponent<BehaviorPatient>();
			if (bPatient1 == null && bPatient2 == null)
			{
				return 0;
			}
			if (bPatient1 == null)
			{
				return 1;
			}
			if (bPatient2 == null)
			{
				return -1;
			}
			return (int)bPatient1.m_state.m_priority > (int)bPatient2.m_state.m_priority ? -1 : (bPatient1.m_state.m_priority == bPatient2.m_state.m_priority ? 0 : 1);
		}

		public void SortQueue(List<EntityIDPointer<Entity>> characterQueue)
		{
			characterQueue.Sort(ComparePriorities);
		}

		/// <summary>
		/// Rebuilds all cached geometry from the mask and marks the entity dirty. The size check
		/// compares the sorted sides, so a rotated room gets the same result: the longer side must
		/// be at least MinWidth+1 and the shorter at least MinHeight+1. For example, MinWidth 3,
		/// MinHeight 2 and a 5x2 area give 5 ≥ 4 but 2 &lt; 3, so the room is invalid.
		/// </summary>
		public void CacheData()
		{
			m_tileCount = m_roomPersistentData.m_coveredTiles.GetValueCount();
			var areaSegment = m_roomPersistentData.m_coveredTiles.GetBiggestArea();
			m_biggestArea = new Range2i(areaSegment.m_start + m_roomPersistentData.m_positionBottom, areaSegment.m_end + m_roomPersistentData.m_positionBottom);
			m_center = (m_biggestArea.GetCenter()).subtract(new Vector2f(0.5f, 0.5f));
			var roomClosed = m_biggestArea.m_end;
			// Top is the corner of the biggest area moved one tile back on each axis.
			m_top = new Vector2f(roomClosed.m_x - 1, roomClosed.m_y - 1);
			int smallerSize = Math.Min(areaSegment.GetSize().m_x, areaSegment.GetSize().m_y);
			int biggerSize = Math.Max(areaSegment.GetSize().m_x, areaSegment.GetSize().m_y);
			m_sizeInvalid = m_roomPersistentData.m_roomType.Entry.MinWidth + 1 > biggerSize || m_roomPersistentData.m_roomType.Entry.MinHeight + 1 > smallerSize;
			SetDirty(true);
		}

		public int GetTileCount()
		{
			return m_tileCount;
		}

		public Vector2f GetCenter()
		{
			return m_center;
		}

		public Vector2f GetTop()
		{
			return m_top;
		}

		public Range2i GetBiggestAreaSegment()
		{
			return m_biggestArea;
		}

		/// <summary>
		/// Returns the room on that tile only when its room type entry matches, otherwise null.
		/// </summary>
		public static Room GetSimilarNeighbour(GameDBRoomType roomType, Vector2i position, Floor floor)
		{
			var room = floor.GetRoomTileSafe(position.m_x, position.m_y);
			if (room != null && room.m_roomPersistentData.m_roomType.Entry == roomType)
			{
				return room;
			}
			return null;
		}

		/// <summary>
		/// Grows the bounding box to the union with the range, copies the old mask at an offset and
		/// then marks the range as covered. Example: a room from (4,4) to (6,6) plus range
		/// (2,5)-(3,5) gets bottom (2,4), top (6,6) and a 5x3 mask; old cell (0,0) moves to (2,0)
		/// and range cells (0,1) and (1,1) are set.
		/// </summary>
		public void AddRange(Range2i range)
		{
			//Calculate bounds of the new array
			var newBottom = new Vector2i(Math.Min(m_roomPersistentData.m_positionBottom.m_x, range.m_start.m_x), Math.Min(m_roomPersistentData.m_positionBottom.m_y, range.m_start.m_y));
			var newTop = new Vector2i(Math.Max(m_roomPersistentData.m_positionTop.m_x, range.m_end.m_x), Math.Max(m_roomPersistentData.m_positionTop.m_y, range.m_end.m_y));

			//Copy old array content to new
			var deltabotton = m_roomPersistentData.m_positionBottom - newBottom;
			var oldData = m_roomPersistentData.m_coveredTiles;
			m_roomPersistentData.m_coveredTiles = new BoolArraySerializable(newTop.m_x - newBottom.m_x + 1, newTop.m_y - newBottom.m_y + 1, false);
			for (int x = 0; x < oldData.m_sizeX; x++)
			{
				for (int y = 0; y < oldData.m_sizeY; y++)
				{
					m_roomPersistentData.m_coveredTiles.m_data[x + deltabotton.m_x, y + deltabotton.m_y] = oldData.m_data[x, y];
				}
			}

			//Set new bounds and array content
			m_roomPersistentData.m_positionBottom = newBottom;
			// The new bounds must be stored before marking, because the loop below converts
			// positions using the new bottom corner.
			m_roomPersistentData.m_positionTop = newTop;
			for (int x = range.m_start.m_x; x <= range.m_end.m_x; x++)
			{
				for (int y = range.m_start.m_y; y <= range.m_end.m_y; y++)
				{
					m_roomPersistentData.m_coveredTiles.m_data[x - m_roomPersistentData.m_positionBottom.m_x, y - m_roomPersistentData.m_positionBottom.m_y] = true;
				}
			}

			CacheData();
		}

		/// <summary>
		/// Collects every object on covered tiles only, scanning x in the outer loop and y in the
		/// inner loop.
		/// </summary>
		public List<TileObject> GetAllObjects(Floor floor)
		{
			var tileObjects = new List<TileObject>();
			for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; x++)
			{
				for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; y++)
				{
					if (IsPositionInRoom(new Vector2i(x, y)))
					{
						tileObjects.AddRange(floor.m_tileObjects[x, y].GetAllObjects());
					}
				}
			}
			return tileObjects;
		}

		/// <summary>
		/// True at the first covered tile whose center object has the hospitalization tag and an
		/// owner with a HospitalizationComponent.
		/// </summary>
		public bool HasHospitalizedPatient(Floor floor)
		{
			for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; x++)
			{
				for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; y++)
				{
					if (IsPositionInRoom(new Vector2i(x, y))
						&& floor.m_tileObjects[x, y].m_centerObject != null
						&& floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization")
						&& floor.m_tileObjects[x, y].m_centerObject.Owner != null
						&& floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Like HasHospitalizedPatient, but only for a patient whose lunch is not ready yet.
		/// </summary>
		public bool HasHospitalizedHungryPatientForLunch(Floor floor)
		{
			for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; x++)
			{
				for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; y++)
				{
					if (IsPositionInRoom(new Vector2i(x, y))
						&& floor.m_tileObjects[x, y].m_centerObject != null
						&& floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization")
						&& floor.m_tileObjects[x, y].m_centerObject.Owner != null
						&& floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null
						&& !floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_lunchReady)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Also requires a user on the bed, medicine prescribed but not received, and a component
		/// reporting IsFree.
		/// </summary>
		public bool HasHospitalizedPatientForMedicine(Floor floor)
		{
			for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; x++)
			{
				for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; y++)
				{
					if (IsPositionInRoom(new Vector2i(x, y))
						&& floor.m_tileObjects[x, y].m_centerObject != null
						&& floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization")
						&& floor.m_tileObjects[x, y].m_centerObject.User != null
						&& floor.m_tileObjects[x, y].m_centerObject.Owner != null
						&& floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null
						&& floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_medicinePrescribed
						&& !floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_medicineReceived
						&& floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().IsFree())
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Also requires that the patient's assigned doctor is the given doctor and that rounds are
		/// unfinished; the owner's BehaviorPatient is read without a null check.
		/// </summary>
		public bool HasHospitalizedPatientForDoctorsRounds(Floor floor, Entity doctor)
		{
			for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; x++)
			{
				for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; y++)
				{
					if (IsPositionInRoom(new Vector2i(x, y))
						&& floor.m_tileObjects[x, y].m_centerObject != null
						&& floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization")
						&& floor.m_tileObjects[x, y].m_centerObject.User != null
						&& floor.m_tileObjects[x, y].m_centerObject.Owner != null
						&& floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null
						&& floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() == doctor
						&& !floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_finishedDoctorsRounds
						&& floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().IsFree())
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A check-up is due when the stored check-up time, converted from real seconds to in-game
		/// hours, exceeds the component's CheckUpTime().
		/// </summary>
		public bool HasHospitalizedPatientForPatientCheckUp(Floor floor)
		{
			for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; x++)
			{
				for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; y++)
				{
					if (IsPositionInRoom(new Vector2i(x, y)) && floor.m_tileObjects[x, y].m_centerObject != null)
					{
						var tileObject = floor.m_tileObjects[x, y].m_centerObject;
						if (tileObject.HasTag("hospitalization")
							&& tileObject.User != null
							&& tileObject.Owner != null)
						{
							var patientOwner = tileObject.Owner;
							if (patientOwner.GetComponent<HospitalizationComponent>() != null && DayTime.Instance.RealTimeSecondsToIngameTimeHours(patientOwner.GetComponent<HospitalizationComponent>().m_state.m_checkUpTime) > patientOwner.GetComponent<HospitalizationComponent>().CheckUpTime())
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Clears covered tiles in the inclusive rectangle but does not shrink the bounding box, so
		/// later scans still walk the old box and rely on IsPositionInRoom to skip cleared tiles.
		/// </summary>
		public void Crop(Vector2i start, Vector2i end)
		{
			for (int x = start.m_x; x <= end.m_x; x++)
			{
				for (int y = start.m_y; y <= end.m_y; y++)
				{
					var position = new Vector2i(x, y);
					if (IsPositionInRoom(position))
					{
						var modelDataPosition = position - m_roomPersistentData.m_positionBottom;
						m_roomPersistentData.m_coveredTiles.m_data[modelDataPosition.m_x, modelDataPosition.m_y] = false;
					}
				}
			}
			CacheData();
		}

		/// <summary>
		/// Counts valid objects that carry all of the given tags.
		/// </summary>
		public int GetObjectCountWithTags(String[] tags, Floor floor)
		{
			int result = 0;
			for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; x++)
			{
				for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; y++)
				{
					if (IsPositionInRoom(new Vector2i(x, y)))
					{
						foreach (var tileObject in floor.m_tileObjects[x, y].GetAllObjects())
						{
							if (tileObject.HasAllTags(tags) && tileObject.IsValid())
							{
								result++;
							}
							// As a side effect of counting, any object whose department differs
							// from the room's is removed from its old department and assigned to
							// the room's, and is added to that department's list unless already
							// present.
							if (tileObject.m_state.m_department.GetEntity() != m_roomPersistentData.m_department.GetEntity())
							{
								Debug.LogWarning("Object in a room detached from department!" + tileObject);
								tileObject.m_state.m_department.GetEntity().RemoveObject(tileObject);
								tileObject.m_state.m_department = m_roomPersistentData.m_department.GetEntity();
								if (!tileObject.m_state.m_department.GetEntity().m_departmentPersistentData.m_objects.Contains(tileObject))
								{
									tileObject.m_state.m_department.GetEntity().AddObject(tileObject);
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Calculates percent occupation of bed slots in this room.
		/// </summary>
		/// <returns></returns>
		public float GetBedReservationPercent(Floor floor)
		{
			// Valid hospitalization objects form the capacity, and ones with an owner or a user
			// count as used; e.g. 3 used of 4 valid gives 75, and no valid beds gives 0.
			int validCount = 0;
			int usedCount = 0;
			for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; x++)
			{
				for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; y++)
				{
					if (IsPositionInRoom(new Vector2i(x, y)))
					{
						foreach (var tileObject in floor.m_tileObjects[x, y].GetAllObjects())
						{
							if (tileObject.HasTag("hospitalization"))
							{
								if (tileObject.IsValid())
								{
									validCount++;
								}
								if (tileObject.Owner != null || tileObject.User != null)
								{
									usedCount++;
								}
							}
						}
					}
				}
			}
			if (validCount == 0)
			{
				return 0f;
			}
			return (100f * usedCount) / validCount;
		}

		/// <summary>
		/// Returns the first valid match in scan order (x outer, y inner), or null when none
		/// exists.
		/// </summary>
		public TileObject GetFirstObjectWithTag(String tag, Floor floor)
		{
			for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; x++)
			{
				for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; y++)
				{
					if (IsPositionInRoom(new Vector2i(x, y)))
					{
						foreach (var tileObject in floor.m_tileObjects[x, y].GetAllObjects())
						{
							if (tileObject.HasTag(tag) && tileObject.IsValid())
							{
								return tileObject;
							}
						}
					}
				}
			}
			return null;
		}

		public Range2i GetRange()
		{
			return new Range2i(m_roomPersistentData.m_positionBottom, m_roomPersistentData.m_positionTop);
		}

		/// <summary>
		/// Each call adds one, and the first call for a type stores 1.
		/// </summary>
		public void CountNearbyRoomType(GameDBRoomType type)
		{
			if (!m_roomPersistentData.m_nearbyRoomTypeCount.ContainsKey(type))
			{
				m_roomPersistentData.m_nearbyRoomTypeCount.Put(type, 1);
			}
			else
			{
				m_roomPersistentData.m_nearbyRoomTypeCount.Put(type, m_roomPersistentData.m_nearbyRoomTypeCount[type] + 1);
			}
		}

		/// <summary>
		/// Resets and recounts the covered tiles whose center object has the sitting tag.
		/// </summary>
		public void CountChairs(Floor floor)
		{
			m_roomPersistentData.m_chairCount = 0;
			for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; x++)
			{
				for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; y++)
				{
					if (IsPositionInRoom(new Vector2i(x, y)) && floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag("sitting"))
					{
						m_roomPersistentData.m_chairCount++;
					}
				}
			}
		}

		/// <summary>
		/// Every call restarts the timer at 2.5, but recomputes the light only when switching it
		/// on; while it is on, UpdateLightFading takes over once the timer drops below 1.
		/// </summary>
		public void ActivateCharacterLight()
		{
			m_roomPersistentData.m_characterLightTimer = CHARACTER_LIGHT_TIMER;
			if (!m_roomPersistentData.m_characterLightOn)
			{
				UpdateLightLevel(Hospital.Instance.GetCurrentFloor());
			}
			m_roomPersistentData.m_characterLightOn = true;
		}

		/// <summary>
		/// Rebuilds the RGB level from scratch: first the character part, 255 times the timer
		/// capped at 1, then each enabled light object on covered tiles. Nothing is clamped, so the
		/// totals can exceed 255.
		/// </summary>
		public void UpdateLightLevel(Floor floor)
		{
			m_roomPersistentData.m_lightLevel[0] = 0;
			m_roomPersistentData.m_lightLevel[1] = 0;
			m_roomPersistentData.m_lightLevel[2] = 0;
			if (m_roomPersistentData.m_characterLightTimer > 0)
			{
				var lightPart = (int)(255f * Math.Min(1f, m_roomPersistentData.m_characterLightTimer));
				m_roomPersistentData.m_lightLevel[0] += lightPart;
				m_roomPersistentData.m_lightLevel[1] += lightPart;
				m_roomPersistentData.m_lightLevel[2] += lightPart;
			}
			for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; x++)
			{
				for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; y++)
				{
					if (IsPositionInRoom(new Vector2i(x, y)))
					{
						foreach (var tileObject in floor.m_tileObjects[x, y].GetAllObjects())
						{
							// An object adds all three channels only when its red level is above
							// zero; each channel uses integer division by 12, so red 255 adds 21.
							if (tileObject.m_state.m_gameDBObject.Entry.LightLevelRed > 0 && tileObject.m_state.m_lightEnabled)
							{
								m_roomPersistentData.m_lightLevel[0] += tileObject.m_state.m_gameDBObject.Entry.LightLevelRed / 12;
								m_roomPersistentData.m_lightLevel[1] += tileObject.m_state.m_gameDBObject.Entry.LightLevelGreen / 12;
								m_roomPersistentData.m_lightLevel[2] += tileObject.m_state.m_gameDBObject.Entry.LightLevelBlue / 12;
							}
						}
					}
				}
			}
		}

		public int GetFloorIndex()
		{
			return m_roomPersistentData.m_floorIndex;
		}

		/// <summary>
		/// Adds one localized line per validity flag that is set. Procedure and hospitalization
		/// rooms not tagged stat_lab also show day usage, and night usage unless they accept
		/// outpatients.
		/// </summary>
		public string GetValidationText()
		{
			var stringBuilder = new StringBuilder();
			if ((m_roomPersistentData.m_valid & RoomValidity.MISSING_EQUIPMENT) > 0)
			{
				stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_MISSING_EQUIPMENT"));
				stringBuilder.Append("\n");
			}
			if ((m_roomPersistentData.m_valid & RoomValidity.INACCESSIBLE) > 0)
			{
				stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_INACCESSIBLE"));
				stringBuilder.Append("\n");
			}
			if ((m_roomPersistentData.m_valid & RoomValidity.INACCESSIBLE_PATIENTS) > 0)
			{
				stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_INACCESSIBLE_PATIENTS"));
				stringBuilder.Append("\n");
			}
			if ((m_roomPersistentData.m_valid & RoomValidity.MISSING_STAFF) > 0)
			{
				stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_MISSING_STAFF"));
				stringBuilder.Append("\n");
			}
			if ((m_roomPersistentData.m_valid & RoomValidity.DEPARTMENT_CLOSED) > 0)
			{
				stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("UI_DEPARTMENT_CLOSED"));
				stringBuilder.Append("\n");
			}
			if ((m_roomPersistentData.m_roomType.Entry.AccessRights == AccessRights.PATIENT_PROCEDURE
				|| m_roomPersistentData.m_roomType.Entry.HasTag("hospitalization"))
				&& !m_roomPersistentData.m_roomType.Entry.HasTag("stat_lab"))
			{
				// The average is multiplied by StatisticsMultiplier when that is positive,
				// truncated and clamped to 0..100, e.g. 30 × 2.5 = 75, while 50 × 3 = 150 becomes
				// 100.
				int lowTime = Math.Max(0, Math.Min(100, (int)(m_roomPersistentData.m_roomType.Entry.StatisticsMultiplier > 0 ? m_roomPersistentData.m_usageStatisticsAverageDay * m_roomPersistentData.m_roomType.Entry.StatisticsMultiplier : m_roomPersistentData.m_usageStatisticsAverageDay)));
				int highTime = Math.Max(0, Math.Min(100, (int)(m_roomPersistentData.m_roomType.Entry.StatisticsMultiplier > 0 ? m_roomPersistentData.m_usageStatisticsAverageNight * m_roomPersistentData.m_roomType.Entry.StatisticsMultiplier : m_roomPersistentData.m_usageStatisticsAverageNight)));
				stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_USAGE_DAY")); stringBuilder.Append(lowTime); stringBuilder.Append("%");
				stringBuilder.Append("\n");
				if (!m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients)
				{
					stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("UI_ROOM_USAGE_NIGHT")); stringBuilder.Append(highTime); stringBuilder.Append("%");
					stringBuilder.Append("\n");
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Compares with ==, so only OK or exactly one of the three listed flags counts; a value
		/// with several flags combined returns false.
		/// </summary>
		public bool GetEquipmentOk()
		{
			return m_roomPersistentData.m_valid == RoomValidity.OK || m_roomPersistentData.m_valid == RoomValidity.INACCESSIBLE_PATIENTS || m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF || m_roomPersistentData.m_valid == RoomValidity.DEPARTMENT_CLOSED;
		}

		/// <summary>
		/// True when this room's type entry appears among the procedure's required room types.
		/// </summary>
		public bool AllowsProcedure(GameDBProcedure procedure)
		{
			foreach (var requiredProcedure in procedure.RequiredRoomTypes)
			{
				if (requiredProcedure.Entry == m_roomPersistentData.m_roomType.Entry)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Counts the covered tiles whose attachment is tagged pc and has a workspace owner for the
		/// given shift, using the floor from the room's stored floor index.
		/// </summary>
		public int GetEmployeeCount(Shift shift)
		{
			var floor = Hospital.Instance.m_floors[m_roomPersistentData.m_floorIndex];
			int result = 0;
			for (int x = m_roomPersistentData.m_positionBottom.m_x; x <= m_roomPersistentData.m_positionTop.m_x; x++)
			{
				for (int y = m_roomPersistentData.m_positionBottom.m_y; y <= m_roomPersistentData.m_positionTop.m_y; y++)
				{
					if (IsPositionInRoom(new Vector2i(x, y)) && floor.m_tileObjects[x, y].m_attachmentObject != null && floor.m_tileObjects[x, y].m_attachmentObject.HasTag("pc") && floor.m_tileObjects[x, y].m_attachmentObject.GetWorkspaceOwner(shift) != null)
					{
						result++;
					}
				}
			}
			return result;
		}
	}
}
