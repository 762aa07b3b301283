/*
 * Lists the .xml and .zip files of one folder as clickable rows that fill a file-name input field.
 * FillFileList rebuilds the rows and CreateFileButton binds each row to its index. OnButtonAction
 * copies the clicked name into the input, and a click on the row whose name is already there also
 * calls the delegate from SetFileListDelegate.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FileList : MonoBehaviour
{
    public delegate void FileListDelegate();

    public GameObject m_fileLabelPrefab;
    public GameObject m_inputFileName;
    List<GameObject> m_buttons;
    FileListDelegate m_fileListDelegate ;
    public void SetFileListDelegate(FileListDelegate fileListDelegate)
    {
        m_fileListDelegate = fileListDelegate;
    }

    public void FillFileList(string mapPath)
    {
        // Rows from a previous fill are destroyed first, so repeated calls do not stack rows.
        if (m_buttons != null)
        {
            foreach (GameObject button in m_buttons)
            {
                Destroy(button);
            }
        }
        m_buttons = new List<GameObject>();
        int i = 0;
        try
        {
            if (!File.Exists(mapPath))
            {
                Directory.CreateDirectory(mapPath);
            }
            DirectoryInfo info = new DirectoryInfo(mapPath);
            FileInfo[] files = info.GetFiles("*.*");
            foreach (FileInfo file in files)
            {
                // Only names ending in xml or zip are listed. i counts listed files only, so it
                // gives each row's slot and the final row count.
                if (file.Name.EndsWith("xml") || file.Name.EndsWith("zip"))
                {
                    CreateFileButton(i, file.Name, file.LastWriteTime.ToShortDateString()+" "+file.LastWriteTime.ToShortTimeString());
                    i++;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to create map directory " + mapPath + ", " + e.Message);
        }

        // Content height is 10 px plus 40 px per row, so 3 files give 130. Setting
        // normalizedPosition to (0, 1) scrolls back to the top.
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 10 + i * 40);
        gameObject.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
    }

    void CreateFileButton(int index, string filename, string date)
    {
        GameObject prefabInstance = (GameObject)Instantiate(m_fileLabelPrefab, new Vector3(0,0,0),Quaternion.identity);
        prefabInstance.transform.SetParent(gameObject.transform, false);
        prefabInstance.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
        prefabInstance.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
        // Rows stack downward 40 px apart: index 0 sits at y = -40 and index 2 at y = -120.
        prefabInstance.GetComponent<RectTransform>().anchoredPosition = new Vector2(10, -40 - 40 * index);
        // The prefab is expected to hold the name Text first and the date Text second.
        Text[] texts = prefabInstance.GetComponentsInChildren<Text>();
        texts[0].text = filename;
        texts[1].text = date;
        prefabInstance.GetComponent<Button>().onClick.AddListener(
            () => { OnButtonAction(index);
                return;
            }
        );
        m_buttons.Add(prefabInstance);
    }
    void Update()
    {
        // Clamps the vertical scroll position to 0..1 every frame, so the list is never left
        // scrolled past its ends.
        gameObject.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, System.Math.Max(System.Math.Min(gameObject.GetComponentInParent<ScrollRect>().normalizedPosition.y, 1), 0));
    }
    void OnButtonAction(int buttonIndex)
    {
        // The delegate fires only when the input already holds this row's name, and this check
        // runs before the input is rewritten.
        if (m_fileListDelegate != null && m_inputFileName.GetComponent<InputField>().text == m_buttons[buttonIndex].GetComponentInChildren<Text>().text)
        {
            m_fileListDelegate.Invoke();
        }
        m_inputFileName.GetComponent<InputField>().text = m_buttons[buttonIndex].GetComponentInChildren<Text>().text;
        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1);
    }
}
