/*
 * Plays a character's idle, attack, death and hurt voice lines through the sound manager. Idle and
 * attack lines also pass a chance that is shared by every live character with the same name. Spawn
 * subscribes to attack, death and damage events and arms a first play for idle and attack lines
 * that skips all chance checks. StatsInitialized reads the voice group and registers this
 * character in the shared tables, and Return unregisters it. When more characters share a name,
 * each one's chance to speak drops.
 */
using System.Collections.Generic;
using Characters.Common;
using Commons.Sounds;
using Commons.Tools;
using Core.ToolKits;
using Items.Cards;
using UnityEngine;

namespace Characters.Controller
{
    /// <summary>
    /// count is how many registered characters share a name; probability is the chance they all
    /// roll against.
    /// </summary>
    public class VoiceTriggerData
    {
        public int count;
        public Probability probability;
    }

    public class VoiceController : ICharacterController, IPoolable
    {
        private readonly Character _character;
        private CardData.VoiceGroup _voiceGroup;

        private Sound _idleSound;
        private Sound _attackSound;
        private Sound _deathSound;
        private Sound _receiveDamageSound;

        private bool _attackSoundFirstPlay;
        private bool _idleSoundFirstPlay;

        /// <summary>
        /// Static tables keyed by character name, shared by all controllers, so same-named
        /// characters share one entry and its chance.
        /// </summary>
        private static readonly Dictionary<string, VoiceTriggerData> AttackSoundProbability = new(32);
        private static readonly Dictionary<string, VoiceTriggerData> IdleSoundProbability = new(32);
        private static readonly Dictionary<string, VoiceTriggerData> DeathSoundProbability = new(32);

        private static readonly Dictionary<string, VoiceTriggerData> ReceiveDamageSoundProbability = new(32);

        public VoiceController(in Character character)
        {
            _character = character;
        }

        public void TriggerIdleSoundCheck()
        {
            // Nothing plays for names with no idle entry, so StatsInitialized must have run.
            if (IdleSoundProbability.TryGetValue(_character.name, out var triggerData))
            {
                if (_idleSoundFirstPlay)
                {
                    // The first check after Spawn always plays and skips the sound group's own
                    // chance; later checks roll the shared chance and then the group's chance.
                    _idleSoundFirstPlay = false;
                    PlayIdleSound(false);
                    return;
                }

                if (triggerData.probability.IsTrigger())
                    PlayIdleSound();
            }
        }

        /// <summary>
        /// The death sound is not stopped, so the one started in OnDeath right after this call
        /// keeps playing.
        /// </summary>
        public void StopSound(float fadeDuration = 0)
        {
            _idleSound?.Stop(fadeDuration);
            _attackSound?.Stop(fadeDuration);
            _receiveDamageSound?.Stop(fadeDuration);
        }

        public void Spawn()
        {
            _character.eventManager.OnAttackStart += OnAttackStart;
            _character.eventManager.OnDeath += OnDeath;
            _character.eventManager.OnReceiveDamage += OnReceiveDamage;

            // Both flags are re-armed on each spawn, so a pooled character gets a guaranteed first
            // idle and attack line again.
            _attackSoundFirstPlay = true;
            _idleSoundFirstPlay = true;
        }

        public void Start()
        {
        }

        public void Update()
        {
        }

        public void StatsInitialized()
        {
            // _voiceGroup must be set before any play method runs, since each one reads its sound
            // lists.
            _voiceGroup = _character.characterData.voiceGroup;
            InitializeVoiceProbability();
        }

        public void Return()
        {
            ReturnVoiceProbability();
        }

        private void OnAttackStart(Character[] targets, float damage)
        {
            if (AttackSoundProbability.TryGetValue(_character.name, out var triggerData))
            {
                if (_attackSoundFirstPlay)
                {
                    _attackSoundFirstPlay = false;
                    PlayAttackSound(false);
                    return;
                }
                // The shared chance gates the call, and PlayAttackSound then rolls the group's own
                // chance as well.
                if (triggerData.probability.IsTrigger())
                    PlayAttackSound();
            }
        }

