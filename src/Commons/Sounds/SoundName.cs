/*
 * Identifies sounds by number, with each category in its own range and region: effect sounds from
 * 0, music from 10000 and voice lines from 20000. Explicit values keep each number stable when
 * entries are inserted elsewhere in the list.
 */
namespace Commons.Sounds
{
    public enum SoundName
    {
        #region SFX_01 特效音
        SFX_card_selected = 0,
        SFX_card_cancel = 1,
        SFX_card_fly = 2,
        SFX_cell_click = 3,
        SFX_ui_click = 4,
        SFX_pop_in = 5,
        SFX_pop_out = 6,
        SFX_ui_enter_portal = 7,
        SFX_ui_click_2 = 8,
        SFX_mouse_hover = 9,
        SFX_mouse_exit = 10,
        SFX_door_open = 11,
        SFX_door_close = 12,
        SFX_step_run_dirty = 13,
        SFX_step_walk_dirty = 14,
        SFX_gas_explosion_short = 15,
        SFX_fall_ground = 16,
        #endregion

        #region Music_01 背景音乐
        Music_jiege_room = 10000,
        Music_pvz_jntm = 10001,
        Music_gta_death = 10002,
        #endregion

        #region Voice_01 角色语音
        Voice_RoomJiGeAWeiDialogue_0 = 20000,
        Voice_RoomJiGeAWeiDialogue_1 = 20001,
        #endregion
    }
}
