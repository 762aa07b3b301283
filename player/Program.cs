// The start: registers a builder per scene, builds the splash scene and runs frames,
// reading commands one a line from a file named on the command line or from standard input.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        Scenes.Start();
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (!Run(line, Console.Out))
            {
                return 1;
            }
        }
        return 0;
    }

    // Runs one command; false when it is not understood.
    public static bool Run(string line, TextWriter output)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return true;
        }
        switch (words[0])
        {
            case "frames":
                Engine.RunFrames(int.Parse(words[1]));
                return true;
            case "click":
                GameObject target = Find(words[1]);
                if (target == null || !EventSystem.SimulateClick(target))
                {
                    output.WriteLine("click: nothing active at " + words[1]);
                }
                Engine.RunFrame();
                return true;
            case "hover":
                // The pointer comes to rest on the active object at the path, as a mouse moved there does.
                GameObject over = Find(words[1]);
                if (over == null)
                {
                    output.WriteLine("hover: nothing active at " + words[1]);
                }
                else
                {
                    EventSystem.SimulatePointerEnter(over);
                }
                Engine.RunFrame();
                return true;
            case "key":
                if (!Enum.TryParse(words[1], true, out KeyCode key) || !Enum.IsDefined(key))
                {
                    output.WriteLine("unknown key: " + words[1]);
                    return true;
                }
                Input.SimulateKeyDown(key);
                Engine.RunFrame();
                Input.SimulateKeyUp(key);
                Engine.RunFrame();
                return true;
            case "mouse":
                // The pointer moves onto the map: it leaves the UI object it was over.
                EventSystem.SimulatePointerExit();
                Input.SimulateMousePosition(new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0));
                if (words.Length > 3)
                {
                    Input.SimulateMouseButton(words.Length > 4 ? int.Parse(words[4]) : 0, words[3] == "down");
                }
                Engine.RunFrame();
                return true;
            case "scroll":
                Input.SimulateScroll(float.Parse(words[1]));
                Engine.RunFrame();
                return true;
            case "set":
                GameObject control = Find(words[1]);
                if (control == null || !Set(control, line.Substring(line.IndexOf(words[1]) + words[1].Length).Trim()))
                {
                    output.WriteLine("set: no input field, dropdown or slider to set at " + words[1]);
                }
                Engine.RunFrame();
                return true;
            case "screen":
                Screen(output);
                return true;
        }
        output.WriteLine("unknown command: " + line);
        return false;
    }

    // What typing, picking or dragging does on a control: an input field that takes typing gets the text, a dropdown the
    // option index, and a slider (a button that takes the pointer's place across it, as the options' rows do) a click
    // at that fraction (0 to 1) of its width.
    static bool Set(GameObject control, string value)
    {
        InputField field = control.GetComponent<InputField>();
        Dropdown dropdown = control.GetComponent<Dropdown>();
        if (field != null && field.isActiveAndEnabled && field.interactable && !field.readOnly)
        {
            field.text = value;
            return true;
        }
        if (dropdown != null && int.TryParse(value, out int index))
        {
            dropdown.value = index;
            return true;
        }
        if (field == null && dropdown == null && control.GetComponent<Button>() != null && float.TryParse(value, out float fraction))
        {
            RectTransform rect = control.GetComponent<RectTransform>();
            return EventSystem.SimulateClick(control, rect.TransformPoint(new Vector3((fraction - 0.5f) * rect.sizeDelta.x, 0, 0)));
        }
        return false;
    }

    // An active object by its path from a root object, such as "Canvas/Menu/ButtonNewGame";
    // "Name#2" is the second of the children called Name, as `screen` prints it.
    public static GameObject Find(string path)
    {
        string[] parts = path.Split('/');
        foreach (GameObject root in Engine.RootObjects.Where(r => r.name == parts[0] && r.activeInHierarchy))
        {
            Transform found = root.transform;
            foreach (string part in parts.Skip(1))
            {
                string[] nameIndex = part.Split('#');
                found = found == null ? null : Enumerable.Range(0, found.childCount).Select(found.GetChild)
                    .Where(c => c.name == nameIndex[0]).Skip(nameIndex.Length > 1 ? int.Parse(nameIndex[1]) - 1 : 0).FirstOrDefault();
            }
            if (found != null && found.gameObject.activeInHierarchy)
            {
                return found.gameObject;
            }
        }
        return null;
    }

    // Prints the active scene, then each active object's path with its visible text and the sounds it plays.
    public static void Screen(TextWriter output)
    {
        output.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        foreach (GameObject root in Engine.RootObjects.ToList())
        {
            Print(root.transform, root.name, output);
        }
    }

    static void Print(Transform transform, string path, TextWriter output)
    {
        if (!transform.gameObject.activeInHierarchy)
        {
            return;
        }
        Text text = transform.GetComponent<Text>();
        string line = text != null && text.enabled && !string.IsNullOrEmpty(text.text) ? path + ": " + text.text.Replace("\n", " ") : path;
        foreach (AudioSource source in transform.gameObject.GetComponents<AudioSource>().Where(s => s.enabled && s.isPlaying))
        {
            line += " [sound: " + source.PlayingClip.name + "]";
        }
        output.WriteLine(line);
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            int same = Enumerable.Range(0, i).Count(j => transform.GetChild(j).name == child.name);
            Print(child, path + "/" + child.name + (same > 0 ? "#" + (same + 1) : ""), output);
        }
    }
}
