/*
 * Base of the scene scripts (LogoSceneObject, PatchSceneObject, GameSceneObject). OnActive, called
 * from each scene's Awake, gives the scene a fresh UiManager for its own GUI objects and makes it
 * the active scene in G, so G.UiManager answers for this scene from then on. OnStart and OnUpdate
 * are the hooks the scenes call from Start and Update.
 */
using UnityEngine;

namespace Britevex
{
    public class SceneObject : MonoBehaviour
    {
        public UiManager UiManager { get; private set; }

        protected void OnActive()
        {
            UiManager = new UiManager();
            G.SetActiveScene(this);
        }

        protected virtual void OnStart()
        {
        }

        protected void OnUpdate()
        {
            // Nothing is due every frame yet: dialogs are shown and hidden by their callers.
        }
    }
}
