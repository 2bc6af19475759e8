/*
 * Keeps the game's scenes in a dictionary keyed by name and tracks the current one. Initialize
 * must run first: it registers Title and Game and selects Title without calling that scene's
 * Initialize.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GALVOTEC.Scene
{
    class SceneManager
    {
        private AScene m_CurrentScene;

        public AScene CurrentScene
        {
            get { return m_CurrentScene; }
        }

        private Dictionary<String, AScene> m_SceneList;

        public void Initialize()
        {
            m_SceneList = new Dictionary<String, AScene>();
            m_SceneList.Add("Title", new SceneTitle(this));
            m_SceneList.Add("Game", new SceneGame(this));
            m_CurrentScene = m_SceneList["Title"];
        }

        /// <summary>
        /// Each switch re-initializes the chosen scene, so returning to a scene restarts it; an
        /// unregistered name throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public void ChangeScene(String in_scene)
        {
            m_CurrentScene = m_SceneList[in_scene];
            m_CurrentScene.Initialize();
        }
    }
}
