// Stand-ins for the maker's helpers: BMCommon (feedback mail, fade and pop animations), sound
// (BMSoundHelper: no sound here), analytics (DWATTHelper: logged) and ads (RewardAd: an ad
// service that is not rebuilt; an ad is always ready and plays through).
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

namespace BMCommon
{
    public static class Share
    {
        // The device's mail composer is not here; the request is logged.
        public static void SendFeedback()
        {
            Debug.Log("Feedback mail opened");
        }
    }

    public static class CommonAnimation
    {
        static readonly Dictionary<tk2dBaseSprite, Color> fading = new Dictionary<tk2dBaseSprite, Color>();

        // Starting only keeps the sprite's color; stopping gives it back.
        public static void StartFadeInOutAnimation(tk2dBaseSprite sprite, float duration)
        {
            if (!fading.ContainsKey(sprite))
            {
                fading[sprite] = sprite.color;
            }
        }

        public static void StopFadeInOutAnimation(tk2dBaseSprite sprite)
        {
            Color color;
            if (fading.TryGetValue(sprite, out color))
            {
                sprite.color = color;
                fading.Remove(sprite);
            }
        }
    }

    public static class GameObjectAnimation
    {
        public static Tweener Popup(this GameObject gameObject, float duration)
        {
            return HOTween.To(gameObject.transform, duration, "localScale", Vector3.one);
        }

        // A bounce and a shake end where they began.
        public static Tweener Bounce(this GameObject gameObject, float duration, int count, float power)
        {
            return HOTween.To(gameObject.transform, duration, "localScale", gameObject.transform.localScale);
        }

        public static Tweener ShakeRot(this GameObject gameObject, float duration, float angle)
        {
            return HOTween.To(gameObject.transform, duration, "localRotation", gameObject.transform.localRotation);
        }
    }
}

public static class BMSoundHelper
{
    public static void Play(string name)
    {
        Play(name, false, 1.0f);
    }

    public static void Play(string name, bool loop)
    {
        Play(name, loop, 1.0f);
    }

    // There is no audio device here: sounds are not played.
    public static void Play(string name, bool loop, float volume)
    {
    }
}

public static class DWATTHelper
{
    public static void logEvent(string name, string value, string detail)
    {
        Debug.Log(string.Format("Event {0}: {1} {2}", name, value, detail));
    }
}

public static class RewardAd
{
    public static bool IsAdInterstitialReward(string placement)
    {
        return true;
    }

    public static void ShowVideoAds(string placement, Action<bool> callback)
    {
        callback(true);
    }
}
