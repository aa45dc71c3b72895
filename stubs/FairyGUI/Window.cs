// Stands in for FairyGUI's Window (the game's variant: Show/ShowOrUpdate with arguments, OnShowUpdate, OnUpdate each frame).
namespace FairyGUI
{
    public class Window : GComponent
    {
        GComponent _contentPane;
        GObject _closeButton;
        bool _inited;

        public static bool NoMove;
        /// <summary>
        /// Only stored here; in FairyGUI, showing a modal window also makes GRoot show its modal
        /// layer behind it.
        /// </summary>
        public bool modal;

        public GComponent contentPane
        {
            get { return _contentPane; }
            set
            {
                if (_contentPane != null)
                    RemoveChild(_contentPane);
                _contentPane = value;
                if (_contentPane == null)
                    return;
                AddChild(_contentPane);
                SetSize(_contentPane.width, _contentPane.height);
            }
        }

        public GObject closeButton
        {
            get { return _closeButton; }
            set
            {
                if (_closeButton != null)
                    _closeButton.onClick.Remove(closeEventHandler);
                _closeButton = value;
                if (_closeButton != null)
                    _closeButton.onClick.Add(closeEventHandler);
            }
        }

        public bool isShowing { get { return parent != null; } }

        public void Show(params object[] objs)
        {
            bool wasShowing = isShowing;
            GRoot.inst.ShowWindow(this);
            if (!wasShowing)
            {
                if (!_inited)
                {
                    _inited = true;
                    OnInit();
                }
                OnShown(objs);
            }
            OnShowUpdate(objs);
        }

        public void ShowOrUpdate(params object[] objs)
        {
            Show(objs);
        }

        public void Hide()
        {
            if (!isShowing)
                return;
            parent.RemoveChild(this);
            OnHide();
        }

        public void BringToFront()
        {
            GRoot.inst.BringToFront(this);
        }

        public void RightBottom()
        {
            SetXY(GRoot.inst.width - width, GRoot.inst.height - height);
        }

        internal void DoUpdate()
        {
            OnUpdate();
        }

        protected virtual void OnInit()
        {
        }

        protected virtual void OnShown(params object[] objs)
        {
        }

        protected virtual void OnShowUpdate(params object[] objs)
        {
        }

        protected virtual void OnUpdate()
        {
        }

        protected virtual void OnHide()
        {
        }

        void closeEventHandler()
        {
            Hide();
        }
    }
}
