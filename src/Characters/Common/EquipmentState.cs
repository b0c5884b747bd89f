/*
 * Lists the places a piece of equipment can currently be, from inventory to health bar.
 */
namespace Characters.Common
{
    /// <summary>
    /// 装备所处的位置
    /// </summary>
    public enum EquipmentState
    {
        InInventory,
        InHand,
        InCharacter,
        InDescription,
        InHealthBar,
    }
}
