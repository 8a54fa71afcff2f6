using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VallaDor;
using VallaDor.Core;

namespace VallaDor.UI
{
    public class UIScene : Resource
    {
        public View OwnerView
        {
            get { return m_OwnerView; }
        }
        protected View m_OwnerView;

        protected bool m_bIsOpened;
        protected bool m_bIsDisposing;

        public delegate void SceneCloseEventHandler();
        public event SceneCloseEventHandler SceneClosed;

        public override void Dispose()
        {
            // Close runs first so that every object gets End before being disposed.
            Close();

            // This flag makes RemoveUIObject do nothing while the list is enumerated, so objects
            // removing themselves during Dispose do not change the collection mid-loop.
            m_bIsDisposing = true;
            foreach (UIObject obj in m_UIObjects)
            {
                obj.Dispose();
            }
            m_UIObjects.Clear();
            m_bIsDisposing = false;

            base.Dispose();
        }

        /// <summary>
        /// Opens the scene and initializes it properly
        /// </summary>
        public virtual void Open(View view)
        {
            m_OwnerView = view;
            
            foreach (UIObject obj in m_UIObjects)
            {
                obj.Init();
            }

            this.m_bIsOpened = true;
        }

        /// <summary>
        /// Closes the scene and all its contained objects
        /// </summary>
        public void Close()
        {
            // The SceneClosed handlers run before the objects are ended and while the owner view
            // is still set.
            if (SceneClosed != null)
                SceneClosed();

            this.m_bIsOpened = false;
            this.m_OwnerView = null;

            foreach (UIObject obj in m_UIObjects)
            {
                obj.End();
            }
        }



        /// <summary>
        /// List of objects in the scene, ordered by the time they are added
        /// This is valuable in terms of Z-Ordering when we render every object in the list
        /// </summary>
        protected List<UIObject> m_UIObjects = new List<UIObject>();

        /// <summary>
        /// Adds a UIObject to the scene
        /// </summary>
        public void AddUIObject(UIObject obj)
        {
            this.m_UIObjects.Add(obj);
            obj.OwnerScene = this;

            // Objects added to a scene that is already open are initialized at once. Otherwise
            // they wait for Open.
            if (this.m_bIsOpened)
                obj.Init();

                
        }

        /// <summary>
        /// Removes a UIObject from the scene
        /// </summary>
        public void RemoveUIObject(UIObject obj)
        {
            if (!m_bIsDisposing)
            {
                this.m_UIObjects.Remove(obj);
                obj.End();
                obj.OwnerScene = null;
            }
        }

        /// <summary>
        /// Updates the scene with the specified seconds since the last call
        /// </summary>
        public virtual bool Update(float fDeltaSeconds)
        {
            //  Updates every object contained in the scene
            //  If an object requests to be destroyed, we destroy it
            List<UIObject> DestroyObjects = new List<UIObject>();
            foreach (UIObject obj in m_UIObjects)
            {
                if (!obj.Update(fDeltaSeconds))
                {
                    DestroyObjects.Add(obj);
                }
            }

            while (DestroyObjects.Count > 0)
            {
                this.RemoveUIObject(DestroyObjects[0]);
                DestroyObjects.RemoveAt(0);
            }
            return true;
        }

        /// <summary>
        /// Draws the scene on screen
        /// </summary>
        public void DrawScene(SpriteBatch spriteBatch)
        {
            // List order is draw order, so later objects appear on top.
            foreach (UIObject obj in m_UIObjects)
            {
                if (obj.Visible)
                    obj.Draw(spriteBatch);
            }
        }
    }
}
