// Stand-in for the engine's animation types (UnityEngine): curves, clips, animation states and the Animation component.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum AnimationBlendMode { Blend = 0, Additive = 1 }
	public enum AnimationPlayMode { Stop = 0, Queue = 1, Mix = 2 }

	public partial struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
		public Keyframe(float time, float value) : this(time, value, 0, 0) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	public partial class AnimationCurve
	{
		List<Keyframe> k = new List<Keyframe>();
		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public Keyframe[] keys { get { return k.ToArray(); } set { k = new List<Keyframe>(value); k.Sort((a, b) => a.time.CompareTo(b.time)); } }
		public int length { get { return k.Count; } }
		public Keyframe this[int index] { get { return k[index]; } }
		public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
		public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

		public int AddKey(float time, float value)
		{
			int i = AddKey(new Keyframe(time, value));
			if (i >= 0) SmoothTangents(i, 0);
			return i;
		}
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < k.Count && k[i].time < key.time) i++;
			if (i < k.Count && k[i].time == key.time) return -1;
			k.Insert(i, key);
			return i;
		}

		public void SmoothTangents(int index, float weight)
		{
			if (k.Count < 2) return;
			Keyframe c = k[index];
			float m;
			if (index == 0) m = Slope(c, k[1]);
			else if (index == k.Count - 1) m = Slope(k[index - 1], c);
			else m = (1 + weight) * 0.5f * Slope(k[index - 1], c) + (1 - weight) * 0.5f * Slope(c, k[index + 1]);
			c.inTangent = m; c.outTangent = m;
			k[index] = c;
		}
		static float Slope(Keyframe a, Keyframe b) { float dt = b.time - a.time; return dt == 0 ? 0 : (b.value - a.value) / dt; }

		public float Evaluate(float time)
		{
			if (k.Count == 0) return 0;
			float t0 = k[0].time, t1 = k[k.Count - 1].time, span = t1 - t0;
			if (time < t0) time = Wrap(preWrapMode, time, t0, span);
			else if (time > t1) time = Wrap(postWrapMode, time, t0, span);
			if (time <= t0) return k[0].value;
			if (time >= t1) return k[k.Count - 1].value;
			int i = 1;
			while (k[i].time < time) i++;
			Keyframe a = k[i - 1], b = k[i];
			float dt = b.time - a.time, s = (time - a.time) / dt;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}
		static float Wrap(WrapMode mode, float time, float t0, float span)
		{
			if (span <= 0 || (mode != WrapMode.Loop && mode != WrapMode.PingPong)) return time;
			float r = (time - t0) % (mode == WrapMode.Loop ? span : 2 * span);
			if (r < 0) r += mode == WrapMode.Loop ? span : 2 * span;
			if (mode == WrapMode.PingPong && r > span) r = 2 * span - r;
			return t0 + r;
		}
	}

	public partial class AnimationClip : Object
	{
		/// <summary>
		/// Settable in this stub, unlike Unity, where AnimationClip.length is read-only.
		/// </summary>
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
	}

	public partial class AnimationState : TrackedReference
	{
		internal Animation owner;
		internal float fadeTarget, fadeRate;
		internal bool fading, stopWhenFaded;
		internal AnimationState(Animation owner, AnimationClip clip, string name) { this.owner = owner; this.clip = clip; this.name = name; wrapMode = clip.wrapMode; }
		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public bool enabled { get; set; }
		public float time { get; set; }
		public float speed { get; set; } = 1;
		public float weight { get; set; } = 1;
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		public float length { get { return clip.length; } }
		public float normalizedTime { get { return time / length; } set { time = value * length; } }
		public float normalizedSpeed { get { return speed / length; } set { speed = value * length; } }
		internal void Stop() { enabled = false; time = 0; fading = false; }
		/// A copy's own state of the same clip, name, speed, wrap mode and layer, stopped as a new object's states are.
		internal AnimationState CopyFor(Animation copy) { return new AnimationState(copy, clip, name) { speed = speed, wrapMode = wrapMode, layer = layer }; }
		internal void FadeTo(float target, float length, bool stop)
		{
			if (length <= 0) { if (stop) Stop(); else { weight = target; fading = false; } return; }
			fadeTarget = target; stopWhenFaded = stop; fading = true;
			fadeRate = Math.Abs(target - weight) / length;
		}
	}

	public partial class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		AnimationClip _clip;
		public AnimationClip clip { get { return _clip; } set { _clip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); } }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public bool isPlaying { get { return states.Exists(s => s.enabled); } }
		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s == null ? null : s.clip; }
		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = new AnimationState(this, clip, newName);
			int i = states.FindIndex(o => o.name == newName);
			if (i >= 0) states[i] = s; else states.Add(s);
		}

		public bool Play() { return Play(PlayMode.StopSameLayer); }
		public bool Play(PlayMode mode) { return _clip != null && Play(_clip.name, mode); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode) { return Begin(this[animation], mode, true, 0); }
		public bool Play(string animation, AnimationPlayMode mode) { return Begin(this[animation], PlayMode.StopSameLayer, mode == AnimationPlayMode.Stop, 0); }
		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Begin(this[animation], mode, true, fadeLength); }
		bool Begin(AnimationState s, PlayMode mode, bool stopOthers, float fade)
		{
			if (s == null) return false;
			if (stopOthers)
				foreach (AnimationState o in states)
					if (o != s && o.enabled && (mode == PlayMode.StopAll || o.layer == s.layer)) o.FadeTo(0, fade, true);
			if (!s.enabled) { s.enabled = true; s.time = 0; if (fade > 0) s.weight = 0; }
			s.FadeTo(1, fade, false);
			return true;
		}

		public void Stop() { foreach (AnimationState s in states) s.Stop(); }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.Stop(); }
		public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0; }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		void Start() { if (playAutomatically && _clip != null) Play(); }
		/// <summary>
		/// This stub only advances each state's time and weight and stops Once states at their end.
		/// Unlike Unity, it never samples the clips onto any transforms, so nothing moves.
		/// </summary>
		void Update()
		{
			float dt = Time.deltaTime;
			foreach (AnimationState s in states.ToArray())
			{
				if (!s.enabled) continue;
				s.time += dt * s.speed;
				WrapMode m = s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode;
				if ((m == WrapMode.Default || m == WrapMode.Once) && (s.speed >= 0 ? s.time >= s.length : s.time <= 0)) { s.Stop(); continue; }
				if (s.fading)
				{
					float d = s.fadeTarget - s.weight, step = s.fadeRate * dt;
					if (Math.Abs(d) <= step) { s.weight = s.fadeTarget; s.fading = false; if (s.stopWhenFaded) s.Stop(); }
					else s.weight += Math.Sign(d) * step;
				}
			}
		}
	}
}
