/*
 * Queues named overlays and shows them one at a time. Process opens the head entry only when
 * nothing is open and the queue is available. CloseOverlay removes the head, clears the open flag
 * and notifies listeners, so the next Process call can show the following entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class OverlayQue 
{
	class OverlayInfo
	{
		public string name;
		public object param;

		public OverlayInfo(string _name, object _param)
		{
			name = _name;
			param = _param;
		}
	}

	public static bool isOpenedOverlay = false;
	private static List<OverlayInfo> overlayInfos = new List<OverlayInfo>();

	public static event Action<bool, string> onOverlayAction;

	public static bool available = true;
	
	public static void ResetOverlays()
	{
		overlayInfos = new List<OverlayInfo>();
    }

	public static void Add(string overlayName, object param = null)
	{
		overlayInfos.Add(new OverlayInfo(overlayName, param));
	}

	public static void CloseOverlay(string overlayName)
	{
		// Removes the head entry regardless of overlayName; on an empty queue this throws
		// ArgumentOutOfRangeException.
		overlayInfos.RemoveAt(0);
		
		isOpenedOverlay = false;

		if(onOverlayAction != null)
		{
			onOverlayAction(false, overlayName);
		}

		Scene.CloseOverlay(overlayName);
	}

	public static void Process()
	{
		if(available == false)
			return;

		if(isOpenedOverlay)
			return;

		if(overlayInfos.Count > 0)
		{
			if(onOverlayAction != null)
			{
				onOverlayAction(true, overlayInfos[0].name);
			}

			Scene.ShowOverlay(overlayInfos[0].name, overlayInfos[0].param);
			isOpenedOverlay = true;
		}
	}
}