        private void OnDeath(bool isNaturalDeath)
        {
            StopSound();
            // Deaths that aren't natural only stop the current sounds and play no death line.
            if (isNaturalDeath)
                PlayDeathSound();
        }

        private void OnReceiveDamage(Character attacker, float damage)
        {
            // Hurt lines skip the shared chance tables, leaving only the group's own chance.
            PlayReceiveDamageSound();
        }

        /// <summary>
        /// A first play passes false, so the sound group's own chance is not rolled for it.
        /// </summary>
        public Sound PlayIdleSound(bool probabilityCheck = true)
        {
            return _idleSound = SoundManager.Instance.PlaySound(_voiceGroup.idleSounds, probabilityCheck);
        }

        public Sound PlayAttackSound(bool probabilityCheck = true)
        {
            return _attackSound = SoundManager.Instance.PlaySound(_voiceGroup.attackSounds, probabilityCheck);
        }

        public Sound PlayDeathSound()
        {
            return _deathSound = SoundManager.Instance.PlaySound(_voiceGroup.deathSounds, true);
        }

        public Sound PlayReceiveDamageSound()
        {
            return _receiveDamageSound = SoundManager.Instance.PlaySound(_voiceGroup.receiveDamageSounds, true);
        }

        /// <summary>
        /// The first character of a name creates an entry at the group's chance with count 1. Each
        /// further one divides the original chance by 1 + (count - 1) * 0.5, so a second gives
        /// Original / 1.5 and a third Original / 2.
        /// </summary>
        private void InitializeVoiceProbability()
        {
            if (AttackSoundProbability.TryGetValue(_character.name, out var triggerData))
            {
                triggerData.count++;
                var decay = Mathf.Max(1 + (triggerData.count - 1) * 0.5f, 1.0f);
                triggerData.probability.ResetProbability(triggerData.probability.Original / decay);
            }
            else
            {
                AttackSoundProbability.Add(_character.name, new VoiceTriggerData
                {
                    count = 1,
                    probability = new Probability(_voiceGroup.attackSounds.probability,
                        _character.name + "_AttackSounds")
                });
            }

            if (IdleSoundProbability.TryGetValue(_character.name, out triggerData))
            {
                triggerData.count++;
                var decay = Mathf.Max(1 + (triggerData.count - 1) * 0.5f, 1.0f);
                triggerData.probability.ResetProbability(triggerData.probability.Original / decay);
                // The attack table is handled above, so returning here skips only the creation of
                // a new idle entry.
                return;
            }

            IdleSoundProbability.Add(_character.name, new VoiceTriggerData
            {
                count = 1,
                probability = new Probability(_voiceGroup.idleSounds.probability,
                    _character.name + "_IdleSounds")
            });
        }

        /// <summary>
        /// For each table, a name at count 1 or less is removed, and that entry is still
        /// decremented and its chance set to 0. Otherwise the chance becomes Original / count:
        /// dropping from 3 to 2 gives Original / 2.
        /// </summary>
        private void ReturnVoiceProbability()
        {
            if (AttackSoundProbability.TryGetValue(_character.name, out var triggerData))
            {
                if (triggerData.count <= 1)
                    AttackSoundProbability.Remove(_character.name);

                triggerData.count--;
                triggerData.probability.ResetProbability(
                    triggerData.count > 0
                        ? triggerData.probability.Original / triggerData.count
                        : 0.0f
                );
            }

            if (IdleSoundProbability.TryGetValue(_character.name, out triggerData))
            {
                if (triggerData.count <= 1)
                    IdleSoundProbability.Remove(_character.name);

                triggerData.count--;
                triggerData.probability.ResetProbability(
                    triggerData.count > 0
                        ? triggerData.probability.Original / triggerData.count
                        : 0.0f
                );
            }
        }
    }
}
