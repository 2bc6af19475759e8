/*
 * Abstract base for scenes: each subclass implements Initialize and Update and keeps its own scene
 * manager reference.
 */
using GALVOTEC.Token;
using GALVOTEC.Resource;
using GALVOTEC.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GALVOTEC.Scene
{
	abstract class AScene
	{
		protected SceneManager sceneManager;
		
		public abstract void Update();

		public abstract void Initialize();
		
	}
}
