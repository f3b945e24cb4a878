// Stand-in for DOTween: a tween moves its value from the start to the end over game time, with its ease, loops and
// completion callback, driven by the stand-in's frames; only the members the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	/// <summary>
	/// To reads the start value at once, wraps the setter and a per-type Lerp into apply, and adds
	/// the tween to a running list. The static constructor hooks Engine.onFrame, so each frame
	/// steps every running tween by Time.deltaTime and drops it once Step returns false. The
	/// settings extensions then change a tween that is already running.
	/// </summary>
	public enum Ease { InOutQuint, OutSine, InOutSine, OutQuad, InQuad }
	public enum LoopType { Yoyo }

	public class Tween
	{
		internal float duration, elapsed;
		internal int loops = 1, done;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal Action<float> apply;
		internal Action onComplete;
		internal UnityEngine.Object target;

		internal static float Eased(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.InOutQuint: return t < 0.5f ? 16 * t * t * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 5) / 2;
				case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2);
				case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1) / 2;
				case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
				case Ease.InQuad: return t * t;
				default: return t;
			}
		}

		// Returns false once finished.
		internal bool Step(float dt)
		{
			if (target == null) return false;
			elapsed += dt;
			float t = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
			bool back = loopType == LoopType.Yoyo && done % 2 == 1;
			apply(Eased(ease, back ? 1 - t : t));
			if (t < 1) return true;
			done++;
			elapsed = 0;
			if (loops < 0 || done < loops) return true;
			if (onComplete != null) onComplete();
			return false;
		}
	}

	public class Tweener : Tween { }

	public static class DOTween
	{
		static readonly List<Tween> running = new List<Tween>();
		static DOTween()
		{
			Engine.onFrame += () => { foreach (Tween t in running.ToArray()) if (!t.Step(Time.deltaTime)) running.Remove(t); };
		}

		internal static Tweener To<T>(UnityEngine.Object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
		{
			T start = get();
			Tweener t = new Tweener { duration = duration, target = target };
			t.apply = k => set(lerp(start, end, k));
			running.Add(t);
			return t;
		}

		internal static int Kill(UnityEngine.Object target) { return running.RemoveAll(t => t.target == target); }
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType type) where T : Tween { t.loops = loops; t.loopType = type; return t; }
		public static T OnComplete<T>(this T t, Action action) where T : Tween { t.onComplete = action; return t; }
	}

	public static class ShortcutExtensions
	{
		static Color Lerp(Color a, Color b, float k) { return new Color(a.r + (b.r - a.r) * k, a.g + (b.g - a.g) * k, a.b + (b.b - a.b) * k, a.a + (b.a - a.a) * k); }
		static Vector3 Lerp(Vector3 a, Vector3 b, float k) { return a + (b - a) * k; }
		static float Lerp(float a, float b, float k) { return a + (b - a) * k; }

		public static int DOKill(this Component target) { return DOTween.Kill(target); }
		public static Tweener DOFade(this Graphic g, float end, float duration)
		{
			return DOTween.To(g, () => g.color.a, a => { Color c = g.color; c.a = a; g.color = c; }, end, duration, Lerp);
		}
		public static Tweener DOFade(this CanvasGroup g, float end, float duration) { return DOTween.To(g, () => g.alpha, a => g.alpha = a, end, duration, Lerp); }
		public static Tweener DOColor(this Graphic g, Color end, float duration) { return DOTween.To(g, () => g.color, c => g.color = c, end, duration, Lerp); }
		public static Tweener DOMove(this Transform t, Vector3 end, float duration) { return DOTween.To(t, () => t.position, p => t.position = p, end, duration, Lerp); }
		public static Tweener DOLocalMoveY(this Transform t, float end, float duration)
		{
			return DOTween.To(t, () => t.localPosition.y, y => { Vector3 p = t.localPosition; p.y = y; t.localPosition = p; }, end, duration, Lerp);
		}
		public static Tweener DOSizeDelta(this RectTransform t, Vector2 end, float duration)
		{
			return DOTween.To(t, () => (Vector3)t.sizeDelta, s => t.sizeDelta = s, (Vector3)end, duration, Lerp);
		}
	}
}
