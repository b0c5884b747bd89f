using Commons.Sounds;
using UnityEngine;
using UnityEngine.Audio;
using B = Build;

/// <summary>
/// Registers the prefabs the game loads through Resources and the scenes it loads by name.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        CharacterPrefabs.Register();
        GamePrefabs.Register();
        EngineHost.RegisterPrefab("Prefabs/SoundManager", SoundManagerPrefab);
        EngineHost.RegisterScene("HomeScene", HomeSceneBuilder.Build);
        EngineHost.RegisterScene("GameScene", GameSceneBuilder.Build);
    }

    /// <summary>
    /// The audio hub: an AudioSource of its own, the Sound prefab it pools, the mixer groups and the sound data.
    /// </summary>
    private static GameObject SoundManagerPrefab()
    {
        var sound = EngineHost.CreateAsset(() =>
        {
            var go = B.Object("Sound");
            return B.Add<Sound>(go, ("source", B.Add<AudioSource>(go)));
        });
        var mixer = EngineHost.CreateAsset(() => new AudioMixer { name = "AudioMixer" });
        AudioMixerGroup Group(string name) => EngineHost.CreateAsset(() => new AudioMixerGroup { name = name, audioMixer = mixer });

        var manager = B.Object("SoundManager");
        var source = B.Add<AudioSource>(manager);
        source.playOnAwake = false;
        B.Add<SoundManager>(manager,
            ("soundPrefab", sound),
            ("masterGroup", Group("Master")),
            ("musicGroup", Group("Music")),
            ("envGroup", Group("Env")),
            ("sfxGroup", Group("SFX")),
            ("voiceGroup", Group("Voice")),
            ("sfxDataSO", Resources.Load<SoundData>("SO/Sounds/SFXData")),
            ("musicDataSO", Resources.Load<SoundData>("SO/Sounds/MusicData")),
            ("voiceDataSO", Resources.Load<SoundData>("SO/Sounds/VoiceData")));
        return manager;
    }
}
