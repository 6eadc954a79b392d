// Stand-in for the DOTween library (not that library): DOScale and DOFade tweens, with SetLoops and
// OnComplete, advanced by the engine stand-in's frames.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum LoopType { Restart, Yoyo }

	public class Tweener
	{
		readonly Component target;
		readonly Func<float> get;
		readonly Action<float> set;
		readonly float end, duration;
		float start, elapsed;
		bool started, backwards;
		int loops = 1;
		LoopType loopType;
		TweenCallback onComplete;

		internal Tweener(Component target, Func<float> get, Action<float> set, float end, float duration)
		{
			this.target = target;
			this.get = get;
			this.set = set;
			this.end = end;
			this.duration = duration;
			EngineLoop.tickers.Add(Tick);
		}

		/// <summary>-1 loops for ever.</summary>
		public Tweener SetLoops(int loops, LoopType loopType)
		{
			this.loops = loops;
			this.loopType = loopType;
			return this;
		}

		public Tweener OnComplete(TweenCallback action)
		{
			onComplete = action;
			return this;
		}

		bool Tick(float seconds)
		{
			if (target.destroyed)
				return false;
			if (!started)
			{
				started = true;
				start = get();
			}
			elapsed += seconds;
			// Progress is linear here, while DOTween's default ease is OutQuad.
			float p = Math.Min(elapsed / duration, 1);
			set(backwards ? end + (start - end) * p : start + (end - start) * p);
			if (p < 1)
				return true;
			if (loops > 0 && --loops == 0)
			{
				if (onComplete != null)
					onComplete();
				return false;
			}
			elapsed = 0;
			if (loopType == LoopType.Yoyo)
				backwards = !backwards;
			return true;
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return new Tweener(target, () => target.localScale.x, v => target.localScale = new Vector3(v, v, v), endValue, duration);
		}

		public static Tweener DOFade(this AudioSource target, float endValue, float duration)
		{
			return new Tweener(target, () => target.volume, v => target.volume = v, endValue, duration);
		}
	}
}
