/*
 * A scripted tree event that runs as a particle. While waiting it keeps a floor plate and a block
 * sprite in place, then charges, strikes and removes both. Rootine runs one state per frame, in
 * the order Stay, Charge, Release and Post, and then counts the frame. The first two states each
 * wait more than 3000 ms, measured as Timer / FPS * 1000, and reset Timer. Release waits for its
 * one-shot animation to finish before tearing down the plate.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
	class TreeEventController : Particle
	{
		enum TreeState
		{
			Stay,
			Charge,
			Release,
			Post
		};

		TreeState State;
        int Timer;

        Plate plate;
        Particle particle;

		public TreeEventController(float x, float y)
		{
			Pos = new Vector2(x, y);
			Depth = 0.5f;
            TextureArray = new Texture2D[5, 1];
            TextureArray[0, 0] = ImgManager.GetTexture(ImgName.event_tree_00);
            TextureArray[1, 0] = ImgManager.GetTexture(ImgName.event_tree_10);
            TextureArray[2, 0] = ImgManager.GetTexture(ImgName.event_tree_20);
            TextureArray[3, 0] = ImgManager.GetTexture(ImgName.event_tree_30);
            TextureArray[4, 0] = ImgManager.GetTexture(ImgName.event_tree_40);
            AnimeCont = AnimeLibrary.ContainerList["event_tree"];
			SetAnime("STAY", -1);
			ID = "TREEEVENT";

            // A horizontal floor added to the shared plate list so the player can stand on it
            // until the release.
            plate = new Plate(new Vector2(128f, 1216f), new Vector2(512, 1216));
            TokenManager.PlateList.AddLast(plate);

            particle = new Particle(192f, 1216f, 0.3f, "event_treeblock", "TREEBLOCK");
            TokenManager.ParticleList.AddLast(particle);
		}

		public override void Rootine()
		{
			switch (State)
			{
				case TreeState.Stay:
					Stay();
					break;
				case TreeState.Charge:
					Charge();
					break;
				case TreeState.Release:
					Release();
					break;
				case TreeState.Post:
					Post();
					break;
			}

            Timer++;
		}

		void Stay()
		{
            // State starts at Stay and Timer at 0, the default values; after more than 3000 ms the
            // charge animation plays once.
            if (Timer / Constants.ConstDict["FPS"] * 1000.0f > 3000)
			{
				State = TreeState.Charge;
				SetAnime("CHARGE", 1);
				// The charge sound's cue is kept so Charge can stop it when the release starts.
				SoundCue = SoundManager.PlaySE("player_charge");
				Timer = 0;
			}
		}
		void Charge()
		{
			if (Timer / Constants.ConstDict["FPS"] * 1000.0f > 3000)
			{
				State = TreeState.Release;
				SetAnime("RELEASE", 1);
				StopSoundCue();
				Timer = 0;
				SoundManager.PlaySE("boss_dulla_attack");
			}
		}
		void Release()
		{
			// A one-shot animation returns -1 from CalcFrameNum once it has played, which marks
			// the release as done.
			if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
			{
                State = TreeState.Post;
                SetAnime("POSTRELEASE", 1);

                // The plate is removed before the player re-checks its plate, so a player standing
                // on it no longer follows it.
                TokenManager.PlateList.Remove(plate);
                plate = null;
                TokenManager.Player.CheckPlateExist();

                particle.Die();

                SoundManager.PlaySE("enemy_troll_attack");
			}
		}
		/// <summary>
		/// Terminal state: Rootine keeps counting Timer, and Draw keeps showing the POSTRELEASE
		/// animation.
		/// </summary>
		void Post()
		{
		}

		public override void Draw(SpriteBatch in_batch)
		{
			SpriteEffects e = SpriteEffects.None;
			Vector2 drawbase = TokenManager.Camera.Drawbase;
			float r = 0f;
			Color c = Color.White;

			int no = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);
            // After a one-shot animation ends, its resting cell is drawn instead of nothing.
            if (no == -1)
            {
                no = CurrentAnime.LastFrame;
            }
			Rectangle rect;
            int tex_x = 0, tex_y = 0, tex_row = 0, tex_col = 0;
            // Maps the cell number to a texture in the array and a row and column inside it; the
            // source rectangle is then that grid cell.
            CalcTextureArrayIndex(ref tex_x, ref tex_y, ref tex_row, ref tex_col, TextureArray, no);
            rect = new Rectangle(tex_col * AnimeCont.Width, tex_row * AnimeCont.Height, AnimeCont.Width, AnimeCont.Height);

			// The screen position is relative to the camera base and cut to whole pixels;
			// -TexturePos is the sprite origin.
			in_batch.Draw(TextureArray[tex_x, tex_y],
									 new Vector2((int)(Pos - drawbase).X, (int)(Pos - drawbase).Y),
			                         rect,
			                         c, r, -TexturePos, 1, e, Depth);
		}
	}
}
