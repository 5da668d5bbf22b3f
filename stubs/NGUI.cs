// Stand-in for NGUI, the UI kit: a label's text, a button's colour and an alpha tween; nothing is drawn.
using System;
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public string text = "";
}

public class UIButton : MonoBehaviour
{
	public Color defaultColor = Color.white;
}

// The alpha (value) goes from `from` toward `to` over duration seconds once played.
public class TweenAlpha : MonoBehaviour
{
	public float from = 1;
	public float to = 1;
	public float duration = 1;
	public float value = 1;
	private float factor;
	private bool playing;
	
	public void ResetToBeginning()
	{
		factor = 0;
		value = from;
	}
	
	public void Play()
	{
		playing = true;
	}
	
	void Update()
	{
		if (playing)
		{
			factor = Math.Min(factor + Time.deltaTime / duration, 1);
			value = from + (to - from) * factor;
			playing = factor < 1;
		}
	}
}
