/*
 * Tints every tk2d sprite, tk2d text mesh and Unity TextMesh under this object toward downColor
 * while the attached tk2dUIItem is pressed, and back to each one's own color on release. Start
 * records those original colors once. OnEnable and OnDisable add and remove the press handlers, so
 * a disabled object does not react and re-enabling does not attach them twice. SetColor runs a 0.2
 * second HOTween color tween on each recorded part.
 */
using UnityEngine;
using System.Collections.Generic;

using Holoville.HOTween;

[RequireComponent (typeof(tk2dUIItem))]
public class tk2dUIChildColorUpDown : MonoBehaviour
{
	private class Tk2dColorSprite
	{
		public tk2dBaseSprite tk2dSprite;
		public Color upColor = Color.white;
	}
	
	private class Tk2dColorTextMesh
	{
		public tk2dTextMesh tk2dTextMesh;
		public Color upColor = Color.white;
	}

	private class ColorTextMesh
	{
		public TextMesh textMesh;
		public Color upColor = Color.white;
	}
	
	public Color downColor = Color.white;
	
	private List<Tk2dColorSprite> tk2dSprites = new List<Tk2dColorSprite>();
	private List<Tk2dColorTextMesh> tk2dTextMeshs = new List<Tk2dColorTextMesh>();
	private List<ColorTextMesh> textMeshs = new List<ColorTextMesh>();
	
	void Start()
	{
		// The true argument includes inactive children, and GetComponentsInChildren also returns
		// components on this object itself. Parts added after Start are not tracked.
		tk2dBaseSprite[] sprites = GetComponentsInChildren<tk2dBaseSprite>(true);
		// These locals shadow the list fields of the same names, which is why the loops below add
		// through this.
		tk2dTextMesh[] tk2dTextMeshs = GetComponentsInChildren<tk2dTextMesh>(true);
		TextMesh[] textMeshs = GetComponentsInChildren<TextMesh>(true);
		
		foreach(tk2dBaseSprite tk2dSprite in sprites)
		{
			Tk2dColorSprite colorSprite = new Tk2dColorSprite();
			colorSprite.tk2dSprite = tk2dSprite;
			colorSprite.upColor = tk2dSprite.color;
			tk2dSprites.Add(colorSprite);
		}
		
		foreach(tk2dTextMesh tk2dTextMesh in tk2dTextMeshs)
		{
			Tk2dColorTextMesh colorTextMesh = new Tk2dColorTextMesh();
			colorTextMesh.tk2dTextMesh = tk2dTextMesh;
			colorTextMesh.upColor = tk2dTextMesh.color;
			this.tk2dTextMeshs.Add(colorTextMesh);
		}

		foreach(TextMesh textMesh in textMeshs)
		{
			ColorTextMesh colorTextMesh = new ColorTextMesh();
			colorTextMesh.textMesh = textMesh;
			// A TextMesh color is read from, and later tweened on, its renderer's material rather
			// than the TextMesh itself.
			colorTextMesh.upColor = textMesh.GetComponent<Renderer>().material.color;
			this.textMeshs.Add(colorTextMesh);
		}
	}
	
	void OnEnable()
	{
		tk2dUIItem item = GetComponent<tk2dUIItem>();
		if(item != null)
		{
			item.OnDownUIItem += this.OnDown;
			item.OnUpUIItem += this.OnUp;
		}
	}
	
	void OnDisable()
	{
		tk2dUIItem item = GetComponent<tk2dUIItem>();
		if(item != null)
		{
			item.OnDownUIItem -= this.OnDown;
			item.OnUpUIItem -= this.OnUp;
		}
	}
	
	void OnDown (tk2dUIItem item)
	{
		this.SetColor(true);
	}
	
	void OnUp (tk2dUIItem item)
	{
		this.SetColor(false);
	}
	
	void SetColor(bool isDown)
	{
		foreach(Tk2dColorSprite colorSprite in this.tk2dSprites)
		{
			// Killing the running tweens on the target first stops a quick press and release from
			// running two color tweens on it at once.
			HOTween.Kill(colorSprite.tk2dSprite);
			HOTween.To(colorSprite.tk2dSprite, 0.2f, "color", !isDown ? colorSprite.upColor : downColor);
		}
		
		foreach(Tk2dColorTextMesh colorTextMesh in this.tk2dTextMeshs)
		{
			HOTween.Kill(colorTextMesh.tk2dTextMesh);
			HOTween.To(colorTextMesh.tk2dTextMesh, 0.2f, "color", !isDown ? colorTextMesh.upColor : downColor);
		}

		foreach(ColorTextMesh colorTextMesh in this.textMeshs)
		{
			HOTween.Kill(colorTextMesh.textMesh.GetComponent<Renderer>().material);
			HOTween.To(colorTextMesh.textMesh.GetComponent<Renderer>().material, 0.2f, "color", !isDown ? colorTextMesh.upColor : downColor);
		}
	}
}
