/*
 * Picks a segment item prefab from the streaming asset manager for a segment's item type and
 * returns the prefab itself, not an instance. The three auto-resized types choose a size variant.
 * They use forcedSize when it names a size they support, and otherwise base the choice on how many
 * items share a column. The other types map directly to one fixed prefab. A type that no branch
 * matches leaves the result null.
 */
using UnityEngine;

public class SegmentItemFactory
{
    /// <summary>
    /// The constructor does nothing; all the work is in the static method.
    /// </summary>
    public SegmentItemFactory()
    {
    }

    /// <summary>
    /// forcedSize defaults to -1, meaning no forced size. Only 1, 2 and 4 are recognised, and which
    /// of these counts depends on the item type.
    /// </summary>
    public static Object CreateSegmentItem(SegmentItemType itemType, int countPerColumn, int itemCount,
        int forcedSize = -1)
    {
        Object segmentItem = null;
        // An item count of zero sends any type into this branch. An empty segment of a fixed type
        // such as SKILL therefore gets a plain small, medium or large item instead of its own
        // prefab.
        if (itemType == SegmentItemType.AUTOMATICALLY_RESIZED || itemCount == 0)
        {
            if (forcedSize == 1)
            {
                segmentItem = StreamingAssetManager.GetInstance().m_segmentItemSmallPrefab;
            }
            else if (forcedSize == 2)
            {
                segmentItem = StreamingAssetManager.GetInstance().m_segmentItemMediumPrefab;
            }
            else if (forcedSize == 4)
            {
                segmentItem = StreamingAssetManager.GetInstance().m_segmentItemLargePrefab;
            }
            else
            {
                // Fewer items per column give bigger items: 1 or less gives large, 2 gives medium,
                // and 3 or more gives small. For example, countPerColumn 2 with forcedSize -1
                // yields the medium prefab.
                if (countPerColumn <= 1)
                {
                    segmentItem = StreamingAssetManager.GetInstance().m_segmentItemLargePrefab;
                }
                else if (countPerColumn <= 2)
                {
                    segmentItem = StreamingAssetManager.GetInstance().m_segmentItemMediumPrefab;
                }
                else
                {
                    segmentItem = StreamingAssetManager.GetInstance().m_segmentItemSmallPrefab;
                }
            }
        }
        else if (itemType == SegmentItemType.AUTOMATICALLY_RESIZED_PERCENTAGE)
        {
            // The percentage variants have no small size, so forcedSize 1 falls through to the
            // count-based choice below.
            if (forcedSize == 2)
            {
                segmentItem = StreamingAssetManager.GetInstance().m_segmentItemMediumPercentagePrefab;
            }
            else if (forcedSize == 4)
            {
                segmentItem = StreamingAssetManager.GetInstance().m_segmentItemLargePercentagePrefab;
            }
            else
            {
                // Only one item per column (or fewer) gets the large percentage item; any larger
                // count gets medium.
                if (countPerColumn <= 1)
                {
                    segmentItem = StreamingAssetManager.GetInstance().m_segmentItemLargePercentagePrefab;
                }
                else
                {
                    segmentItem = StreamingAssetManager.GetInstance().m_segmentItemMediumPercentagePrefab;
                }
            }
        }
        else if (itemType == SegmentItemType.AUTOMATICALLY_RESIZED_PATIENT_PORTRAIT)
        {
            // Same sizing rules as the percentage branch, using the portrait-with-stars prefabs.
            if (forcedSize == 2)
            {
                segmentItem = StreamingAssetManager.GetInstance().m_segmentItemPortraitStarsMediumPrefab;
            }
            else if (forcedSize == 4)
            {
                segmentItem = StreamingAssetManager.GetInstance().m_segmentItemPortraitStarsLargePrefab;
            }
            else
            {
                if (countPerColumn <= 1)
                {
                    segmentItem = StreamingAssetManager.GetInstance().m_segmentItemPortraitStarsLargePrefab;
                }
                else
                {
                    segmentItem = StreamingAssetManager.GetInstance().m_segmentItemPortraitStarsMediumPrefab;
                }
            }
        }
        else
        {
            // Any type not matched by a case leaves segmentItem null.
            switch (itemType)
            {
                case SegmentItemType.SKILL:
                    segmentItem = StreamingAssetManager.GetInstance().m_segmentItemSkillPrefab;
                    break;
                case SegmentItemType.PORTRAIT_DOCTOR:
                // Each selectable variant shares the prefab of its plain portrait type; nothing
                // here tells them apart.
                case SegmentItemType.PORTRAIT_DOCTOR_SELECTABLE:
                    segmentItem = StreamingAssetManager.GetInstance().m_segmentItemPortraitDoctorPrefab;
                    break;
                case SegmentItemType.PORTRAIT_NURSE:
                case SegmentItemType.PORTRAIT_NURSE_SELECTABLE:
                    segmentItem = StreamingAssetManager.GetInstance().m_segmentItemPortraitNursePrefab;
                    break;
                case SegmentItemType.CHARACTER_LEVEL_DOCTOR:
                    segmentItem = StreamingAssetManager.GetInstance().m_prefabCharacterLevelPanelDoctor;
                    break;
                case SegmentItemType.CHARACTER_LEVEL_NURSE:
                    segmentItem = StreamingAssetManager.GetInstance().m_prefabCharacterLevelPanelNurse;
                    break;
                case SegmentItemType.CHARACTER_LEVEL_LAB_SPECIALIST:
                    segmentItem = StreamingAssetManager.GetInstance().m_prefabCharacterLevelPanelLabSpecialist;
                    break;
                case SegmentItemType.CHARACTER_LEVEL_JANITOR:
                    segmentItem = StreamingAssetManager.GetInstance().m_prefabCharacterLevelPanelJanitor;
                    break;
                // Always uses the large stars portrait, with none of the size selection the
                // resized patient-portrait branch does.
                case SegmentItemType.PORTRAIT_PATIENT:
                    segmentItem = StreamingAssetManager.GetInstance().m_segmentItemPortraitStarsLargePrefab;
                    break;
            }
        }

        return segmentItem;
    }
}
