/*
 * Lists names for images as an enum, grouped by the Japanese headings: effects and menu pieces,
 * map chips, enemies and projectiles, bosses, items, objects, opening and ending scenes, health
 * display, and player body sprites. No explicit values are given, so the names are numbered from 0
 * in declaration order. Inserting, removing or reordering a name changes the number of every name
 * after it. That matters wherever these numbers are stored or used as indices.
 */
using Microsoft.Xna.Framework.Graphics;

namespace GALVOTEC.Resource
{
    /// <summary>
    /// 画像の種類
    /// </summary>
    enum ImgName
    {
        /// <summary>
        /// Being first, AtoB_bush is 0, AtoB_branch is 1 and AtoB_wood is 2.
        /// </summary>
        AtoB_bush,
        AtoB_branch,
        AtoB_wood,
        //////////////////////////////////////////////////////////
        D_bg,

        //demon
        menu_righthand,
        menu_lefthand,
        menu_rightfoot,
        menu_leftfoot,
        menu_body,
        menu_rocket,
        menu_water,

        //エフェクト
        player_head,
        player_punch,

        effect_change,
        effect_hole,
        effect_bone,
        effect_damage,
        effect_charge,
        effect_blockbreak,
        effect_dulla,
        effect_inwater,
        //////////////////////////////////////////////////////////
        //マップチップ
        event_tree_00,
        /// <summary>
        /// The event_tree suffixes step by ten in the name only; the enum values stay consecutive.
        /// </summary>
        event_tree_10,
        event_tree_20,
        event_tree_30,
        event_tree_40,
        event_treeblock,
        water,
        water_pipe,
        water_fall_l,
        water_fall_s,
        water_flow,
        line,

        /// <summary>
        /// The three block names are plain neighbours with nothing shared but their prefix.
        /// </summary>
        block,
        block_float,
        block_no_float,

        switch_trg,
        trigger_lever,

        shutter,
        hole,

        map,

        mapchip,


        //敵
        skeleton,
        archer,
        boomerang,
        bomb,
        fly,
        needle,
        ball,
        slime,
        //岩
        enemy_ghost,

        enemy_cage,
        enemy_cage_bomb,
        enemy_cage_bomb_bomb,
        enemy_troll,
        //赤
        enemy_skeletonR,
        enemy_archerR,
        enemy_boomerangR,
        enemy_saberR,
        //2面
        enemy_resurrection,

        //3面
        enemy_squirrel,
        enemy_jack,
        enemy_jack_less,
        enemy_jack_head,
        enemy_fish,

        //飛び道具
        arrow,
        bone,
        blast,
        weapon_nut,
        weapon_trollwave,
        weapon_dullacwave,
        //ラスボス
        boss_tara_00,
        boss_tara_01,
        boss_tara_10,
        boss_tara_11,
        boss_tara_20,
        boss_tara_21,
        boss_tara_30,
        boss_tara_31,
        boss_tara_foot_00,
        boss_tara_foot_01,
        boss_tara_foot_10,
        boss_tara_foot_11,
        boss_tara_foot_20,
        boss_tara_foot_21,
        boss_tara_foot_30,
        boss_tara_foot_31,
        boss_web,
        boss_web_laser,

        boss_dulla_00,
        boss_dulla_01,
        boss_dulla_02,
        boss_dulla_03,
        boss_dulla_04,
        boss_dulla_05,
        boss_dulla_06,

        /// <summary>
        /// The jump from boss_dulla_06 to boss_dulla_10 exists only in the names; boss_dulla_10 is
        /// numbered one above boss_dulla_06.
        /// </summary>
        boss_dulla_10,
        boss_dulla_11,
        boss_dulla_12,
        boss_dulla_13,
        boss_dulla_14,
        boss_dulla_15,
        boss_dulla_16,

        boss_fire,
        boss_charge,
        //////////////////////////////////////////////////////////
        //アイテム
        maxup,
        heal,
        rightfoot,
        leftfoot,
        item_lefthand,
        item_body,
        item_head,
        item_water,
        item_rocket,
        item_key,

