/*
 * Static helpers for building UI objects: creating a square, top-left-anchored icon that carries a
 * hover tooltip component, reparenting an object under its nearest Canvas, and estimating text
 * width.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFactory
{
	public static GameObject CreateIconWithTooltip(GameObject parent, int sizePixels)
	{
		var go = GameObjectManager.CreateGameObject("IconWithTooltip", parent);
		go.AddComponent<RectTransform>();
		go.AddComponent<Image>();
		go.AddComponent<HoverTooltipDelay>();

        RectTransform rectTransform = go.GetComponent<RectTransform>();
        rectTransform.anchorMin = new Vector2(0, 1);
        rectTransform.anchorMax = new Vector2(0, 1);

        rectTransform.sizeDelta = new Vector2(sizePixels, sizePixels);

		return go;
	}

	// Sets the first thing it finds in any parent, which has a Canvas componend on, as the parent
	public static void SetParentToCanvas(GameObject gameObject, GameObject currentParent)
	{
		// The search starts at currentParent itself. If no object up the chain has a Canvas,
		// reaching the root makes transform.parent null and the loop throws.
		while (currentParent.GetComponent<Canvas>() == null)
		{
			currentParent = currentParent.transform.parent.gameObject;
		}

		gameObject.transform.SetParent(currentParent.transform);
	}

	public static float GetTextWidthEstimate(string text, int fontSize)
	{
		// Each character, plus four extra, counts as half the font size, so "Hello" at size 20
		// gives (5 + 4) * 10 = 90.
		return (text.Length + 4) * (fontSize * 0.5f);
	}
}
