/*
 * Applies picked buff cards to the card's target side and lists them on a board. AddBuffCard
 * pushes each effect and stat modifier of the card into the shared GlobalBuffManager tables and
 * onto the characters currently active in the matching pool, then either creates a board entry for
 * a new card id or raises the count on the existing one. Hiding the popup deselects the current
 * card and hides the card detail popup.
 */
using System;
using System.Collections.Generic;
using Characters.Common;
using Commons.Tools;
using Core.ToolKits;
using Core.UI;
using Items.BuffCards;
using Items.SkillEffects;
using Manager;
using UnityEngine;

namespace UI.Menu
{
    public class BuffCardPopup : DynamicUI
    {
        private readonly Dictionary<string, BuffCardInfo> _buffCardsList = new(); // key: buffCardId

        [SerializeField] private BuffCard buffCardBoard;
        [SerializeField] private GameObject content;
        /// <summary>
        /// Filled by GetAllActive on each lookup and reused across calls.
        /// </summary>
        private List<Character> _characters = new(); // 重用此list以減少GC

        private void Start()
        {
            if (isShowing)
                root.SetCanvasActive(false);

            OnHideStart += OnHide;
        }

        private static void OnHide()
        {
            BuffCard.CurrentSelected?.SetSelected(false);
            GameManager.Instance.buffCardDetailPopup.PopupHide();
        }

        public void AddBuffCard(BuffCard buffCard)
        {
            foreach (var effect in buffCard.data.effects)
            {
                AddGlobalSkillEffect(buffCard.data.buffTarget, effect);
            }

            foreach (var modifier in buffCard.data.modifiers)
            {
                AddGlobalModifier(buffCard.data.buffTarget, modifier);
            }

            // Cards are grouped by buffCardId: the first copy instantiates a board from the
            // buffCardBoard template under content, later copies only raise the shown count.
            if (!_buffCardsList.ContainsKey(buffCard.data.buffCardId))
            {
                var newCard = Instantiate(buffCardBoard, content.transform);
                newCard.Initialize(buffCard.data);
                _buffCardsList.Add(buffCard.data.buffCardId, new BuffCardInfo(newCard));
            }
            else
            {
                var buffCardInfo = _buffCardsList[buffCard.data.buffCardId];
                buffCardInfo.Count++;
                // BuffCardInfo is a struct, so the dictionary returns a copy; the raised count
                // must be stored back or the increment is lost.
                _buffCardsList[buffCard.data.buffCardId] = buffCardInfo;
                buffCardInfo.BuffCard.SetCount(buffCardInfo.Count);
            }
        }

        private void AddGlobalModifier(CharacterType characterType, StatsModifier modifier)
        {
            // Besides this per-type list, the characters active right now get the modifier merged
            // straight into their stats below.
            if (GlobalBuffManager.Instance.GlobalModifiers.TryGetValue(characterType, out var modifierList))
            {
                modifierList.Add(modifier);
            }
            else
            {
                GlobalBuffManager.Instance.GlobalModifiers.Add(characterType,
                    new List<StatsModifier> { modifier });
            }

            // The global list is written before GetPoolType runs, so a target other than Ally or
            // Enemy throws only after the modifier is stored.
            if (PoolManager.Instance.GetAllActive<Character>(GetPoolType(characterType), ref _characters))
            {
                foreach (var character in _characters)
                {
                    character.stats.MergeModifiers(modifier);
                }
            }
        }

        private void AddGlobalSkillEffect(CharacterType characterType, ProjectileEffect effect)
        {
            if (GlobalBuffManager.Instance.GlobalSkillEffects.TryGetValue(characterType, out var skillEffectList))
            {
                // An effect whose effectId is already present is powered up in place instead of
                // added again, and no character is touched for it.
                var skillEffect = skillEffectList.Find(x => x.effectId == effect.effectId);
                if (skillEffect != null)
                {
                    skillEffect.PowerUpEffect();
                    return;
                }
            }

            // When TryGetValue failed, skillEffectList is null, which selects the branch that
            // creates the list. The one clone instance goes both to the global list and to every
            // active character.
            var clone = effect.Clone();
            if (skillEffectList != null)
                skillEffectList.Add(clone);
            else
                GlobalBuffManager.Instance.GlobalSkillEffects[characterType] = new List<ProjectileEffect>() { clone };

            if (PoolManager.Instance.GetAllActive<Character>(GetPoolType(characterType), ref _characters))
            {
                foreach (var character in _characters)
                {
                    character.buff.AddSkillEffect(clone, false);
                }
            }
        }

        /// <summary>
        /// Any CharacterType other than Ally or Enemy throws ArgumentOutOfRangeException.
        /// </summary>
        private static PoolType GetPoolType(CharacterType characterType)
        {
            switch (characterType)
            {
                case CharacterType.Ally:
                    return PoolType.Ally;
                case CharacterType.Enemy:
                    return PoolType.Enemy;
                default:
                    throw new ArgumentOutOfRangeException(nameof(characterType), characterType, null);
            }
        }

        /// <summary>
        /// Board entry plus the number of copies of its card added so far; a new entry starts at 1.
        /// </summary>
        private struct BuffCardInfo
        {
            public BuffCard BuffCard { get; }
            public int Count { get; set; }

            public BuffCardInfo(BuffCard buffCard)
            {
                BuffCard = buffCard;
                Count = 1;
            }
        }
    }
}
