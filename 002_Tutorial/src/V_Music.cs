/*
 * Drives background music through MasterAudio. On root load it ties the playlist master volume to
 * the music volume setting and watches the session's rooms variable. Each level change works out a
 * biome from the level number. A new biome replaces the biome prefab and fires a biome-changed
 * event; the same biome only leaves boss mode. Room changes switch boss music on or off with
 * custom events, and the intro-ended event rewinds the main playlist's audio.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DarkTonic.MasterAudio;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.ResourceManagement.AsyncOperations;

public class V_Music : MonoBehaviour, IRootLoaded, ISessionRestart, ICustomEventReceiver
{
    [SerializeField]
    private string _introPlaylistName = "Intro";
    [SerializeField]
    private string _mainPlaylistName = "Main";

    [SerializeField]
    private float _intoBattleCrossfadeTime = 0.5f;

    [SerializeField]
    private float _outBattleCrossfadeTime = 0.5f;

    [SerializeField]
    private string _introEnded = "INTRO_ENDED";

    [SerializeField]
    private string _biomChanged = "BIOM_CHANGED";

    [SerializeField]
    private string _bossRoomEnter = "BOSS_ROOM_ENTER";
    [SerializeField]
    private string _bossRoomLeave = "BOSS_ROOM_LEAVE";

    /// <summary>
    /// Holds only the intro-ended group added in Awake; GetAllEvents returns this list.
    /// </summary>
    private List<AudioEventGroup> _maEvents = new List<AudioEventGroup>();

    [SerializeField]
    private BiomGameObjectsDictionary _bioms;

    private MasterAudio.Playlist _mainPlaylist;

    private Biom _currentBiom;
    private GameObject _currentBiomObject;
    /// <summary>
    /// -1 means no prefab has been picked yet, so the next random pick may land on any index.
    /// </summary>
    private int _currentBiomIndex;

    private bool _isBossMusicEnabled;

    private void Awake()
    {
        Services.MusicFX = this;

        _maEvents.Add(new AudioEventGroup() { customEventName = _introEnded });
        RegisterReceiver();
    }

    void IRootLoaded.OnRootLoaded(M_Root root)
    {
        _currentBiom = Biom.None;
        // Resetting to None makes the next rooms update in OnLevelChange call PlayMusic.
        _currentBiomIndex = -1;

        root.settings.Get<float>(M_Settings._musicVolume).Subscribe(OnVolumeChanged);
        // Applies the current setting now instead of waiting for the first change.
        OnVolumeChanged(root.settings.musicVolume);

        BaseServices.Variables.GetVariable<M_Rooms>("session.rooms").Subscribe(OnLevelChange);

        MasterAudio.LogOutOfVoices = false;
    }

    void ISessionRestart.OnSessionRestart(M_Session session)
    {
        _currentBiom = Biom.None;
        _currentBiomIndex = -1;
    }

    private void OnVolumeChanged(float volume) => MasterAudio.PlaylistMasterVolume = volume;

    private void OnLevelChange(M_Rooms _rooms)
    {
        if (_rooms is null)
            return;

        _rooms.Get<M_Room>(M_Rooms._current).Subscribe(OnRoomChange);

        // Levels up to 2 map to Nature and higher ones to Hell, so level 3 gives Hell; PlayMusic
        // uses the same rule.
        var biom = Global.Root.session.levels.currentLevel <= 2 ? Biom.Nature : Biom.Hell;

        if (_currentBiom == Biom.None || _currentBiom != biom)
            PlayMusic(Global.Root.session.levels.currentLevel);
        else
            SetBossMusic(false);
    }

    private void OnBiomLoaded()
    {
        _isBossMusicEnabled = false;

        MasterAudio.FireCustomEvent(_biomChanged, transform, global: true);
        // Fetched after every biome load so SetBossMusic has a playlist whose crossFadeTime it can
        // set.
        _mainPlaylist = MasterAudio.GrabPlaylist(_mainPlaylistName, createAndGrab: true);
    }

    private void OnRoomChange(M_Room room, M_Room prevRoom)
    {
        if (room is null)
            return;

        // A nonzero fight result drops boss music before the boss-room check, so a fought boss
        // room goes back to normal music.
        if (room.fightResult != 0)
        {
            SetBossMusic(false);
            return;
        }

        if (room.type.HasFlag(RoomType.Boss))
        {
            SetBossMusic(true);
            return;
        }

        // Moving to a normal room with no previous room, or from a boss room, leaves boss mode;
        // moving between two normal rooms changes nothing.
        if (prevRoom is null || prevRoom.type.HasFlag(RoomType.Boss))
        {
            SetBossMusic(false);
            return;
        }
    }

    protected void SetBossMusic(bool active)
    {
        // Stops the enter or leave event from firing twice in a row for the same state.
        if (_isBossMusicEnabled == active)
            return;

        _isBossMusicEnabled = active;
        // The crossfade time is set before the event fires, so the switch uses the time for that
        // direction.
        _mainPlaylist.crossFadeTime = active ? _intoBattleCrossfadeTime : _outBattleCrossfadeTime;
        MasterAudio.FireCustomEvent(active ? _bossRoomEnter : _bossRoomLeave, transform, global: true);
    }

    public void PlayMusic(int levelNumber)
    {
        _currentBiom = levelNumber <= 2 ? Biom.Nature : Biom.Hell;

        if (_currentBiomObject != null)
        {
            Destroy(_currentBiomObject);
            _currentBiomObject = null;
        }

        int index;
        // With one prefab the reroll loop could never find a different index. With three prefabs
        // and a previous index of 1, it rerolls until it gets 0 or 2.
        if (_bioms[_currentBiom].data.Length <= 1)
            index = 0;
        else do
            {
                index = UnityEngine.Random.Range(0, _bioms[_currentBiom].data.Length);
            } while (index == _currentBiomIndex);

        _currentBiomObject = Instantiate(_bioms[_currentBiom].data[index]);
        _currentBiomObject.transform.parent = transform;
        _currentBiomIndex = index;

        // Clears the boss flag without firing the leave event.
        OnBiomLoaded();
    }

    #region CUSTOM EVENTS

    public void CheckForIllegalCustomEvents()
    {
    }

    public IList<AudioEventGroup> GetAllEvents() => _maEvents;

    public bool SubscribesToEvent(string customEventName)
    {
        return customEventName == _introEnded;
    }

    public void RegisterReceiver()
    {
        MasterAudio.AddCustomEventReceiver(this, transform);
    }
    public void UnregisterReceiver()
    {
        MasterAudio.RemoveCustomEventReceiver(this);
    }

    public void ReceiveEvent(string customEventName, Vector3 originPoint)
    {
        if (customEventName != _introEnded)
            return;


        // Rewinds only the first controller playing the main playlist, including its fading source
        // if one exists.
        for (int i = 0; i < PlaylistController.Instances.Count; i++)
        {
            var instance = PlaylistController.Instances[i];
            if (instance.CurrentPlaylist != _mainPlaylist)
                continue;

            instance.ActiveAudioSource.timeSamples = 0;
            if (instance.FadingSource != null)
            {
                instance.FadingSource.timeSamples = 0;
            }

            break;
        }
    }

    #endregion
}
