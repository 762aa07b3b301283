/*
 * Keeps the editor's prefab data in a singleton that persists across scene loads. Dev prefabs from
 * streaming assets and user prefabs from persistent data are loaded into dictionaries keyed by
 * file name. SetUserPrefab turns one prefab into four orientation copies that GetUserPrefabCopy
 * serves by direction. FillInPrefabsForDirections needs LoadDevPrefabs to have run first, since it
 * reads each database prefab's NW file from m_devPrefabs and fills missing directions by clockwise
 * rotation.
 */
using GLib;
using Solrelix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class PrefabManager : MonoBehaviour
{
    public static PrefabManager sm_instance;

    public Prefab m_selectedPrefab;
    public Prefab m_prefabCopyNW;
    public Prefab m_prefabCopyNE;
    public Prefab m_prefabCopySE;
    public Prefab m_prefabCopySW;
    public GameDBPrefabObject m_selectedGameDBPrefab = null;

    public Dictionary<string, Prefab> m_devPrefabs;
    public Dictionary<string, Prefab> m_userPrefabs;

    public void Awake()
    {
        // The first instance becomes sm_instance; any later one destroys its own GameObject.
        if (sm_instance == null)
        {
            sm_instance = this;
        }
        else if(sm_instance != this)
        {
            Destroy(this.gameObject);
        }

        DontDestroyOnLoad(this.gameObject);
    }
	
	/// <summary>
	/// Loads the user prefabs.
	/// </summary>
	public void LoadUserPrefabs()
	{
		m_userPrefabs = new Dictionary<string, Prefab>();
		var folderPath = Path.Combine(Application.persistentDataPath, "Prefabs");

		if (!System.IO.File.Exists (folderPath)) {
			Directory.CreateDirectory (folderPath);
		}

		var folderInfo = new DirectoryInfo(folderPath);
		FileInfo[] prefabFiles = folderInfo.GetFiles("*.*");

		foreach(FileInfo file in prefabFiles)
		{
			// Only names ending in xml are loaded, keyed by the bare file name such as lobby.xml.
			// Files for which GameSave.LoadPrefab returns null are skipped.
			if(file.Name.EndsWith("xml"))
			{
				var prefab = GameSave.LoadPrefab(folderPath+"/"+file.Name);
				if(prefab != null)
				{
					m_userPrefabs[file.Name] = prefab;
				}
			}
		}
	}

	/// <summary>
	/// Loads the dev prefabs.
	/// </summary>
    public void LoadDevPrefabs()
    {
        m_devPrefabs = new Dictionary<string, Prefab>();
        var folderPath = Path.Combine(Application.streamingAssetsPath, "Prefabs");

        // Only in the editor is the folder created and each file's attributes reset to Normal,
        // which clears flags such as read-only before loading.
        if(Application.isEditor)
        {
            if (!System.IO.File.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        var folderInfo = new DirectoryInfo(folderPath);
        FileInfo[] prefabFiles = folderInfo.GetFiles("*.*");

        StringBuilder sb = new StringBuilder();

        foreach (FileInfo file in prefabFiles)
        {
            if (file.Name.EndsWith("xml"))
            {
                if (Application.isEditor)
                {
                    System.IO.File.SetAttributes(folderPath + "/" + file.Name, FileAttributes.Normal);
                }

                var prefab = GameSave.LoadPrefab(folderPath + "/" + file.Name);
                if (prefab != null)
                {
                    m_devPrefabs[file.Name] = prefab;
                    sb.Append(file.Name + " - cost " + m_devPrefabs[file.Name].m_costEstimation + "\n");
                }
            }
        }
        // Logs one line per loaded prefab with its cost estimate.
        Debug.Log(sb.ToString());
    }

	/// <summary>
	/// Sets the user prefab.
	/// </summary>
	/// <param name="prefab">Prefab.</param>
    public void SetUserPrefab(Prefab prefab)
    {
        // Clears the database prefab selection, then builds each copy by rotating the previous one
        // 90 degrees clockwise: NW as given, then NE, SE and SW.
        this.m_selectedGameDBPrefab = null;
        this.m_prefabCopyNW = prefab;
        this.m_prefabCopyNE = m_prefabCopyNW.Rotate90CW();
        this.m_prefabCopySE = m_prefabCopyNE.Rotate90CW();
        this.m_prefabCopySW = m_prefabCopySE.Rotate90CW();
    }

    /// <summary>
    /// Any direction other than the four diagonals, such as N, throws ArgumentOutOfRangeException.
    /// </summary>
    public Prefab GetUserPrefabCopy(Direction direction)
    {
        switch(direction)
        {
            case Direction.NE: return m_prefabCopyNE;
            case Direction.SW: return m_prefabCopySW;
            case Direction.SE: return m_prefabCopySE;
            case Direction.NW: return m_prefabCopyNW;
            default: throw new ArgumentOutOfRangeException("direction", direction, null);
        }
    }

    /// <summary>
    /// An entry without an NW name is logged and skipped. A NE or SE name that is set, not
    /// generated and loaded is used as is. An empty or generated name is filled by rotating the
    /// previous direction: NW clinic.xml with the others empty gives generated_ne_clinic.xml,
    /// generated_se_clinic.xml and generated_sw_clinic.xml, each one turn further, all stored in
    /// m_devPrefabs.
    /// </summary>
    public void FillInPrefabsForDirections()
    {
        foreach(var gdbPrefab in Database.Instance.GetEntries<GameDBPrefabObject>())
        {
            if (gdbPrefab.PrefabNW == null)
            {
                Debug.LogError("Prefab is missing NW direction: " + gdbPrefab.DatabaseID);
                continue;
            }
            var prefabNW = m_devPrefabs[gdbPrefab.PrefabNW];
            var prefabNE = (!String.IsNullOrEmpty(gdbPrefab.PrefabNE) && !gdbPrefab.PrefabNE.StartsWith("generated_ne_") && m_devPrefabs.ContainsKey(gdbPrefab.PrefabNE)) ? m_devPrefabs[gdbPrefab.PrefabNE] : null;
            var prefabSE = (!String.IsNullOrEmpty(gdbPrefab.PrefabSE) && !gdbPrefab.PrefabSE.StartsWith("generated_se_") && m_devPrefabs.ContainsKey(gdbPrefab.PrefabSE)) ? m_devPrefabs[gdbPrefab.PrefabSE] : null;

            // Names that already carry the generated prefix are rebuilt and overwritten under the
            // same key, so running this again does not stack prefixes.
            if (String.IsNullOrEmpty(gdbPrefab.PrefabNE) || gdbPrefab.PrefabNE.StartsWith("generated_ne_"))
            {
                prefabNE = prefabNW.Rotate90CW();
                if (String.IsNullOrEmpty(gdbPrefab.PrefabNE))
                {
                    gdbPrefab.SetPrefabNE("generated_ne_" + gdbPrefab.PrefabNW);
                }
                m_devPrefabs[gdbPrefab.PrefabNE] = prefabNE;
            }

            if (String.IsNullOrEmpty(gdbPrefab.PrefabSE) || gdbPrefab.PrefabSE.StartsWith("generated_se_"))
            {
                prefabSE = prefabNE.Rotate90CW();
                if (String.IsNullOrEmpty(gdbPrefab.PrefabSE))
                {
                    gdbPrefab.SetPrefabSE("generated_se_" + gdbPrefab.PrefabNW);
                }
                m_devPrefabs[gdbPrefab.PrefabSE] = prefabSE;
            }

            // SW rotates whichever SE is in use, loaded or generated; a named SW file without the
            // prefix is left as loaded.
            if (String.IsNullOrEmpty(gdbPrefab.PrefabSW) || gdbPrefab.PrefabSW.StartsWith("generated_sw_"))
            {
                var prefabSW = prefabSE.Rotate90CW();
                if (String.IsNullOrEmpty(gdbPrefab.PrefabSW))
                {
                    gdbPrefab.SetPrefabSW("generated_sw_" + gdbPrefab.PrefabNW);
                }
                m_devPrefabs[gdbPrefab.PrefabSW] = prefabSW;
            }
        }
    }

    public void FillInUserPrefabsForDirections()
    {

    }
}
