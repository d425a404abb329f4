/*
 * Plays a unit's sprite animations through a PlayableGraph rather than an Animator controller.
 * InitClips loads the clips for the unit type and the universal clips into a static cache, once
 * per type. It then groups numbered variants into VariableClip objects and wires each variant to
 * its own mixer input, and Init starts the graph. Play switches clips by setting the old variant's
 * mixer weight to 0 and the new one to 1, chooses a variant and a start time, and returns the
 * seconds left until the clip ends. VariableClip fires animation events itself from a MEC
 * coroutine, because the events are removed from the shared clips.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;
using Cysharp.Threading.Tasks;
using System;
using System.Linq;
using System.Collections;
using System.Diagnostics;
using MEC;
using Debug = UnityEngine.Debug;

public class V_UnitAnimator : MonoBehaviour {
	[SerializeField]
	private bool allowFlip = true;
	[SerializeField]
	private bool flipLeftAndRight;
	public bool hideOnDeath;
	private SpriteRenderer sr;
	private PaletteSwap paletteSwap;

	private PlayableGraph graph;
	private AnimationPlayableOutput output;
	private AnimationMixerPlayable mixer;

	// Each path corresponds to a unit type. The key inside is the clip file name (e.g. Idle_Diapolo-01.anim -> Idle_Diapolo-01).
	// Multiple clips are loaded for each (e.g. Idle_Diapolo-01, Idle_Diapolo-02) so that each is initialized only once.
	private static Dictionary<string, Dictionary<string, AnimationClip>> clipDictionaries = new Dictionary<string, Dictionary<string, AnimationClip>>();
	/// <summary>
	/// Holds each clip's original events, because CreateClips sets clip.events to null. Clips are
	/// shared between units, so units that load a clip later read its events from this cache.
	/// </summary>
	private static Dictionary<AnimationClip, AnimationEvent[]> events = new Dictionary<AnimationClip, AnimationEvent[]>();
	/// <summary>
	/// Maps each base clip name, with variant and -R suffixes removed, to its group of variants.
	/// This dictionary belongs to this instance only.
	/// </summary>
	private Dictionary<string, VariableClip> clips = new Dictionary<string, VariableClip>();
	/// <summary>
	/// Points at the shared per-type dictionary in clipDictionaries. A non-null value also marks
	/// this instance as initialized.
	/// </summary>
	private Dictionary<string, AnimationClip> clipDictionary;

	public VariableClip current;
	[NonSerialized]
	public string currentAnimationName;
	[NonSerialized]
	public string currentName;
	[NonSerialized]
	public float speed;
	[NonSerialized]
	public int variantIndex;
	[NonSerialized]
	public bool flip;
	public M_Unit model;

	private void Awake() {
		sr = GetComponent<SpriteRenderer>();
		graph = PlayableGraph.Create();
		// GameTime mode makes playback follow scaled game time.
		graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
		output = AnimationPlayableOutput.Create(graph, "Animation", GetComponent<Animator>());
		paletteSwap = GetComponent<PaletteSwap>();
		// The XOR reverses the facing for sprites that are drawn the other way round. Stop,
		// Restore and SetDirection apply the same rule.
		flip ^= flipLeftAndRight;
	}

	public void Stop() {
		// Restores the default facing and clears currentName and current. The next Play then
		// starts a clip fresh, even with the same name, instead of taking the same-name early
		// return.
		flip = flipLeftAndRight;
		current?.Stop(mixer, false);
		graph.Stop();
		currentName = null;
		current = null;
	}

	private void OnDestroy() {
		graph.Destroy();
	}

	public async UniTask InitClips() {
		// The order matters: the dictionary must exist before the playables are built, and
		// InitPlayables returns the mixer input count that BuildGraph needs.
		if(clipDictionary != null) return;

		await InitClipDictionary();
		var count = InitPlayables();
		BuildGraph(count);
	}

	// Splits the clips into multiple sizes. This allows for more time/frame variation.
	// e.g. Idle_Diapolo-1.anim, Idle_Diapolo-2.anim => Two loops randomly selected, played at a random frame.
	private async UniTask InitClipDictionary() {
		// The unit type is the object name up to the first underscore, or otherwise up to the '('
		// of a Unity clone name.
		var delimiter = name.IndexOf('_');
		string type;
		if(delimiter != -1) type = name.Substring(0, delimiter);
		else type = name.Substring(0, name.IndexOf('('));
		clipDictionaries.TryGetValue(type, out clipDictionary);
		if(clipDictionary == null) await CreateClipDictionary(type);
	}

	private int InitPlayables() {
		var names = ListPool<string>.Claim(8);
		foreach(var key in clipDictionary.Keys) {
			var clip = key;

			// Removes a single-digit variant suffix: Idle-1 becomes Idle, but Idle-12 stays as it
			// is because its dash is not the second-to-last character.
			if(int.TryParse(clip[^1..], out _)) {
				if(clip.LastIndexOf('-') == clip.Length - 2) {
					clip = clip[..^2];
				}
			}

			// Animations facing right have no difference from left, so they don't need to be defined.
			// If they are, they're removed from refererence in CreateClipDictionary.
			if(clip.EndsWith("-R")) clip = clip[..^2];

			// Duplicates collapse, so Idle-0 and Idle-1 give the single name Idle.
			if(!names.Contains(clip)) names.Add(clip);
		}

		int index = 0;

		for(int i = 0; i < names.Count; i++) {
			// index runs across all names, so each variant gets its own mixer input. Its final
			// value is the total input count.
			clips[names[i]] = CreateClips(graph, clipDictionary, names[i], ref index);
		}

		ListPool<string>.Release(names);
		return index;
	}

	private void BuildGraph(int count) {
		mixer = AnimationMixerPlayable.Create(graph, count);
		output.SetSourcePlayable(mixer);

		foreach(var variableClip in clips.Values) {
			for(int i = 0; i < variableClip.count; i++) {
				graph.Connect(variableClip.playables[i], 0, mixer, variableClip.indexes[i]);
				mixer.SetInputWeight(i, 0);
			}
		}
	}

	/// <summary>
	/// Overwrites the stored length of every variant of the clip. This changes the times Play
	/// returns and the loop offset used for events, but not the playback speed.
	/// </summary>
	public void SetDuration(string clipName, float duration) {
		var variableClip = clips[clipName];

		for(int i = 0; i < variableClip.count; i++) {
			variableClip.lengths[i] = duration;
		}
	}

	private VariableClip CreateClips(PlayableGraph graph, Dictionary<string, AnimationClip> clips, string name, ref int accumulatingIndex) {
		int i = 0;

		// Counts consecutive variants starting from 0, up to at most 10, and stops at the first
		// gap. With Idle-0, Idle-1 and Idle-3, only two variants are used.
		while(i < 10) {
			if(!clips.ContainsKey($"{name}-R-{i}") && !clips.ContainsKey($"{name}-{i}")) break;
			i++;
		}

		var n = i;
		var variant = new VariableClip {
			eventReceiver = GetComponent<V_AnimationEventReceiver>()
		};
		variant.count = n;
		variant.playables = new AnimationClipPlayable[n];
		variant.names = new string[n];
		variant.lengths = new float[n];
		variant.indexes = new int[n];
		variant.events = new AnimationEvent[n][];

		i = 0;

		while(i < n) {
			var flipped = false;

			// When both keys exist, the plain key is used rather than the -R key.
			if(clips.ContainsKey($"{name}-{i}")) {
				flipped = true;
			}

			var clip = clips[flipped ? $"{name}-{i}" : $"{name}-R-{i}"];
			variant.names[i] = clip.name;
			variant.playables[i] = AnimationClipPlayable.Create(graph, clip);
			variant.lengths[i] = clip.length;
			variant.indexes[i] = accumulatingIndex++;

			/* Animation events */
			if(!events.TryGetValue(clip, out var animationEvents) && clip.events != null && clip.events.Length > 0) {
				animationEvents = events[clip] = clip.events;
				// Stop Unity from calling AnimationEvents :)
				clip.events = null;
			}

			if(animationEvents != null && animationEvents.Length > 0) {
				variant.events[i] = animationEvents;
			}

			i++;
		}

		return variant;
	}

	public void Init() {
		graph.Play();
	}

	public void Restore(PlayableProxy proxy) {
		if(proxy == null) {
			gameObject.SetActive(false);
			return;
		}

		// A saved flip is honored only when flipping is allowed, and it is then XORed as in
		// SetDirection.
		flip = (allowFlip && proxy.flip) ^ flipLeftAndRight;

		Play(proxy.name, proxy.index, proxy.time, float.PositiveInfinity, proxy.speed);

		// The event counters are restored after Play, so the resumed clip continues from the saved
		// event instead of firing earlier ones again.
		current.eventIndex = proxy.eventIndex;
		current.eventCount = proxy.eventCount;
		current.accumulatedLength = proxy.accumulatedLength;
	}

	/// <summary>
	/// Returns the seconds until the chosen variant ends at the chosen speed. An index of -1 picks
	/// a random variant and a negative time picks a random start point. sequence lists clip names
	/// whose total length must fit into maxTime.
	/// </summary>
	public float Play(string clipName, int index = -1, double time = 0, float maxTime = float.PositiveInfinity, float? speed = null, bool finished = false, params string[] sequence) {
		var sameName = clipName == currentName;
		var _speed = speed ?? (sameName ? this.speed : 1);

		// If the same clip is already playing, it is not restarted and only its speed may change.
		// The result is the rest of the current loop: for example, length 1 at time 2.3 leaves
		// 0.7, which is 0.35 at speed 2.
		if(sameName) {
			var currTime = (float)(current.playables[variantIndex].GetTime());
			var length = current.lengths[variantIndex];
			var timeLeft = length - currTime % length;

			if(_speed != this.speed) {
				this.speed = _speed;
				current?.Play(mixer, variantIndex, currTime, _speed);
			}

			return timeLeft / _speed;
		}

		// When finished is true, the old clip may flush one pending animation event before it
		// stops.
		current?.Stop(mixer, finished);

		try {
			current = clips[clipName];
		} catch(Exception e) {
			Debug.LogException(e);
			Debug.LogError($"Could not play a unit animation. {model.classValue}, {model.item?.name}, {model.traits}, {clipName}, {index}");
			throw e;
		}

		if(index == -1) {
			index = 0;

			if(current.count > 1) index = Global.rnd.Next(current.count);
		}

		var sequenceLength = 0f;

		for(int i = 0; i < sequence.Length; i++) {
			// Each sequence clip adds the length of the same variant index, capped at that clip's
			// last variant.
			sequenceLength += clips[sequence[i]].lengths[Math.Min(index, clips[sequence[i]].count - 1)];
		}

		// Speeds playback up so the sequence fits: a 3 second sequence with maxTime 1.5 plays at
		// speed 2.
		if(sequenceLength > maxTime) _speed = sequenceLength / maxTime;

		// Picks a random start offset within the variant's length, using Global.rnd.
		if(time < 0) time = Global.rnd.Next(current.lengths[index]);

		current.Play(mixer, index, time, _speed);
		sr.flipX = flip;

		currentAnimationName = current.names[index];
		currentName = clipName;
		this.speed = _speed;
		variantIndex = index;

		// For example, length 2, time 0.5 and speed 1.5 give 1 second.
		return (current.lengths[index] - (float)time) / _speed;
	}

	public bool HasClip(string clipName) => clips.ContainsKey(clipName);

	public double GetCurrentTime() => current.playables[variantIndex].GetTime();

	public void SetDirection(Vector3 pos, Vector3 other) => SetDirection((other - pos).normalized);

	/// <summary>
	/// Angles in [-90, 90) count as facing right. Straight up (90) flips the sprite and straight
	/// down (-90) does not.
	/// </summary>
	public void SetDirection(Vector3 delta) {
		var dir = delta.normalized;
		var angle = Mathf.Atan2(dir.y, dir.x) * 180f / Mathf.PI;
		var facesRight = angle >= -90 && angle < 90;
		var prevFlip = flip;
		flip = (allowFlip && !facesRight) ^ flipLeftAndRight;

		// The renderer and the palette are only changed when the facing actually changes.
		if(flip != prevFlip) {
			sr.flipX = flip;
			if(!model.disposed && Utils.IsTestUnit(model)) paletteSwap.Swap(flip ? 1 : 0);
		}
	}

	/// <summary>
	/// Loads the type's clips and the universal clips at the same time. A class-specific clip name
	/// hides every universal variant with the same name.
	/// </summary>
	private async UniTask CreateClipDictionary(string _name) {
		var container = MultiAssetContainer<AnimationClip>.Get($"UnitAnimations/{_name}");
		var clips = container.LoadAsync();

		var containerUniversal = MultiAssetContainer<AnimationClip>.Get($"UnitAnimations/Universal");
		var universalClips = containerUniversal.LoadAsync();

		var (ownClips, universalClipList) = await UniTask.WhenAll(clips, universalClips);

		// Another call on this instance may have finished during the await. In that case the
		// dictionary that call created is kept.
		if(clipDictionary != null) return;
		// Registered in the static cache so later units of this type skip loading.
		clipDictionary = clipDictionaries[_name] = new Dictionary<string, AnimationClip>(ownClips.Count + universalClipList.Count);

		var classSpecific = HashSetPool<string>.Claim();

		for(int i = 0; i < ownClips.Count; i++) {
			var clip = ownClips[i];
			var (name, index) = GetClipName(clip);
			classSpecific.Add(name);
			clipDictionary[$"{name}-{index}"] = clip;
		}

		for(int i = 0; i < universalClipList.Count; i++) {
			var clip = universalClipList[i];
			var (name, index) = GetClipName(clip);

			if(!classSpecific.Contains(name)) {
				clipDictionary[$"{name}-{index}"] = clip;
			}
		}

		HashSetPool<string>.Release(classSpecific);
	}

	/// <summary>
	/// Reduces a clip name to a base name and a variant number, after removing the avatar prefix.
	/// Idle-2 gives (Idle, 2) and Walk-R gives (Walk, 0). Idle-Loop gives (Idle-Loop, 0), because a
	/// non-numeric last part gets -0 appended before the name is cut at the last dash.
	/// </summary>
	private (string name, int index) GetClipName(AnimationClip clip) {
		var path = clip.name.Replace(model.avatar + "-", "");
		path = path.Replace("universal-", "");
		path = path.Replace("-R", "");
		var i = 0;
		var index = path.LastIndexOf('-');

		if(index != -1) {
			if(!int.TryParse(path[(index + 1)..], out i)) {
				path += "-0";
			}
		} else {
			path += "-0";
		}

		path = path[..path.LastIndexOf('-')];
		return (path, i);
	}
}

