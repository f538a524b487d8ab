using System;
using NRosa.Core.Model.Condition;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels;

namespace Synotec.Mobile.Presenters
{
    /// <summary>
    /// Base of the presenters of designed screens. The screen logic (reload throttling, the
    /// evaluation context, title-bar buttons from the design, button visibility, interactions)
    /// is the one of <see cref="ScreenViewModelBase{T}"/>, run through an inner instance that
    /// calls back into this presenter.
    /// </summary>
    public abstract class ScreenPresenterBase<T, V> : PagePresenterBase<T, V>, IScreenPresenter
        where T : Screen, new() where V : VPage, new()
    {
        readonly ScreenLogic _logic;

        protected ScreenPresenterBase()
        {
            _logic = new ScreenLogic(this);
            _logic.Initialise(null);
        }

        protected override void InitialiseModel(object[] parameters)
        {
            _logic.Initialise(parameters);
        }

        protected virtual EvaluationContext EvalContext => _logic.EvalContext;

        public bool IsStartScreen => _logic.IsStartScreen;

        public bool TitleLogoEnabled => _logic.TitleLogoEnabled;

        /// <summary>
        /// The classic theme keeps the system back button in the first left slot, so the
        /// design's first left button moves to the second slot.
        /// </summary>
        protected bool UseLegacyTitleBar => S.UI_Theme == AppTheme.Classic;

        protected abstract ScreenDesignControlBase GetNavBarDesign();

        public override void OnResume()
        {
            _logic.OnResume();
            base.OnResume();
        }

        /// <summary>
        /// Reloads on the background worker, with the page's flushes held back while it is rebuilt;
        /// background reloads are throttled.
        /// </summary>
        public void Reload(bool callerIsBackground, bool force = false)
        {
            BgWorker?.Schedule(() =>
            {
                var batcher = NativeUIBatcher.Instance;
                batcher.Pause();
                try { ReloadInternal(callerIsBackground, force); }
                finally { batcher.Resume(); }
            });
        }

        /// <summary>
        /// False when the reload is skipped; overrides reload their data after this passes.
        /// </summary>
        protected virtual bool ReloadInternal(bool callerIsBackground, bool force)
        {
            return _logic.Reload(callerIsBackground, force);
        }

        protected virtual bool EvalBoolean(string formula)
        {
            return _logic.BaseEvalBoolean(formula);
        }

        protected bool CanDisplayButton(ScreenDesignButton btn)
        {
            return _logic.CanDisplay(btn);
        }

        protected virtual ScreenDesignInteraction PrepareInteraction(ScreenDesignInteraction interaction, string value)
        {
            return _logic.BasePrepareInteraction(interaction, value);
        }

        protected void RunInteraction(ScreenDesignInteraction interaction, string value, string title, Action<string> result = null)
        {
            _logic.Run(interaction, value, title, result);
        }

        protected void RunInteraction(ScreenDesignButton btn, Action<string> result = null)
        {
            _logic.Run(btn, result);
        }

        /// <summary>
        /// Title and buttons come from the design (start screens without buttons get history and
        /// settings); each design button runs its interaction through NavBtnTapped.
        /// </summary>
        protected override void SetNavBar()
        {
            var design = GetNavBarDesign();
            _logic.SetTitleBar(design);
            Title = _logic.Title;
            base.SetNavBar();

            if (UseLegacyTitleBar)
            {
                _navLeft0 = null;
                _navLeft1 = _logic.Left0;
            }
            else
            {
                _navLeft0 = design?.TitleLeftBtn0 ?? (IsStartScreen ? _logic.Left0 : null);
                _navLeft1 = design?.TitleLeftBtn1;
            }
            _navRight0 = _logic.Right0;
            _navRight1 = _logic.Right1;

            if (IsStartScreen && _navLeft0 == null)
                Page.NavBar.LeftBtn0.Visible = false;
            ApplyNavButton(Page.NavBar.LeftBtn0, _navLeft0, 0);
            ApplyNavButton(Page.NavBar.LeftBtn1, _navLeft1, 1);
            ApplyNavButton(Page.NavBar.RightBtn0, _navRight0, 2);
            ApplyNavButton(Page.NavBar.RightBtn1, _navRight1, 3);
        }

        void ApplyNavButton(VButton button, ScreenDesignButton design, int index)
        {
            if (design == null)
                return;
            button.ApplyDesign(design, Size.NavBar, index);
            button.Tapped = () => NavBtnTapped(index);
            button.Visible = CanDisplayButton(design);
        }

        protected override void NavBtnTapped(int btnIndex)
        {
            var btn = btnIndex switch { 0 => _navLeft0, 1 => _navLeft1, 2 => _navRight0, 3 => _navRight1, _ => null };
            if (btn?.Interaction == null)
                return;
            RunInteraction(btn.Interaction, btn.Interaction.InteractValue, Title);
        }

        /// <summary>
        /// The view-model screen logic, with its hooks sent back to the presenter.
        /// </summary>
        sealed class ScreenLogic : ScreenViewModelBase<T>
        {
            readonly ScreenPresenterBase<T, V> _owner;

            public ScreenLogic(ScreenPresenterBase<T, V> owner)
            {
                _owner = owner;
            }

            public override T Model => _owner.Model;

            public EvaluationContext EvalContext => _evalContext;
            public ScreenDesignButton Left0 => _titleLeft0;
            public ScreenDesignButton Right0 => _titleRight0;
            public ScreenDesignButton Right1 => _titleRight1;

            public void SetTitleBar(ScreenDesignControlBase design)
            {
                _titleBar = design;
                SetTitleBar();
            }

            public bool CanDisplay(ScreenDesignButton btn) => CanDisplayButton(btn);

            public bool BaseEvalBoolean(string formula) => base.EvalBoolean(formula);

            protected override bool EvalBoolean(string formula) => _owner.EvalBoolean(formula);

            public ScreenDesignInteraction BasePrepareInteraction(ScreenDesignInteraction interaction, string value)
                => base.PrepareInteraction(interaction, value);

            protected override ScreenDesignInteraction PrepareInteraction(ScreenDesignInteraction interaction, string value)
                => _owner.PrepareInteraction(interaction, value);

            public void Run(ScreenDesignInteraction interaction, string value, string title, Action<string> result)
                => RunInteraction(interaction, value, title, result);

            public void Run(ScreenDesignButton btn, Action<string> result) => RunInteraction(btn, result);

            public override void SetAlert(string alertMessage, bool hideOnRefresh = true)
            {
                _owner.ShowAlert(alertMessage);
            }
        }
    }
}
