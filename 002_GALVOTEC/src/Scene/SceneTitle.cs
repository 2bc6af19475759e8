/*
 * A title scene with no content of its own: each Update immediately switches the manager to the
 * "Game" scene.
 */
namespace GALVOTEC.Scene
{
    class SceneTitle : AScene
    {
        public SceneTitle(SceneManager in_manager)
        {
            sceneManager = in_manager;
        }

        public override void Initialize()
        {
        }

        public override void Update()
        {
            //ゴリ押し実装からのシーン遷移
            sceneManager.ChangeScene("Game");
        }
    }
}
