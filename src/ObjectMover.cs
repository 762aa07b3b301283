/*
 * Moves one tile or composite object by picking it up from the floor and remembering where it was,
 * so a cancelled move can put it back. A pick-up removes the object, dirties all floor objects,
 * counts a STAT_MOVE_OBJ statistic and has MapEditorController update around the old position.
 * CancelMoveObject re-adds it from the stored entry, position, orientation and color, while the
 * Placed methods destroy the held instance and clear the reference.
 */
using GLib;
using Solrelix;
using UnityEngine;

public class ObjectMover
{
    public TileObject m_movedObject;
    public CompositeObject m_movedCompositeObject;

    public Vector2i m_originalPosition;
    public Direction m_originalOrientation;

    public ObjectMover() { }

    public void PickUpObject(TileObject tileObject, Floor floor)
    {
        this.m_movedObject = tileObject;
        this.m_originalPosition = tileObject.m_state.m_position;
        this.m_originalOrientation = tileObject.Orientation;

        floor.RemoveObjectsGradually(m_originalPosition, false, false);
        floor.DirtyAllObjects();
        PlayerStatistics.Instance.IncrementStatistic("STAT_MOVE_OBJ", 1);
        MapEditorController.sm_instance.UpdateAfterObject(floor, m_originalPosition);
    }

	/// <summary>
	/// Pick up a composite object.
	/// </summary>
    public void PickUpCompositeObject(CompositeObject compositeObject, Floor floor)
    {
        this.m_movedCompositeObject = compositeObject;
        this.m_originalPosition = compositeObject.m_compositeObjectPersistentData.m_position;
        this.m_originalOrientation = compositeObject.m_compositeObjectPersistentData.m_orientation;

        // Removal is keyed by the first part's tile position, while the stored origin is the
        // composite's own position, which is used when re-adding it.
        floor.RemoveCompositeObjects(compositeObject.m_compositeObjectPersistentData.m_parts[0].GetEntity().m_state.m_position, false, false);
        floor.DirtyAllObjects();
        PlayerStatistics.Instance.IncrementStatistic("STAT_MOVE_OBJ", 1);
        MapEditorController.sm_instance.UpdateAfterObject(floor, m_originalPosition);
    }

	/// <summary>
	/// Cancels the object movement.
	/// </summary>
    public void CancelMoveObject(Floor floor)
    {
        // The plain object is checked first; a composite is restored only when no plain object is
        // held.
        if (m_movedObject != null)
        {
			// Add object back to its original position
            floor.AddObject(m_movedObject.m_state.m_gameDBObject.Entry, m_originalPosition, m_originalOrientation, m_movedObject.m_state.m_materialColor, null);
            MapEditorController.sm_instance.UpdateAfterObject(floor, m_originalPosition);
            m_movedObject = null;
        }
        else if (m_movedCompositeObject != null)
        {
            floor.AddCompositeObject(m_movedCompositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry, m_originalPosition, m_originalOrientation, m_movedCompositeObject.m_compositeObjectPersistentData.m_materialColor, null, false);
            m_movedCompositeObject = null;
        }
    }

    public void OnObjectPlaced()
    {
        // Clearing the reference after destroying the object means a later CancelMoveObject no
        // longer restores it.
        this.m_movedObject.Destroy();
        this.m_movedObject = null;
    }

    public void OnCompositeObjectPlaced()
    {
        this.m_movedCompositeObject.Destroy();
        this.m_movedCompositeObject = null;
    }
}