/// <summary>
/// Holds every variant of one animation name as parallel arrays indexed by variant. It also keeps
/// the event-firing state of the variant that is playing.
/// </summary>
public class VariableClip {
	public AnimationClipPlayable[] playables;
	public AnimationEvent[][] events;
	public string[] names;
	public float[] lengths;
	public int[] indexes;
	public int count;
	/// <summary>
	/// The variant that is playing; set to -1 after Stop.
	/// </summary>
	public int currentIndex;
	public V_AnimationEventReceiver eventReceiver;

	/// <summary>
	/// Time covered by completed event loops. It is added to each event time so events keep
	/// matching the playable's time, which keeps growing across loops.
	/// </summary>
	public float accumulatedLength;
	public int eventIndex, eventCount;

	private CoroutineHandle handle;

	public void Play(AnimationMixerPlayable mixer, int i, double time, float speed) {
		mixer.SetInputWeight(indexes[i], 1);
		playables[i].SetTime(time);
		playables[i].SetSpeed(speed);
		playables[i].Play();
		/* Animation events */
		currentIndex = i;

		// Events are fired by a MEC coroutine, but only when the unit has an event receiver and
		// this variant has events.
		if(eventReceiver != null && events[i] != null) {
			handle = Timing.RunCoroutineSingleton(_TriggerEvents(playables[i], lengths[i], events[i]), handle, SingletonBehavior.Abort);
		}
	}

