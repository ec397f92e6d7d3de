/*
 * Endlessly fades an Image between its starting color and _To, stepping per frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PulseColor : MonoBehaviour
{
	[SerializeField]
	private Color _To;
	[SerializeField]
	private float _Speed;

	private Color from;

	IEnumerator Start()
	{
		Image img = GetComponent<Image>();

		from = img.color;

		while (true)
		{
			float percentage = 0f;

			while (img.color != _To)
			{
				img.color = Color.Lerp(from, _To, percentage);
				// The step is per frame: with 0.1 the color reaches _To after 10 frames, because
				// Lerp clamps at 1. It must be positive for the loop to end.
				percentage += _Speed;

				yield return null;
			}

			percentage = 0f;

			while (img.color != from)
			{
				img.color = Color.Lerp(_To, from, percentage);
				percentage += _Speed;

				yield return null;
			}

			yield return null;
		}
	}
}
