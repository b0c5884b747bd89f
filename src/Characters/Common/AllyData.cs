/*
 * Serializable card data for allies that adds a card flag, ally type, price, cooldown and buff
 * modifiers.
 */
using Items.Cards;
using UnityEngine;

namespace Characters.Common
{
    [System.Serializable]
    public class AllyData : CardData
    {
        public bool hasCard;
        public AllyType allyType;
        public int cardPrice;
        public float cardCd;
        public BuffModifier[] buffModifiers;
    }
}
