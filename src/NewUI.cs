/*
 * Builds one ColorButton per supplied color inside a scroll view's content, reached through a
 * lazily found singleton.
 */
using UnityEngine;
using System.Collections.Generic;

public class NewUI : MonoBehaviour
{
	private static NewUI _instance;

	[SerializeField] private GameObject colorButtonPrefab;
	[SerializeField] private GameObject scrollViewContent;

	public static NewUI Instance
	{
		get
		{
			// Looks up the scene instance only on first access or after it is destroyed.
			if (_instance == null)
			{
				_instance = FindObjectOfType<NewUI>();
			}
			return _instance;
		}
	}

	public void SetUI(List<Color> generatedColors)
	{
		for (int i = 0; i < generatedColors.Count; i++)
		{
			// Passing false keeps the prefab's local layout relative to the content.
			var newButton = Instantiate(colorButtonPrefab.gameObject, scrollViewContent.transform, false);
			var colorButton = newButton.GetComponent<ColorButton>();
			// Each button is labelled with its list index, e.g. "0", and receives the same color
			// twice.
			colorButton.SetupButton(i.ToString(), generatedColors[i], generatedColors[i]);
		}
	}
}
