/*
 * Fills the shared tooltip with database details about one building-mode item once the pointer has
 * hovered long enough. Init stores the item's type and database ID. In each Update after that,
 * when the HoverTooltipDelay on the same object reports that the delay has passed, the entry is
 * fetched from Database by that ID and passed to the tooltip component that matches the type.
 */
using UnityEngine;

public class BuildingModeButtonController : MonoBehaviour
{
    string m_itemDatabaseID;
    /// <summary>
    /// Stays NONE until Init runs, so Update does nothing for an uninitialised button.
    /// </summary>
    BuildingModeItemType m_itemType = BuildingModeItemType.NONE;

    public void Init(BuildingModeItemType itemType, string itemDatabaseID) {
        m_itemType = itemType;
        m_itemDatabaseID = itemDatabaseID;
    }

    public void Update() {
		// The type check comes first, so the HoverTooltipDelay lookup only happens after Init. The
		// tooltip data is refreshed every frame for as long as it should show.
		if( m_itemType != BuildingModeItemType.NONE && GetComponent<HoverTooltipDelay>().ShouldShowToolTip() ) {
			switch( m_itemType ) {
				case BuildingModeItemType.FLOOR: {
					GameDBFloorType floor = Database.Instance.GetEntry<GameDBFloorType>( m_itemDatabaseID );
					TooltipManager.Instance.GetTooltipComponent<TooltipFloor>().UpdateData( floor );
					break;
				}
				
			    case BuildingModeItemType.WALL: {
			        GameDBWall wall = Database.Instance.GetEntry<GameDBWall>(m_itemDatabaseID);
			        TooltipManager.Instance.GetTooltipComponent<TooltipWall>().UpdateData(wall);
			        break;
			    }

			    case BuildingModeItemType.DOOR: {
			        GameDBDoor door = Database.Instance.GetEntry<GameDBDoor>(m_itemDatabaseID);
			        TooltipManager.Instance.GetTooltipComponent<TooltipDoor>().UpdateData(door);
			        break;
			    }

			    case BuildingModeItemType.OBJECT: {
			        GameDBObject gameObj = Database.Instance.GetEntry<GameDBObject>(m_itemDatabaseID);
			        TooltipManager.Instance.GetTooltipComponent<TooltipObject>().UpdateData(gameObj);
			        break;
			    }

			    case BuildingModeItemType.PREFAB: {
			        GameDBPrefabObject prefab = Database.Instance.GetEntry<GameDBPrefabObject>(m_itemDatabaseID);
			        TooltipManager.Instance.GetTooltipComponent<TooltipPrefabObject>().UpdateData(prefab);
			        break;
			    }

			    case BuildingModeItemType.COMPOSITEOBJECT: {
			        GameDBCompositeObject obj = Database.Instance.GetEntry<GameDBCompositeObject>(m_itemDatabaseID);
			        TooltipManager.Instance.GetTooltipComponent<TooltipCompositeObject>().UpdateData(obj);
			        break;
			    }

			    case BuildingModeItemType.ROOM: {
			        GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(m_itemDatabaseID);
			        // A locked room type gets a plain text tooltip with this localization key
			        // instead of the room details.
			        if (Solrelix.InsuranceManager.Instance.IsRoomLocked(roomType)) {
			            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("DESC_ROOM_LOCKED");
			        } else {
			            TooltipManager.Instance.GetTooltipComponent<TooltipRoom>().UpdateData(roomType, true, false);
			        }
			        break;
			    }
			}
		}
    }
}
