/*
 * A chance that rises after misses: each failed IsTrigger adds 1% of Value, up to _maxAttempts = 2
 * / Value steps, and a success resets the count. Value 0.1 gives 20 steps of 0.001, so the chance
 * climbs from 0.1 to at most 0.12.
 */
using UnityEngine;

namespace Core.ToolKits
{
    public class Probability
    {
        private readonly string _sourceName;
        private int _attempts;
        private int _maxAttempts;
        private float _increase;
        
        public float Original { get; private set; }
        public float Value { get; private set; }

        public Probability(float probability, string sourceName = "")
        {
            Original = probability;
            _sourceName = sourceName;
            ResetProbability(probability);
        }
        
        /// <summary>
        /// Resetting keeps the current miss count and leaves Original unchanged.
        /// </summary>
        public Probability ResetProbability(float probability)
        {
            Value = probability;
            _maxAttempts = (int)(2f / Value);
            _increase = Value * 0.01f;
            return this;
        }

        public bool IsTrigger()
        {
            if (_attempts > _maxAttempts) _attempts = _maxAttempts;
            var newProbability = Value + _increase * _attempts;
            var result = Random.value < newProbability;
            _attempts = result ? 0 : Mathf.Clamp(_attempts + 1, 0, _maxAttempts);
            return result;
        }
    }
}