	private IEnumerator<float> _TriggerEvents(AnimationClipPlayable playable, float length, AnimationEvent[] events) {
		var time = playable.GetTime();
		// When playback starts mid-clip, the first check waits one frame.
		if(time > 0) yield return float.NegativeInfinity;

		while(true) {
			time = playable.GetTime();
			TriggerEventsStep(time, playable, length, events);
			// Runs the check once per frame.
			yield return float.NegativeInfinity;
		}
	}

	private void TriggerEventsStep(double time, AnimationClipPlayable playable, float length, AnimationEvent[] events) {
		// Fires at most one event per call. With length 1 and events at 0.2 and 0.6, both fire in
		// the first loop; the index then wraps, accumulatedLength becomes 1, and the next event
		// waits for time 1.2.
		if(time >= events[eventIndex].time + accumulatedLength) {
            // The eventCount passed to the receiver is a running 1-based count of events fired
            // since the last Stop.
            eventReceiver.OnAnimationEvent(events[eventIndex].intParameter, ++eventCount);
			eventIndex = (eventIndex + 1) % events.Length;

			// Loop finished.
			if(eventIndex == 0) {
				accumulatedLength += length;
			}
		}
	}

	public void Stop(AnimationMixerPlayable mixer, bool finished) {
		if(eventReceiver != null && events[currentIndex] != null) {
			if(finished) {
				// GetTime returns 0.166666666666666.. for some reason consistantly. Avoiding floating point errors.
				var y = Math.Ceiling(playables[currentIndex].GetTime() + 1e-08) - 1e-08;
				TriggerEventsStep(y, playables[currentIndex], lengths[currentIndex], events[currentIndex]);
			}

			Timing.KillCoroutines(handle);
		}

		// Resets the counters for the next Play; Restore overwrites them afterwards when resuming.
		eventIndex = eventCount = 0;
		accumulatedLength = 0;

		// A currentIndex of -1 means the clip is already stopped, so the weight is not changed
		// twice.
		if(currentIndex == -1 || count == 0) return;
		mixer.SetInputWeight(indexes[currentIndex], 0);
		playables[currentIndex].Pause();
		currentIndex = -1;
	}

	public double GetTime() => playables[currentIndex].GetTime();
}