        //////////////////////////////////////////////////////////
        //オブジェクト
        gauge,
        pause,
        logo,
        statue,
        save,
        message_save,
        message_statue,
        ending,
        fade,
        saber,

        //////////////////////////////////////////////////////////
        //オープニング
        titlelogo,
        op_bg,
        op_house,
        op_moon,
        op_stars,
        op_tree,
        op_rain,
        op_thunder,
        op_grass,
        op_croud,
        op_raindrop,
        op_dullahan_stay,
        op_dullahan_stand,
        op_tower,

        op_righthand,
        op_lefthand,
        op_rightfoot,
        op_leftfoot,
        op_body,
        op_head,
        op_ase,
        op_ex,
        op_press,

        //////////////////////////////////////////////////////////
        //エンディング
        ed_1,
        ed_2,
        ed_3,
        ed_4,
        ed_5,
        ed_staff,
        ed_thanks,
        ed_sky,
        ed_tower,
        ed_tree,
        ed_theend,

        //////////////////////////////////////////////////////////
        //体力
        hp_lens,
        hp_soul,
        hp_bar,
        hp_outline,
        hp_base,
        hp_state,
        hp_left,

        //00:左
        //10:右
        //20:前
        //30:真下
        //40:上
        //50:後ろ

        //1:進行
        //0:静止
        player_hand_00,
        player_hand_01,
        player_hand_10,
        player_hand_11,
        player_hand_20,
        player_hand_21,
        player_hand_30,
        player_hand_31,
        player_hand_40,
        player_hand_41,
        player_hand_50,
        player_hand_51,

        //両手
        player_hands_00,
        player_hands_01,
        player_hands_10,
        player_hands_11,
        player_hands_20,
        player_hands_21,
        player_hands_30,
        player_hands_31,
        player_hands_40,
        player_hands_41,
        player_hands_50,
        player_hands_51,

        /// <summary>
        /// The single foot set, again twelve names in the shared order.
        /// </summary>
        player_foot_00,
        player_foot_01,
        player_foot_10,
        player_foot_11,
        player_foot_20,
        player_foot_21,
        player_foot_30,
        player_foot_31,
        player_foot_40,
        player_foot_41,
        player_foot_50,
        player_foot_51,

        //両足
        player_feet_00,
        player_feet_01,
        player_feet_10,
        player_feet_11,
        player_feet_20,
        player_feet_21,
        player_feet_30,
        player_feet_31,
        player_feet_40,
        player_feet_41,
        player_feet_50,
        player_feet_51,

        //片手片足
        player_hand_foot_00,
        player_hand_foot_01,
        player_hand_foot_10,
        player_hand_foot_11,
        player_hand_foot_20,
        player_hand_foot_21,
        player_hand_foot_30,
        player_hand_foot_31,
        player_hand_foot_40,
        player_hand_foot_41,
        player_hand_foot_50,
        player_hand_foot_51,

        player_hand_feet_00,
        player_hand_feet_01,
        player_hand_feet_10,
        player_hand_feet_11,
        player_hand_feet_20,
        player_hand_feet_21,
        player_hand_feet_30,
        player_hand_feet_31,
        player_hand_feet_40,
        player_hand_feet_41,
        player_hand_feet_50,
        player_hand_feet_51,

        //空中攻撃
        player_aftershot_00,
        player_aftershot_01,
        player_aftershot_10,
        player_aftershot_11,
        player_aftershot_20,
        player_aftershot_21,
        player_aftershot_30,
        player_aftershot_31,
        player_aftershot_40,
        player_aftershot_41,
        player_aftershot_50,
        player_aftershot_51,

        player_hands_feet_00,
        player_hands_feet_01,
        player_hands_feet_10,
        player_hands_feet_11,
        player_hands_feet_20,
        player_hands_feet_21,
        player_hands_feet_30,
        player_hands_feet_31,
        player_hands_feet_40,
        player_hands_feet_41,
        player_hands_feet_50,
        player_hands_feet_51,

        //全身
        player_all_00,
        player_all_01,
        player_all_10,
        player_all_11,
        player_all_20,
        player_all_21,
        player_all_30,
        player_all_31,
        player_all_40,
        player_all_41,
        player_all_50,
        player_all_51,
    }
}
