// Stand-in for the HOTween tweening library (Holoville.HOTween). The engine runs no frames between
// the steps, so a tween sets each property it drives straight to its end value.
using System.Collections.Generic;
using System.Reflection;

namespace Holoville.HOTween
{
    public enum EaseType
    {
        EaseInBack,
        EaseOutBack
    }

    public class TweenParms
    {
        internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();

        public TweenParms Prop(string p_propName, object p_endVal)
        {
            props.Add(new KeyValuePair<string, object>(p_propName, p_endVal));
            return this;
        }

        // The ease shapes the way to the end value, which a tween here does not take.
        public TweenParms Ease(EaseType p_easeType)
        {
            return this;
        }
    }

    public class Tweener
    {
        readonly object target;
        readonly TweenParms parms;

        internal Tweener(object p_target, TweenParms p_parms)
        {
            target = p_target;
            parms = p_parms;
        }

        internal void Complete()
        {
            foreach (KeyValuePair<string, object> prop in parms.props)
            {
                PropertyInfo property = target.GetType().GetProperty(prop.Key);
                if (property != null)
                {
                    property.SetValue(target, prop.Value);
                }
                else
                {
                    target.GetType().GetField(prop.Key).SetValue(target, prop.Value);
                }
            }
        }
    }

    public class Sequence
    {
        readonly List<Tweener> tweens = new List<Tweener>();

        public void Insert(float p_time, Tweener p_twMember)
        {
            tweens.Add(p_twMember);
        }

        public void Play()
        {
            foreach (Tweener tween in tweens)
            {
                tween.Complete();
            }
        }
    }

    public static class HOTween
    {
        public static Tweener To(object p_target, float p_duration, string p_propName, object p_endVal)
        {
            return To(p_target, p_duration, new TweenParms().Prop(p_propName, p_endVal));
        }

        public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
        {
            Tweener tween = new Tweener(p_target, p_parms);
            tween.Complete();
            return tween;
        }

        // Every tween has landed when it starts, so none is left running to kill.
        public static int Kill(object p_target)
        {
            return 0;
        }
    }
}
