/*
 * Keeps a pool of wrapped Unity audio sources and a table of loaded clips keyed by name, and
 * plays, stops, mutes and scales sounds through them. Initialize builds the pool through the
 * RequestAudioSource delegate, loads every clip in three static sound lists, reads the sound
 * on/off settings and then reports its bootstrap step as complete. Requests by AudioDataType map
 * the enum's integer value to a clip name through AudioStringList. They then pass per-type limit
 * and gap checks taken from the merged sound list before an idle pooled source is used. Gaps use a
 * per-type flag that a coroutine closes for the gap length.
 */
namespace Obbenor.Game.Core {

	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;

	using Obbenor.Game;
	using Obbenor.Game.IOC;
	using Obbenor.Game.Assets;
	using Obbenor.Game.Data;
	using Obbenor.Game.Util;
	using Obbenor.Game.Unity;

	public class AudioManager : ISingleton {

		#region AudioSources
		/// <summary>
		/// Pool of wrapped sources; it grows on demand through AddAudioSource and nothing here
		/// removes entries. Sources are reused by scanning for the first idle one.
		/// </summary>
		private List<CustomAudioSource> audioSources = new List<CustomAudioSource> ();
		/// <summary>
		/// Upper bound on pool growth; Initialize replaces it with DataUtil.GetMaxAudioSources().
		/// </summary>
		private int maxAudioSourcesCount = 32;
		/// <summary>
		/// Number of sources Initialize creates up front.
		/// </summary>
		private int beginAudioSourcesCount = 20;
		/// <summary>
		/// Factory for the underlying Unity sources; it must be set before Initialize, otherwise
		/// AddAudioSource logs a warning and the pool stays empty.
		/// </summary>
		public System.Func<AudioSource> RequestAudioSource;
		#endregion

		#region AudioClips
		/// <summary>
		/// Loaded clips keyed by clip name; listed sounds are registered under their AudioDataType
		/// name as a string.
		/// </summary>
		private Dictionary<string, AudioClip> audioClips = new Dictionary<string, AudioClip>();

		/// <summary>
		/// Clip names indexed by the integer value of AudioDataType.
		/// </summary>
		public List<string> AudioStringList;

		private const string ObjectSoundDataName = "ObjectSoundData";
		private const string UISoundDataName = "UISoundData";
		private const string BGMSoundDataName = "BGMSoundData";

		/// <summary>
		/// UI, BGM and object sound entries merged in that order; the per-type lookups below return
		/// the first entry whose Type matches.
		/// </summary>
		private List<AudioListElement> audioCompleteList = new List<AudioListElement>();
		#endregion

		/// <summary>
		/// Holds an entry for each type with a positive Gaptime: true while the type may play,
		/// false during its gap.
		/// </summary>
		private Dictionary<AudioDataType, bool> GapAudioList = new Dictionary<AudioDataType, bool>();
		#region Volume Settings
		/// <summary>
		/// Master, BGM and effect levels, each kept within 0..1 by SetVolume.
		/// </summary>
		private float masterVolume = 1.0f;
		private float effectVolume = 1.0f;
		private float bgmVolume = 1.0f;
		#endregion

		/// <summary>
		/// On/off switches read by IsAudioTypeEnable; both default to on and are read from
		/// GlobalManager in Initialize.
		/// </summary>
		private bool playBGM = true;
		private bool playEffect = true;

		/// <summary>
		/// Elapsed playback time saved per clip name until PopRecordedTime takes it.
		/// </summary>
		private Dictionary<string, float> pausedTimeRecoder = new Dictionary<string, float>();

