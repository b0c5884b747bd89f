/*
 * Contract for an equipment effect: it keeps its owner and is notified on equip and unequip.
 */
using Characters.Common;

namespace Items.Equipments
{
    public interface IEquipEffect
    {
        /// <summary>
        /// 作用的角色
        /// </summary>
        public Character Owner { get; set; }
        void OnEquip(Character owner);
        void OnUnEquip();
    }
}
