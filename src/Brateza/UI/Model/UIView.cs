/*
 * Base class for a screen managed by UIViewManager. Show activates the object, requests a resize
 * and joins the manager's per-frame handler, and Hide reverses this. While shown, OnUpdate applies
 * pending resizes and closes the view on Escape when CloseOnEsc is set. Close hides the view, runs
 * the CleanUp hook, raises ViewClose and destroys the GameObject.
 */
using System;
using Brateza;
using UnityEngine;
using Brateza.UI.Core;
namespace Brateza.UI.Model
{
    public class UIView : MonoBehaviour
    {

        [HideInInspector]
        public object data;
        public bool needResize;
        [SerializeField]
        private bool closeOnEsc;

        public virtual bool IsHUD { get { return false; } }


        public bool Visible { get; private set; }

        public event Action<UIView> ViewClose;

        protected virtual void OnClick()
        {
            UIViewManager.Instance.justClickOnUI = true;
        }

        /// <summary>
        /// Runs only while the view is shown, through the manager's updateHandler. An override that
        /// skips the base call loses resize and Escape handling.
        /// </summary>
        protected virtual void OnUpdate()
        {
            if (this.needResize)
            {
                this.needResize = false;
                this.OnResize(UIViewManager.Instance.IsFullScreen);
            }

            if (this.CloseOnEsc && Input.GetKeyUp(KeyCode.Escape))
            {
                this.Close();
            }

        }

        protected virtual void CleanUp()
        {

        }

        protected virtual void OnResize(bool isFullScreen)
        {

        }

        public virtual bool CloseOnEsc
        {
            get { return this.closeOnEsc; }
            set { this.closeOnEsc = value; }
        }


        public void Close()
        {
            Hide();
            CleanUp();
            if (null != this.ViewClose)
            {
                this.ViewClose(this);
                // Cleared after raising, so listeners are notified once even if Close runs again
                // before the object is destroyed.
                this.ViewClose = null;
            }
            Destroy(this.gameObject);
            
            
        }

        public virtual void Show()
        {
            Visible = true;
            this.gameObject.SetActive(true);
            this.needResize = true;
            UIViewManager.Instance.updateHandler += this.OnUpdate;
        }

        public virtual void Load()
        {
            
        }

        public virtual void Hide()
        {
            Visible = false;
            this.gameObject.SetActive(false);
            UIViewManager.Instance.updateHandler -= this.OnUpdate;
        }


    }


}
