using Commons.Sounds;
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
            Assert.False(previous != null && previous.source.isPlaying);
        }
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
        Assert.Equal(new[] { 1f, 0.7f, 0.4f, 0f }, volumes);
        Step(1.2f);
        Assert.Equal(1f, Play(SoundName.SFX_ui_click_2, MixerType.SFX).source.volume);
        NoErrors();
    }
}
