/*
 * Loads game images through the Microsoft.Xna.Framework content pipeline and keeps them in one
 * static sorted map keyed by the ImgName enum, so drawing code can fetch a Texture2D by key.
 * Initialize must run first: it stores the Game whose ContentManager later loads and unloads use,
 * and it creates the map; until then Texture is null and every other method throws. LoadAllTexture
 * adds most images eagerly, LoadEndingResources adds the ending images on demand, and GetTexture
 * serves reads, loading on a miss from a path built from the enum name. DisposeTexture removes a
 * key and unloads its asset once no other key refers to the same texture. All loaders insert with
 * Add, which throws on a key already present, so the order of eager loads and lazy GetTexture
 * calls matters.
 */
namespace GALVOTEC.Resource
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.Collections.Generic;

    /// <summary> テクスチャ管理クラス </summary>
    internal static class ImgManager
    {
        /// <summary>
        /// Backing store for Texture, ordered by the underlying values of ImgName. Several keys can
        /// map to one Texture2D object, because loading an asset name the ContentManager has
        /// already loaded returns its cached instance rather than a new one.
        /// </summary>
        private static SortedDictionary<ImgName, Texture2D> m_Texture;
        /// <summary>
        /// Game captured by Initialize. GetTexture's lazy loads, DisposeTexture's unloads and
        /// LoadEndingResources, none of which take a Game argument, all go through its Content
        /// manager. LoadAllTexture instead uses the Game passed to it.
        /// </summary>
        private static Game GameToken;

        /// <summary>
        /// The getter hands out the live map itself, not a copy, so callers see every key loaded so
        /// far, and any entry they add or remove changes what GetTexture and DisposeTexture find.
        /// </summary>
        public static SortedDictionary<ImgName, Texture2D> Texture
        {
            get { return m_Texture; }
            // Only Initialize assigns the map, so outside code cannot swap it for another
            // instance.
            private set { m_Texture = value; }
        }

        /// <summary> 事前初期化 </summary>
        public static void Initialize(Game g)
        {
            GameToken = g;
            // Calling Initialize again replaces the map with an empty one but leaves the content
            // manager's cache alone, so later loads of the same asset names return the objects
            // loaded before.
            Texture = new SortedDictionary<ImgName, Texture2D>();
        }

        /// <summary> 全テクスチャ読み込み </summary>
        public static void LoadAllTexture(Game g)
        {
            // イベント
            LoadTexture(g, ImgName.event_tree_00       , "img/event_tree_00"    );
            // Each LoadTexture call loads first and adds second: a missing asset throws from the
            // content manager before anything is added, stopping the remaining loads. A key
            // already in the map makes Add throw ArgumentException, so this method can run once
            // per Initialize and only before GetTexture has lazily loaded any of these keys.
            LoadTexture(g, ImgName.event_tree_10       , "img/event_tree_10"    );
            LoadTexture(g, ImgName.event_tree_20       , "img/event_tree_20"    );
            LoadTexture(g, ImgName.event_tree_30       , "img/event_tree_30"    );
            LoadTexture(g, ImgName.event_tree_40       , "img/event_tree_40"    );
            LoadTexture(g, ImgName.event_treeblock     , "img/event_treeblock"    );
            LoadTexture(g, ImgName.boss_charge         , "img/boss_charge"        );
            LoadTexture(g, ImgName.boss_fire         , "img/boss_fire"        );

            // メニュー
            LoadTexture(g, ImgName.menu_body           , "img/menu_body"        );
            LoadTexture(g, ImgName.menu_leftfoot       , "img/menu_leftfoot"    );
            LoadTexture(g, ImgName.menu_lefthand       , "img/menu_lefthand"    );
            LoadTexture(g, ImgName.menu_rightfoot      , "img/menu_rightfoot"   );
            LoadTexture(g, ImgName.menu_righthand      , "img/menu_righthand"   );
            LoadTexture(g, ImgName.menu_rocket         , "img/menu_rocket"      );
            LoadTexture(g, ImgName.menu_water          , "img/menu_water"       );
            LoadTexture(g, ImgName.water               , "img/water"            );
            LoadTexture(g, ImgName.water_pipe          , "img/water_pipe"       );
            LoadTexture(g, ImgName.water_fall_l          , "img/water_fall_l"       );
            LoadTexture(g, ImgName.water_fall_s          , "img/water_fall_s"       );
            LoadTexture(g, ImgName.water_flow            , "img/water_flow"       );

            // プレイヤー
            LoadPlayerTexture(g);
            // LoadPlayerTexture, called just before these two, adds the pose keys; the order of
            // insertion does not affect lookups, since the map sorts by key.
            LoadTexture(g, ImgName.player_head         , "img/player_head"      );
            LoadTexture(g, ImgName.player_punch        , "img/player_punch"     );

            // エフェクト
            LoadTexture(g, ImgName.effect_change       , "img/effect_change"    );
            LoadTexture(g, ImgName.effect_hole         , "img/effect_hole"      );
            LoadTexture(g, ImgName.effect_bone         , "img/effect_bone"      );
            LoadTexture(g, ImgName.effect_damage       , "img/effect_damage"    );
            LoadTexture(g, ImgName.effect_charge       , "img/effect_charge"    );
            LoadTexture(g, ImgName.effect_blockbreak   , "img/effect_blockbreak");
            LoadTexture(g, ImgName.effect_dulla        , "img/effect_dulla"     );
            LoadTexture(g, ImgName.effect_inwater        , "img/effect_inwater"     );

            // ラインとブロック
            LoadTexture(g, ImgName.line                , "img/line"             );
            LoadTexture(g, ImgName.block               , "img/block"            );
            LoadTexture(g, ImgName.block_float         , "img/block_float"      );
            LoadTexture(g, ImgName.block_no_float      , "img/block_no_float"   );
            // The key and the asset name differ here, switch_trg against switch. For such keys
            // GetTexture's fallback would build img/switch_trg, so they are only found when this
            // eager load has run.
            LoadTexture(g, ImgName.switch_trg          , "img/switch"           );
            LoadTexture(g, ImgName.trigger_lever       , "img/trigger_lever"    );
            LoadTexture(g, ImgName.shutter             , "img/shutter"          );
            LoadTexture(g, ImgName.hole                , "img/hole"             );

            // セーブ静止画
            LoadTexture(g, ImgName.statue              , "img/statue"           );
            LoadTexture(g, ImgName.save                , "img/save"             );
            LoadTexture(g, ImgName.message_statue      , "img/message_statue"   );
            LoadTexture(g, ImgName.message_save        , "img/message_save"     );

            // アイテム
            LoadTexture(g, ImgName.maxup               , "img/item_maxup"       );
            LoadTexture(g, ImgName.heal                , "img/item_heal"        );
            LoadTexture(g, ImgName.rightfoot           , "img/item_rightfoot"   );
            LoadTexture(g, ImgName.leftfoot            , "img/item_leftfoot"    );
            LoadTexture(g, ImgName.item_lefthand       , "img/item_lefthand"    );
            LoadTexture(g, ImgName.item_body           , "img/item_body"        );
            LoadTexture(g, ImgName.item_head           , "img/item_head"        );
            LoadTexture(g, ImgName.item_water          , "img/item_water"       );
            LoadTexture(g, ImgName.item_rocket         , "img/item_rocket"      );
            LoadTexture(g, ImgName.item_key            , "img/item_key"         );

            // HPとマップ
            LoadTexture(g, ImgName.map                 , "img/map"              );
            LoadTexture(g, ImgName.mapchip             , "img/mapchip"          );
            LoadTexture(g, ImgName.pause               , "img/pause"            );
            LoadTexture(g, ImgName.fade                , "img/fade"             );
            LoadTexture(g, ImgName.ending              , "img/ending"           );
            LoadTexture(g, ImgName.hp_bar              , "img/hp_bar"           );
            LoadTexture(g, ImgName.hp_base             , "img/hp_base"          );
            LoadTexture(g, ImgName.hp_lens             , "img/hp_lens"          );
            LoadTexture(g, ImgName.hp_outline          , "img/hp_outline"       );
            LoadTexture(g, ImgName.hp_soul             , "img/hp_soul"          );
            LoadTexture(g, ImgName.hp_state            , "img/hp_state"         );
            LoadTexture(g, ImgName.hp_left            , "img/hp_left"         );

            // 敵
            LoadTexture(g, ImgName.skeleton            , "img/enemy_skeleton"   );
            LoadTexture(g, ImgName.archer              , "img/enemy_archer"     );
            LoadTexture(g, ImgName.arrow               , "img/enemy_arrow"      );
            LoadTexture(g, ImgName.saber               , "img/enemy_saber"      );
            LoadTexture(g, ImgName.boomerang           , "img/enemy_boomerang"  );
            LoadTexture(g, ImgName.bone                , "img/enemy_bone"       );
            LoadTexture(g, ImgName.bomb                , "img/enemy_bomb"       );
            LoadTexture(g, ImgName.blast               , "img/enemy_blast"      );
            LoadTexture(g, ImgName.fly                 , "img/enemy_fly"        );
            LoadTexture(g, ImgName.needle              , "img/enemy_needle"     );
            LoadTexture(g, ImgName.ball                , "img/enemy_ball"       );
            LoadTexture(g, ImgName.slime               , "img/enemy_slime"      );
            LoadTexture(g, ImgName.enemy_ghost         , "img/enemy_ghost"      );
            LoadTexture(g, ImgName.enemy_cage          , "img/enemy_cage"       );
            LoadTexture(g, ImgName.enemy_cage_bomb          , "img/enemy_cage_bomb"       );
            LoadTexture(g, ImgName.enemy_cage_bomb_bomb          , "img/enemy_cage_bomb_bomb"       );
            LoadTexture(g, ImgName.enemy_troll          , "img/enemy_troll"       );
            LoadTexture(g, ImgName.enemy_skeletonR            , "img/enemy_skeletonR"      );
            LoadTexture(g, ImgName.enemy_saberR               , "img/enemy_saberR"      );
            LoadTexture(g, ImgName.enemy_archerR              , "img/enemy_archerR"      );
            LoadTexture(g, ImgName.enemy_boomerangR          , "img/enemy_boomerangR"      );
            LoadTexture(g, ImgName.enemy_resurrection          , "img/enemy_resurrection"      );
            LoadTexture(g, ImgName.enemy_squirrel         , "img/enemy_squirrel"  );
            LoadTexture(g, ImgName.enemy_jack             , "img/enemy_jack"  );
            LoadTexture(g, ImgName.enemy_jack_less             , "img/enemy_jack_less"  );
            LoadTexture(g, ImgName.enemy_jack_head             , "img/enemy_jack_head"  );
            LoadTexture(g, ImgName.enemy_fish             , "img/enemy_fish"  );

            //武器
            LoadTexture(g, ImgName.weapon_nut             , "img/weapon_nut"  );
            LoadTexture(g, ImgName.weapon_trollwave             , "img/weapon_trollwave"  );
            LoadTexture(g, ImgName.weapon_dullacwave             , "img/weapon_dullacwave"  );

            // マップチップ
            LoadTexture(g, ImgName.AtoB_bush           , "img/AtoB_bush"        );
            LoadTexture(g, ImgName.AtoB_branch         , "img/AtoB_branch"      );
            LoadTexture(g, ImgName.AtoB_wood           , "img/AtoB_wood"        );

            // オープニング
            LoadTexture(g, ImgName.op_bg               , "img/op_bg"            );
            LoadTexture(g, ImgName.D_bg                , "img/D_bg"             );
            LoadTexture(g, ImgName.logo                , "img/logo"             );
            LoadTexture(g, ImgName.titlelogo, "img/titlelogo"                   );
            LoadTexture(g, ImgName.op_house            , "img/op_house"         );
            LoadTexture(g, ImgName.op_moon             , "img/op_moon"          );
            LoadTexture(g, ImgName.op_stars            , "img/op_stars"         );
            LoadTexture(g, ImgName.op_tree             , "img/op_tree"          );
            LoadTexture(g, ImgName.op_rain             , "img/op_rain"          );
            LoadTexture(g, ImgName.op_thunder          , "img/op_thunder"       );
            LoadTexture(g, ImgName.op_grass            , "img/op_grass"         );
            LoadTexture(g, ImgName.op_croud            , "img/op_croud"         );
            LoadTexture(g, ImgName.op_raindrop         , "img/op_raindrop"      );
            LoadTexture(g, ImgName.op_dullahan_stay    , "img/op_dullahan_stay" );
            LoadTexture(g, ImgName.op_dullahan_stand   , "img/op_dullahan_stand");
            LoadTexture(g, ImgName.op_tower            , "img/op_tower"         );
            LoadTexture(g, ImgName.op_rightfoot        , "img/op_rightfoot"     );
            LoadTexture(g, ImgName.op_righthand        , "img/op_righthand"     );
            LoadTexture(g, ImgName.op_leftfoot         , "img/op_leftfoot"      );
            LoadTexture(g, ImgName.op_lefthand         , "img/op_lefthand"      );
            LoadTexture(g, ImgName.op_head             , "img/op_head"          );
            LoadTexture(g, ImgName.op_body             , "img/op_body"          );
            LoadTexture(g, ImgName.op_ase              , "img/op_ase"           );
            LoadTexture(g, ImgName.op_ex               , "img/op_ex"            );
            LoadTexture(g, ImgName.op_press            , "img/op_press"         );

        }

        /// <summary> プレイヤーテクスチャ読み込み </summary>
        private static void LoadPlayerTexture(Game g)
        {
            // Nine groups of twelve keys, 108 in all, each with suffixes 00 to 51: first digit 0
            // to 5, second digit 0 or 1. Entries with no art of their own point at
            // img/player/player_blank, and the content manager returns its single cached object
            // for every one of them.
            LoadTexture(g, ImgName.player_hand_00           , "img/player/player_hand_00"           );
            LoadTexture(g, ImgName.player_hand_01           , "img/player/player_hand_01"           );
            // This is the first key bound to the shared blank asset. Disposing it leaves that
            // object loaded as long as other pose keys still map to it.
            LoadTexture(g, ImgName.player_hand_10           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hand_11           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hand_20           , "img/player/player_hand_20"           );
            LoadTexture(g, ImgName.player_hand_21           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hand_30           , "img/player/player_hand_30"           );
            LoadTexture(g, ImgName.player_hand_31           , "img/player/player_hand_31"           );
            LoadTexture(g, ImgName.player_hand_40           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hand_41           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hand_50           , "img/player/player_hand_50"           );
            LoadTexture(g, ImgName.player_hand_51           , "img/player/player_blank"             );

            LoadTexture(g, ImgName.player_hands_00           , "img/player/player_hands_00"           );
            LoadTexture(g, ImgName.player_hands_01           , "img/player/player_hands_01"           );
            LoadTexture(g, ImgName.player_hands_10           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hands_11           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hands_20           , "img/player/player_hands_20"           );
            LoadTexture(g, ImgName.player_hands_21           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hands_30           , "img/player/player_hands_30"           );
            LoadTexture(g, ImgName.player_hands_31           , "img/player/player_hands_31"           );
            LoadTexture(g, ImgName.player_hands_40           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hands_41           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hands_50           , "img/player/player_hands_50"           );
            LoadTexture(g, ImgName.player_hands_51           , "img/player/player_blank"             );

            // The foot and feet groups have their own art only for suffixes 00, 01, 30 and 31.
            // Their other eight entries all use the blank asset.
            LoadTexture(g, ImgName.player_foot_00           , "img/player/player_foot_00"           );
            LoadTexture(g, ImgName.player_foot_01           , "img/player/player_foot_01"           );
            LoadTexture(g, ImgName.player_foot_10           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_foot_11           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_foot_20           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_foot_21           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_foot_30           , "img/player/player_foot_30"           );
            LoadTexture(g, ImgName.player_foot_31           , "img/player/player_foot_31"           );
            LoadTexture(g, ImgName.player_foot_40           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_foot_41           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_foot_50           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_foot_51           , "img/player/player_blank"             );

            LoadTexture(g, ImgName.player_feet_00           , "img/player/player_feet_00"           );
            LoadTexture(g, ImgName.player_feet_01           , "img/player/player_feet_01"           );
            LoadTexture(g, ImgName.player_feet_10           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_feet_11           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_feet_20           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_feet_21           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_feet_30           , "img/player/player_feet_30"           );
            LoadTexture(g, ImgName.player_feet_31           , "img/player/player_feet_31"           );
            LoadTexture(g, ImgName.player_feet_40           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_feet_41           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_feet_50           , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_feet_51           , "img/player/player_blank"             );

            LoadTexture(g, ImgName.player_hand_foot_00      , "img/player/player_hand_foot_00"      );
            LoadTexture(g, ImgName.player_hand_foot_01      , "img/player/player_hand_foot_01"      );
            LoadTexture(g, ImgName.player_hand_foot_10      , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hand_foot_11      , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hand_foot_20      , "img/player/player_hand_foot_20"      );
            LoadTexture(g, ImgName.player_hand_foot_21      , "img/player/player_hand_foot_21"      );
            LoadTexture(g, ImgName.player_hand_foot_30      , "img/player/player_hand_foot_30"      );
            LoadTexture(g, ImgName.player_hand_foot_31      , "img/player/player_hand_foot_31"      );
            LoadTexture(g, ImgName.player_hand_foot_40      , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hand_foot_41      , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hand_foot_50      , "img/player/player_hand_foot_50"      );
            LoadTexture(g, ImgName.player_hand_foot_51      , "img/player/player_hand_foot_51"      );

            // Unlike the hand groups, here only suffixes 10 and 40 are blank. Suffixes 11 and 41
            // load their own files.
            LoadTexture(g, ImgName.player_hand_feet_00      , "img/player/player_hand_feet_00"      );
            LoadTexture(g, ImgName.player_hand_feet_01      , "img/player/player_hand_feet_01"      );
            LoadTexture(g, ImgName.player_hand_feet_10      , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hand_feet_11      , "img/player/player_hand_feet_11"      );
            LoadTexture(g, ImgName.player_hand_feet_20      , "img/player/player_hand_feet_20"      );
            LoadTexture(g, ImgName.player_hand_feet_21      , "img/player/player_hand_feet_21"      );
            LoadTexture(g, ImgName.player_hand_feet_30      , "img/player/player_hand_feet_30"      );
            LoadTexture(g, ImgName.player_hand_feet_31      , "img/player/player_hand_feet_31"      );
            LoadTexture(g, ImgName.player_hand_feet_40      , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_hand_feet_41      , "img/player/player_hand_feet_41"      );
            LoadTexture(g, ImgName.player_hand_feet_50      , "img/player/player_hand_feet_50"      );
            LoadTexture(g, ImgName.player_hand_feet_51      , "img/player/player_hand_feet_51"      );

            LoadTexture(g, ImgName.player_hands_feet_00     , "img/player/player_hands_feet_00"     );
            LoadTexture(g, ImgName.player_hands_feet_01     , "img/player/player_hands_feet_01"     );
            // The hands_feet and all groups load a distinct file for every suffix, so none of
            // their entries share the blank texture.
            LoadTexture(g, ImgName.player_hands_feet_10     , "img/player/player_hands_feet_10"     );
            LoadTexture(g, ImgName.player_hands_feet_11     , "img/player/player_hands_feet_11"     );
            LoadTexture(g, ImgName.player_hands_feet_20     , "img/player/player_hands_feet_20"     );
            LoadTexture(g, ImgName.player_hands_feet_21     , "img/player/player_hands_feet_21"     );
            LoadTexture(g, ImgName.player_hands_feet_30     , "img/player/player_hands_feet_30"     );
            LoadTexture(g, ImgName.player_hands_feet_31     , "img/player/player_hands_feet_31"     );
            LoadTexture(g, ImgName.player_hands_feet_40     , "img/player/player_hands_feet_40"     );
            LoadTexture(g, ImgName.player_hands_feet_41     , "img/player/player_hands_feet_41"     );
            LoadTexture(g, ImgName.player_hands_feet_50     , "img/player/player_hands_feet_50"     );
            LoadTexture(g, ImgName.player_hands_feet_51     , "img/player/player_hands_feet_51"     );

            // The aftershot group follows the same pattern as hand_feet, with blanks only at 10
            // and 40.
            LoadTexture(g, ImgName.player_aftershot_00      , "img/player/player_aftershot_00"      );
            LoadTexture(g, ImgName.player_aftershot_01      , "img/player/player_aftershot_01"      );
            LoadTexture(g, ImgName.player_aftershot_10      , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_aftershot_11      , "img/player/player_aftershot_11"      );
            LoadTexture(g, ImgName.player_aftershot_20      , "img/player/player_aftershot_20"      );
            LoadTexture(g, ImgName.player_aftershot_21      , "img/player/player_aftershot_21"      );
            LoadTexture(g, ImgName.player_aftershot_30      , "img/player/player_aftershot_30"      );
            LoadTexture(g, ImgName.player_aftershot_31      , "img/player/player_aftershot_31"      );
            LoadTexture(g, ImgName.player_aftershot_40      , "img/player/player_blank"             );
            LoadTexture(g, ImgName.player_aftershot_41      , "img/player/player_aftershot_41"      );
            LoadTexture(g, ImgName.player_aftershot_50      , "img/player/player_aftershot_50"      );
            LoadTexture(g, ImgName.player_aftershot_51      , "img/player/player_aftershot_51"      );

            LoadTexture(g, ImgName.player_all_00            , "img/player/player_all_00"            );
            LoadTexture(g, ImgName.player_all_01            , "img/player/player_all_01"            );
            LoadTexture(g, ImgName.player_all_10            , "img/player/player_all_10"            );
            LoadTexture(g, ImgName.player_all_11            , "img/player/player_all_11"            );
            LoadTexture(g, ImgName.player_all_20            , "img/player/player_all_20"            );
            LoadTexture(g, ImgName.player_all_21            , "img/player/player_all_21"            );
            LoadTexture(g, ImgName.player_all_30            , "img/player/player_all_30"            );
            LoadTexture(g, ImgName.player_all_31            , "img/player/player_all_31"            );
            LoadTexture(g, ImgName.player_all_40            , "img/player/player_all_40"            );
            LoadTexture(g, ImgName.player_all_41            , "img/player/player_all_41"            );
            LoadTexture(g, ImgName.player_all_50            , "img/player/player_all_50"            );
            LoadTexture(g, ImgName.player_all_51            , "img/player/player_all_51"            );
        }

        /// <summary> テクスチャ読み込み </summary>
        private static void LoadTexture(Game g, ImgName name, string asset) { Texture.Add(name, g.Content.Load<Texture2D>(asset)); }

        /// <summary> 指定したテクスチャを返す </summary>
        public static Texture2D GetTexture(ImgName name)
        {
            // On a miss the asset path is img/ plus the enum member's name, because format g gives
            // the name of a defined member: ImgName.op_moon becomes img/op_moon. The loaded
            // texture is stored in the map, so later calls skip the content manager. This only
            // finds keys whose file name equals the key, and a missing file throws from the
            // content manager, leaving the map unchanged.
            if (!Texture.ContainsKey(name)) Texture.Add(name, GameToken.Content.Load<Texture2D>("img/" + name.ToString("g")));
            // The key is present at this point, either loaded earlier or added just above, so the
            // indexer does not throw KeyNotFoundException.
            return Texture[name];
        }

        /// <summary> 指定したテクスチャを削除 </summary>
        public static void DisposeTexture(ImgName name)
        {
            // A key that is not in the map is ignored, so calling this twice for one key does
            // nothing the second time.
            if (Texture.ContainsKey(name))
            {
                // The texture is read before Remove so its Name and identity are still available
                // for the shared-object check below. ContainsValue scans every remaining entry.
                Texture2D texture = Texture[name];
                // Once removed, the key no longer blocks Add: GetTexture reloads it through the
                // name-based fallback, and a later LoadTexture for it will not throw.
                Texture.Remove(name);
                // Keys sharing an asset, such as the blank player poses, hold the same object, so
                // it is disposed only when no key holds it. Unloading it from the content manager
                // disposes it and lets a later load read the asset again.
                if (!Texture.ContainsValue(texture)) GameToken.Content.UnloadAsset(texture.Name);
            }
        }

        /// <summary> エンディング演出ロード </summary>
        public static void LoadEndingResources()
        {
            // The ending keys are only loaded here, against the stored Game. A second call throws
            // ArgumentException on the duplicate key, as does a call after GetTexture has already
            // lazily loaded any ed_ key. Each ed_ key equals its asset name, so GetTexture alone
            // would also find these files.
            LoadTexture(GameToken, ImgName.ed_1, "img/ed_1");
            LoadTexture(GameToken, ImgName.ed_2, "img/ed_2");
            LoadTexture(GameToken, ImgName.ed_3, "img/ed_3");
            LoadTexture(GameToken, ImgName.ed_4, "img/ed_4");
            LoadTexture(GameToken, ImgName.ed_5, "img/ed_5");
            LoadTexture(GameToken, ImgName.ed_sky, "img/ed_sky");
            LoadTexture(GameToken, ImgName.ed_staff, "img/ed_staff");
            LoadTexture(GameToken, ImgName.ed_thanks, "img/ed_thanks");
            LoadTexture(GameToken, ImgName.ed_theend, "img/ed_theend");
            LoadTexture(GameToken, ImgName.ed_tower, "img/ed_tower");
            LoadTexture(GameToken, ImgName.ed_tree, "img/ed_tree");
        }
    }
}
