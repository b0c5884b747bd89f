/*
 * Serializable pair of a resistance type and its strength, limited to 0..1 in the inspector.
 */
using System;
using UnityEngine;

namespace Items.Cards
{
    [Serializable]
    public struct ResistanceList
    {
        public ResistanceType type;
        [Range(0, 1)]
        public float value;
    }
}
