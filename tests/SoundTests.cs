/*
 * Each test starts at the first-launch notice, so nothing plays yet, then calls SoundManager
 * directly and follows the pooled Sound objects it returns across frame steps. The tests cover
 * music cross-fades, voices cutting each other, the per-clip SFX limit and volume drop, pausing
 * with a fade, and a queued voice group.
 */
using System.Linq;
using Commons.Sounds;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>
/// J20: the SoundManager rules the screens rest on, from a home screen held at its notice (nothing playing).
/// </summary>
public class SoundTests
{
    private static Sound Play(SoundName name, MixerType type) => SoundManager.Instance.PlaySound(name, type);

    [Fact]
    public void J20_MusicCrossFades_UiVoiceCutsThePreviousOneEveryTime()
    {
        Start(statementShowed: false);
        var room = Play(SoundName.Music_jiege_room, MixerType.Music);
        Step(0.5f);
        var battle = Play(SoundName.Music_pvz_jntm, MixerType.Music);
        Step(0.75f);
        // 0.75 s into the cross-fade the room music is part way down while the battle music
        // already plays; a second later the room music has stopped.
        Assert.InRange(room.source.volume, 0.1f, 0.9f);
        Assert.True(battle.source.isPlaying);
        Step(1f);
        Assert.Null(Playing(SoundName.Music_jiege_room));
        Assert.NotNull(Playing(SoundName.Music_pvz_jntm));

        Sound last = null;
        for (var i = 0; i < 5; i++)
        {
            var previous = last;
            last = Play(SoundName.Voice_RoomJiGeAWeiDialogue_0, MixerType.Voice);
            Step(0.1f);
            Assert.True(last != null && last.source.isPlaying, $"play {i + 1}");
            // Each new voice stops the one before it, on every one of the five plays.
            Assert.False(previous != null && previous.source.isPlaying);
        }
        NoErrors();
    }

    [Fact]
    public void J20_UiVoiceAfterTheLastOneEnded_Plays()
    {
        Start(statementShowed: false);
        var first = Play(SoundName.Voice_RoomJiGeAWeiDialogue_0, MixerType.Voice);
        Step(1.2f);
        var next = Play(SoundName.Voice_RoomJiGeAWeiDialogue_1, MixerType.Voice);
        Step(0.1f);
        // Once the first voice has ended, the next play reuses the same pooled Sound object.
        Assert.Same(first, next);
        Assert.True(next.source.isPlaying);
        NoErrors();
    }

    [Fact]
    public void J20_RepeatedSfxAreLimitedAndQuietened()
    {
        Start(statementShowed: false);
        var volumes = new float[4];
        for (var i = 0; i < 4; i++)
        {
            volumes[i] = Play(SoundName.SFX_ui_click_2, MixerType.SFX)?.source.volume ?? 0f;
        }
        // Each play of a clip that is already playing starts 0.3 lower; the fourth gives 0, either
        // a refused play or a silent one, and after 1.2 s the clip plays at full volume again.
        Assert.Equal(new[] { 1f, 0.7f, 0.4f, 0f }, volumes);
        Step(1.2f);
        Assert.Equal(1f, Play(SoundName.SFX_ui_click_2, MixerType.SFX).source.volume);

        // Another group of the same clip is refused while the clip is at its limit, and plays once the clip is free.
        var same = new SoundGroup { soundType = SoundType.UI_SFX, audios = new[] { new Audio { clip = Playing(SoundName.SFX_ui_click_2).clip } } };
        // With the play above, these two make three of the clip at once, the same count the loop
        // reached before its fourth play.
        Play(SoundName.SFX_ui_click_2, MixerType.SFX);
        Play(SoundName.SFX_ui_click_2, MixerType.SFX);
        for (var i = 0; i < 3; i++) Assert.Null(SoundManager.Instance.PlaySound(same));
        Step(1.2f);
        Assert.NotNull(SoundManager.Instance.PlaySound(same));
        NoErrors();
    }

    [Fact]
    public void J20_PauseWithAFade_ResumesAtTheVolumeItHad()
    {
        Start(statementShowed: false);
        var music = Play(SoundName.Music_jiege_room, MixerType.Music);
        var volume = music.source.volume;
        SoundManager.Instance.PauseSound(MixerType.Music);
        // The pause fades the music out before stopping it; on unpause the source returns to the
        // exact volume it had before the fade.
        Step(1.2f);
        Assert.False(music.source.isPlaying);
        SoundManager.Instance.UnPauseSound(MixerType.Music);
        Step(0.1f);
        Assert.True(music.source.isPlaying);
        Assert.Equal(volume, music.source.volume);
        NoErrors();
    }

    [Fact]
    public void J20_QueuedVoice_WaitsOutAPause_AndEndsWithItsSound()
    {
        Start(statementShowed: false);
        var voices = Resources.Load<SoundData>("SO/Sounds/VoiceData").soundsMappings;
        var queue = new SoundGroup
        {
            soundType = SoundType.UI_Voice, playType = PlayType.Queue,
            audios = voices.Take(2).Select(m => new Audio { clip = m.sounds.audios[0].clip }).ToArray()
        };
        var sound = SoundManager.Instance.PlaySound(queue);
        Step(0.5f);
        SoundManager.Instance.PauseAllSound();
        Step(1f);
        // While everything is paused the queue stays on its first clip; after unpause it moves on
        // to the second within 0.8 s.
        Assert.False(sound.source.isPlaying);
        Assert.Same(queue.audios[0].clip, sound.clip);
        SoundManager.Instance.UnPauseAllSound();
        Step(0.8f);
        Assert.Same(queue.audios[1].clip, sound.clip);

        // Stopped early, its pooled sound is reused by the next play and left alone.
        SoundManager.Instance.StopSound(MixerType.Voice, 0f);
        Step(0.1f);
        var click = Play(SoundName.SFX_ui_click_2, MixerType.SFX);
        Assert.Same(sound, click);
        Step(0.8f);
        Assert.True(click.source.isPlaying);

        // Each play that ended gave its count back, so the queue plays again and again.
        for (var i = 0; i < 3; i++)
        {
            Assert.NotNull(SoundManager.Instance.PlaySound(queue));
            Step(2.2f);
        }
        NoErrors();
    }
}
