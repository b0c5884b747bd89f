/*
 * Drives the GameScene from loading through the pre-combat hand choice to the start of combat,
 * stepping game time and checking camera position, visible panels, cards and counters at set
 * moments. J4 calls Start and stores settings before it loads the scene itself, so the settings
 * can be seen to take effect. J5 and J6 use EnterGame and wait three seconds before clicking. The
 * step times add up within each test, so a change to one animation's length moves every later
 * check.
 */
using System.Linq;
using Characters.Common;
using Commons.Sounds;
using Commons.Tools;
using Items.Cards;
using Manager;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestGame;

/// <summary>
/// J4-J6: the GameScene opening, choosing the hand before combat and the start of combat.
/// </summary>
public class GameSceneTests
{
    /// <summary>
    /// Horizontal camera position, used to follow the pan.
    /// </summary>
    private static float CameraX => Camera.main.transform.position.x;

    [Fact]
    public void J4_GameSceneOpening_AppliesSettingsPansThenShowsPanels()
    {
        Start();
        PlayerPrefs.SetFloat("UIScale", 1.25f);
        PlayerPrefs.SetFloat("MusicVolume", 0.1f);
        Load("GameScene");
        // A UI scale of 1.25 gives a reference resolution of 1536 by 864.
        Assert.Equal(new Vector2(1536f, 864f), Find<CanvasScaler>("UICanvas").referenceResolution);
        SoundManager.Instance.AudioMixer.GetFloat("MusicVolume", out var decibel);
        // A volume of 0.1 maps to -20 dB, which is 20 x log10(0.1).
        Assert.Equal(-20f, decibel, 3);

        Step(1f);
        // One second in, the camera is still panning and the deck is hidden.
        Assert.InRange(CameraX, -6f, 4f);
        Assert.False(Shows("CardDeckPopup"));
        Step(1.1f);
        // By 2.1 seconds the pan has ended at x = 4.2.
        Assert.Equal(4.2f, CameraX, 3);
        Step(1.5f);
        // At 3.6 seconds every pre-combat panel is shown, and the combat buttons stay hidden.
        foreach (var panel in new[] { "CardDeckPopup", "CardHandPopup", "BreadCounter", "ExpCounter", "CoinCounter", "MenuButtons", "StartButton", "BackButton" })
        {
            Assert.True(Shows(panel), panel);
        }
        Assert.False(Shows("CombatButtons"));
        NoErrors();
    }

    [Fact]
    public void J5_ChooseHand_DeckCardFliesIntoHandAndBack()
    {
        EnterGame();
        Step(3f);
        var deckCard = CardDeckPopup.Instance.GetCard("JG_A1");
        Click("CardDeckPopup/Content/Slot (1)/Card_面包师");
        Step(0.1f);
        var copy = Assert.Single(CardHandPopup.Instance.SelectedCard);
        Assert.Equal(CardOwner.CardHandPopup, copy.cardOwner);
        // Right after the click the copy is still flying and away from the deck card, while the
        // deck card is already greyed.
        Assert.NotEqual(deckCard.transform.position, copy.transform.position);
        Assert.False(deckCard.IsEnable);
        Step(0.3f);
        var top = copy.transform.position;
        // By 0.4 seconds the copy has landed under the hand's Content.
        Assert.Equal("Content", copy.transform.parent.name);
        Assert.Equal("CardHandPopup", copy.transform.parent.parent.name);

        // A greyed deck card ignores clicks.
        Click("CardDeckPopup/Content/Slot (1)/Card_面包师");
        Assert.Single(CardHandPopup.Instance.SelectedCard);

        Click("CardHandPopup/Content/Card_面包师");
        // Sending a card back removes it from SelectedCard at once, before it flies back.
        Assert.Empty(CardHandPopup.Instance.SelectedCard);
        Step(0.15f);
        // Midway the copy is between hand and deck, and the deck card is still greyed.
        Assert.InRange(Vector2.Distance(deckCard.transform.position, copy.transform.position), 1f, 600f);
        Assert.False(deckCard.IsEnable);
        Step(0.25f);
        // At 0.4 seconds the copy is hidden and the deck card is enabled again.
        Assert.False(copy.gameObject.activeSelf);
        Assert.True(deckCard.IsEnable);

        // Another card gets a copy of its own (each card has its own pool), with that card's name.
        Click("CardDeckPopup/Content/Slot (0)/Card_献血球");
        var other = Assert.Single(CardHandPopup.Instance.SelectedCard);
        Assert.NotSame(copy, other);
        Assert.Equal("Card_献血球", other.name);

        // A card sent back leaves no gap: the one below it moves up to the top.
        Click("CardDeckPopup/Content/Slot (2)/Card_瓜兰巴");
        Step(0.4f);
        Click("CardHandPopup/Content/Card_献血球");
        Step(0.4f);
        Assert.Equal(top, HandCard("GLB_A1").transform.position);
        NoErrors();
    }

    [Fact]
    public void J6_StartCombat_FillsHandPansAndStartsTheRound()
    {
        EnterGame();
        Step(3f);
        Click("StartButton");
        Step(0.1f);
        // 0.1 seconds after the start the game is flagged as started, the start and back buttons
        // lock, music plays, and one buff card and six equipment items, counting inactive ones,
        // are handed out.
        Assert.True(GameManager.IsStartGame);
        Assert.False(Find<Button>("StartButton").interactable);
        Assert.False(Find<Button>("BackButton").interactable);
        Assert.NotNull(Playing(SoundName.Music_pvz_jntm));
        Assert.Single(Find("BuffCardPopup/Content").GetComponentsInChildren<Items.BuffCards.BuffCard>());
        Assert.Equal(6, Find("InventoryPopup").GetComponentsInChildren<Equipment>(true).Length);

        Step(2.4f);
        // By 2.5 seconds the camera has panned to -6.21 and the hand holds five cards, with every
        // deck card disabled.
        Assert.Equal(-6.21f, CameraX, 3);
        Assert.Equal(5, CardHandPopup.Instance.SelectedCard.Count);
        Assert.All(CardDeckPopup.Instance.GetAllCard(), card => Assert.False(card.IsEnable));
        Assert.False(Shows("CardDeckPopup"));
        Assert.False(Shows("StartButton"));
        Assert.True(Shows("CombatButtons"));

        Step(4f);
        // Enemies are active by 6.5 seconds, and the bread counter reads 225 at 23.5 seconds.
        Assert.NotEmpty(PoolManager.Instance.ActiveEnemies);
        Step(17f);
        Assert.Equal("225", Text("BreadCounter/Value"));
        NoErrors();
    }
}