		// api getters
		private static Context context { get { return MainContext.Instance; } }
		private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
		private AssetLoader assetLoader { get { return context.GetInstance<AssetLoader>(true); } }
		private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }
		private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(true); } }
		private TaskManager taskManager { get { return context.GetInstance<TaskManager>(true); } }
		private GlobalManager globalManager { get { return GlobalManager.Instance; } }

		public void Initialize() {

			// The starting pool size is clamped to the cap, so a cap of 16 makes the pool start
			// with 16 sources instead of 20.
			maxAudioSourcesCount = DataUtil.GetMaxAudioSources ();
			if (beginAudioSourcesCount > maxAudioSourcesCount) {
				beginAudioSourcesCount = maxAudioSourcesCount;
			}

			// creates audio sources
			AddAudioSource (beginAudioSourcesCount);

			//load audio clips
			InitializeAuido();

			// Without local user data the default switches (both on) stay in place and an error is
			// logged.
			UserDataModel localUserData = userDataManager.GetLocalUserData();
			if (localUserData == null) {
				logger.LogError( "UserData isn't ready! Please Initialize after load userdata" );
			} else {
				playEffect = globalManager.GetEffectSoundSetting ();
				playBGM = globalManager.GetMusicSoundSetting ();
			}

			// Must stay last: this call advances the bootstrap queue to its next step.
			context.GetInstance<BootstrapManager>( true ).NotifyBootstrapStepComplete();
		}

		private void InitializeAuido() {
			// A list assigned earlier is kept; it is only filled when none is set.
			if (AudioStringList == null) {
				AudioStringList = AudioListData.GetAudioTypeToStringList();
			}

			// Each list's entries are appended to audioCompleteList and each entry's clip is
			// loaded under its type name.
			AudioListData audioList = staticData.GetFirstDataComponent<AudioListData>( UISoundDataName, true );
			if (audioList!=null) {
				audioCompleteList.AddRange(audioList.AudioList);
				int audioCount = audioList.AudioList.Count;
				for (int i = 0; i < audioCount; i++) {
					AudioListElement audioListInfo = audioList.AudioList[i];
					LoadAudioClip(audioListInfo.SoundAsset, audioListInfo.Type.ToString() );
				}
			}

			AudioListData audioListBGM = staticData.GetFirstDataComponent<AudioListData>( BGMSoundDataName, true );
			if (audioListBGM != null) {
				audioCompleteList.AddRange(audioListBGM.AudioList);
				int audioCount = audioListBGM.AudioList.Count;
				for (int i = 0; i < audioCount; i++) {
					AudioListElement audioListInfo = audioListBGM.AudioList[i];
					LoadAudioClip(audioListInfo.SoundAsset, audioListInfo.Type.ToString());
				}
			}

			// Object sounds are read with false as the final argument, unlike the UI and BGM
			// lists.
			AudioListData audioListObject = staticData.GetFirstDataComponent<AudioListData>( ObjectSoundDataName, false );
			if (audioListObject != null) {
				audioCompleteList.AddRange(audioListObject.AudioList);
				int audioCount = audioListObject.AudioList.Count;
				for (int i = 0; i < audioCount; i++)
				{
					AudioListElement audioListInfo = audioListObject.AudioList[i];
					LoadAudioClip(audioListInfo.SoundAsset, audioListInfo.Type.ToString());
				}
			}

			// Runs after all three lists are merged so every type with a gap gets its flag.
			InitSoundGapDictionary();
		}

		/// <summary>
		/// Adds an open (true) flag for each merged entry with a positive Gaptime; Play and
		/// PlayOneShot read and toggle these flags.
		/// </summary>
		public void InitSoundGapDictionary() {
			for(int i=0; i<audioCompleteList.Count; i++) {
				if (audioCompleteList [i].Gaptime > 0) {
					GapAudioList.Add (audioCompleteList [i].Type, true);
				}
			}
		}

		#region AudioSource
		/// <summary>
		/// Creates count sources through the delegate. Returns false without adding when the pool
		/// is already at the cap or no delegate is set; the cap is checked once, before the loop.
		/// </summary>
		public bool AddAudioSource(int count) {
			if (audioSources.Count >= maxAudioSourcesCount) {
				return false;
			}

			for (int i = 0; i < count; i++) {
				AudioSource audioSource = null;
				if (RequestAudioSource != null) {
					audioSource = RequestAudioSource();
				} else {
					logger.LogWarning("There is no RequestAudioSource delegate. We can not create a audio source.");
					return false;
				}
				CustomAudioSource customAudio = new CustomAudioSource();
				customAudio.audioSource = audioSource;
				audioSources.Add(customAudio);
			}

			return true;
		}

		/// <summary>
		/// Returns the first idle source; when all are busy it adds one and searches again, so null
		/// means no source could be added.
		/// </summary>
		public CustomAudioSource GetNotPlayingAudioSource() {
			int count = audioSources.Count;
			for (int i = 0; i < count; i++) {
				if (!audioSources[i].IsPlaying) {
					return audioSources[i];
				}
			}

			if (AddAudioSource(1)) {
				return GetNotPlayingAudioSource();
			}

			return null;
		}

		/// <summary>
		/// Finds the first source with a clip whose ClipName and Id both match; sources keep these
		/// after stopping, so the result may be idle.
		/// </summary>
		public CustomAudioSource GetAudioSource(string clipName, string objectId) {
			int count = audioSources.Count;
			for (int i = 0; i < count; i++) {
				CustomAudioSource customAudio = audioSources[i];
				if (customAudio.clip != null) {
					if (customAudio.ClipName == clipName && customAudio.Id == objectId) {
						return customAudio;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Counts sources currently playing the clip name, used for the per-type concurrency limit.
		/// </summary>
		private int GetAudioSourcePlayingByClipName(string clipName) {
			int result = 0;
			int count = audioSources.Count;
			for (int i = 0; i < count; i++) {
				if (audioSources[i].ClipName == clipName && audioSources[i].IsPlaying) {
					result++;
				}
			}

			return result;
		}

		#endregion // AudioSource

		#region AudioClip
		/// <summary>
		/// On load, an AudioClip is registered under clipName and the callback gets that name; any
		/// other loaded object gives the callback null. If the name is already registered, a
		/// warning is logged and the callback is not called.
		/// </summary>
		public void LoadAudioClip(AssetLink clipAsset, string clipName, System.Action<string> callback = null) {
			assetLoader.Load( clipAsset, (Object loadedObject) => {
				AudioClip audioClip = loadedObject as AudioClip;
				if (audioClip != null) {
					// clip needs to be loaded to avoid wrong reference when release object
					if (!audioClip.preloadAudioData) {
						audioClip.LoadAudioData();
					}
					// A non-empty table already holding clipName stops here, so the first clip
					// loaded for a name is kept.
					for (int i = 0; i < audioClips.Count; i++) {
						if (audioClips.ContainsKey(clipName)) {
							logger.LogWarning("There is already this audio asset sound in the list: " + clipName);
							return;
						}
					}
					audioClips.Add(clipName, audioClip);
				} else {
					clipName = null;
				}
				if (callback != null) {
					callback(clipName);
				}
			}, true);
		}

		/// <summary>
		/// Unknown names are ignored; clip data is unloaded only for clips not set to preload,
		/// matching the LoadAudioData call in LoadAudioClip.
		/// </summary>
		public void UnloadAudioClip(string clipName) {
			AudioClip clip;
			if (!audioClips.TryGetValue(clipName, out clip)) {
				return;
			}

			if (!clip.preloadAudioData) {
				clip.UnloadAudioData();
			}

			audioClips.Remove(clipName);
		}

		/// <summary>
		/// for play only
		/// </summary>
		/// <param name="clipName"></param>
		/// <returns></returns>
		private CustomAudioSource GetToPlayAudioSource(string clipName) {
			// Gives null for an empty name, when no source can be had, or when the clip isn't
			// loaded; the clip is assigned only after all checks pass.
			if (string.IsNullOrEmpty(clipName)) {
				return null;
			}

			CustomAudioSource customAudio = GetNotPlayingAudioSource();
			if (customAudio == null) {
				return null;
			}

			if (!audioClips.ContainsKey(clipName)) {
				return null;
			}

			customAudio.clip = audioClips[clipName];
			return customAudio;
		}
		#endregion // audio clip

		/// <summary>
		/// play the auido clip
		/// </summary>
		/// <param name="soundType"></param>
		/// <param name="audioType"></param>
		/// <param name="objectId"></param>
		/// <param name="bLoop"></param>
		/// <param name="fromPreviousPosition"></param>
		/// <returns></returns>
		public CustomAudioSource Play(CustomAudioSource.Type soundType, AudioDataType audioType, string objectId, bool bLoop = false, bool fromPreviousPosition = false) {
			// The clip plays tagged with the given soundType.
			string clipName = GetAudioClipName(audioType);
			float gap = GetGapTime(audioType);

			// A limit of 0 means no cap; a positive limit only allows play while fewer sources
			// play the clip, so limit 2 with 2 playing returns null.
			int playingSource = GetAudioSourcePlayingByClipName(clipName);
			int limit = GetAudioLimit(audioType);
			if ((limit > 0 && playingSource < limit) || limit == 0) {
				// For a type with a gap, the first play closes its flag for gap seconds and
				// further calls return null until AudioGapper reopens it.
				if (gap > 0) {
					if (GapAudioList [audioType]) {
						taskManager.StartCoroutine (AudioGapper (audioType, gap));
					} else {
						return null;
					}
				}
				// The per-type custom volume is passed on as the source volume, for example 1.2
				// for a +20 setting.
				return Play (soundType, clipName, objectId, bLoop, fromPreviousPosition, GetMultiplierVolumeFromAudioType (audioType));
			}

			return null;
		}

		/// <summary>
		/// BGM and Effect follow their switches; every other type is always enabled.
		/// </summary>
		private bool IsAudioTypeEnable(CustomAudioSource.Type soundType) {
			bool isPlay = true;
			if (soundType == CustomAudioSource.Type.BGM) {
				isPlay = playBGM;
			} else if (soundType == CustomAudioSource.Type.Effect) {
				isPlay = playEffect;
			}
			return isPlay;
		}

		/// <summary>
		/// Plays on an idle source tagged with type, clip name and owner id so Stop, IsPlaying and
		/// SetVolume can find it. A disabled type still plays, muted; SetEffectSound and
		/// SetMusicSound change mute on playing sources.
		/// </summary>
		public CustomAudioSource Play(CustomAudioSource.Type soundType, string clipName, string objectId, bool bLoop = false, bool fromPreviousPosition = false, float volumeMultiplier = 1) {
			CustomAudioSource customAudio = GetToPlayAudioSource(clipName);
			if (customAudio == null) {
				return null;
			}

			customAudio.SoundType = soundType;
			customAudio.Id = objectId;
			customAudio.ClipName = clipName;
			customAudio.loop = bLoop;

			bool mute = !IsAudioTypeEnable (soundType);
			customAudio.mute = mute;
			customAudio.volume = volumeMultiplier;

			customAudio.Play(fromPreviousPosition);

			return customAudio;
		}

		/// <summary>
		/// Same setup as Play, but starts from timePoint and leaves the reused source's volume as
		/// it was.
		/// </summary>
		public CustomAudioSource PlayAtTime(CustomAudioSource.Type soundType, string clipName, string objectId, float timePoint, bool bLoop = false) {
			CustomAudioSource customAudio = GetToPlayAudioSource(clipName);
			if (customAudio == null) {
				return null;
			}

			customAudio.SoundType = soundType;
			customAudio.Id = objectId;
			customAudio.ClipName = clipName;
			customAudio.loop = bLoop;

			bool mute = !IsAudioTypeEnable (soundType);
			customAudio.mute = mute;

			customAudio.PlayAtTime(timePoint);

			return customAudio;
		}

		/// <summary>
		/// Closes the type's gap flag, waits gap seconds, then reopens it; started through
		/// TaskManager.
		/// </summary>
		private IEnumerator AudioGapper(AudioDataType audioType, float gap) {
			GapAudioList [audioType] = false;

			yield return new WaitForSeconds(gap);

			GapAudioList [audioType] = true;
		}

		/// <summary>
		/// Gaptime of the first merged entry for the type, or 0 when none exists.
		/// </summary>
		public float GetGapTime(AudioDataType audioType) {
			for (int i = 0; i < audioCompleteList.Count; i++) {
				if (audioCompleteList [i] != null) {
					if (audioCompleteList [i].Type == audioType) {
						return audioCompleteList [i].Gaptime;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// A result of 0 means no limit to Play and PlayOneShot.
		/// </summary>
		public int GetAudioLimit(AudioDataType audioType) {
			for (int i = 0; i < audioCompleteList.Count; i++) {
				if (audioCompleteList [i] != null) {
					if (audioCompleteList [i].Type == audioType) {
						return audioCompleteList [i].Limit;
					}
				}
			}
			return 0;
		}


		/// <summary>
		/// A percentage offset from the sound list; 0 when the type has no entry.
		/// </summary>
		public float GetCustomVolume(AudioDataType audioType) {
			for (int i = 0; i < audioCompleteList.Count; i++) {
				if (audioCompleteList [i] != null) {
					if (audioCompleteList [i].Type == audioType) {
						return audioCompleteList [i].Volume;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Turns the percentage into a multiplier: 20 gives 1.2, -50 gives 0.5, and a value outside
		/// -100..100 logs a warning and gives 1.
		/// </summary>
		public float GetMultiplierVolumeFromAudioType(AudioDataType audioType) {

			float customVolume = 0;
			float multiplierVolume = 1;

			customVolume = GetCustomVolume (audioType);

			if(customVolume > 0 || customVolume < 0) {
				if(customVolume>100 || customVolume< -100){
					logger.LogWarning( "Volume value should be set between 100% and -100%" );
				}else {
					multiplierVolume = 1 + (customVolume / 100);
				}
			}
			return multiplierVolume;
		}

		#region Using unity audiosource visible in unity inspector

		/// <summary>
		/// Same limit and gap rules as Play, but a closed gap just skips the sound, and a negative
		/// Gaptime plays nothing. Volume is volumScale times the type multiplier, for example 0.5 ×
		/// 1.2 = 0.6.
		/// </summary>
		public void PlayOneShot(CustomAudioSource.Type soundType, AudioDataType audioType, float volumScale = 1, string objectId = "") {

			float multiplierVolume = GetMultiplierVolumeFromAudioType (audioType);

			string clipName = GetAudioClipName(audioType);

			int playingSource = GetAudioSourcePlayingByClipName(clipName);
			int limit = GetAudioLimit(audioType);
			if (string.IsNullOrEmpty(clipName))
				return;

			if ((limit > 0 && playingSource < limit) || limit == 0) {
				float gap = GetGapTime(audioType);
				if (gap == 0) {
					PlayOneShot (soundType, clipName, volumScale * multiplierVolume, objectId);
				} else if (gap > 0 && GapAudioList[audioType]) {
					taskManager.StartCoroutine (AudioGapper (audioType, gap));
					PlayOneShot (soundType, clipName, volumScale * multiplierVolume, objectId);

				}
			}
		}

		public void PlayOneShot(CustomAudioSource.Type soundType, string clipName, float volumScale = 1, string objectId = "") {

			if (!audioClips.ContainsKey(clipName)) {
				return;
			}

			// play only when mute is false, or you cannot set mute = true
			bool mute = !IsAudioTypeEnable (soundType);
			if (mute) {
				return;
			}

			// let the first audio source to do it
			CustomAudioSource customSoundSource = null;
			// Takes the first source that is unmuted, has volume above 0 and is idle; if none
			// qualifies nothing plays. An empty pool first gets one source.
			int audioSourceCounts = audioSources.Count;
			if (audioSources.Count == 0) {
				AddAudioSource (1);
				customSoundSource = audioSources [0];
			} else {
				for (int i = 0; i < audioSourceCounts; i++) {
					if (!audioSources [i].mute && audioSources [i].audioSource.volume > 0 && !audioSources [i].audioSource.isPlaying) {
						customSoundSource = audioSources [i];
						break;
					}
				}
			}
			// SoundType is left as it was, so later volume and mute changes follow the source's
			// earlier tag.
			if (customSoundSource != null) {
				customSoundSource.Id = objectId;
				customSoundSource.ClipName = clipName;
				customSoundSource.PlayOneShot (audioClips [clipName], volumScale);
			}
		}

		#endregion

		/// <summary>
		/// check the audio is playing or not by the clipname,
		/// same clip with different object can play simutaneously
		/// </summary>
		/// <param name="clipName"></param>
		/// <param name="objectId"></param>
		/// <returns></returns>
		public bool IsPlaying(string clipName, string objectId) {
			CustomAudioSource customAudioSource = GetAudioSource (clipName, objectId);
            if (customAudioSource != null) {
                return customAudioSource.IsPlaying;
            } else {
                return false;
            }
		}

		public bool IsPlaying(AudioDataType type)
		{
            bool playing = false;
			// True if any source plays the type's clip, whatever its owner id.
			string clipName = GetAudioClipName(type);
			int iSourceCount = audioSources.Count;
			for (int i = 0; i < iSourceCount; i++) {
                if (audioSources[i].IsPlaying && audioSources[i].ClipName == clipName) {
                    playing = true;
                    break;
                }
            }
            return playing;
		}

		/// <summary>
		/// Stops only the first source matching both clip name and owner id.
		/// </summary>
		public void Stop(AudioDataType audioType, string objectId) {
			string clipName = GetAudioClipName(audioType);
			Stop(clipName, objectId);
		}

		/// <summary>
		/// stop the audio clip with id
		/// </summary>
		/// <param name="clipFileName"></param>
		/// <param name="objectId"></param>
		public void Stop(string clipFileName, string objectId) {
			CustomAudioSource customAudioSource = GetAudioSource (clipFileName, objectId);
			if (customAudioSource != null) {
				customAudioSource.Stop ();
			}
		}

		/// <summary>
		/// Stops every source; clips and tags stay assigned.
		/// </summary>
		public void StopAll() {
			int count = audioSources.Count;
            for (int i = 0; i < count; i++) {
                audioSources[i].Stop();
            }
        }

		public void StopAll(AudioDataType type)
		{
			// Stops every playing source of the type's clip, whatever its owner.
			string clipName = GetAudioClipName(type);
			int iSourceCount = audioSources.Count;
			for (int i = 0; i < iSourceCount; i++) {
                if (audioSources[i].IsPlaying && audioSources[i].ClipName == clipName) {
                    audioSources[i].Stop();
                }
			}
		}

		/// <summary>
		/// Each stopped source's clip is unloaded by the clip's asset name, then its clip, name and
		/// id are cleared so GetAudioSource no longer matches it.
		/// </summary>
		public void StopAllAndUnloadData() {
			int count = audioSources.Count;
			for (int i = 0; i < count; i++) {
				audioSources [i].Stop ();
				if (audioSources [i].clip != null) {
					UnloadAudioClip( audioSources[i].clip.name );
					audioSources [i].clip = null;
					audioSources[i].ClipName = string.Empty;
					audioSources[i].Id = string.Empty;
				}
			}
		}

		/// <summary>
		/// Matches the tag set at play time, so idle sources are stopped too.
		/// </summary>
		public void StopByType(CustomAudioSource.Type soundType) {
			int count = audioSources.Count;

			for (int i = 0; i < count; i++) {
				if (audioSources[i].SoundType == soundType) {
					audioSources[i].Stop();
				}
			}
		}

		/// <summary>
		/// None selects the master level; any other type gives 0.
		/// </summary>
		public float GetVolume(CustomAudioSource.Type volumeType = CustomAudioSource.Type.None) {
			float volume = 0;

			switch (volumeType) {
			case CustomAudioSource.Type.None:
				volume = masterVolume;
				break;
			case CustomAudioSource.Type.BGM:
				volume = bgmVolume;
				break;
			case CustomAudioSource.Type.Effect:
				volume = effectVolume;
				break;
			}

			return volume;
		}

		/// <summary>
		/// Clamps to 0..1, stores the level, then rewrites every source's volume from the stored
		/// levels: master 0.5 with BGM 0.8 gives BGM sources 0.4. This overwrites any per-type
		/// multiplier set by Play.
		/// </summary>
		public void SetVolume(CustomAudioSource.Type volumeType, float volume) {
			if (volume < 0) {
				volume = 0;
			} else if (volume > 1) {
				volume = 1;
			}

			switch (volumeType) {
			case CustomAudioSource.Type.None:
				masterVolume = volume;
				break;
			case CustomAudioSource.Type.BGM:
				bgmVolume = volume;
				break;
			case CustomAudioSource.Type.Effect:
				effectVolume = volume;
				break;
			}

			int count = audioSources.Count;
			for (int i = 0; i < count; i++) {
				CustomAudioSource customAudio = audioSources[i];

				if (customAudio.SoundType == CustomAudioSource.Type.BGM) {
					customAudio.audioSource.volume = masterVolume * bgmVolume;
				} else if (customAudio.SoundType == CustomAudioSource.Type.Effect) {
					customAudio.audioSource.volume = masterVolume * effectVolume;
				} else {
					customAudio.audioSource.volume = masterVolume;
				}
			}
		}

		/// <summary>
		/// Sets the raw volume of one owner's source for the type, ignoring master and category
		/// levels.
		/// </summary>
		public void SetVolume(AudioDataType type, string objectId, float volume) {
			string clipName = GetAudioClipName(type);
			CustomAudioSource customAudio = GetAudioSource(clipName, objectId);
			if (customAudio != null) {
				customAudio.volume = volume;
			}
		}

		/// <summary>
		/// Returns null when no list is loaded or the enum value is past the end of the list.
		/// </summary>
		public string GetAudioClipName(AudioDataType type) {

			if (AudioStringList == null) {
				return null;
			}
			int index = (int)type;
			if (index < AudioStringList.Count) {
				return AudioStringList[index];
			} else {
				return null;
			}
		}

		/// <summary>
		/// Saves the setting through GlobalManager and changes mute only on effect sources now
		/// playing; later plays read playEffect.
		/// </summary>
		public void SetEffectSound(bool enable) {
			playEffect = enable;
			globalManager.SetEffectSoundSetting( enable );
			int count = audioSources.Count;
			for (int i = 0; i < count; i++) {
				if (audioSources [i].SoundType == CustomAudioSource.Type.Effect && audioSources [i].IsPlaying) {
					audioSources [i].mute = !enable;
				}
			}
		}

		/// <summary>
		/// Same as SetEffectSound, for BGM sources and playBGM.
		/// </summary>
		public void SetMusicSound(bool enable) {
			playBGM = enable;
			globalManager.SetMusicSoundSetting( enable );
			int count = audioSources.Count;
			for (int i = 0; i < count; i++) {
				if (audioSources [i].SoundType == CustomAudioSource.Type.BGM && audioSources [i].IsPlaying) {
					audioSources [i].mute = !enable;
				}
			}
		}

		/// <summary>
		/// Keeps the first time recorded per clip; later records are ignored until PopRecordedTime
		/// removes it.
		/// </summary>
		public void RecordPausedTime(string clipName, float elapsedTime) {
			if (!pausedTimeRecoder.ContainsKey(clipName)) {
				pausedTimeRecoder.Add(clipName, elapsedTime);
			}
		}

		/// <summary>
		/// Returns and removes the saved time, or 0 if none was recorded.
		/// </summary>
		public float PopRecordedTime(string clipName) {
			float time;

			if (pausedTimeRecoder.TryGetValue(clipName, out time)) {
				pausedTimeRecoder.Remove(clipName);
				return time;
			} else {
				return 0;
			}
		}
	}

}
