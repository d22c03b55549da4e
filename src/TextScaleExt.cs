/*
 * Scales text longer than count characters by count/length, e.g. 20 characters at count 10 gives
 * 0.5; shorter text resets to scale 1.
 */
using UnityEngine;

public static class TextScaleExt {

	public static void SetTextScale(this tk2dTextMesh textMesh, int count)
	{

		if(textMesh.text.Length > count)
		{
			textMesh.transform.localScale = Vector3.one * ((float)count/textMesh.text.Length);
		}
		else
		{
			textMesh.transform.localScale = Vector3.one;
		}
	}
}
